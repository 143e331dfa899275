namespace Elrivio.Entity
{
    /// <summary>
    /// 班级（表 ClassInfo，键 MyClassId + UserId）
    /// </summary>
    public class ClassInfo
    {
        /// <summary>
        /// 班级ID
        /// </summary>
        public string MyClassId { get; set; } = "";

        /// <summary>
        /// 协议状态：0 未签，1 已签无协议，大于1 已签有协议
        /// </summary>
        public string XieyiId { get; set; } = "";

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; } = "";

        /// <summary>
        /// 班级名称
        /// </summary>
        public string MyClassName { get; set; } = "";

        /// <summary>
        /// 老师名称
        /// </summary>
        public string tecaherName { get; set; } = "";

        /// <summary>
        /// 课程数
        /// </summary>
        public string courseNum { get; set; } = "";

        /// <summary>
        /// 截止时间
        /// </summary>
        public string EndDateTime { get; set; } = "";

        /// <summary>
        /// 封面图片地址
        /// </summary>
        public string Coverpic { get; set; } = "";

        /// <summary>
        /// 协议链接名称
        /// </summary>
        public string BzcName { get; set; } = "";

        /// <summary>
        /// 协议名称
        /// </summary>
        public string XieyiName { get; set; } = "";

        /// <summary>
        /// 0 普通班，1 组合班
        /// </summary>
        public string ZhuHeTf { get; set; } = "";

        /// <summary>
        /// 新班级ID
        /// </summary>
        public string NewMyClassId { get; set; } = "";
    }
}
