/*
 * Tests SipcConnection against a TcpListener on a loopback port that the operating system picks,
 * which plays the server. Each test connects, accepts the library's socket into _server, reads the
 * text the library writes until an expected piece appears, and writes SIP-C/4.0 text back. Start
 * turns each callback-based library call into a task, and Wait gives it ten seconds, so a missing
 * callback fails the test instead of hanging it. Dispose runs after every test and clears the
 * connection, closes the accepted socket and stops the listener. The proxy test needs a tinyproxy
 * program on the path, and the log test reads DallaTor.log from the current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DallaTor
{
    /// <summary>
    ///     SipcConnection 的测试：测试内的 TcpListener 扮演服务器，读取库发出的文本并写回 SIP-C/4.0 文本
    /// </summary>
    public class SipcConnectionTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port, and Port reads it back once the
        /// listener has started.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly SipcConnection _connection = new SipcConnection();
        /// <summary>
        /// Null until Accept runs, which is why Dispose uses ?. on it.
        /// </summary>
        private Socket _server;

        public SipcConnectionTests()
        {
            _listener.Start();
        }

        public void Dispose()
        {
            _connection.Clear();
            _server?.Dispose();
            _listener.Stop();
        }

        [Fact]
        public void Connect_ReportsTheOutcomeAndRaisesOnConnected()
        {
            // The handler is set before Connect so that the raise cannot be missed, and it must
            // pass the connection itself.
            var raised = Start<SipcConnection>(done => _connection.OnConnected = done);
            Assert.True(Connected(cb => _connection.Connect("127.0.0.1", Port, cb)));
            Assert.Same(_connection, Wait(raised));

            // FreePort's listener is already stopped, so nothing listens there and the connect is
            // refused. A new instance is used so that _connection stays connected.
            Assert.False(Connected(cb => new SipcConnection().Connect("127.0.0.1", FreePort(), cb)));
        }

        [Fact]
        public void ConnectThroughProxy_TunnelsWithTheRightPasswordOnly()
        {
            var proxyPort = FreePort();
            var config = Path.GetTempFileName();
            File.WriteAllText(config, $"Port {proxyPort}\nListen 127.0.0.1\nAllow 127.0.0.1\nBasicAuth user secret\n");
            using var proxy = Process.Start("tinyproxy", $"-d -c {config}");
            try
            {
                // Polls until the proxy accepts. That is at most 101 attempts with 100 pauses of
                // 50 ms, about 5 s. When the last attempt fails, the filter is false, so the
                // exception escapes and fails the test.
                for (var tries = 0; ; tries++)
                {
                    try
                    {
                        new TcpClient("127.0.0.1", int.Parse(proxyPort)).Dispose();
                        break;
                    }
                    catch (SocketException) when (tries < 100)
                    {
                        Thread.Sleep(50);
                    }
                }

                var proxyHost = "127.0.0.1:" + proxyPort;
                Assert.False(Connected(cb => new SipcConnection().Connect(proxyHost, "user", "wrong", "127.0.0.1", Port, cb)));
                Assert.True(Connected(cb => _connection.Connect(proxyHost, "user", "secret", "127.0.0.1", Port, cb)));
                Accept();
                // A full request and answer must pass through the tunnel.
                Assert.Equal(200, FirstExchange().Answer.StatusCode);
            }
            finally
            {
                // This runs even when an assertion fails, so the proxy process and the temporary
                // config never outlive the test.
                proxy.Kill();
                File.Delete(config);
            }
        }

        [Fact]
        public void SendPackage_WritesTheRequestAndMatchesEachAnswer()
        {
            ConnectDirect();
            var first = _connection.CreateMessage("R");
            first.AddHeader(SipcHeader.Create("F", "100"));
            first.AddBody("hé");
            var firstAnswer = Send(first);
            // Q: 1 R is the first sequence for method R and I: 1 is the first request on the
            // connection. L: 3 because "hé" is 3 UTF-8 bytes (h is 1, é is 2).
            Assert.Matches(@"^R \S+ SIP-C/4\.0\r\nQ: 1 R\r\nF: 100\r\nL: 3\r\nI: 1\r\n\r\nhé$", Read("hé"));

            // The head and its 2-byte body arrive in separate writes 50 ms apart, so the callback
            // must wait until all L bytes are in.
            Write("SIP-C/4.0 200 OK\r\nI: 1\r\nQ: 1 R\r\nL: 2\r\n\r\n");
            Thread.Sleep(50);
            Write("ok");
            var answer = Wait(firstAnswer);
            Assert.Equal((200, "200 OK", "ok", true), (answer.StatusCode, answer.Status, answer.Body, answer.IsReceivedResponse));

            var second = Send(_connection.CreateMessage("R"));
            var third = Send(_connection.CreateMessage("S"));
            var sent = Read("I: 3\r\n\r\n");
            Assert.Contains("\r\nQ: 2 R\r\nI: 2\r\n\r\n", sent);
            Assert.Contains("\r\nQ: 1 S\r\nI: 3\r\n\r\n", sent);
            Write("SIP-C/4.0 200 OK\r\nI: 3\r\nQ: 1 S\r\nL: 1\r\n\r\nsSIP-C/4.0 200 OK\r\nI: 2\r\nQ: 2 R\r\nL: 1\r\n\r\nr");
            Assert.Equal("r", Wait(second).Body);
            Assert.Equal("s", Wait(third).Body);

            Send(SipcRequest.Create());
            Assert.Equal("I: 4\r\n\r\n", Read("I: 4\r\n\r\n"));
        }

        [Fact]
        public void SendResponse_AnswersTheServersRequest()
        {
            ConnectDirect();
            var xml = new Windows.Data.Xml.Dom.XmlDocument();
            xml.LoadXml("<r>é</r>");
            // The request whose body is "xml" gets a response with header X: 1 and the XML
            // document; the other gets the default response.
            _connection.OnNotifyReceived = request =>
            {
                if (request.Body == "xml")
                {
                    var headers = SipcHeaderList.Create();
                    headers.AddHeader(SipcHeader.Create("X", "1"));
                    request.BuildResponse(headers, xml);
                }
                _connection.SendResponse(request);
            };

            Write("BN 9 SIP-C/4.0\r\nF: 9\r\nI: 7\r\nQ: 1 BN\r\n\r\nBN 9 SIP-C/4.0\r\nF: 9\r\nI: 8\r\nQ: 2 BN\r\nL: 3\r\n\r\nxml");
            Assert.Equal("SIP-C/4.0 200 OK\r\nF: 9\r\nI: 7\r\nQ: 1 BN\r\n\r\n" +
                         "SIP-C/4.0 200 OK\r\nF: 9\r\nI: 8\r\nQ: 2 BN\r\nX: 1\r\nL: 9\r\n\r\n<r>é</r>",
                         Read("</r>"));
        }

        [Fact]
        public void AuthenticationHeaders_AreSentAndParsed()
        {
            ConnectDirect();
            var request = _connection.CreateMessage("R");
            request.AddHeader(WWWAuthenticate.CreateRequestHeader("SHA1-sess-v4", "r1"));
            request.AddHeader(Verify.CreateRequestHeader("x", "v1", "c1"));
            var answer = Send(request);
            Assert.Contains("\r\nA: Digest algorithm=\"SHA1-sess-v4\",response=\"r1\"\r\n" +
                            "A: Verify algorithm=\"x\",type=\"GeneralPic\",response=\"v1\",chid=\"c1\"\r\n",
                            Read("\r\n\r\n"));

            // A 401 answer whose W header GetWWWAuthenticate must split into its five fields.
            Write("SIP-C/4.0 401 Unauthorized\r\nI: 1\r\nQ: 1 R\r\n" +
                  "W: Digest algorithm=\"SHA1-sess-v4\",nonce=\"N1\",key=\"K1\",signature=\"S1\",type=\"T1\"\r\n\r\n");
            var www = Wait(answer).GetWWWAuthenticate();
            Assert.Equal(("SHA1-sess-v4", "N1", "K1", "S1", "T1"), (www.Algorithm, www.Nonce, www.Key, www.Signature, www.Type));
        }

        [Fact]
        public void NullConnection_NeitherConnectsNorCreatesMessages()
        {
            Assert.False(Connected(cb => SipcConnection.Null.Connect("127.0.0.1", Port, cb)));
            Assert.Null(SipcConnection.Null.CreateMessage("R"));
        }

        [Fact]
        public void ServerRequests_ReachTheirOwnHandler()
        {
            ConnectDirect();
            var message = Start<SipcResponse>(done => _connection.OnMessageReceived = done);
            var notify = Start<SipcResponse>(done => _connection.OnNotifyReceived = done);
            // Two requests in one write: M must go to OnMessageReceived and BN to
            // OnNotifyReceived.
            Write("M 9 SIP-C/4.0\r\nF: 9\r\nI: 5\r\nQ: 1 M\r\nL: 5\r\n\r\nhello" +
                  "BN 9 SIP-C/4.0\r\nF: 9\r\nI: 6\r\nQ: 1 BN\r\nL: 4\r\n\r\nnote");
            Assert.Equal("hello", Wait(message).Body);
            Assert.Equal("note", Wait(notify).Body);
        }

        [Fact]
        public void Disconnect_AnswersTheWaitingRequestAndAllowsAReconnect()
        {
            ConnectDirect();
            var disconnected = Start<SipcConnection>(done => _connection.OnDisconnected = done);
            var answer = Send(_connection.CreateMessage("R"));
            Read("\r\n\r\n");
            // Closing the server side while a request waits for its answer must fail that request
            // and raise OnDisconnected.
            _server.Close();
            Assert.True(Wait(answer).IsSendFail);
            Wait(disconnected);

            // Reconnecting the same instance: FirstExchange expects I: 1 again, so the counters
            // restart.
            ConnectDirect();
            Assert.Equal(200, FirstExchange().Answer.StatusCode);
        }

        [Fact]
        public void SendPackage_WithoutAConnection_CallsBackASendFailure()
        {
            Assert.True(Wait(Send(_connection.CreateMessage("R"))).IsSendFail);
            // Even the Null connection with a null request must still call back with a failure.
            Assert.True(Wait(Start<SipcResponse>(done => SipcConnection.Null.SendPackage(null, done))).IsSendFail);
        }

        [Fact]
        public void Log_HoldsTheRequestAndTheAnswersHeader()
        {
            ConnectDirect();
            // A unique method, because the log file stays in the current directory across runs and
            // only this run's lines should match.
            var method = "T" + Guid.NewGuid().ToString("N");
            var request = FirstExchange(method).Request;
            var log = File.ReadAllText("DallaTor.log");
            Assert.Contains(request, log);
            Assert.Contains("SIP-C/4.0 200 OK\r\nI: 1\r\nQ: 1 " + method + "\r\n", log);
        }

        [Fact]
        public void ExpandMethod_SearchesStreamsAndRaisesSafely()
        {
            var stream = new MemoryStream(Encoding.ASCII.GetBytes("abcabc"));
            var key = Encoding.ASCII.GetBytes("bc");
            // For "abcabc" and key "bc": searching from 0 finds 1, from 2 finds 4, and from 5
            // finds -1 because only one byte remains.
            Assert.Equal(1, stream.Search(0, key));
            Assert.Equal(4, stream.Search(2, key));
            Assert.Equal(-1, stream.Search(5, key));

            var calls = 0;
            Action<string> handler = value => calls++;
            ((Action<string>)null).RaiseSafeEvent("x");
            handler.RaiseSafeEvent(null);
            handler.RaiseSafeEvent("x");
            // The null handler must not throw and a null argument must not reach the handler, so
            // only the last call counts.
            Assert.Equal(1, calls);
        }

        /// <summary>
        /// A string, because Connect takes the port as text.
        /// </summary>
        private string Port => ((IPEndPoint)_listener.LocalEndpoint).Port.ToString();

        private static string FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return port;
        }

        /// 直接连接到测试服务器并接受该连接
        private void ConnectDirect()
        {
            Assert.True(Connected(cb => _connection.Connect("127.0.0.1", Port, cb)));
            Accept();
        }

        private void Accept()
        {
            _server = _listener.AcceptSocket();
            // A Read waiting for bytes the library never sends then throws after 10 s instead of
            // hanging.
            _server.ReceiveTimeout = 10000;
        }

        /// 新连接上的第一个请求及其回答
        private (string Request, SipcResponse Answer) FirstExchange(string method = "R")
        {
            // Needs a fresh connection, since it expects I: 1 and Q: 1.
            var answer = Send(_connection.CreateMessage(method));
            var request = Read("I: 1\r\n\r\n");
            Write("SIP-C/4.0 200 OK\r\nI: 1\r\nQ: 1 " + method + "\r\n\r\n");
            return (request, Wait(answer));
        }

        /// 读到 text 出现为止，返回这次读到的文本
        private string Read(string text)
        {
            var received = new MemoryStream();
            var chunk = new byte[4096];
            // The whole buffer is decoded again each round, so a character split between two
            // chunks only matters until the rest arrives. The result can hold more than text.
            while (Encoding.UTF8.GetString(received.ToArray()).Contains(text) == false)
            {
                var read = _server.Receive(chunk);
                // Zero bytes means the library closed its side.
                Assert.True(read > 0, "the library closed the connection");
                received.Write(chunk, 0, read);
            }
            return Encoding.UTF8.GetString(received.ToArray());
        }

        private void Write(string text)
        {
            _server.Send(Encoding.UTF8.GetBytes(text));
        }

        private Task<SipcResponse> Send(SipcRequest request)
        {
            return Start<SipcResponse>(done => _connection.SendPackage(request, done));
        }

        private static bool Connected(Action<Action<ISipcConnection, bool>> connect)
        {
            return Wait(Start<bool>(done => connect((connection, isSucceed) => done(isSucceed))));
        }

        /// 开始一个以回调结束的操作，返回回调的第一个值；操作在没有同步上下文时开始，
        /// 这样 xUnit 不会等待库中仍在进行的接收循环
        private static Task<T> Start<T>(Action<Action<T>> start)
        {
            // TrySetResult keeps the first value and ignores any later callbacks. Continuations
            // run asynchronously so they never run on the library's thread inside its callback.
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            start(value => result.TrySetResult(value));
            // The caller's context is restored at once, so only the library's start runs without
            // it.
            SynchronizationContext.SetSynchronizationContext(context);
            return result.Task;
        }

        private static T Wait<T>(Task<T> task)
        {
            Assert.True(task.Wait(TimeSpan.FromSeconds(10)), "no callback in time");
            return task.Result;
        }
    }
}
