/*
 * Declares the SIPC client contract: connect directly or through an HTTP proxy, build requests
 * with numbered method headers, queue them with an optional reply callback, answer
 * server-initiated messages, and receive events through four settable callbacks.
 */
using System;

namespace DallaTor
{
    /// <summary>
    /// Sipc连接服务
    /// </summary>
    public interface ISipcConnection
    {
        void Clear();

        void Connect(string host, string port, Action<ISipcConnection, Boolean> isComplete);

        /// <summary>
        /// Connects through an HTTP CONNECT proxy. In SipcConnection the proxy address is one
        /// "host:port" string, while host and port name the SIPC server reached through the tunnel.
        /// </summary>
        void Connect(string porxyHost, 
                     string username,
                     string password,
                     string host,
                     string port,
                     Action<ISipcConnection, Boolean> isComplete);

        SipcRequest CreateMessage(string methodName);

        SipcRequest CreateMessage(string methodName, int methodIndex);

        void SendPackage(SipcRequest request, Action<SipcResponse> complete = null);

        void SendResponse(SipcResponse response);

        void SendResponse(string response);

        Action<SipcConnection> OnDisconnected { get; set; }

        Action<SipcConnection> OnConnected { get; set; }

        Action<SipcResponse> OnNotifyReceived { get; set; }

        Action<SipcResponse> OnMessageReceived { get; set; }
    }
}
