using System;

namespace DallaTor
{
    /// <summary>
    /// Sipc协议事务
    /// </summary>
    internal abstract class SipcTransaction
    {
        /// <summary>
        /// 事务类型
        /// </summary>
        public enum TransType
        {
            /// <summary>
            /// 被动请求
            /// </summary>
            Passive,

            /// <summary>
            /// 主动请求
            /// </summary>
            Positive
        }

        /// <summary>
        /// 构造请求
        /// </summary>
        internal abstract string BuildRequest(int callId);

        /// 构造函数
        internal SipcTransaction(TransType type)
        {
            Type = type;
        }

        /// 类型
        internal TransType Type { get; private set; }

        /// 请求
        internal SipcRequest Request { get; set; }

        /// 回应
        internal SipcResponse Response { get; set; }
    }
}
