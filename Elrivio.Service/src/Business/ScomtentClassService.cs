/*
 * Returns the sub-classes of a combined class for a user. It reads them from the ScomtentClassInfo
 * table and, when none are stored, fetches them from the server's class/sub endpoint and stores
 * them. Cached rows are keyed by the parent class id and the user id, which the method stamps onto
 * each server row before saving. DeleteALL removes all of a user's rows so the next request goes
 * back to the server.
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
    /// 组合班的子班级（服务器获取，本地缓存于表 ScomtentClassInfo）
    /// </summary>
    public class ScomtentClassService : IScomtentClassService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(ScomtentClassService));

        /// <summary>
        /// 组合班的子班级：有缓存用缓存，否则从服务器获取并缓存；失败返回 null
        /// </summary>
        public List<ScomtentClassInfo> GetClasScomtent(User user, string myClassId)
        {
            try
            {
                List<ScomtentClassInfo> list = DapperContext.GetInstance().GetList<ScomtentClassInfo>("select * from ScomtentClassInfo where ParentMyClassId = @myClassId and UserId = @UserId order by rowid",
                    new { myClassId, user.UserId });
                // An empty reply from the server stores no rows, so a class with no sub-classes is
                // fetched from the server again on every call.
                if (list.Count == 0)
                {
                    ApiResult result = ApiClient.Get("class/sub", "userId", user.UserId, "myClassId", myClassId);
                    if (!result.Success)
                    {
                        logger.Info("获取子班级失败：" + result.Msg);
                        // The server's message only goes to the log; the caller just sees null,
                        // with no error text.
                        return null;
                    }
                    list = result.To<List<ScomtentClassInfo>>();
                    list.ForEach(x =>
                    {
                        x.ParentMyClassId = myClassId;
                        x.UserId = user.UserId;
                    });
                    DapperContext.GetInstance().SqlBulkCopyByDatatable("ScomtentClassInfo", list);
                }
                return list;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 删除用户的子班级缓存
        /// </summary>
        /// <param name="userId"></param>
        public void DeleteALL(string userId)
        {
            try
            {
                DapperContext.GetInstance().ExecuteNonQuery("delete from ScomtentClassInfo where UserId = @userId", new { userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
