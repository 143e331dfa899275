namespace Elrivio.Entity
{
    /// <summary>
    /// 老师（版本）
    /// </summary>
    public class TeacherInfo
    {
        /// <summary>
        /// 老师名称
        /// </summary>
        public string TeacherName { get; set; } = "";

        /// <summary>
        /// 版本标题
        /// </summary>
        public string VersionTitle { get; set; } = "";

        /// <summary>
        /// 班级ID
        /// </summary>
        public string MyClassId { get; set; } = "";

        /// <summary>
        /// 老师ID
        /// </summary>
        public string TeacherId { get; set; } = "";
    }
}
