namespace Elrivio.Entity
{
    /// <summary>
    /// 协议签署信息（服务器返回，不存库）
    /// </summary>
    public class UserProtoco
    {
        /// <summary>
        /// 真实姓名
        /// </summary>
        public string trueName { get; set; } = "";

        /// <summary>
        /// 用户名
        /// </summary>
        public string userName { get; set; } = "";

        /// <summary>
        /// 班级名称
        /// </summary>
        public string myClassName { get; set; } = "";

        /// <summary>
        /// 班级ID
        /// </summary>
        public string myClassId { get; set; } = "";

        /// <summary>
        /// 电话
        /// </summary>
        public string tel { get; set; } = "";

        /// <summary>
        /// 银行
        /// </summary>
        public string bank { get; set; } = "";

        /// <summary>
        /// 身份证号
        /// </summary>
        public string codeId { get; set; } = "";
    }
}
