/*
 * Provides message-header helpers. GetMessageHeader returns a Header built from the fixed value
 * "M". CreateRequestHeader returns a SipcHeader created with two empty strings. Header's
 * constructor stores nothing, so the value passed to it does not affect the result.
 */
namespace DallaTor.Headers
{
    /// <summary>
    /// 发送短信消息到手机或者飞信
    /// </summary>
    public static class Message
    {
        /// <summary>
        /// 获取消息的请求状态头
        /// </summary>
        /// <returns>消息请求状态头</returns>
        public static Header GetMessageHeader()
        {
            return new Header("M");
        }

        /// <summary>
        /// 创建消息请求头
        /// </summary>
        /// <returns>消息请求头</returns>
        public static SipcHeader CreateRequestHeader()
        {
            return SipcHeader.Create("", "");
        }

        /// <summary>
        /// 消息请求头
        /// </summary>
        public class Header
        {
            /// <summary>
            /// 初始化
            /// </summary>
            /// <param name="value"></param>
            internal Header(string value)
            {

            }
        }
    }
}
