namespace Elrivio.AutoUpdater.AutoUpdateHelper
{
    /// <summary>
    /// 自动更新
    /// </summary>
    public interface IAutoUpdater
    {
        /// <summary>
        /// 向更新服务器获取最新版本，服务器没有版本信息时返回 null
        /// </summary>
        /// <returns></returns>
        RemoteFile GetLatestEdition();
    }
}
