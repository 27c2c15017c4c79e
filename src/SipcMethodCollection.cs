/*
 * Hands out the sequence numbers for one SIPC session: a running call ID, a separate CSeq counter
 * for each method name, and per-peer dialog counters. SipcConnection creates a fresh collection on
 * each successful connect, so all numbering restarts there.
 */
using System.Collections.Generic;

namespace DallaTor
{
    /// <summary>
    /// 方法集合
    /// </summary>
    public class SipcMethodCollection
    {
        /// <summary>
        /// 对象初级化
        /// </summary>
        private SipcMethodCollection() { }

        /// <summary>
        /// 创建新的对象
        /// </summary>
        public static SipcMethodCollection Create()
        {
            return new SipcMethodCollection();
        }

        /// <summary>
        /// 请求方法
        /// </summary>
        internal SipcMethodHeader RequireMethod(string methodName)
        {
            if (_methodCollection.ContainsKey(methodName) == false)
            {
                // A name's first use starts at 0, so the first header returned for it carries 1.
                _methodCollection.Add(methodName, 0);
            }

            // The counter is incremented in place, so requesting "R" three times yields 1, 2 and
            // 3.
            return new SipcMethodHeader(methodName, (_methodCollection[methodName] += 1));
        }

        /// <summary>
        /// 请求会话方法
        /// </summary>
        internal SipcMethodHeader RequireDialogMethod(string peerSid)
        {
            // A peer's dialog is created once and keeps the call ID current at that moment; later
            // calls for the same peer reuse it.
            if (_dialogMethodCollection.ContainsKey(peerSid) == false)
            {
                _dialogMethodCollection.Add(peerSid, new Dialog(_callId));
            }

            // Each read of MethodIndex advances the dialog counter, so every call returns the next
            // number for that peer under method name "I".
            return new SipcMethodHeader("I", _dialogMethodCollection[peerSid].MethodIndex);
        }

        /// <summary>
        /// 创建新的callId
        /// </summary>
        public int RequireNewCallId()
        {
            // This is a pre-increment: the first call returns 1, so 0 is never handed out as a
            // call ID.
            return (_callId += 1);
        }

        /// <summary>
        /// 会话
        /// </summary>
        class Dialog
        {
            /// 变量
            private int methodIndex;

            /// <summary>
            /// 会话编号
            /// </summary>
            internal int CallId { get; set; }

            /// <summary>
            /// 方法编号
            /// </summary>
            internal int MethodIndex
            {
                get
                {
                    // Reading this property has a side effect: successive reads return 1, 2, 3.
                    return (methodIndex += 1);
                }
            }

            /// <summary>
            /// 初级化
            /// </summary>
            internal Dialog(int callId)
            {
                CallId = callId;
            }
        }

        /// <summary>
        /// 当前CallId
        /// </summary>
        private int _callId = 0;

        /// <summary>
        /// 已经创建的方法集合
        /// </summary>
        private readonly Dictionary<string, int> _methodCollection = new Dictionary<string, int>();

        /// <summary>
        /// 已经创建的会话集合
        /// </summary>
        private readonly Dictionary<string, Dialog> _dialogMethodCollection = new Dictionary<string, Dialog>();
    }
}
