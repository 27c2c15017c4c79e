/*
 * Reads and builds authentication headers. GetWWWAuthenticate takes the primary value of the
 * response's "W" header and parses it into a Header. CreateRequestHeader builds the reply as a
 * SipcHeader created with "A" and "Digest" whose body holds the quoted algorithm and response.
 * Parsing skips the leading word, splits the rest on commas and each pair on '='.
 */
using System;
using System.Collections.Generic;

namespace DallaTor
{
    /// <summary>
    /// WWWAuthenticate扩展
    /// </summary>
    public static class WWWAuthenticate
    {
        /// <summary>
        /// 从Reponse中获取WWWAuthenticate类信息
        /// </summary>
        /// <param name="response">序列化对应实例</param>
        /// <returns></returns>
        public static Header GetWWWAuthenticate(this SipcResponse response)
        {
            return new Header(response.Header("W").PrimaryHeader.Value);
        }

        /// <summary>
        /// 创建一个WWWAuthenticate消息
        /// </summary>
        /// <param name="algorithm">算法</param>
        /// <param name="response">response</param>
        /// <returns>WW WAuthenticate消息</returns>
        public static SipcHeader CreateRequestHeader(string algorithm, string response)
        {
            SipcHeader header = SipcHeader.Create("A", "Digest");
            // Example: algorithm "a" and response "r" give the body algorithm="a",response="r".
            header.Body = String.Format("algorithm=\"{0}\",response=\"{1}\"", algorithm, response);

            return header;
        }

        /// <summary>
        /// WWW－Authenticate
        /// </summary>
        public class Header
        {
            /// <summary>
            /// 密钥
            /// </summary>
            public string Key { get; private set; }

            /// <summary>
            /// Nonce
            /// </summary>
            public string Nonce { get; private set; }

            /// <summary>
            /// Signature
            /// </summary>
            public string Signature { get; private set; }

            /// <summary>
            /// 类型
            /// </summary>
            public string Type { get; private set; }

            /// <summary>
            /// 算法
            /// </summary>
            public string Algorithm { get; private set; }

            /// <summary>
            /// 初始化
            /// </summary>
            /// <param name="value">值</param>
            internal Header(string value)
            {
                string temp = value.Trim();
                int index = temp.IndexOf(' ');

                // A value without a space leaves every property null.
                if (index == -1)
                {
                    return;
                }

                // Remove keeps the space found at index, so the remainder starts with a space; the
                // Trim on each key below removes it.
                temp = temp.Remove(0, index);

                // Example: Digest algorithm="SHA1",nonce="N" gives the pairs ' algorithm="SHA1"'
                // and 'nonce="N"'.
                string[] kvs = temp.Split(',');

                foreach (var kv in kvs)
                {
                    var item = kv.Split('=');
                    var key = item[0].Trim();
                    // Drops the first and last characters, the surrounding quotes: "N" becomes N.
                    var val = item[1].Substring(1, item[1].Length - 2);

                    // Unknown keys are ignored, and a repeated key keeps its last value.
                    if (key == "algorithm")
                    {
                        this.Algorithm = val;
                    }
                    else if (key == "nonce")
                    {
                        this.Nonce = val;
                    }
                    else if (key == "key")
                    {
                        this.Key = val;
                    }
                    else if (key == "signature")
                    {
                        this.Signature = val;
                    }
                    else if (key == "type")
                    {
                        this.Type = val;
                    }
                }
            }
        }
    }
}
