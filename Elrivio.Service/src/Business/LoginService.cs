/*
 * Signs a user in against the server's login endpoint and keeps the returned token in
 * ApiClient.Tokens under the user's id. It also stores and reads the saved login entry in the
 * local LoginAuto table. Login turns the Set-Cookie text from the verification code request into a
 * Cookie header so the server can pair the code with its session.
 */
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.SQLite;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 登录
    /// </summary>
    public class LoginService : ILoginService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(LoginService));

        /// <summary>
        /// 登录（服务器）：失败返回 null，error 为提示
        /// </summary>
        public User Login(string userName, string pwd, ref string error, string code, int loginNum, string codeCookie)
        {
            try
            {
                // Set-Cookie 可含多个 cookie（逗号分隔），每个取分号前的 名称=值，作为 Cookie 送回
                string cookie = string.Join("; ", (codeCookie ?? "").Split(',').Select(x => x.Split(';')[0].Trim()).Where(x => x.Contains("=")));
                // With codeCookie "a=1; Path=/, b=2; HttpOnly" the cookie built above is "a=1;
                // b=2"; a null codeCookie yields an empty string, and a fragment left by a comma
                // inside an Expires value has no '=' and is dropped.
                ApiResult result = ApiClient.Post("login", new { UserName = userName, Pwd = pwd, Code = code, LoginNum = loginNum }, cookie);
                if (!result.Success)
                {
                    error = result.Msg;
                    return null;
                }
                User user = result.To<User>();
                // The token is indexed by UserId, so a later login of the same user replaces the
                // earlier token.
                ApiClient.Tokens[user.UserId] = (string)result.Data["Token"];
                return user;
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Any exception, including one raised while reading the reply, reports this fixed
                // network message.
                error = "网络异常，请检查网络后重试";
                return null;
            }
        }

        /// <summary>
        /// 获取最后保存的登录信息，没有时返回 null
        /// </summary>
        /// <returns></returns>
        public LoginAuto LoginAuto()
        {
            try
            {
                // rowid desc with limit 1 picks the most recently inserted row, whichever user it
                // belongs to.
                return DapperContext.GetInstance().GetFirst<LoginAuto>("select * from LoginAuto order by rowid desc limit 1");
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 保存登录信息（按 UserId 新增或修改）
        /// 先删后插，使该用户成为最后保存的一行
        /// </summary>
        /// <param name="loginAuto"></param>
        public void SaveOrUpdateLoginAuto(LoginAuto loginAuto)
        {
            try
            {
                DapperContext.GetInstance().ExecuteNonQuery("delete from LoginAuto where UserId = @UserId", new { loginAuto.UserId });
                DapperContext.GetInstance().SqlBulkCopyByDatatable("LoginAuto", new List<LoginAuto> { loginAuto });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
