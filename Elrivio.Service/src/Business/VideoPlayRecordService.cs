/*
 * Keeps a user's video play records in the VideoPlayRecord table: inserts, full-row updates by Id,
 * lookups by class and teacher, a history list and deletions. Deleting only sets IsDelete to 1,
 * and every read filters on IsDelete = 0, so a deleted record disappears from the reads while its
 * row stays in the table. Dates are written as text in DateFormat, which keeps text comparison and
 * ordering of these columns in time order.
 */
using Elrivio.Entity;
using Elrivio.SQLite;
using log4net;
using System;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 播放记录（表 VideoPlayRecord）
    /// 删除只置 IsDelete = 1，留给服务同步学习记录时处理；查询只取 IsDelete = 0 的记录
    /// </summary>
    public class VideoPlayRecordService : IVideoPlayRecordService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(VideoPlayRecordService));

        /// <summary>
        /// 时间的存储格式，与 SqlBulkCopyByDatatable 写入的一致
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 获取班级、老师的播放记录，没有时返回 null
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="teacherId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public VideoPlayRecord GetByMyClassIdAndTeacherId(string myClassId, string teacherId, string userId)
        {
            try
            {
                // If several live records exist for the same class, teacher and user, Id desc
                // picks the one with the highest Id.
                return DapperContext.GetInstance().GetFirst<VideoPlayRecord>("select * from VideoPlayRecord where MyClassId = @myClassId and TeacherId = @teacherId and UserId = @userId and IsDelete = 0 order by Id desc",
                    new { myClassId, teacherId, userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 修改播放记录（按 Id）
        /// </summary>
        /// <param name="record"></param>
        public void Update(VideoPlayRecord record)
        {
            try
            {
                // Every column is overwritten, so the caller must pass a fully filled record; a
                // field left at its default is written as that default.
                string sql = "update VideoPlayRecord set MyClassId = @MyClassId, MyClassName = @MyClassName, OuterVideoId = @OuterVideoId, DCourseId = @DCourseId, DcourseName = @DcourseName,"
                    + " TeacherId = @TeacherId, YearTh = @YearTh, TeacherName = @TeacherName, Position = @Position, VideoTime = @VideoTime, BitRate = @BitRate, EndTime = @EndTime,"
                    + " JointIndex = @JointIndex, ChapterIndex = @ChapterIndex, PlayDate = @PlayDate, UpdateTime = @UpdateTime, UserId = @UserId, ParentClassid = @ParentClassid,"
                    + " IsSynchro = @IsSynchro, IsDelete = @IsDelete, StartPlayTime = @StartPlayTime where Id = @Id";
                // The four DateTime fields are formatted with DateFormat so they are stored the
                // same way as rows inserted by Save; all other fields are bound as they are, and a
                // record whose Id matches no row changes nothing.
                DapperContext.GetInstance().ExecuteNonQuery(sql, new
                {
                    record.MyClassId,
                    record.MyClassName,
                    record.OuterVideoId,
                    record.DCourseId,
                    record.DcourseName,
                    record.TeacherId,
                    record.YearTh,
                    record.TeacherName,
                    record.Position,
                    record.VideoTime,
                    record.BitRate,
                    EndTime = record.EndTime.ToString(DateFormat),
                    record.JointIndex,
                    record.ChapterIndex,
                    PlayDate = record.PlayDate.ToString(DateFormat),
                    UpdateTime = record.UpdateTime.ToString(DateFormat),
                    record.UserId,
                    record.ParentClassid,
                    record.IsSynchro,
                    record.IsDelete,
                    StartPlayTime = record.StartPlayTime.ToString(DateFormat),
                    record.Id
                });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 新增播放记录
        /// </summary>
        /// <param name="record"></param>
        public void Save(VideoPlayRecord record)
        {
            try
            {
                // Written as a one-row bulk copy, the same path whose date layout DateFormat
                // matches.
                DapperContext.GetInstance().SqlBulkCopyByDatatable("VideoPlayRecord", new List<VideoPlayRecord> { record });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 获取用户的播放记录，最近播放的在前
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<VideoPlayRecord> GetALL(string userId)
        {
            try
            {
                // PlayDate desc puts the latest play first; because the format stops at seconds,
                // two plays in the same second tie on PlayDate and fall back to Id desc.
                return DapperContext.GetInstance().GetList<VideoPlayRecord>("select * from VideoPlayRecord where UserId = @userId and IsDelete = 0 order by PlayDate desc, Id desc", new { userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
                return new List<VideoPlayRecord>();
            }
        }

        /// <summary>
        /// 清空用户的播放记录
        /// </summary>
        /// <param name="userId"></param>
        public void Delete(string userId)
        {
            try
            {
                // Marks every row of the user, including ones already marked; nothing is removed
                // from the table.
                DapperContext.GetInstance().ExecuteNonQuery("update VideoPlayRecord set IsDelete = 1 where UserId = @userId", new { userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 删除一条播放记录
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="id"></param>
        public void Delete(string userId, int id)
        {
            try
            {
                // Both UserId and Id must match, so an id belonging to another user leaves that
                // row untouched.
                DapperContext.GetInstance().ExecuteNonQuery("update VideoPlayRecord set IsDelete = 1 where UserId = @userId and Id = @id", new { userId, id });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
