namespace Elrivio.Entity
{
    /// <summary>
    /// 下载状态
    /// </summary>
    public enum EnumDownloadState
    {
        /// <summary>
        /// 未完成
        /// </summary>
        未完成 = 0,

        /// <summary>
        /// 下载完成
        /// </summary>
        下载完成 = 1
    }
}
