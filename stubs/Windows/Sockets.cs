/*
 * Stand-in for the Windows Runtime HostName and StreamSocket, over System.Net.Sockets. An unknown
 * host or a refused port makes ConnectAsync throw.
 */
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Networking
{
    public sealed class HostName
    {
        public HostName(string hostName)
        {
            CanonicalName = hostName;
        }

        internal string CanonicalName { get; }
    }
}

namespace Windows.Networking.Sockets
{
    public sealed class StreamSocket
    {
        private readonly TcpClient _client = new TcpClient();

        public IInputStream InputStream { get; private set; }

        public IOutputStream OutputStream { get; private set; }

        public async Task ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            await _client.ConnectAsync(remoteHostName.CanonicalName, int.Parse(remoteServiceName));
            var stream = new StreamAdapter(_client.GetStream());
            InputStream = stream;
            OutputStream = stream;
        }
    }
}
