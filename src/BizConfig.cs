namespace DallaTor
{
    /// <summary>
    /// 配置文件权静态类
    /// </summary>
    public class BizConfig
    {
        /// <summary>
        /// 飞信协议版本
        /// </summary>
        public static readonly string SipcVersion = "SIP-C/4.0";

        /// <summary>
        /// 导航器Url
        /// </summary>
        public static readonly string NavigatorUrl = "http://nav.fetion.com.cn/nav/getsystemconfig.aspx";

        /// <summary>
        /// 导航器Ip
        /// </summary>
        public static readonly string NavigatorUriCandidateIP = "http://221.130.45.201/nav/getsystemconfig.aspx";

        /// <summary>
        /// 服服务器RSA公钥
        /// </summary>
        public static readonly string ServerPublicKey = "E864B3BDDDA492D8348A4C7A21DDD14E7CB86C860B424900E8992ADED1526487475949910509597C9B1EABEA2CEEA9D8FAB4433E1985E5607FBA360C9DA734E3D4887B890F7876810A8B255D94B09CD77226AB07F1325F4FE3B931F2C54DA9C4141BA909B5B8410E1339817D1FF0CA1D11B4174C28DFFDB50BED18877F003527010001";

        /// <summary>
        /// 服务器AesIV
        /// </summary>
        public static readonly string ServerAesIV = "00399F3D125DB5530AB5E000D6B0F45A";

        /// <summary>
        /// 客户端类型
        /// </summary>
        public static readonly string ClientType = "PC";

        /// <summary>
        /// 客户端版本
        /// </summary>
        public static readonly string ClientVerion = "4.7.0800";
    }
}
