/*
 * Exchanges violation data with the server. GetBlackList replaces the local BlackList table with
 * the server's list, and UploadViolationUser posts a batch of violation rows and then flags them
 * as uploaded. Both methods log and swallow every exception.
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
    /// 违规相关的服务器接口
    /// </summary>
    public class ViolationApiService : IViolationApiService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(ViolationApiService));

        /// <summary>
        /// 从服务器获取黑名单，替换表 BlackList 的内容（播放器从该表读取）
        /// </summary>
        public void GetBlackList()
        {
            try
            {
                ApiResult result = ApiClient.Get("blacklist");
                if (!result.Success)
                {
                    logger.Info("获取黑名单失败：" + result.Msg);
                    return;
                }
                List<BlackList> list = result.To<List<BlackList>>();
                // The table is cleared only after a successful reply, so a network or server
                // failure leaves the previous blacklist in place.
                DapperContext.GetInstance().ExecuteNonQuery("delete from BlackList");
                DapperContext.GetInstance().SqlBulkCopyByDatatable("BlackList", list);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 上传违规记录，成功后标记为已上传（IsUpload = 1），下次不再上传
        /// </summary>
        /// <param name="list"></param>
        public void UploadViolationUser(List<ViolationUser> list)
        {
            try
            {
                // The whole list goes in one request, so the server either accepts or refuses the
                // batch as a unit.
                ApiResult result = ApiClient.Post("violation/upload", new { Users = list });
                if (!result.Success)
                {
                    logger.Info("上传违规记录失败：" + result.Msg);
                    return;
                }
                // The in-memory objects are updated as well, so the caller's list agrees with the
                // rows.
                list.ForEach(x => x.IsUpload = 1);
                // Flags are set only after success. After a failure the rows keep IsUpload 0 and
                // are sent again next time.
                DapperContext.GetInstance().ExecuteNonQuery("update ViolationUser set IsUpload = 1 where Id in @Ids", new { Ids = list.Select(x => x.Id).ToList() });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
