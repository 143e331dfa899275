namespace Elrivio.Entity
{
    /// <summary>
    /// 登录用户
    /// </summary>
    public class User
    {
        /// <summary>
        /// 用户ID（数字文本）
        /// </summary>
        public string UserId { get; set; } = "";

        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName { get; set; } = "";

        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile { get; set; } = "";
    }
}
