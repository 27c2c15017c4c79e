using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;

namespace DallaTor
{
    /// <summary>
    ///     SIPC协议通讯服务
    /// </summary>
    public class SipcConnection : ISipcConnection
    {
        /// <summary>
        ///     基础通讯服务
        /// </summary>
        private BizSocket _socket;

        /// <summary>
        ///     已接受到的流数据缓冲区
        /// </summary>
        private readonly List<byte> _receivedBuffer = new List<byte>();

        /// <summary>
        ///     队列中的某求
        /// </summary>
        private Queue<SipcTransaction> _waitingTransactions = new Queue<SipcTransaction>();

        /// <summary>
        ///     已发送处理中的请求
        /// </summary>
        private readonly List<SipcTransaction> _workingTransactions = new List<SipcTransaction>();

        /// <summary>
        ///     已发送等待服务器返回的请求
        /// </summary>
        private Dictionary<string, SipcTransaction> _waitingResponseTransactions = new Dictionary<string, SipcTransaction>();

        ///     构造器
        public SipcConnection()
        {
            // The handlers start as no-op delegates so the class can invoke them without null
            // checks; InnerClear restores three of these defaults.
            OnNotifyReceived = ExpandMethod.NoAction<SipcResponse>();
            OnMessageReceived = ExpandMethod.NoAction<SipcResponse>();
            OnDisconnected = ExpandMethod.NoAction<SipcConnection>();
            OnConnected = ExpandMethod.NoAction<SipcConnection>();
        }

        /// ISipcConnection.Connect
        public void Connect(string host, string port, Action<ISipcConnection, Boolean> isComplete)
        {
            // The socket stays in a local until the connect succeeds, so a failed attempt leaves
            // the current _socket untouched.
            var socket = new BizSocket();

            socket.AsyncConnectTo(host, port, (isSucceed) =>
            {
                if (isSucceed == false)
                {
                    isComplete(this, false);
                    return;
                }

                // A fresh collection restarts call IDs and per-method counters for the new
                // session.
                _methodCollection = SipcMethodCollection.Create();
                // The handlers are wired before _socket is published; from here on received bytes
                // go to OnBufferReceived and a drop goes to Disconnected.
                socket.OnBufferReceived = OnBufferReceived;
                socket.OnDisconnected = Disconnected;

                _socket = socket;
                // Leftover bytes from an earlier session would break message framing, so the
                // buffer starts empty.
                _receivedBuffer.Clear();

                OnConnected(this);
                isComplete(this, true);
            });
        }

        /// ISipcConnection.Connect
        public void Connect(string porxyHost,
                            string username,
                            string password,
                            string host, string port,
                            Action<ISipcConnection, Boolean> isComplete)
        {
            // porxyHost must have the form "host:port": for "proxy:8080", portion[0] is "proxy"
            // and portion[1] is "8080". Without a colon, portion[1] throws
            // IndexOutOfRangeException.
            var portion = porxyHost.Split(':');
            var socket = new BizSocket();

            socket.AsyncConnectTo(portion[0],
                                  portion[1],
                                  delegate(bool isSucceed)
                                  {
                                      if (isSucceed == false)
                                      {
                                          isComplete(this, false);
                                          return;
                                      }

                                      // Bytes of the proxy's reply collect here until the CRLF
                                      // CRLF that ends its HTTP header appears. A chunk may split
                                      // that header, so each callback rescans the whole buffer.
                                      var buffer = new List<byte>();
                                      socket.OnBufferReceived = (bufs) =>
                                      {
                                          buffer.AddRange(bufs);

                                          for (int i = 0;i < buffer.Count;i++)
                                          {
                                              if (buffer[i] == 0x0D &&
                                                  i + 1 < buffer.Count && buffer[i + 1] == 0x0A &&
                                                  i + 2 < buffer.Count && buffer[i + 2] == 0x0D &&
                                                  i + 3 < buffer.Count && buffer[i + 3] == 0x0A)
                                              {

                                                  var responseBuffers = buffer.ToArray();
                                                  // Any reply whose text contains " 200 " counts as an
                                                  // established tunnel; any other reply reports a
                                                  // failed connect.
                                                  if (ParseHttpProxyHeader(responseBuffers) == false)
                                                  {
                                                      isComplete(this, false);
                                                      return;
                                                  }

                                                  // Once the tunnel is up the socket carries SIPC
                                                  // traffic, so it gets the same setup as the direct
                                                  // Connect.
                                                  buffer.Clear();
                                                  _methodCollection = SipcMethodCollection.Create();
                                                  socket.OnBufferReceived = OnBufferReceived;
                                                  socket.OnDisconnected = Disconnected;

                                                  _socket = socket;
                                                  _receivedBuffer.Clear();

                                                  isComplete(this, true);
                                                  OnConnected(this);
                                                  // Returning ends the scan; the handler has already
                                                  // been replaced, so later chunks never reach this
                                                  // lambda.
                                                  return;
                                              }
                                          }
                                      };

                                      // Until the tunnel is confirmed, a dropped link is reported
                                      // as a failed connect rather than going through
                                      // Disconnected.
                                      socket.OnDisconnected = () =>
                                      {
                                          isComplete(this, false);
                                      };

                                      // The CONNECT request is sent as soon as the TCP link to the
                                      // proxy is open. Only a failed send is reported here;
                                      // success waits for the proxy's reply.
                                      socket.AsyncSend(MakeHttpProxyHeader(username, password, host, port),
                                                       (result) =>
                                                       {
                                                           if (result == false)
                                                           {
                                                               isComplete(this, false);
                                                           }
                                                       });
                                  });
        }

