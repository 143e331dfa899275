/*
 * Synchronizes local play records with the school server, running without a logged-in user.
 * SynNewsStudytime and SynStudytime both read unsynced, undeleted rows through GetUnsynchronized,
 * group them by UserId and pass each group to Upload. The only difference is that one sends just
 * the latest record per user and the other sends every record. Delstudylog posts soft-deleted rows
 * and then removes them locally. GetNewestCourseStudyRecord pulls server records and merges them
 * into the local table. A server refusal skips only that user, while an exception ends the whole
 * run.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.SQLite;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elrivio.Service.API
{
    /// <summary>
    /// 学习记录、学习时长与服务器同步。服务进程没有登录用户：上传、删除按本地记录的 UserId 分组，
    /// 获取时取本地记录中的用户和最后登录的用户（表 LoginAuto）。
    /// </summary>
    public class VideoPlayRecordApiService : IVideoPlayRecordApiService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(VideoPlayRecordApiService));

        /// <summary>
        /// Upload passes PlayDate as text in this format in its where clause. A stored value
        /// formatted differently would not match, and that row would stay unsynced.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 上传每个用户最新一条未同步的播放记录及其学习时长
        /// </summary>
        public void SynNewsStudytime()
        {
            try
            {
                foreach (var group in GetUnsynchronized().GroupBy(x => x.UserId))
                {
                    // GroupBy never yields empty groups, so First cannot throw. For example, a
                    // user with unsynced plays at 9:00 and 10:00 uploads only the 10:00 row, and
                    // the 9:00 row stays unsynced for SynStudytime.
                    Upload(group.Key, new List<VideoPlayRecord> { group.OrderByDescending(x => x.PlayDate).First() });
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 上传全部未同步的播放记录及其学习时长
        /// </summary>
        public void SynStudytime()
        {
            try
            {
                foreach (var group in GetUnsynchronized().GroupBy(x => x.UserId))
                {
                    // All of a user's records go in one request, in Id order from
                    // GetUnsynchronized.
                    Upload(group.Key, group.ToList());
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 把本地删除的播放记录（IsDelete = 1）在服务器上删除，然后清除这些本地记录
        /// </summary>
        public void Delstudylog()
        {
            try
            {
                // Soft-deleted rows are picked up whether or not they were ever synced.
                List<VideoPlayRecord> list = DapperContext.GetInstance().GetList<VideoPlayRecord>("select * from VideoPlayRecord where IsDelete = 1");
                foreach (var group in list.GroupBy(x => x.UserId))
                {
                    // The server identifies each record by class, teacher and play date, not by
                    // the local Id.
                    ApiResult result = ApiClient.Post("study/delete", new { UserId = group.Key, Records = group.Select(x => new { x.MyClassId, x.TeacherId, x.PlayDate }) });
                    if (!result.Success)
                    {
                        logger.Info("删除学习记录失败：" + result.Msg);
                        // After a refusal the group's rows keep IsDelete = 1, so the next run
                        // sends them again.
                        continue;
                    }
                    // Local rows are removed only after the server has confirmed the deletion, and
                    // only that user's rows are affected.
                    DapperContext.GetInstance().ExecuteNonQuery("delete from VideoPlayRecord where Id in @Ids", new { Ids = group.Select(x => x.Id).ToList() });
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 从服务器获取最近的学习记录，写入表 VideoPlayRecord。
        /// 本地已删除、未上传或更新的记录保持不变。
        /// </summary>
        public void GetNewestCourseStudyRecord()
        {
            try
            {
                // The union yields each distinct user ID once. It combines every user seen in
                // local records with the user from the LoginAuto row that has the highest rowid,
                // so the last user to log in is included even with no records yet.
                List<string> userIds = DapperContext.GetInstance().GetList<string>("select UserId from VideoPlayRecord union select UserId from (select UserId from LoginAuto order by rowid desc limit 1)");
                IVideoPlayRecordService service = IocContainer.GetInstance().Resolve<IVideoPlayRecordService>();
                foreach (string userId in userIds.Where(x => !string.IsNullOrEmpty(x)))
                {
                    ApiResult result = ApiClient.Get("study/newest", "userId", userId);
                    if (!result.Success)
                    {
                        logger.Info("获取学习记录失败：" + result.Msg);
                        continue;
                    }
                    foreach (VideoPlayRecord record in result.To<List<VideoPlayRecord>>())
                    {
                        // Only the newest local row by Id for this user, class and teacher is
                        // compared with the server copy.
                        VideoPlayRecord local = DapperContext.GetInstance().GetFirst<VideoPlayRecord>("select * from VideoPlayRecord where UserId = @userId and MyClassId = @MyClassId and TeacherId = @TeacherId order by Id desc",
                            new { userId, record.MyClassId, record.TeacherId });
                        // A local row wins if it is deleted, if it is not yet uploaded, or if it
                        // is not older than the server's. For example, a synced local row played
                        // at 10:00 is replaced by a server copy from 11:00, but kept against one
                        // from 9:00.
                        if (local != null && (local.IsDelete == 1 || !local.IsSynchro || local.PlayDate >= record.PlayDate))
                        {
                            continue;
                        }
                        record.UserId = userId;
                        // Marking the row synced and live keeps the server's own copy from being
                        // uploaded back or deleted.
                        record.IsSynchro = true;
                        record.IsDelete = 0;
                        if (local == null)
                        {
                            service.Save(record);
                        }
                        else
                        {
                            // Reusing the local Id makes Update overwrite that row instead of
                            // adding a second one.
                            record.Id = local.Id;
                            service.Update(record);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 未同步、未删除的播放记录
        /// </summary>
        private List<VideoPlayRecord> GetUnsynchronized()
        {
            // Ordering by Id keeps uploads in insertion order.
            return DapperContext.GetInstance().GetList<VideoPlayRecord>("select * from VideoPlayRecord where IsSynchro = 0 and IsDelete = 0 order by Id");
        }

        /// <summary>
        /// 上传播放记录和学习时长（一次观看从 StartPlayTime 到 PlayDate），成功后标记已同步；
        /// 上传期间播放器又改过的记录（PlayDate 变了）保持未同步
        /// </summary>
        private void Upload(string userId, List<VideoPlayRecord> records)
        {
            // Study times are posted only after the records are accepted. Because result is
            // reused, the log message comes from whichever step failed.
            ApiResult result = ApiClient.Post("study/record", new { UserId = userId, Records = records });
            if (result.Success)
            {
                result = ApiClient.Post("study/time", new { UserId = userId, Times = records.Select(x => new { x.MyClassId, x.TeacherId, x.DCourseId, x.StartPlayTime, EndPlayTime = x.PlayDate }) });
            }
            if (!result.Success)
            {
                logger.Info("上传学习记录失败：" + result.Msg);
                return;
            }
            foreach (VideoPlayRecord record in records)
            {
                // The row is matched on both Id and PlayDate. If a row's PlayDate changed during
                // the upload, no row is matched, and it stays unsynced until the next run.
                DapperContext.GetInstance().ExecuteNonQuery("update VideoPlayRecord set IsSynchro = 1 where Id = @Id and PlayDate = @PlayDate",
                    new { record.Id, PlayDate = record.PlayDate.ToString(DateFormat) });
            }
        }
    }
}
