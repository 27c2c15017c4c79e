/*
 * Wraps a message the server sent first and keeps its SipcResponse; there is no outgoing request,
 * so BuildRequest ignores the call ID and yields an empty string.
 */
using System;

namespace DallaTor
{
    /// <summary>
    /// Sipc协议事务-被动事务请求
    /// </summary>
    internal sealed class PassiveSipcTransaction : SipcTransaction
    {
        /// 构造函数
        internal PassiveSipcTransaction(SipcResponse response)
            : base(TransType.Passive)
        {
            Response = response;
        }

        /// 构造请求
        internal override String BuildRequest(int callId)
        {
            return string.Empty;
        }
    }
}
