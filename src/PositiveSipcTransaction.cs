/*
 * Represents a request this client sends. BuildRequest turns the wrapped SipcRequest into wire
 * text and records the call ID and CSeq, which SipcConnection combines into the key for matching
 * the server's reply. ResponseReceived stores that reply, or SipcResponse.SendFailed, and passes
 * it to OnResponseReceived.
 */
using System;
using System.Text;

namespace DallaTor
{
    /// <summary>
    /// Sipc协议事务-主动事务请求
    /// </summary>
    internal sealed class PositiveSipcTransaction : SipcTransaction
    {
        /// 构造函数
        internal PositiveSipcTransaction(SipcRequest request)
            : base(TransType.Positive)
        {
            Request = request;
        }

        /// 协议返回
        internal void ResponseReceived(SipcResponse response)
        {
            Response = response;
            OnResponseReceived.RaiseSafeEvent(Response);
        }

        /// 构造请求
        internal override string BuildRequest(int callId)
        {
            // Both values must be set before SipcConnection builds its lookup key from them; a
            // request without a method header gets a null Cseq.
            CallId = callId;
            Cseq = Request.Method?.Cseq;

            var headerBuilder = new StringBuilder();
            if (Request.Method != null)
            {
                headerBuilder.Append(Request.Method.Header);
            }

            foreach (var header in Request.Headers)
            {
                foreach (var h in header.Value)
                {
                    headerBuilder.Append(h.ToString());
                }
            }

            // L carries the UTF-8 byte count, not the character count: the body "中a" gives 4. The
            // header is left out when the body is empty.
            int bodyLength = Encoding.UTF8.GetByteCount(Request.Body);
            if (bodyLength > 0)
            {
                headerBuilder.Append(string.Format("L: {0}\r\n", bodyLength));
            }

            headerBuilder.Append(string.Format("I: {0}\r\n", callId));
            headerBuilder.Append("\r\n");
            {
                headerBuilder.Append(Request.Body);
            }

            return headerBuilder.ToString();
        }

        /// <summary>
        /// 本次请求分配的唯一CallId
        /// </summary>
        internal int CallId { get; private set; }

        /// <summary>
        /// 本次请求分配的唯一编号，基本格式为 CSeq, CSeq 的取值格式为【编号 请求方法名】
        /// </summary>
        internal string Cseq { get; private set; }

        /// <summary>
        /// 主动请求响应通知
        /// </summary>
        internal Action<SipcResponse> OnResponseReceived;
    }
}