        /// ISipcConnection.SendPackage
        public virtual void SendPackage(SipcRequest request, Action<SipcResponse> complete = null)
        {
            // Each call gets its own transaction. complete, which may be null, receives either the
            // server's reply or SendFailed.
            var trans = new PositiveSipcTransaction(request);
            trans.OnResponseReceived = complete;

            _waitingTransactions.Enqueue(trans);

            // Continue sends right away when connected; without a socket it clears the session,
            // which fails this transaction at once.
            Continue();
        }

        /// ISipcConnection.SendResponse
        public virtual void SendResponse(SipcResponse response)
        {
            // Without a socket the session is cleared, failing all pending transactions, and the
            // response is dropped.
            if (_socket == null)
            {
                Clear();
                return;
            }
            
            var msg = response.ResponseToServer();
            LogFile.log(msg);

            // The send result is ignored: a failed reply is neither retried nor reported.
            _socket.AsyncSend(msg, (isSucceed) =>
            {

            });
        }

        /// ISipcConnection.SendResponse
        public void SendResponse(string response)
        {
            if (_socket == null)
            {
                Clear();
                return;
            }
            
            // The text is written as given, so the caller must supply a complete SIPC message
            // including the blank line that ends the header block.
            LogFile.log(response);

            _socket.AsyncSend(response, (isSucceed) =>
            {

            });
        }

        /// ISipcConnection.CreateMessage
        public SipcRequest CreateMessage(string methodName)
        {
            var message = SipcRequest.Create();
            // RequireMethod advances a per-method counter, so within one session successive "R"
            // requests get CSeq "1 R", "2 R" and so on.
            message.AddMethodHeader(RequireMethod(methodName));

            return message;
        }

        /// <summary>
        /// The given number is used as the CSeq number without touching the collection's counter,
        /// so it may repeat or skip values that counter hands out.
        /// </summary>
        public SipcRequest CreateMessage(string methodName, int methodIndex)
        {
            var message = SipcRequest.Create();
            message.AddMethodHeader(new SipcMethodHeader(methodName, methodIndex));

            return message;
        }

        /// ISipcConnection.Clear
        public void Clear()
        {
            // Public entry to the same teardown that a socket drop triggers.
            InnerClear();
        }

        ///     空连接服务
        public static readonly ISipcConnection Null = new SipcConnectionNULL();

        /// ISipcConnection.OnNotifyReceived
        public Action<SipcResponse> OnNotifyReceived { get;set; }

        /// ISipcConnection.OnMessageReceived
        public Action<SipcResponse> OnMessageReceived { get;set; }

        /// ISipcConnection.OnDisconnected
        public Action<SipcConnection> OnDisconnected { get;set; }

        /// <summary>
        ///     登录成功回调
        /// </summary>
        public Action<SipcConnection> OnConnected { get; set; }

        /// 解析代理服务器认证头
        private bool ParseHttpProxyHeader(byte[] buffer)
        {
            var result = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            // This is a plain substring test: "HTTP/1.1 200 Connection established" passes, and a
            // 407 reply fails.
            if (result.Contains(" 200 "))
            {
                return true;
            }

            return false;
        }

