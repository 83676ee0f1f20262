namespace One.MesGroup.Account
{
    /// <summary>
    /// 表示网络位置。
    /// </summary>
    public class WebPlace
    {
        /// <summary>
        /// 获取或设置客户端的公网 IP 地址。
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 获取或设置客户端所使用的应用程序类型信息（浏览器）的标识。
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// 获取或设置客户端会话的唯一标识。
        /// </summary>
        public string Session { get; set; }

        /// <summary>
        /// 获取或设置客户端所访问的页面的 URL 统一资源定位符。
        /// </summary>
        public string Page { get; set; }
    }
}
