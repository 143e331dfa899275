namespace Elrivio.VideoDownLoad
{
    /// <summary>
    /// 下载队列中的一个视频
    /// </summary>
    public class DownLoadFile
    {
        /// <summary>
        /// 课程标识id
        /// </summary>
        public string ClassDetailId { get; set; }

        /// <summary>
        /// 加入队列时的登录用户id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 视频名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 视频标识（outerVideoId）
        /// </summary>
        public string VideoID { get; set; }

        /// <summary>
        /// 清晰度（码率 1/2/3），SDK 换成实际码率后随之更新
        /// </summary>
        public int BitRate { get; set; }

        /// <summary>
        /// 视频文件全路径（下载根目录）
        /// </summary>
        public string VideoFilePath { get; set; }

        /// <summary>
        /// 已要求暂停并移出队列
        /// </summary>
        internal bool IsPause { get; set; }

        /// <summary>
        /// 已要求删除
        /// </summary>
        internal bool IsDelete { get; set; }

        /// <summary>
        /// 删除时传入的清晰度
        /// </summary>
        internal int DeleteBitRate { get; set; }
    }
}
