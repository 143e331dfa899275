using Elrivio.Entity;
using System.Collections.Generic;

namespace Elrivio.Service.API
{
    /// <summary>
    /// 课程相关的服务器接口：协议、下载权限、重复登录、班级有效期
    /// </summary>
    public interface ICourseApiService : IDependency
    {
        /// <summary>
        /// 获取签署协议的预填信息，失败返回 null
        /// </summary>
        /// <param name="user"></param>
        /// <param name="myClassId"></param>
        /// <returns></returns>
        UserProtoco GetUserProtoco(User user, string myClassId);

        /// <summary>
        /// 提交协议签署
        /// </summary>
        /// <param name="user"></param>
        /// <param name="codeId">身份证号</param>
        /// <param name="myClassId"></param>
        /// <param name="tel"></param>
        /// <param name="trueName"></param>
        /// <returns></returns>
        bool Addprotoco(User user, string codeId, string myClassId, string tel, string trueName);

        /// <summary>
        /// 协议页面的完整地址，失败返回 null
        /// </summary>
        /// <param name="myClassId"></param>
        /// <returns></returns>
        string PlayProtocoContent(string myClassId);

        /// <summary>
        /// 放弃7天无理由退款，取得下载权限
        /// </summary>
        /// <param name="user"></param>
        /// <param name="myClassId"></param>
        /// <returns></returns>
        bool Canceldown(User user, string myClassId);

        /// <summary>
        /// 该账号现在能否播放（账号在别处登录后返回 false，msg 为提示）
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        bool Repeat(ref string msg, User user);

        /// <summary>
        /// 能否下载该班级（已购买、未过期、已放弃7天无理由），msg 为服务器的提示（成功时也有）
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="user"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool Isdown(string myClassId, User user, out string msg);

        /// <summary>
        /// 向服务器核对班级有效期，写入下载记录的 EndTime、UpdateTime（对象与表 DownloadItem）
        /// </summary>
        /// <param name="user"></param>
        /// <param name="list"></param>
        void GetMyClassValidity(User user, List<DownloadItem> list);

        /// <summary>
        /// 向服务器核对班级有效期，写入播放记录的 EndTime（对象与表 VideoPlayRecord）
        /// </summary>
        /// <param name="user"></param>
        /// <param name="list"></param>
        void GetMyClassValidity(User user, List<VideoPlayRecord> list);
    }
}
