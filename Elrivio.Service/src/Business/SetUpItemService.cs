/*
 * Reads and saves a user's settings row in the SetUpItem table, choosing between update and insert
 * by first looking the row up.
 */
using Elrivio.Entity;
using Elrivio.SQLite;
using log4net;
using System;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 用户设置
    /// </summary>
    public class SetUpItemService : ISetUpItemService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(SetUpItemService));

        /// <summary>
        /// 获取用户的设置，没有时返回 null
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public SetUpItem GetByUserId(string userId)
        {
            try
            {
                return DapperContext.GetInstance().GetFirst<SetUpItem>("select * from SetUpItem where UserID = @userId", new { userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 保存设置（按 UserID 新增或修改）
        /// </summary>
        /// <param name="item"></param>
        public void AddOrUpdate(SetUpItem item)
        {
            try
            {
                // GetByUserId also returns null when its query throws, in which case this takes
                // the insert branch.
                if (GetByUserId(item.UserID) != null)
                {
                    // Only VideoPath, Definition and IsAutoDownLoad are changed; the item itself
                    // is the parameter object, with its properties bound by name.
                    DapperContext.GetInstance().ExecuteNonQuery("update SetUpItem set VideoPath = @VideoPath, Definition = @Definition, IsAutoDownLoad = @IsAutoDownLoad where UserID = @UserID", item);
                }
                else
                {
                    // Insert path for a user with no settings row yet, writing the item as a
                    // one-row bulk copy.
                    DapperContext.GetInstance().SqlBulkCopyByDatatable("SetUpItem", new List<SetUpItem> { item });
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
