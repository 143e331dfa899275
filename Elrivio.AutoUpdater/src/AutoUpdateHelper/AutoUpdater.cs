/*
 * Fetches the newest release description from the update server. Each call reads the server
 * address from the XML config beside the executable, downloads JSON from the fixed path
 * update/latest and maps it onto RemoteFile. A missing config, a network error, bad JSON or an
 * empty version all end in null, so callers cannot tell a failure from "no release".
 */
using log4net;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Elrivio.AutoUpdater.AutoUpdateHelper
{
    /// <summary>
    /// 自动更新：向更新服务器（AutoUpdater.config 的 ServerUrl）获取最新版本
    /// </summary>
    public class AutoUpdater : IAutoUpdater
    {
        private ILog logger = LogManager.GetLogger(typeof(AutoUpdater));

        /// <summary>
        /// 配置文件：程序目录下的 AutoUpdater.config
        /// </summary>
        internal static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoUpdater.config");

        public AutoUpdater()
        {
        }

        /// <summary>
        /// 获取最新版本（GET {ServerUrl}update/latest），失败或没有版本信息返回 null
        /// </summary>
        /// <returns></returns>
        public RemoteFile GetLatestEdition()
        {
            try
            {
                // The config is read from disk on every call, so an edited ServerUrl takes effect
                // without a restart.
                Config config = Config.LoadConfig(ConfigPath);
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    // This is plain concatenation: ServerUrl must end with a slash, or its last
                    // path segment and "update" run together.
                    string json = client.DownloadString(config.ServerUrl + "update/latest");
                    RemoteFile remote = new JavaScriptSerializer().Deserialize<RemoteFile>(json);
                    if (remote == null || string.IsNullOrEmpty(remote.LastVer))
                    {
                        return null;
                    }
                    return remote;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }
    }
}
