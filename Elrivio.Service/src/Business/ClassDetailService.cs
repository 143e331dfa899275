/*
 * Provides per-user course detail trees of chapters and their lessons, preferring the local cache.
 * GetDetail first tries GetCache, which rebuilds a tree from three tables. On a miss it fetches
 * from the server, fills in keys and missing IDs, replaces that user's cached rows for the class
 * and teacher, and returns the tree. UpdateCourseDetail and DeleteALL work on the same tables by
 * user, and every public method logs and swallows exceptions.
 */
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.SQLite;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 课程详情（服务器获取，本地缓存于表 ClassDetailList、ClassChapter、ClassDetail，三表都带 UserId）
    /// </summary>
    public class ClassDetailService : IClassDetailService
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(ClassDetailService));

        /// <summary>
        /// 课程详情：有缓存用缓存（离线时也可用），否则从服务器获取并缓存；都没有时返回 null
        /// </summary>
        public ClassDetailList GetDetail(User user, string id, string myClassId, string teacherId)
        {
            try
            {
                // 选了版本时为版本的班级，否则为课程本身；下载、播放记录都以它为班级ID
                string key = myClassId != "0" ? myClassId : id;
                // A cache hit returns without contacting the server, and no code here refreshes a
                // cached entry until DeleteALL clears it.
                ClassDetailList detail = GetCache(key, teacherId, user.UserId);
                if (detail != null)
                {
                    return detail;
                }
                ApiResult result = ApiClient.Get("class/detail", "userId", user.UserId, "myClassId", key, "teacherId", teacherId);
                if (!result.Success)
                {
                    logger.Info("获取课程详情失败：" + result.Msg);
                    return null;
                }
                detail = result.To<ClassDetailList>();
                // Whatever Id the server sent is overwritten with the key, so a later GetCache
                // lookup by the same key finds this entry.
                detail.Id = key;
                detail.UserId = user.UserId;
                foreach (ClassChapter chapter in detail.MyClassChapter)
                {
                    chapter.MyClassId = key;
                    // Chapters take the TeacherId from the server reply, not from the argument.
                    // When the argument is "0", the real teacher is stored, which is what
                    // GetCache's "0" branch later finds.
                    chapter.TeacherId = detail.TeacherId;
                    chapter.UserId = user.UserId;
                    // 服务器没给时按界面同样的公式生成章、节标识，下载记录以它们匹配
                    if (string.IsNullOrEmpty(chapter.ChapterID))
                    {
                        // The parts are joined as plain text. For example, key "12", YearTh "Y1",
                        // ID "3" and Order "1" give "12Y131".
                        chapter.ChapterID = key + detail.YearTh + chapter.ID + chapter.Order;
                    }
                    for (int i = 0; i < chapter.MyClassDetail.Count; i++)
                    {
                        ClassDetail item = chapter.MyClassDetail[i];
                        item.myClassId = key;
                        item.teacherId = detail.TeacherId;
                        item.ChapterID = chapter.ChapterID;
                        item.UserId = user.UserId;
                        if (string.IsNullOrEmpty(item.ClassDetailId))
                        {
                            // For example, ChapterID "12Y131" with dCourseId "88" gives
                            // "12Y13188".
                            item.ClassDetailId = chapter.ChapterID + item.dCourseId;
                        }
                        int orders;
                        // A non-numeric or empty orders value is replaced by the item's 1-based
                        // position, so the third lesson gets "3". A numeric value is kept.
                        if (!int.TryParse(item.orders, out orders))
                        {
                            item.orders = (i + 1).ToString();
                        }
                    }
                }
                DapperContext db = DapperContext.GetInstance();
                // The keys use the server's TeacherId, so cached rows for other teachers of the
                // same class are left alone.
                var keys = new { detail.Id, detail.TeacherId, detail.UserId };
                // Deleting before the bulk inserts makes a re-fetch replace the cached rows rather
                // than duplicate them.
                db.ExecuteNonQuery("delete from ClassDetail where myClassId = @Id and teacherId = @TeacherId and UserId = @UserId", keys);
                db.ExecuteNonQuery("delete from ClassChapter where MyClassId = @Id and TeacherId = @TeacherId and UserId = @UserId", keys);
                db.ExecuteNonQuery("delete from ClassDetailList where Id = @Id and TeacherId = @TeacherId and UserId = @UserId", keys);
                db.SqlBulkCopyByDatatable("ClassDetailList", new List<ClassDetailList> { detail });
                db.SqlBulkCopyByDatatable("ClassChapter", detail.MyClassChapter);
                // The lessons of all chapters are flattened into one insert. Their ChapterID was
                // set above, which is how GetCache regroups them.
                db.SqlBulkCopyByDatatable("ClassDetail", detail.MyClassChapter.SelectMany(x => x.MyClassDetail).ToList());
                return detail;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 缓存的课程详情；teacherId 为 "0"（默认老师）时取该班级缓存的第一位老师
        /// </summary>
        private ClassDetailList GetCache(string id, string teacherId, string userId)
        {
            DapperContext db = DapperContext.GetInstance();
            // A teacherId of "0" matches any teacher, and ordering by rowid picks the row inserted
            // first. For example, with T5 cached before T7, "0" returns T5.
            ClassDetailList detail = db.GetFirst<ClassDetailList>("select * from ClassDetailList where Id = @id and UserId = @userId and (@teacherId = '0' or TeacherId = @teacherId) order by rowid",
                new { id, teacherId, userId });
            if (detail == null)
            {
                return null;
            }
            // The found row's own TeacherId is used, so in the "0" case the chapters loaded belong
            // to the teacher actually returned.
            var keys = new { detail.Id, detail.TeacherId, detail.UserId };
            detail.MyClassChapter = db.GetList<ClassChapter>("select * from ClassChapter where MyClassId = @Id and TeacherId = @TeacherId and UserId = @UserId order by [Order], rowid", keys);
            List<ClassDetail> items = db.GetList<ClassDetail>("select * from ClassDetail where myClassId = @Id and teacherId = @TeacherId and UserId = @UserId order by rowid", keys);
            // Lessons are attached to chapters by ChapterID. A lesson whose ChapterID matches no
            // chapter is left out of the tree.
            detail.MyClassChapter.ForEach(x => x.MyClassDetail = items.Where(k => k.ChapterID == x.ChapterID).ToList());
            return detail;
        }

        /// <summary>
        /// 保存可下载状态 IsDown（该用户该班级的所有老师版本）
        /// </summary>
        /// <param name="detail"></param>
        public void UpdateCourseDetail(ClassDetailList detail)
        {
            try
            {
                // Id here is the class key that GetDetail stored, that is, the version's class ID
                // or the course ID.
                DapperContext.GetInstance().ExecuteNonQuery("update ClassDetailList set IsDown = @IsDown where Id = @Id and UserId = @UserId", new { detail.IsDown, detail.Id, detail.UserId });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 删除用户的课程详情缓存
        /// </summary>
        /// <param name="userId"></param>
        public void DeleteALL(string userId)
        {
            try
            {
                // Child tables are cleared before ClassDetailList, the same order GetDetail uses
                // when replacing an entry.
                DapperContext.GetInstance().ExecuteNonQuery("delete from ClassDetail where UserId = @userId", new { userId });
                DapperContext.GetInstance().ExecuteNonQuery("delete from ClassChapter where UserId = @userId", new { userId });
                DapperContext.GetInstance().ExecuteNonQuery("delete from ClassDetailList where UserId = @userId", new { userId });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
