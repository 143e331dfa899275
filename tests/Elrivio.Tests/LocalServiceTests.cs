/*
 * Exercises the local data services against a database created from the shipped schema. Each Fact
 * only forwards the name of its private static body to one TestDomain in a shared fresh install.
 * There the body resolves services from the IoC container and checks the results, sometimes
 * directly through DapperContext. All bodies share that one database, so each uses a new user id
 * or a unique name to keep other tests' rows out of its counts. A non-null string from the domain
 * is the failure text, and the Assert fails on it.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Elrivio.Tests
{
    /// <summary>
    /// 本地服务：与播放器一样经 IocContainer 取得，读写由随附表结构新建的数据库
    /// </summary>
    public class LocalServiceTests
    {
        /// <summary>
        /// 由随附表结构新建数据库的安装目录
        /// </summary>
        private static readonly Lazy<TestDomain> Install = new Lazy<TestDomain>(() => FreshInstall.Create<TestDomain>(FreshInstall.NewFolder()));

        /// <summary>
        /// The first call creates the install folder and its domain through the lazy field, and
        /// later calls reuse them, so the database persists across tests in this class. The
        /// assembly-qualified name lets Type.GetType find this class from inside the other domain.
        /// </summary>
        private static void Run(string body)
        {
            Assert.Null(Install.Value.Run(typeof(LocalServiceTests).AssemblyQualifiedName, body));
        }

        /// <summary>
        /// Runs inside the fresh domain, so it sees the container that TestDomain.Run built there.
        /// </summary>
        private static T Resolve<T>()
        {
            return IocContainer.GetInstance().Resolve<T>();
        }

        /// <summary>
        /// 每个测试自己的用户
        /// </summary>
        private static string NewUserId()
        {
            return Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void ShippedSchemaHoldsEveryTableWithEveryStoredProperty()
        {
            Run(nameof(ShippedSchemaHoldsEveryTableWithEveryStoredPropertyBody));
        }

        private static void ShippedSchemaHoldsEveryTableWithEveryStoredPropertyBody()
        {
            string[] tables = { "LoginAuto", "SetUpItem", "ClassInfo", "ScomtentClassInfo", "ClassDetailList", "ClassChapter", "ClassDetail",
                "TeacherEdition", "DownloadItem", "VideoPlayRecord", "BlackList", "ViolationUser" };
            DapperContext db = DapperContext.GetInstance();
            // sqlite_master lists schema objects; type='table' keeps only tables.
            List<string> present = db.GetList<dynamic>("select name from sqlite_master where type='table'").Select(r => (string)r.name).ToList();
            foreach (string table in tables)
            {
                Assert.Contains(table, present);
                List<string> columns = db.GetList<dynamic>("select name from pragma_table_info(@table)", new { table }).Select(r => (string)r.name).ToList();
                // SqlBulkCopyByDatatable 按实体属性名写入每个非 NotMapped、非 DatabaseGenerated 属性
                var stored = typeof(User).Assembly.GetType("Elrivio.Entity." + table).GetProperties()
                    .Where(p => p.GetCustomAttributes(typeof(NotMappedAttribute), false).Length == 0);
                // The message names table.property, so a failure shows exactly which column is
                // missing.
                foreach (var property in stored)
                {
                    Assert.True(columns.Contains(property.Name), table + "." + property.Name);
                }
            }
        }

        [Fact]
        public void RememberedLoginIsUpsertedByUserAndTheLastSavedIsReadBack()
        {
            Run(nameof(RememberedLoginIsUpsertedByUserAndTheLastSavedIsReadBackBody));
        }

        /// <summary>
        /// A second save with the same UserId must update that row rather than add one. The third
        /// save replaces p1 with p3 and sets AutoLogin, and LoginAuto() is expected to return this
        /// last-saved user, not the second one inserted.
        /// </summary>
        private static void RememberedLoginIsUpsertedByUserAndTheLastSavedIsReadBackBody()
        {
            ILoginService service = Resolve<ILoginService>();
            string first = NewUserId(), second = NewUserId();
            service.SaveOrUpdateLoginAuto(new LoginAuto { UserId = first, UserName = "a", UserPwd = "p1", keepPassword = 1 });
            service.SaveOrUpdateLoginAuto(new LoginAuto { UserId = second, UserName = "b", UserPwd = "p2" });
            service.SaveOrUpdateLoginAuto(new LoginAuto { UserId = first, UserName = "a", UserPwd = "p3", keepPassword = 1, AutoLogin = 1 });

            LoginAuto last = service.LoginAuto();
            Assert.Equal(first, last.UserId);
            Assert.Equal("p3", last.UserPwd);
            // The flags are numeric; Convert.ToBoolean maps 1 to true and 0 to false.
            Assert.True(Convert.ToBoolean(last.keepPassword) && Convert.ToBoolean(last.AutoLogin));
            // Exactly one row for the first user proves that the third save did not insert a
            // duplicate.
            Assert.Single(DapperContext.GetInstance().GetList<LoginAuto>("select * from LoginAuto where UserId = @first", new { first }));
        }

        [Fact]
        public void SettingsAreUpsertedByUser()
        {
            Run(nameof(SettingsAreUpsertedByUserBody));
        }

        private static void SettingsAreUpsertedByUserBody()
        {
            ISetUpItemService service = Resolve<ISetUpItemService>();
            string userId = NewUserId();
            // An unknown user has no settings row, so null is expected rather than defaults.
            Assert.Null(service.GetByUserId(userId));

            service.AddOrUpdate(new SetUpItem { UserID = userId, VideoPath = "D:\\a\\", Definition = "高清" });
            // The second call for the same user replaces the first: all three fields must hold the
            // later values, and only one row may exist.
            service.AddOrUpdate(new SetUpItem { UserID = userId, VideoPath = "E:\\b\\", Definition = "超清", IsAutoDownLoad = true });

            SetUpItem item = service.GetByUserId(userId);
            Assert.Equal("E:\\b\\", item.VideoPath);
            Assert.Equal("超清", item.Definition);
            Assert.True(item.IsAutoDownLoad);
            Assert.Single(DapperContext.GetInstance().GetList<SetUpItem>("select * from SetUpItem where UserID = @userId", new { userId }));
        }

        [Fact]
        public void DownloadsAreReadByClassTeacherAndEndTimeThenDeleted()
        {
            Run(nameof(DownloadsAreReadByClassTeacherAndEndTimeThenDeletedBody));
        }

        private static void DownloadsAreReadByClassTeacherAndEndTimeThenDeletedBody()
        {
            IDownloadItemService service = Resolve<IDownloadItemService>();
            string userId = NewUserId();
            DateTime now = DateTime.Now;
            // Four downloads for one user: three for teacher t1, inserted out of order, and one
            // for t2 whose EndTime has already passed.
            service.Save(new List<DownloadItem>
            {
                new DownloadItem { UserId = userId, MyClassId = "c1", TeacherId = "t1", TeacherName = "张", ChapterIndex = 1, Orders = 2, name = "1-2", EndTime = now.AddDays(1), VideoSize = 3L * 1024 * 1024 * 1024 },
                new DownloadItem { UserId = userId, MyClassId = "c1", TeacherId = "t1", TeacherName = "张", ChapterIndex = 0, Orders = 5, name = "0-5", EndTime = now.AddDays(1) },
                new DownloadItem { UserId = userId, MyClassId = "c1", TeacherId = "t1", TeacherName = "张", ChapterIndex = 1, Orders = 1, name = "1-1", EndTime = now.AddDays(1) },
                new DownloadItem { UserId = userId, MyClassId = "c1", TeacherId = "t2", TeacherName = "李", ChapterIndex = 0, Orders = 1, name = "old", EndTime = now.AddDays(-1) }
            });

            List<DownloadItem> byTeacherId = service.GetByMyClassIdAndTeacherID("c1", "t1", userId);
            // The expected order follows ChapterIndex and then Orders, (0,5), (1,1), (1,2), rather
            // than insertion order.
            Assert.Equal(new[] { "0-5", "1-1", "1-2" }, byTeacherId.Select(x => x.name));
            // 3 GiB is 3221225472, above int's maximum, so this checks that VideoSize round-trips
            // as a 64-bit value.
            Assert.Equal(3L * 1024 * 1024 * 1024, byTeacherId[2].VideoSize);
            Assert.Equal(new[] { "old" }, service.GetByMyClassIdAndTeacherName("c1", "李", userId).Select(x => x.name));
            // Three is expected: the t2 item ended a day before now and is left out.
            Assert.Equal(3, service.GetByEndTime(now, userId).Count);
            // The same class and teacher under a new user id yields nothing, so the queries are
            // scoped by user.
            Assert.Empty(service.GetByMyClassIdAndTeacherID("c1", "t1", NewUserId()));

            // byTeacherId[0] is the 0-5 item, so only 1-1 and 1-2 should remain.
            service.DeleteById(byTeacherId[0].Id);
            Assert.Equal(new[] { "1-1", "1-2" }, service.GetByMyClassIdAndTeacherID("c1", "t1", userId).Select(x => x.name));
            // Removes every t1 download in c1 for this user, which leaves only the t2 item.
            service.DeleteByMyclassId("c1", "t1", userId);
            Assert.Equal(new[] { "old" }, service.GetALL(userId).Select(x => x.name));
        }

        [Fact]
        public void PlayRecordsAreUpdatedListedNewestFirstAndDeleted()
        {
            Run(nameof(PlayRecordsAreUpdatedListedNewestFirstAndDeletedBody));
        }

        private static void PlayRecordsAreUpdatedListedNewestFirstAndDeletedBody()
        {
            IVideoPlayRecordService service = Resolve<IVideoPlayRecordService>();
            string userId = NewUserId();
            DateTime now = DateTime.Now;
            service.Save(new VideoPlayRecord { UserId = userId, MyClassId = "c1", TeacherId = "t1", Position = "10", PlayDate = now.AddHours(-2) });
            service.Save(new VideoPlayRecord { UserId = userId, MyClassId = "c2", TeacherId = "t1", Position = "20", PlayDate = now.AddHours(-1) });
            // c2 was played an hour after c1, so the newest PlayDate comes first.
            Assert.Equal(new[] { "c2", "c1" }, service.GetALL(userId).Select(x => x.MyClassId));

            // 播放器的做法：新对象带上旧记录的 Id 再修改
            VideoPlayRecord old = service.GetByMyClassIdAndTeacherId("c1", "t1", userId);
            // Passing the old Id makes Update change that row. Its PlayDate of now moves c1 to the
            // front of the list.
            service.Update(new VideoPlayRecord { Id = old.Id, UserId = userId, MyClassId = "c1", TeacherId = "t1", Position = "99", PlayDate = now });
            List<VideoPlayRecord> all = service.GetALL(userId);
            Assert.Equal(new[] { "c1", "c2" }, all.Select(x => x.MyClassId));
            Assert.Equal("99", all[0].Position);
            // The unchanged Id shows an in-place update rather than a delete followed by an
            // insert.
            Assert.Equal(old.Id, all[0].Id);

            // The two-argument Delete removes one record by Id. The one-argument call below
            // removes all of this user's records.
            service.Delete(userId, all[1].Id);
            Assert.Equal(new[] { "c1" }, service.GetALL(userId).Select(x => x.MyClassId));
            Assert.Null(service.GetByMyClassIdAndTeacherId("c2", "t1", userId));
            service.Delete(userId);
            Assert.Empty(service.GetALL(userId));
        }

        [Fact]
        public void SavedViolationsAreReturnedAsNotUploaded()
        {
            Run(nameof(SavedViolationsAreReturnedAsNotUploadedBody));
        }

        /// <summary>
        /// ViolationUser.UserId is numeric and shared, so the unique process-name prefix is what
        /// separates this test's rows from others.
        /// </summary>
        private static void SavedViolationsAreReturnedAsNotUploadedBody()
        {
            IViolationService service = Resolve<IViolationService>();
            string process = "p" + NewUserId();
            service.SaveViolationUser(new List<ViolationUser>
            {
                new ViolationUser { IsUpload = 0, BlackId = 3, AddDate = DateTime.Now, ProcessName = process, UserId = 1001 },
                new ViolationUser { IsUpload = 0, BlackId = 4, AddDate = DateTime.Now, ProcessName = process + "x", UserId = 1001 }
            });
            // 上传后的行 IsUpload = 1，不再返回
            DapperContext.GetInstance().ExecuteNonQuery("update ViolationUser set IsUpload = 1 where ProcessName = @name", new { name = process + "x" });

            // The prefix filter keeps only this test's two rows. Of those, only BlackId 3 still
            // has IsUpload 0.
            List<ViolationUser> pending = service.GetViolationUser(1).Where(x => x.ProcessName.StartsWith(process)).ToList();
            Assert.Equal(new[] { 3 }, pending.Select(x => x.BlackId));
        }

        [Fact]
        public void SigningChangesOnlyTheAgreementStateOfTheCachedClass()
        {
            Run(nameof(SigningChangesOnlyTheAgreementStateOfTheCachedClassBody));
        }

        /// <summary>
        /// The rows are inserted directly, and then UpdateXieYiState receives an object with only
        /// id, user and XieyiId set. The asserts require c1's other columns to stay unchanged and
        /// c2 to keep XieyiId 0.
        /// </summary>
        private static void SigningChangesOnlyTheAgreementStateOfTheCachedClassBody()
        {
            IClassListService service = Resolve<IClassListService>();
            string userId = NewUserId();
            DapperContext.GetInstance().SqlBulkCopyByDatatable("ClassInfo", new List<ClassInfo>
            {
                new ClassInfo { UserId = userId, MyClassId = "c1", MyClassName = "会计", XieyiId = "0", EndDateTime = "2030-01-01" },
                new ClassInfo { UserId = userId, MyClassId = "c2", MyClassName = "审计", XieyiId = "0" }
            });

            service.UpdateXieYiState(new ClassInfo { MyClassId = "c1", XieyiId = "22", UserId = userId });

            ClassInfo signed = service.GetByMyClassId("c1", userId);
            Assert.Equal("22", signed.XieyiId);
            Assert.Equal("会计", signed.MyClassName);
            Assert.Equal("2030-01-01", signed.EndDateTime);
            Assert.Equal("0", service.GetByMyClassId("c2", userId).XieyiId);
        }

        [Fact]
        public void ClassCacheIsClearedPerUser()
        {
            Run(nameof(ClassCacheIsClearedPerUserBody));
        }

        /// <summary>
        /// Two users each get one row in five class tables. The three DeleteALL calls for userId
        /// must empty all five tables for that user and leave the other user's rows.
        /// </summary>
        private static void ClassCacheIsClearedPerUserBody()
        {
            string userId = NewUserId(), other = NewUserId();
            DapperContext db = DapperContext.GetInstance();
            foreach (string id in new[] { userId, other })
            {
                db.SqlBulkCopyByDatatable("ClassInfo", new List<ClassInfo> { new ClassInfo { UserId = id, MyClassId = "c1" } });
                db.SqlBulkCopyByDatatable("ScomtentClassInfo", new List<ScomtentClassInfo> { new ScomtentClassInfo { UserId = id, ParentMyClassId = "c1", MyClassId = "s1" } });
                db.SqlBulkCopyByDatatable("ClassDetailList", new List<ClassDetailList> { new ClassDetailList { UserId = id, Id = "c1", TeacherId = "t1" } });
                db.SqlBulkCopyByDatatable("ClassChapter", new List<ClassChapter> { new ClassChapter { UserId = id, MyClassId = "c1", ID = "h1", Order = 1 } });
                db.SqlBulkCopyByDatatable("ClassDetail", new List<ClassDetail> { new ClassDetail { UserId = id, myClassId = "c1", dCourseId = "d1" } });
            }
            // 同意自律守则后保存可下载状态
            Resolve<IClassDetailService>().UpdateCourseDetail(new ClassDetailList { UserId = userId, Id = "c1", TeacherId = "t1", IsDown = 1 });
            // Only userId's row gets IsDown = 1; the other user's row with the same Id and
            // TeacherId stays at 0.
            Assert.Equal(1, db.GetFirst<ClassDetailList>("select * from ClassDetailList where UserId = @userId", new { userId }).IsDown);
            Assert.Equal(0, db.GetFirst<ClassDetailList>("select * from ClassDetailList where UserId = @other", new { other }).IsDown);

            // Only the combined result is asserted, so a change must still clear all five tables
            // through these three calls.
            Resolve<IClassListService>().DeleteALL(userId);
            Resolve<IScomtentClassService>().DeleteALL(userId);
            Resolve<IClassDetailService>().DeleteALL(userId);

            foreach (string table in new[] { "ClassInfo", "ScomtentClassInfo", "ClassDetailList", "ClassChapter", "ClassDetail" })
            {
                // Table names are concatenated because SQLite cannot bind identifiers; here they
                // come only from the fixed array.
                Assert.Empty(db.GetList<dynamic>("select * from " + table + " where UserId = @userId", new { userId }));
                Assert.Single(db.GetList<dynamic>("select * from " + table + " where UserId = @other", new { other }));
            }
            // The service lookup must also return null once the user's classes are cleared.
            Assert.Null(Resolve<IClassListService>().GetByMyClassId("c1", userId));
        }
    }
}
