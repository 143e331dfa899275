namespace Elrivio.Entity
{
    /// <summary>
    /// 组合班的子班级（表 ScomtentClassInfo，键 ParentMyClassId + UserId）
    /// </summary>
    public class ScomtentClassInfo
    {
        /// <summary>
        /// 班级ID
        /// </summary>
        public string MyClassId { get; set; } = "";

        /// <summary>
        /// 班级名称
        /// </summary>
        public string MyClassName { get; set; } = "";

        /// <summary>
        /// 老师名称
        /// </summary>
        public string TeacherName { get; set; } = "";

        /// <summary>
        /// 新班级ID
        /// </summary>
        public string NewMyClassId { get; set; } = "";

        /// <summary>
        /// 所属组合班ID
        /// </summary>
        public string ParentMyClassId { get; set; } = "";

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; } = "";
    }
}
