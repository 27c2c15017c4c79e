/*
 * Represents a message received from the server, or a synthetic result for a request that failed
 * to send or timed out. The constructor splits the header text into lines, parses each one into a
 * SipcHeader and groups them by name. Typed accessors then read the call ID, CSeq, status and
 * method from those groups. For server-initiated messages, BuildResponse and ResponseToServer
 * produce the 200 OK reply text that SipcConnection.SendResponse writes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Windows.Data.Xml.Dom;

namespace DallaTor
{
    /// <summary>
    /// 请求相应
    /// </summary>
    public class SipcResponse
    {
        /// 构造
        public SipcResponse(string header)
        {
            DisplayHeader = header;
            IsReceivedResponse = true;

            // RemoveEmptyEntries skips blank lines, including the one that ends the header block;
            // repeated header names end up in one list.
            var headers = header.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var head in headers)
            {
                var h = SipcHeader.TryParse(head);
                if (Headers.ContainsKey(h.HeaderName) == false)
                {
                    Headers.Add(h.HeaderName, SipcHeaderList.Create());
                }

                Headers[h.HeaderName].AddHeader(h);
            }
        }
        
        /// <summary>
        ///     消息头文本
        /// </summary>
        public string DisplayHeader { get; private set; }

        /// <summary>
        /// 域
        /// </summary>
        public string Body { get; internal set; }

        /// <summary>
        /// 返回头
        /// </summary>
        public SipcHeaderList Header(string headerName)
        {
            // An unknown name returns the shared SipcHeaderList.Null instead of null, so chained
            // access such as Header("L").PrimaryHeader.IntValue stays valid.
            if (Headers.ContainsKey(headerName))
            {
                return Headers[headerName];
            }

            return SipcHeaderList.Null;
        }

        /// CallId
        internal int CallId
        {
            get
            {
                if (Headers.ContainsKey("I"))
                {
                    return Headers["I"].PrimaryHeader.IntValue;
                }

                return 0;
            }
        }

        /// cseq
        internal string Cseq
        {
            get
            {
                if (Headers.ContainsKey("Q"))
                {
                    return Headers["Q"].PrimaryHeader.Value;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// 状态行
        /// </summary>
        public string Status
        {
            get
            {
                // SipcHeader.TryParse stores the status line under the version string, so this
                // returns text such as "200 OK".
                if (Headers.ContainsKey(BizConfig.SipcVersion))
                {
                    return Headers[BizConfig.SipcVersion].PrimaryHeader.Value;
                }

                return string.Empty;
            }
        }

        /// <summary>
        ///     状态码
        /// </summary>
        public int StatusCode
        {
            get
            {
                var status = Status;
                if (string.IsNullOrEmpty(status))
                {
                    return 0;
                }

                // The first space-separated token is parsed: "200 OK" gives 200, and a non-numeric
                // token leaves 0.
                var pair = status.Split(' ');
                if (pair.Length < 1)
                {
                    return 0;
                }

                var statusCode = 0;
                Int32.TryParse(pair[0], out statusCode);
                return statusCode;
            }
        }

        /// <summary>
        /// 方法
        /// </summary>
        public string Method
        {
            get
            {
                // The method is the raw text before the first space, such as "M" or the version
                // string. Header text without a space makes IndexOf return -1, and Substring then
                // throws.
                var pos = DisplayHeader.IndexOf(' ');
                return DisplayHeader.Substring(0, pos);
            }
        }

        /// <summary>
        /// 空构造
        /// </summary>
        private SipcResponse() { }

        /// <summary>
        /// 发送服务端的响应头
        /// </summary>
        public void BuildResponse(SipcHeader header, string body)
        {
            var headers = SipcHeaderList.Create();
            headers.AddHeader(header);

            BuildResponse(headers, body);
        }

        /// <summary>
        /// 发送服务端的响应头
        /// </summary>
        public void BuildResponse(SipcHeaderList headers, XmlDocument body)
        {
            BuildResponse(headers, body.GetXml());
        }

        /// <summary>
        /// 发送服务端的响应头
        /// </summary>
        public void BuildResponse(SipcHeaderList headers, string body)
        {
            StringBuilder buffer = new StringBuilder();
            
            buffer.Append(string.Format("{0} {1}\r\n", BizConfig.SipcVersion, "200 OK"));
            buffer.Append(Header("F").PrimaryHeader);
            buffer.Append(Header("I").PrimaryHeader);
            buffer.Append(Header("Q").PrimaryHeader);
            buffer.Append(headers);

            if (string.IsNullOrEmpty(body) == false)
            {
                // As in requests, L counts UTF-8 bytes and is left out for an empty body.
                buffer.Append(string.Format("L: {0}\r\n", Encoding.UTF8.GetByteCount(body)));
            }

            buffer.Append("\r\n");

            if (string.IsNullOrEmpty(body) == false)
            {
                buffer.Append(body);
            }

            // The text is cached; ResponseToServer returns it until another BuildResponse call
            // replaces it.
            _response = buffer.ToString();
        }

        /// <summary>
        /// 发送服务端的响应
        /// </summary>
        public string ResponseToServer()
        {
            if (string.IsNullOrEmpty(_response))
            {
                BuildResponse(SipcHeaderList.Null, string.Empty);
            }

            return _response;
        }

        /// <summary>
        /// 发送失败的响应
        /// </summary>
        internal static SipcResponse SendFailed
        {
            get
            {
                // Each access creates a new object with no headers and no header text;
                // IsReceivedResponse stays false, and IsSendFail marks it.
                return new SipcResponse()
                {
                    IsSendFail = true
                };
            }
        }

        /// <summary>
        /// 超时的响应
        /// </summary>
        internal static SipcResponse Timeout
        {
            get
            {
                return new SipcResponse()
                {
                    IsTimeout = true
                };
            }
        }

        /// <summary>
        /// Set only on objects produced by SendFailed.
        /// </summary>
        public bool IsSendFail;
        
        public bool IsTimeout;
        
        /// <summary>
        /// True only for objects parsed from received header text.
        /// </summary>
        public bool IsReceivedResponse;

        /// 头列表
        private Dictionary<string, SipcHeaderList> Headers = new Dictionary<string, SipcHeaderList>();

        /// 响应文本
        private string _response;
    }
}
