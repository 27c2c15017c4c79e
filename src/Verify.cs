/*
 * Builds the verify request: a SipcHeader created with "A" and "Verify". Its body is the quoted
 * algorithm, the fixed type GeneralPic, the response and the child value under the key chid, e.g.
 * algorithm="x",type="GeneralPic",response="r",chid="c".
 */
using System;

namespace DallaTor
{
    /// <summary>
    /// 验证消息实体类
    /// </summary>
    public class Verify
    {
        /// <summary>
        /// 创建肯请求头
        /// </summary>
        /// <param name="algorithm">验证算法</param>
        /// <param name="response">回应密文</param>
        /// <param name="child">验证时的Picpasscode子代</param>
        /// <returns></returns>
        public static SipcHeader CreateRequestHeader(string algorithm, string response, string child)
        {
            SipcHeader header = SipcHeader.Create("A", "Verify");
            header.Body = String.Format("algorithm=\"{0}\",type=\"GeneralPic\",response=\"{1}\",chid=\"{2}\"", algorithm, response, child);

            return header;
        }
    }
}
