/*
 * Returns a class's year and edition data for a user, caching it in the TeacherEdition table as
 * one JSON text per user and class. A cache hit is deserialized straight from the stored text. A
 * miss calls the server's class/edition endpoint, and a non-null result is serialized and inserted
 * before being returned. DeleteALL empties the table for every user, so the next request for any
 * class goes to the server.
 */
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.SQLite;
using log4net;
using Newtonsoft.Json;
using System;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 班级的年份与版本（服务器获取，本地缓存于表 TeacherEdition(UserId, ClassId, Json)，每个班级一行，Json 为序列化的 TeacherEdition）
    /// </summary>
    public class TeacherEditionService : ITeacherEditionService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(TeacherEditionService));

        /// <summary>
        /// 班级的年份与版本：有缓存用缓存，否则从服务器获取并缓存；没有时返回 null
        /// </summary>
        public TeacherEdition GetTeacherEdition(User user, string classId)
        {
            try
            {
                string json = DapperContext.GetInstance().GetFirst<string>("select Json from TeacherEdition where UserId = @UserId and ClassId = @classId", new { user.UserId, classId });
                // A null here is treated as a cache miss.
                if (json != null)
                {
                    return JsonConvert.DeserializeObject<TeacherEdition>(json);
                }
                ApiResult result = ApiClient.Get("class/edition", "userId", user.UserId, "classId", classId);
                if (!result.Success)
                {
                    logger.Info("获取版本失败：" + result.Msg);
                    return null;
                }
                TeacherEdition edition = result.To<TeacherEdition>();
                // A null result is returned but not stored, so that class is requested from the
                // server again next time.
                if (edition != null)
                {
                    // Plain insert: it only runs after a miss for this UserId and ClassId, which
                    // keeps one row per pair on this path.
                    DapperContext.GetInstance().ExecuteNonQuery("insert into TeacherEdition (UserId, ClassId, Json) values (@UserId, @classId, @json)",
                        new { user.UserId, classId, json = JsonConvert.SerializeObject(edition) });
                }
                return edition;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 删除所有用户的版本缓存
        /// </summary>
        public void DeleteALL()
        {
            try
            {
                DapperContext.GetInstance().ExecuteNonQuery("delete from TeacherEdition");
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
