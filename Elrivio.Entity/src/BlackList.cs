namespace Elrivio.Entity
{
    /// <summary>
    /// 违规进程黑名单（表 BlackList）
    /// </summary>
    public class BlackList
    {
        /// <summary>
        /// 黑名单ID（服务器）
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 进程名（不含 .exe）
        /// </summary>
        public string ProcessName { get; set; } = "";
    }
}
