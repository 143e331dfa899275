/*
 * Returns a user's class list from a local SQLite cache, filling the cache from the server's
 * class/list endpoint on the first call when no rows are stored for that user. GetUsercourse is
 * the read path. DeleteALL empties the user's rows so the next GetUsercourse goes back to the
 * server. GetByMyClassId and UpdateXieYiState read and edit single cached rows by class and user.
 * Every method catches and logs its own exceptions, so callers see null, an error message or
 * nothing rather than an exception.
 */
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.SQLite;
using log4net;
using System;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 我的班级（服务器获取，本地缓存于表 ClassInfo）
    /// </summary>
    public class ClassListService : IClassListService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(ClassListService));

        /// <summary>
        /// 获取用户的班级：有缓存用缓存，否则从服务器获取并缓存。失败返回 null（errorMsg 为提示），没有班级返回空列表
        /// </summary>
        public List<ClassList> GetUsercourse(User user, ref string errorMsg)
        {
            try
            {
                // Ordering by rowid returns rows in insertion order, which is the order the server
                // sent them in when they were bulk-inserted below.
                List<ClassInfo> list = DapperContext.GetInstance().GetList<ClassInfo>("select * from ClassInfo where UserId = @UserId order by rowid", new { user.UserId });
                // An empty result here sends the call to the server, whether the rows were never
                // fetched or the server had no classes; an empty reply stores nothing, so the
                // server is asked again on each call.
                if (list.Count == 0)
                {
                    ApiResult result = ApiClient.Get("class/list", "userId", user.UserId);
                    if (!result.Success)
                    {
                        // errorMsg is only written on failure; on success the caller's value is
                        // left as it was.
                        errorMsg = result.Msg;
                        return null;
                    }
                    list = result.To<List<ClassInfo>>();
                    // Stamping UserId is what lets the cached rows match the UserId filter of the
                    // query above on the next call.
                    list.ForEach(x => x.UserId = user.UserId);
                    DapperContext.GetInstance().SqlBulkCopyByDatatable("ClassInfo", list);
                }
                // All classes go into a single ClassList wrapper; with no classes the caller gets
                // an empty list, not one wrapper holding an empty list.
                return list.Count == 0 ? new List<ClassList>() : new List<ClassList> { new ClassList { MyClassList = list } };
            }
            catch (Exception e)
            {
                logger.Error(e);
                errorMsg = "网络异常，获取班级失败";
                return null;
            }
        }

        /// <summary>
        /// 删除用户的班级缓存，下次重新从服务器获取
        /// </summary>
        /// <param name="userId"></param>
        public void DeleteALL(string userId)
        {
            try
            {
                DapperContext.GetInstance().ExecuteNonQuery("delete from ClassInfo where UserId = @userId", new { userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 获取缓存的班级
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public ClassInfo GetByMyClassId(string myClassId, string userId)
        {
            try
            {
                return DapperContext.GetInstance().GetFirst<ClassInfo>("select * from ClassInfo where MyClassId = @myClassId and UserId = @userId", new { myClassId, userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 修改班级的协议状态（只改 XieyiId，其它字段保持不变）
        /// </summary>
        /// <param name="info">MyClassId、UserId、XieyiId</param>
        public void UpdateXieYiState(ClassInfo info)
        {
            try
            {
                DapperContext.GetInstance().ExecuteNonQuery("update ClassInfo set XieyiId = @XieyiId where MyClassId = @MyClassId and UserId = @UserId", new { info.XieyiId, info.MyClassId, info.UserId });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
