namespace Elrivio.AutoUpdater.AutoUpdateHelper
{
    /// <summary>
    /// 更新服务器上的最新版本
    /// </summary>
    public class RemoteFile
    {
        /// <summary>
        /// 最新版本号
        /// </summary>
        public string LastVer { get; set; }

        /// <summary>
        /// 更新包大小（显示用）
        /// </summary>
        public string LastVerSize { get; set; }

        /// <summary>
        /// 更新包（zip）地址
        /// </summary>
        public string PackageUrl { get; set; }
    }
}
