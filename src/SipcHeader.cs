/*
 * Holds one SIPC header line, made up of a name, a value and an optional extra field. TryParse
 * builds it from a received line, and ToString writes it back as "NAME: value" plus CRLF. Names
 * are upper-cased on creation, and the numeric accessors fall back to -1.
 */
using System;

namespace DallaTor
{
    /// <summary>
    /// Sipc协议头
    /// </summary>
    public class SipcHeader
    {
        /// SipcHeader
        private SipcHeader() { }

        /// 构造
        public static SipcHeader Create(string headerName, string value = "")
        {
            // Names are stored upper-case, so lookups by "l" and "L" share one key.
            return new SipcHeader()
            {
                HeaderName = headerName.ToUpper(),
                Value = value
            };
        }

        /// <summary>
        /// 域
        /// </summary>
        public string Body { get; internal set; }

        /// <summary>
        /// 首部名称
        /// </summary>
        public string HeaderName { get; private set; }

        /// <summary>
        /// 首部值
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        ///     获取整数值
        /// </summary>
        public Int64 LongValue
        {
            get
            {
                var i = -1L;
                // TryParse fails on null, empty or non-numeric text such as "12a", giving -1;
                // SipcHeader.Null has a null Value and so always reads -1.
                i = Int64.TryParse(Value, out i) ? i : -1L;
                
                return i;
            }
        }

        /// <summary>
        ///     获取整数值
        /// </summary>
        public int IntValue
        {
            get
            {
                var i = -1;
                i = Int32.TryParse(Value, out i) ? i : -1;

                return i;
            }
        }

        /// <summary>
        ///     空对象
        /// </summary>
        public static readonly SipcHeader Null = new SipcHeader();
        
        /// 转换为字符串
        public  override string ToString()
        {
            // A set Body is appended after the value: name "F", value "x" and body "y" become "F:
            // x y" plus CRLF.
            if (string.IsNullOrEmpty(Body) == false)
            {
                return string.Format("{0}: {1} {2}\r\n", HeaderName, Value, Body);
            }

            if (string.IsNullOrEmpty(Value))
            {
                return string.Format("{0}: \r\n", HeaderName);
            }

            return string.Format("{0}: {1}\r\n", HeaderName, Value);
        }

        /// 解析
        internal static SipcHeader TryParse(string header)
        {
            /// 特殊处理
            if (header.Contains(BizConfig.SipcVersion))
            {
                /// 头部继续切割
                var beginIndex = header.IndexOf(BizConfig.SipcVersion);
                // A line that contains the SIPC version is stored under the version string and
                // keeps the trimmed text after it, so a status line "<version> 200 OK" gets the
                // value "200 OK".
                var splitPos = beginIndex + BizConfig.SipcVersion.Length;

                return SipcHeader.Create(BizConfig.SipcVersion,
                                         header.Substring(splitPos, header.Length - splitPos).Trim());
            }

            // The split happens only at the first ": ", so a value containing ": " stays whole. A
            // line without ": " becomes a header with an empty value.
            var pair = header.Split(new[] { ": " }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (pair.Length == 2)
            {
                return SipcHeader.Create(pair[0].Trim(), pair[1].Trim());
            }

            return SipcHeader.Create(pair[0].Trim(), "");
        }
    }
}
