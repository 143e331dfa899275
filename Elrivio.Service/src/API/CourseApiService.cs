/*
 * Wraps course-related server calls for the client: protocol info and signing, download rights,
 * the duplicate-login check and class validity. Each public method catches every exception, logs
 * it and returns a fallback value (null, false, or true for Repeat), so network failures never
 * reach the caller. Both GetMyClassValidity overloads fetch end times through GetEndTimes. They
 * then write each end time both into the in-memory objects and into the matching local database
 * rows.
 */
using Elrivio.Entity;
using Elrivio.SQLite;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elrivio.Service.API
{
    /// <summary>
    /// 课程相关的服务器接口
    /// </summary>
    public class CourseApiService : ICourseApiService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(CourseApiService));

        /// <summary>
        /// This is the text format for dates written into local table columns: 24-hour clock,
        /// second precision.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 获取签署协议的预填信息，失败返回 null
        /// </summary>
        public UserProtoco GetUserProtoco(User user, string myClassId)
        {
            try
            {
                // The user and class IDs travel in the query string. A failure reply is logged at
                // Info level and yields null, the same result as an exception.
                ApiResult result = ApiClient.Get("protoco/user", "userId", user.UserId, "myClassId", myClassId);
                if (!result.Success)
                {
                    logger.Info("获取协议信息失败：" + result.Msg);
                    return null;
                }
                return result.To<UserProtoco>();
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 提交协议签署
        /// </summary>
        public bool Addprotoco(User user, string codeId, string myClassId, string tel, string trueName)
        {
            try
            {
                // The property names of the anonymous object become the JSON keys UserId,
                // MyClassId, CodeId, Tel and TrueName.
                ApiResult result = ApiClient.Post("protoco/sign", new { user.UserId, MyClassId = myClassId, CodeId = codeId, Tel = tel, TrueName = trueName });
                if (!result.Success)
                {
                    logger.Info("签署协议失败：" + result.Msg);
                }
                return result.Success;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// 协议页面的完整地址，失败返回 null
        /// </summary>
        public string PlayProtocoContent(string myClassId)
        {
            try
            {
                ApiResult result = ApiClient.Get("protoco/content", "myClassId", myClassId);
                // Data is expected to be a JSON string. A success reply with null Data also
                // returns null.
                return result.Success ? result.To<string>() : null;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 放弃7天无理由退款，取得下载权限
        /// </summary>
        public bool Canceldown(User user, string myClassId)
        {
            try
            {
                return ApiClient.Post("class/canceldown", new { user.UserId, MyClassId = myClassId }).Success;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// 该账号现在能否播放：送回本进程登录时得到的令牌，账号在别处登录后令牌失效
        /// </summary>
        public bool Repeat(ref string msg, User user)
        {
            try
            {
                string token;
                // When no token is stored for this user, TryGetValue leaves token null, and it is
                // sent as an empty string.
                ApiClient.Tokens.TryGetValue(user.UserId, out token);
                ApiResult result = ApiClient.Post("user/repeat", new { user.UserId, Token = token ?? "" });
                // msg is assigned only when a reply arrives. On an exception the caller's own
                // value is kept, because the parameter is passed by ref.
                msg = result.Msg;
                return result.Success;
            }
            catch (Exception e)
            {
                // 连不上服务器时与调用者离线时一样，不做检查
                logger.Error(e);
                return true;
            }
        }

        /// <summary>
        /// 能否下载该班级，msg 为服务器的提示（成功时也有）
        /// </summary>
        public bool Isdown(string myClassId, User user, out string msg)
        {
            try
            {
                ApiResult result = ApiClient.Get("class/isdown", "userId", user.UserId, "myClassId", myClassId);
                msg = result.Msg;
                return result.Success;
            }
            catch (Exception e)
            {
                logger.Error(e);
                // An out parameter must be assigned on every path, so the catch supplies a fixed
                // message of its own.
                msg = "网络异常,不能下载";
                return false;
            }
        }

        /// <summary>
        /// 向服务器核对班级有效期，写入下载记录的 EndTime、UpdateTime
        /// </summary>
        public void GetMyClassValidity(User user, List<DownloadItem> list)
        {
            try
            {
                Dictionary<string, DateTime> ends = GetEndTimes(user, list.Select(x => x.MyClassId));
                // Null means the server refused or the call failed. In that case neither the
                // objects nor the rows are changed.
                if (ends == null)
                {
                    return;
                }
                DateTime now = DateTime.Now;
                foreach (DownloadItem item in list)
                {
                    // The server must return every requested class ID. A missing key throws
                    // KeyNotFoundException, which the catch logs, and then items already written
                    // stay updated while the later ones keep their old values.
                    item.EndTime = ends[item.MyClassId];
                    item.UpdateTime = now;
                    DapperContext.GetInstance().ExecuteNonQuery("update DownloadItem set EndTime = @EndTime, UpdateTime = @UpdateTime where Id = @Id",
                        new { EndTime = item.EndTime.ToString(DateFormat), UpdateTime = now.ToString(DateFormat), item.Id });
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 向服务器核对班级有效期，写入播放记录的 EndTime
        /// </summary>
        public void GetMyClassValidity(User user, List<VideoPlayRecord> list)
        {
            try
            {
                Dictionary<string, DateTime> ends = GetEndTimes(user, list.Select(x => x.MyClassId));
                if (ends == null)
                {
                    return;
                }
                foreach (VideoPlayRecord record in list)
                {
                    // Unlike the DownloadItem overload, this one leaves UpdateTime untouched.
                    record.EndTime = ends[record.MyClassId];
                    DapperContext.GetInstance().ExecuteNonQuery("update VideoPlayRecord set EndTime = @EndTime where Id = @Id",
                        new { EndTime = record.EndTime.ToString(DateFormat), record.Id });
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 各班级的截止时间；服务器上没有（未购买）的班级为 DateTime.MinValue，即已过期；失败返回 null
        /// </summary>
        private Dictionary<string, DateTime> GetEndTimes(User user, IEnumerable<string> myClassIds)
        {
            // Distinct asks about each class only once. For example, three records spread over two
            // classes send two IDs.
            ApiResult result = ApiClient.Post("class/validity", new { user.UserId, MyClassIds = myClassIds.Distinct().ToList() });
            if (!result.Success)
            {
                logger.Info("核对班级有效期失败：" + result.Msg);
                return null;
            }
            // An empty value means the class is not owned. A reply of {"A":"", "B":"<time>"} maps
            // A to DateTime.MinValue and parses B with the current culture. Unparsable text
            // throws, and the calling method's catch logs it.
            return result.To<Dictionary<string, string>>().ToDictionary(x => x.Key, x => string.IsNullOrEmpty(x.Value) ? DateTime.MinValue : DateTime.Parse(x.Value));
        }
    }
}
