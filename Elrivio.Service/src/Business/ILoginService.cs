using Elrivio.Entity;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 登录
    /// </summary>
    public interface ILoginService : IDependency
    {
        /// <summary>
        /// 登录（服务器）：失败返回 null，error 为提示
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <param name="error"></param>
        /// <param name="code">验证码</param>
        /// <param name="loginNum">登录次数（大于4时验证码已显示过）</param>
        /// <param name="codeCookie">获取验证码时应答的 Set-Cookie，送回以对应验证码会话</param>
        /// <returns></returns>
        User Login(string userName, string pwd, ref string error, string code, int loginNum, string codeCookie);

        /// <summary>
        /// 获取最后保存的登录信息，没有时返回 null
        /// </summary>
        /// <returns></returns>
        LoginAuto LoginAuto();

        /// <summary>
        /// 保存登录信息（按 UserId 新增或修改）
        /// </summary>
        /// <param name="loginAuto"></param>
        void SaveOrUpdateLoginAuto(LoginAuto loginAuto);
    }
}
