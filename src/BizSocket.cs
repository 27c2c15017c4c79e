/*
 * Wraps one Windows Runtime StreamSocket for connecting, sending and receiving. AsyncConnectTo
 * opens the socket, reports success to its callback and then starts a receive loop. The two
 * AsyncSend overloads write UTF-8 text or a raw buffer to that same socket, so they depend on a
 * connect having set _socket first. The loop reads up to 4096 bytes at a time, passes each chunk
 * to OnBufferReceived and starts the next read. A zero-length read, a receive error or a failed
 * send raises OnDisconnected.
 */
using DallaTor;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace DallaTor
{
    class BizSocket
    {
        /// <summary>
        /// Upper bound for one read; with Partial reads a call can return fewer bytes.
        /// </summary>
        const int MaxReceivedLen = 4096;
        private StreamSocket _socket = null;
        public Action<byte[]> OnBufferReceived = null;
        /// <summary>
        /// Starts as a no-op delegate so the failure paths below can invoke it without a null
        /// check.
        /// </summary>
        public Action OnDisconnected = ExpandMethod.NoAction();

        /// <summary>
        /// 连接到服务器
        /// </summary>
        /// <param name="serverName">ip地址或者域名</param>
        /// <param name="serverPort">端口</param>
        /// <param name="isComplete">连接是否成功</param>
        async internal void AsyncConnectTo(string serverName, string serverPort, Action<bool> isComplete)
        {
            try
            {
                // A new socket is created on every call and replaces any earlier one held in
                // _socket.
                _socket = new StreamSocket();
                HostName host = new HostName(serverName);
                await _socket.ConnectAsync(host, serverPort);
                isComplete(true);

                // The caller's callback returns before the first read is started.
                this.AsyncReceived();
            }
            catch (Exception)
            {
                // Failures from HostName construction or ConnectAsync, such as an unresolvable
                // host or a refused port, are reported here as false.
                isComplete(false);
                Debugger.Break();
                LogFile.log("Connect to server Error");
            }
        }

        /// <summary>
        /// 发送数据包
        /// </summary>
        /// <param name="buffer">数据包</param>
        /// <param name="isComplete">发送是否完成</param>
        async internal void AsyncSend(string buffer, Action<bool> isComplete)
        {
            try
            {
                // Encoding.UTF8.GetBytes emits no byte-order mark, so only the text bytes are
                // sent.
                await _socket.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(buffer).AsBuffer());
                isComplete(true);
            }
            catch (Exception)
            {
                isComplete(false);
                // A failed write is treated as a lost connection.
                this.OnDisconnected.Invoke();
                Debugger.Break();
                LogFile.log("Connect to server Error ");
            }
        }

        async internal void AsyncSend(IBuffer buffer, Action<bool> isComplete)
        {
            try
            {

                // The DataWriter stages the buffer, and StoreAsync commits it to the output
                // stream.
                var dataWriter = new DataWriter(this._socket.OutputStream);
                dataWriter.WriteBuffer(buffer);
                await dataWriter.StoreAsync();
                isComplete(true);

            }
            catch (Exception)
            {
                isComplete(false);
                this.OnDisconnected();
                Debugger.Break();
                LogFile.log("Connect to server Error ");
            }
        }

        /// <summary>
        ///  开始异步接受
        /// </summary>
        /// <param name="length">接受长度</param>
        async private void AsyncReceived(uint length = MaxReceivedLen)
        {
            try
            {
                byte[] data = new byte[length];

                // Partial lets the read complete as soon as any bytes arrive, so buffer.Length can
                // be anywhere from 0 to length.
                IBuffer buffer =
                    await _socket.InputStream.ReadAsync(data.AsBuffer(), length, InputStreamOptions.Partial);



                // A zero-length read means the remote side closed the stream.
                if (buffer.Length == 0)
                {
                    OnDisconnected();
                    return;
                }



                // ToArray copies only the bytes actually read; for example, 300 bytes read into
                // the 4096-byte array give a 300-element array.
                OnBufferReceived(buffer.ToArray());
                // Re-arms the read with the default length, so the loop runs until a close or an
                // error.
                this.AsyncReceived();
            }
            catch (Exception)
            {
                OnDisconnected();
                LogFile.log("Connect to server Error");
            }

        }

    }
}