        /// 发送带认证头的连接
        private string MakeHttpProxyHeader(string username, string password, string host, string port)
        {
            var buffer = new StringBuilder();
            // Without a username the request uses HTTP/1.0 and sends no credentials; with one it
            // uses HTTP/1.1 and adds Basic authorization.
            buffer.Append(string.Format("CONNECT {0}:{1} {2}\r\n", 
                                        host,
                                        port,
                                        string.IsNullOrEmpty(username) ? "HTTP/1.0" : "HTTP/1.1"));
            buffer.Append(string.Format("Host: {0}\r\n", host));
            buffer.Append("Content-Length: 0\r\n");
            buffer.Append("Proxy-Connection: Keep-Alive\r\n");
            buffer.Append("Pragma: no-cache\r\n");

            if (string.IsNullOrEmpty(username) == false)
            {
                var pair = string.Format("{0}:{1}", username, password);
                // Basic credentials are the Base64 form of the UTF-8 text "username:password"; for
                // example, "a:b" encodes to "YTpi".
                var encodeText = Windows.Security.Cryptography.CryptographicBuffer
                                               .EncodeToBase64String(Encoding.UTF8.GetBytes(pair).AsBuffer());
                
                buffer.Append(string.Format("Proxy-Authorization: Basic {0}\r\n", encodeText));
            }

            // The empty line ends the CONNECT header block; no body follows.
            buffer.Append("\r\n");

            return buffer.ToString();
        }
        
        private void Disconnected()
        {
            InnerClear();
        }

        /// 内部清除服务
        private void InnerClear()
        {
            // Every queued transaction is failed with SendFailed. The cast relies on SendPackage
            // being the only place that enqueues, and it only adds PositiveSipcTransaction
            // objects.
            while (_waitingTransactions.Count > 0)
            {
                var trans = _waitingTransactions.Dequeue() as PositiveSipcTransaction;
                trans.ResponseReceived(SipcResponse.SendFailed);
            }

            foreach (var trans in _workingTransactions)
            {
                (trans as PositiveSipcTransaction).ResponseReceived(SipcResponse.SendFailed);
            }
            _workingTransactions.Clear();

            // Requests that were sent but not yet answered also receive SendFailed, so callers
            // waiting on a reply are released.
            foreach (var trans in _waitingResponseTransactions.Values)
            {
                (trans as PositiveSipcTransaction).ResponseReceived(SipcResponse.SendFailed);
            }
            _waitingResponseTransactions.Clear();

            // With _socket null, later Continue and SendResponse calls clear again instead of
            // sending.
            _socket = null;
            // OnDisconnected is raised before the handlers are reset, so the current subscriber
            // still hears about this disconnect.
            OnDisconnected(this);

            // Notification, disconnect and connect handlers go back to no-ops; OnMessageReceived
            // keeps its handler.
            OnNotifyReceived = ExpandMethod.NoAction<SipcResponse>();
            OnDisconnected = ExpandMethod.NoAction<SipcConnection>();
            OnConnected = ExpandMethod.NoAction<SipcConnection>();
        }

        /// 解析Header数据
        /// 返回结果为已解析完成的字节长度
        private int ParseHeader(List<byte> buffer, int start, int length)
        {
            // start and length cover one header block including its CRLF CRLF. The return value is
            // an absolute offset into buffer, which the caller uses as the number of bytes to
            // drop.
            var headerBuffer = buffer.GetRange(start, length).ToArray();
            var header = Encoding.UTF8.GetString(headerBuffer, 0, headerBuffer.Length);
            var response = new SipcResponse(header);

            // A missing or non-numeric L header reads as -1 through SipcHeader.Null, so the
            // message is treated as having no body.
            var bodyLength = response.Header("L").PrimaryHeader.IntValue;
            if (bodyLength < 1)
            {
                OnReceivedResponse(response);
                return start + length;
            }

            // If the body has not fully arrived, -1 tells the caller to wait; the header is parsed
            // again when the next chunk comes in.
            if (buffer.Count < start + length + bodyLength)
            {
                return -1;
            }

            // Example: a header at bytes 0 to 39 (length 40) with L: 10 needs 50 bytes in total.
            // The body is read from bytes 40 to 49, and 50 is returned.
            var body = buffer.GetRange(start + length, bodyLength).ToArray();
            response.Body = Encoding.UTF8.GetString(body, 0, body.Length);

            OnReceivedResponse(response);
            return start + length + bodyLength;
        }

