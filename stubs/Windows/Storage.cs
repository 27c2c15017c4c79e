/*
 * Stand-in for the Windows Runtime application storage, over System.IO: the local folder is the
 * process's current directory, and appends are serialised so that no line is lost between threads.
 */
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        OpenIfExists
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; } = new StorageFolder(Directory.GetCurrentDirectory());
    }

    public sealed class StorageFolder
    {
        private readonly string _path;

        internal StorageFolder(string path)
        {
            _path = path;
        }

        public async Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            var file = new StorageFile(System.IO.Path.Combine(_path, desiredName));
            await FileIO.AppendTextAsync(file, string.Empty);
            return file;
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public static class FileIO
    {
        private static readonly object Gate = new object();

        public static Task AppendTextAsync(StorageFile file, string contents)
        {
            lock (Gate)
            {
                File.AppendAllText(file.Path, contents);
            }
            return Task.CompletedTask;
        }
    }
}
