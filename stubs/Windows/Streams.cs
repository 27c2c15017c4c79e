/*
 * Stand-in for the Windows Runtime buffers and streams: IBuffer over a byte array, its byte[]
 * extensions, a socket's input and output stream over a .NET Stream, DataWriter, and the Base64
 * encoding of CryptographicBuffer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new ArrayBuffer(source, (uint)source.Length);
        }

        /// 只复制前 Length 个字节
        public static byte[] ToArray(this IBuffer source)
        {
            return ((ArrayBuffer)source).Data.AsSpan(0, (int)source.Length).ToArray();
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    public enum InputStreamOptions
    {
        Partial
    }

    public interface IInputStream
    {
        Task<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    public interface IOutputStream
    {
        Task<uint> WriteAsync(IBuffer buffer);
    }

    internal sealed class ArrayBuffer : IBuffer
    {
        internal ArrayBuffer(byte[] data, uint length)
        {
            Data = data;
            Length = length;
        }

        internal byte[] Data { get; }

        public uint Length { get; }
    }

    /// .NET 流上的输入输出流；读取在收到任何字节时即返回，对端关闭时返回长度 0
    internal sealed class StreamAdapter : IInputStream, IOutputStream
    {
        private readonly Stream _stream;

        internal StreamAdapter(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// options is ignored: the read always ends as soon as any bytes arrive, as Partial does in
        /// the Windows Runtime, and this stub defines no other option.
        /// </summary>
        public async Task<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            var data = ((ArrayBuffer)buffer).Data;
            var read = await _stream.ReadAsync(data, 0, (int)count);
            return new ArrayBuffer(data, (uint)read);
        }

        public async Task<uint> WriteAsync(IBuffer buffer)
        {
            await _stream.WriteAsync(((ArrayBuffer)buffer).Data, 0, (int)buffer.Length);
            return buffer.Length;
        }
    }

    public sealed class DataWriter
    {
        private readonly IOutputStream _stream;
        private readonly MemoryStream _staged = new MemoryStream();

        public DataWriter(IOutputStream outputStream)
        {
            _stream = outputStream;
        }

        public void WriteBuffer(IBuffer buffer)
        {
            _staged.Write(((ArrayBuffer)buffer).Data, 0, (int)buffer.Length);
        }

        public Task<uint> StoreAsync()
        {
            var staged = _staged.ToArray();
            _staged.SetLength(0);
            return _stream.WriteAsync(staged.AsBuffer());
        }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static string EncodeToBase64String(IBuffer buffer)
        {
            return Convert.ToBase64String(buffer.ToArray());
        }
    }
}