        /// 解析服务器请求
        private void OnReceivedResponse(SipcResponse response)
        {
            LogFile.log(response.DisplayHeader);
            LogFile.log(response.Body);

            // The first token of the header text picks the route: the SIPC version marks a reply
            // to one of this client's requests, "M" marks an incoming message, and anything else
            // is a notification.
            var method = response.Method;
            if (method == BizConfig.SipcVersion)
            {
                var callId = response.CallId;
                var cseq = response.Cseq;

                // A reply without a call ID or CSeq cannot be matched; the code signals a debugger
                // breakpoint and drops the reply.
                if (callId < 1 || string.IsNullOrEmpty(cseq))
                {
                    System.Diagnostics.Debugger.Break();
                    return;
                }

                // The key matches the one Continue stored: call ID 3 and Q "2 R" give "I:3 Q:2 R".
                // A reply with an unknown key is dropped.
                var key = MakeRequestKeyPair(callId, cseq);
                if (_waitingResponseTransactions.ContainsKey(key) == false)
                {
                    System.Diagnostics.Debugger.Break();
                    return;
                }

                var trans = _waitingResponseTransactions[key] as PositiveSipcTransaction;

                LogFile.log(string.Format("******** remove header {0}",key));

                // The entry is removed before the callback runs, so this path completes a
                // transaction at most once, even if the callback throws.
                _waitingResponseTransactions.Remove(key);

                try
                {
                    trans.ResponseReceived(response);
                }
                catch(Exception)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
            else if (method == "M")
            {
                /// 消息
                OnMessageReceived(response);
            }
            else
            {
                /// 普通通知
                OnNotifyReceived(response);
            }
        }

        /// 处理收到的缓冲区方法
        private void OnBufferReceived(byte[] buffer)
        {
            // Chunks are appended first so that later reads complete a split message; while fewer
            // than 8 bytes are buffered, no scan is done.
            _receivedBuffer.AddRange(buffer);
            if (_receivedBuffer.Count < 8)
            {
                return;
            }

            // lastParsedLength marks the start of the first message not yet consumed; everything
            // before it has already gone through ParseHeader.
            var lastParsedLength = 0;

            /// 找到索引位置，此位置至少需要4个长度
            for (var index = 0; index < _receivedBuffer.Count; index++)
            {
                // CR LF CR LF ends a header block. The bounds checks stop reads past the buffered
                // bytes when the sequence is cut off at the end.
                if (_receivedBuffer[index] == 0x0D &&
                    index + 1 < _receivedBuffer.Count && _receivedBuffer[index + 1] == 0x0A &&
                    index + 2 < _receivedBuffer.Count && _receivedBuffer[index + 2] == 0x0D &&
                    index + 3 < _receivedBuffer.Count && _receivedBuffer[index + 3] == 0x0A)
                {
                    /// 头解析完成
                    var currentParsed = ParseHeader(_receivedBuffer,
                                                    lastParsedLength,
                                                    (index + 4) - lastParsedLength);

                    // An incomplete body stops the scan; the bytes from lastParsedLength onward
                    // stay buffered.
                    if (currentParsed == -1)
                    {
                        /// BODY 长度不够，等等再说
                        break;
                    }

                    // The next header block is measured from the end of the consumed message; the
                    // loop increment then moves the scan one byte past it.
                    index = currentParsed;
                    lastParsedLength = currentParsed;
                }

            }

            // Only fully handled messages are removed; a partial header or body stays at the front
            // of the buffer.
            _receivedBuffer.RemoveRange(0, lastParsedLength);
        }

        /// 处理下一次请求
        private void Continue()
        {
            // Runs after each enqueue and after each send completes. Without a socket it clears
            // the session, which fails the queued requests.
            if (_socket == null)
            {
                Clear();
                return;
            }

            while (_waitingTransactions.Count >= 1)
            {
                var trans = _waitingTransactions.Dequeue() as PositiveSipcTransaction;
                // Each request takes the session collection's next call ID, and BuildRequest
                // records it along with the CSeq.
                var request = trans.BuildRequest(_methodCollection.RequireNewCallId()); /// 构建真正的请求字符串
                
                LogFile.log(request);

                // The transaction is registered before the write so that a reply arriving right
                // after it can be matched. Dictionary.Add throws if the same call ID and CSeq pair
                // is already waiting.
                _waitingResponseTransactions.Add(MakeRequestKeyPair(trans.CallId, trans.Cseq),
                                                 trans);

                // Writes for the whole queue are started without waiting on one another. Each
                // completion calls Continue again, which sends anything queued in the meantime.
                _socket.AsyncSend(request,
                                  (isSucceed) =>
                                  {
                                      // A failed write removes the registration and gives the
                                      // caller SendFailed. A successful write stays registered
                                      // until its reply arrives or the session is cleared.
                                      if (isSucceed == false)
                                      {
                                          /// 网络错误，通知调用方
                                          _waitingResponseTransactions.Remove(MakeRequestKeyPair(trans.CallId, trans.Cseq));
                                          trans.ResponseReceived(SipcResponse.SendFailed);
                                      }

                                      Continue();
                                  });
            }
        }

        /// 索引某一个请求的方法
        private SipcMethodHeader RequireMethod(string methodName)
        {
            // Delegates to the session's method collection, which is replaced on each successful
            // connect.
            return _methodCollection.RequireMethod(methodName);
        }

        /// 创建方法对
        private string MakeRequestKeyPair(int callId, string cseq)
        {
            return string.Format("I:{0} Q:{1}", callId, cseq);
        }

        /// CallId方法集合
        private SipcMethodCollection _methodCollection = SipcMethodCollection.Create();
    }
}
