namespace DallaTor
{
    /// <summary>
    ///     Sipc协议方法头
    /// </summary>
    public class SipcMethodHeader
    {
        /// 数据结构初始化
        public SipcMethodHeader(string method, int methodNumber)
        {
            Method = method;
            MethodNumber = methodNumber;
        }

        /// <summary>
        ///     方法名称
        /// </summary>
        internal string Method { get; private set; }

        /// <summary>
        ///     方法次数
        /// </summary>
        internal int MethodNumber { get; private set; }

        /// <summary>
        ///     头描述
        /// </summary>
        public virtual string Header
        {
            get
            {
                // For method "R" and number 2, the request line is followed by "Q: 2 R" and CRLF.
                return string.Format("{0} fetion.com.cn {1}\r\nQ: {2} {3}\r\n",
                                     Method,
                                     BizConfig.SipcVersion,
                                     MethodNumber,
                                     Method);
            }
        }

        /// CSEQ描述标识
        public virtual string Cseq
        {
            get
            {
                // This must equal the Q value the server echoes back, because reply matching
                // compares the two texts.
                return string.Format("{0} {1}", MethodNumber, Method);
            }
        }
    }

    /// <summary>
    ///     Sipc协议方法头
    /// </summary>
    class SipcMessageMethodHeader : SipcMethodHeader
    {
        /// 会话编号
        private int _callId;

        /// 数据结构初始化
        internal SipcMessageMethodHeader(string method, int methodNumber, int callId) 
            : base(method, methodNumber)
        {
            _callId = callId;
        }

        /// 头描述
        public override string Header
        {
            get
            {
                return string.Format("{0} fetion.com.cn {1}\r\nQ: {2} {3}\r\nI: {4}\r\n",
                                     Method,
                                     BizConfig.SipcVersion,
                                     MethodNumber,
                                     Method, _callId);
            }
        }
    }
}
