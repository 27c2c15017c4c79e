/*
 * Groups every header that shares one name, in arrival order, so a message's repeated headers stay
 * together under a single dictionary key. PrimaryHeader returns the first entry, and ToString
 * joins each header's own line text.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace DallaTor
{
    /// <summary>
    /// Sipc协议头列表
    /// </summary>
    public class SipcHeaderList : IEnumerable<SipcHeader>
    {
        /// <summary>
        /// 头列表
        /// </summary>
        private readonly List<SipcHeader> _innerHeaders = new List<SipcHeader>();

        /// SipcHeaderList
        private SipcHeaderList() { }
        
        /// 添加头
        public void AddHeader(SipcHeader header)
        {
            _innerHeaders.Add(header);
        }

        /// 生成Header列表
        public static SipcHeaderList Create()
        {
            return new SipcHeaderList();
        }

        /// <summary>
        ///     空对象
        /// </summary>
        public static readonly SipcHeaderList Null = new SipcHeaderList();

        /// <summary>
        ///     首头值
        /// </summary>
        public SipcHeader PrimaryHeader
        {
            get
            {
                // An empty list, including SipcHeaderList.Null, yields SipcHeader.Null, so callers
                // can read Value or IntValue without null checks.
                if (_innerHeaders.Count > 0)
                {
                    return _innerHeaders[0];
                }
                return SipcHeader.Null;
            }
        }

        /// <summary>
        ///     头列表
        /// </summary>
        public List<SipcHeader> Headers
        {
            get
            {
                // This returns the live list, so changes made through it alter this object,
                // including the shared Null instance.
                return _innerHeaders;
            }
        }

        /// IEnumerable.GetEnumerator
        public IEnumerator<SipcHeader> GetEnumerator()
        {
            return _innerHeaders.GetEnumerator();
        }

        /// IEnumerable.GetEnumerator
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _innerHeaders.GetEnumerator();
        }

        /// 转换header为字符串
        public override string ToString()
        {
            var stringBuf = new StringBuilder();
            foreach (var header in _innerHeaders)
            {
                // Each header already ends with CRLF, so the result can be spliced directly into a
                // message; an empty list gives an empty string.
                stringBuf.Append(header);
            }

            return stringBuf.ToString();
        }
    }
}
