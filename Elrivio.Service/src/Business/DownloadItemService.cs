/*
 * Reads and deletes rows of the local DownloadItem table, scoped by user and by class and teacher,
 * and inserts new rows in bulk. Each query returns an empty list when it fails, so callers can
 * iterate the result without a null check. Each write logs and swallows its exception, so a failed
 * save or delete does not reach the caller. DeleteALL and DeleteById are not restricted to one
 * user, while every other method filters on UserId.
 */
using Elrivio.Entity;
using Elrivio.SQLite;
using log4net;
using System;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 离线下载（表 DownloadItem），查询从不返回 null
    /// </summary>
    public class DownloadItemService : IDownloadItemService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(DownloadItemService));

        /// <summary>
        /// 获取用户的全部下载
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<DownloadItem> GetALL(string userId)
        {
            try
            {
                // Ordering by Id gives the same order on every call.
                return DapperContext.GetInstance().GetList<DownloadItem>("select * from DownloadItem where UserId = @userId order by Id", new { userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
                return new List<DownloadItem>();
            }
        }

        /// <summary>
        /// 获取用户未过期（EndTime 晚于 now）的下载
        /// 时间按写入时的 yyyy-MM-dd HH:mm:ss 文本比较
        /// </summary>
        /// <param name="now"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<DownloadItem> GetByEndTime(DateTime now, string userId)
        {
            try
            {
                // EndTime is compared as text, so now is formatted in the same zero-padded layout,
                // from year down to second, in which text order equals time order; the strict >
                // drops an item whose EndTime equals now to the second and keeps one ending a
                // second later.
                return DapperContext.GetInstance().GetList<DownloadItem>("select * from DownloadItem where UserId = @userId and EndTime > @now order by Id",
                    new { userId, now = now.ToString("yyyy-MM-dd HH:mm:ss") });
            }
            catch (Exception e)
            {
                logger.Error(e);
                return new List<DownloadItem>();
            }
        }

        /// <summary>
        /// 按班级和老师名称获取下载
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="teacherName"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<DownloadItem> GetByMyClassIdAndTeacherName(string myClassId, string teacherName, string userId)
        {
            try
            {
                // Matches on TeacherName rather than TeacherId, so rows of two teachers stored
                // with the same name would both be returned.
                return DapperContext.GetInstance().GetList<DownloadItem>("select * from DownloadItem where MyClassId = @myClassId and TeacherName = @teacherName and UserId = @userId order by Id",
                    new { myClassId, teacherName, userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
                return new List<DownloadItem>();
            }
        }

        /// <summary>
        /// 按班级和老师ID获取下载，按章序号、排序排列（离线播放列表按此顺序）
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="teacherId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<DownloadItem> GetByMyClassIdAndTeacherID(string myClassId, string teacherId, string userId)
        {
            try
            {
                // ChapterIndex groups items by chapter and Orders places them within it, so item 2
                // of chapter 1 comes before item 1 of chapter 2.
                return DapperContext.GetInstance().GetList<DownloadItem>("select * from DownloadItem where MyClassId = @myClassId and TeacherId = @teacherId and UserId = @userId order by ChapterIndex, Orders",
                    new { myClassId, teacherId, userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
                return new List<DownloadItem>();
            }
        }

        /// <summary>
        /// 新增下载
        /// </summary>
        /// <param name="items"></param>
        public void Save(List<DownloadItem> items)
        {
            try
            {
                // The whole list goes in one bulk call; an exception is only logged, so the caller
                // gets no signal about what was stored.
                DapperContext.GetInstance().SqlBulkCopyByDatatable("DownloadItem", items);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 删除全部下载
        /// </summary>
        public void DeleteALL()
        {
            try
            {
                // No WHERE clause: this clears the downloads of every user in the table.
                DapperContext.GetInstance().ExecuteNonQuery("delete from DownloadItem");
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 删除班级和老师的下载
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="teacherId"></param>
        /// <param name="userId"></param>
        public void DeleteByMyclassId(string myClassId, string teacherId, string userId)
        {
            try
            {
                // Filters on TeacherId, the same key GetByMyClassIdAndTeacherID reads by, so the
                // rows deleted here are exactly the ones that method lists.
                DapperContext.GetInstance().ExecuteNonQuery("delete from DownloadItem where MyClassId = @myClassId and TeacherId = @teacherId and UserId = @userId",
                    new { myClassId, teacherId, userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 删除一条下载
        /// </summary>
        /// <param name="id"></param>
        public void DeleteById(int id)
        {
            try
            {
                // Deletes by Id alone; the row is removed whichever user it belongs to.
                DapperContext.GetInstance().ExecuteNonQuery("delete from DownloadItem where Id = @id", new { id });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
