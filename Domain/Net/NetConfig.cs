namespace TELNERIO.Domain.Net
{
    /// <summary>
    /// 推送平台的密钥配置，由宿主程序设置
    /// </summary>
    public class NetConfig
    {
        /// <summary>
        /// Key of the HMAC-SHA1 request sign.
        /// </summary>
        public static string appsecret;
        /// <summary>
        /// XXTEA key of the broker password in the platform's reply.
        /// </summary>
        public static string mqttDecryptAppsecret;
    }
}
