using DallaTor;
using Windows.Web.Http;

namespace DallaTor
{
    /// <summary>
    /// 创建HttpRequest实例
    /// </summary>
    public class HttpRequestFactory
    {
    }
}
