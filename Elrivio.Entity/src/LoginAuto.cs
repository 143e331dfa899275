namespace Elrivio.Entity
{
    /// <summary>
    /// 记住密码、自动登录（表 LoginAuto）
    /// </summary>
    public class LoginAuto
    {
        /// <summary>
        /// 记住密码 0/1
        /// </summary>
        public long keepPassword { get; set; }

        /// <summary>
        /// 自动登录 0/1
        /// </summary>
        public long AutoLogin { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; } = "";

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; } = "";

        /// <summary>
        /// 密码
        /// </summary>
        public string UserPwd { get; set; } = "";
    }
}
