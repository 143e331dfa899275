/*
 * Reads the blacklist and violation records from the local SQLite store, and writes violation
 * batches to it, through the shared DapperContext instance. Every method catches and logs any
 * exception, so callers never see a database error: reads then return an empty list, and a failed
 * save leaves only a log entry.
 */
using Elrivio.Entity;
using Elrivio.SQLite;
using log4net;
using System;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 违规进程（表 BlackList、ViolationUser）
    /// </summary>
    public class ViolationService : IViolationService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(ViolationService));

        /// <summary>
        /// 获取黑名单，从不返回 null
        /// </summary>
        /// <returns></returns>
        public List<BlackList> GetBlackList()
        {
            try
            {
                return DapperContext.GetInstance().GetList<BlackList>("select * from BlackList");
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Returning an empty list instead of null keeps the never-null promise, so callers
                // can test Count directly.
                return new List<BlackList>();
            }
        }

        /// <summary>
        /// 保存违规记录
        /// </summary>
        /// <param name="list"></param>
        public void SaveViolationUser(List<ViolationUser> list)
        {
            try
            {
                // The whole list is written in one bulk call, addressed by the table name
                // ViolationUser.
                DapperContext.GetInstance().SqlBulkCopyByDatatable("ViolationUser", list);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 获取违规记录
        /// </summary>
        /// <param name="flag">1 取未上传（IsUpload = 0）的记录，其它取全部</param>
        /// <returns></returns>
        public List<ViolationUser> GetViolationUser(int flag)
        {
            try
            {
                // Flag 1 returns only the records not yet uploaded, in Id order. Any other value,
                // such as 0 or 2, falls through to return every record.
                if (flag == 1)
                {
                    return DapperContext.GetInstance().GetList<ViolationUser>("select * from ViolationUser where IsUpload = 0 order by Id");
                }
                return DapperContext.GetInstance().GetList<ViolationUser>("select * from ViolationUser order by Id");
            }
            catch (Exception e)
            {
                logger.Error(e);
                return new List<ViolationUser>();
            }
        }
    }
}
