namespace Elrivio.Entity
{
    /// <summary>
    /// 节（表 ClassDetail）
    /// </summary>
    public class ClassDetail
    {
        /// <summary>
        /// 节标识
        /// </summary>
        public string ClassDetailId { get; set; } = "";

        /// <summary>
        /// 课节ID
        /// </summary>
        public string dCourseId { get; set; } = "";

        /// <summary>
        /// 节名称
        /// </summary>
        public string name { get; set; } = "";

        /// <summary>
        /// 视频标识
        /// </summary>
        public string outerVideoId { get; set; } = "";

        /// <summary>
        /// 班级ID
        /// </summary>
        public string myClassId { get; set; } = "";

        /// <summary>
        /// 老师ID
        /// </summary>
        public string teacherId { get; set; } = "";

        /// <summary>
        /// 章标识
        /// </summary>
        public string ChapterID { get; set; } = "";

        /// <summary>
        /// 排序（数字文本）
        /// </summary>
        public string orders { get; set; } = "";

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; } = "";
    }
}
