/*
 * Provides Invite helpers. GetInvite ignores the response and returns a Header built from an empty
 * string. CreateRequestHeader returns a SipcHeader created with two empty strings. Header keeps
 * nothing from its constructor argument.
 */
namespace DallaTor
{
    /// <summary>
    /// Invite处理
    /// </summary>
    public static class Invite
    {
        /// <summary>
        /// 根据回复获取Invite请求头
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static Header GetInvite(this SipcResponse response)
        {
            return new Header(string.Empty);
        }

        /// <summary>
        /// 创建Invite请求头
        /// </summary>
        /// <returns>请求头</returns>
        public static SipcHeader CreateRequestHeader()
        {
            return SipcHeader.Create(string.Empty, string.Empty);
        }

        /// <summary>
        /// Invite请求头
        /// </summary>
        public class Header
        {

            internal Header(string value)
            {

            }
        }
    }

}
