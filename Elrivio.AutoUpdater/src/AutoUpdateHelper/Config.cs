using System.IO;
using System.Xml.Serialization;

namespace Elrivio.AutoUpdater.AutoUpdateHelper
{
    /// <summary>
    /// 自动更新配置（AutoUpdater.config）
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 已安装的版本
        /// </summary>
        public string Lastver { get; set; }

        /// <summary>
        /// 更新服务器地址（以 / 结尾）
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Config LoadConfig(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return (Config)new XmlSerializer(typeof(Config)).Deserialize(reader);
            }
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        /// <param name="path"></param>
        public void SaveConfig(string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(Config)).Serialize(writer, this);
            }
        }
    }
}
