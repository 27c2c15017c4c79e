/*
 * Implements ISipcConnection without ever connecting. Both Connect overloads report failure with
 * this instance, and CreateMessage returns null. SendPackage answers with SipcResponse.SendFailed,
 * while Clear and the SendResponse methods do nothing. The event properties discard assignments
 * and return a new no-op delegate on every read, so invoking them is harmless and assigned
 * handlers are never called.
 */
using System;

namespace DallaTor
{
    /// <summary>
    /// 不执行任何操作的Sipc连接类
    /// </summary>
    public class SipcConnectionNULL : ISipcConnection
    {
        public void Clear() { }
        public void Connect(string host, string port, Action<ISipcConnection, bool> isComplete)
        {
            // RaiseSafeEvent skips the call when no callback was passed.
            isComplete.RaiseSafeEvent(this, false);
        }

        public void Connect(string porxyHost, string username, string password, string host, string port, Action<ISipcConnection, bool> isComplete)
        {
            isComplete.RaiseSafeEvent(this, false);
        }

        public SipcRequest CreateMessage(string methodName)
        {
            return null;
        }

        public SipcRequest CreateMessage(string methodName, int methodIndex)
        {
            return null;
        }


        public void SendPackage(SipcRequest request, Action<SipcResponse> complete = null)
        {
            // complete defaults to null, and the single-argument RaiseSafeEvent also skips the
            // call if SendFailed is null.
            complete.RaiseSafeEvent(SipcResponse.SendFailed);
        }

        public void SendResponse(SipcResponse response)
        {
        }

        public void SendResponse(string response)
        {
        }

        //Action<SipcConnection> OnDisconnected 的实例
        public Action<SipcConnection> OnDisconnected
        {
            // Because the setter ignores its value, this getter never returns a handler that a
            // caller assigned.
            get { return ExpandMethod.NoAction<SipcConnection>(); }
            set { }
        }

        //Action<SipcConnection> OnConnected 的实例
        public Action<SipcConnection> OnConnected
        {
            get { return ExpandMethod.NoAction<SipcConnection>(); }
            set { }
        }

        //Action<SipcResponse> OnNotifyReceived 的实例
        public Action<SipcResponse> OnNotifyReceived
        {
            get { return ExpandMethod.NoAction<SipcResponse>(); }
            set { }
        }

        //Action<SipcResponse> OnMessageReceived 的实例
        public Action<SipcResponse> OnMessageReceived
        {
            get { return ExpandMethod.NoAction<SipcResponse>(); }
            set { }
        }

    }
}
