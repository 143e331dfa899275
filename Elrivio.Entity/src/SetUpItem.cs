namespace Elrivio.Entity
{
    /// <summary>
    /// 用户设置（表 SetUpItem，每个用户一行）
    /// </summary>
    public class SetUpItem
    {
        /// <summary>
        /// 下载目录
        /// </summary>
        public string VideoPath { get; set; } = "";

        /// <summary>
        /// 清晰度：超清、高清、标清
        /// </summary>
        public string Definition { get; set; } = "";

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; } = "";

        /// <summary>
        /// 是否自动下载
        /// </summary>
        public bool IsAutoDownLoad { get; set; }
    }
}
