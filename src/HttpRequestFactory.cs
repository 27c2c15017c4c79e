using DallaTor;

namespace DallaTor
{
    /// <summary>
    /// 创建HttpRequest实例
    /// </summary>
    public class HttpRequestFactory
    {
    }
}
