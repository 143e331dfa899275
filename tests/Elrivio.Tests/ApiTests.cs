using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.Service.Business;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Xunit;

namespace Elrivio.Tests
{
    /// <summary>
    /// ApiTests 读写本地库的测试体所在的安装目录，ApiServer 指向给定地址
    /// </summary>
    public static class ApiDomain
    {
        /// <summary>
        /// 指向学校服务器替身的安装目录
        /// </summary>
        public static readonly Lazy<string> OnlineFolder = new Lazy<string>(() => NewFolder(SchoolServerHost.Start(), null));

        public static readonly Lazy<TestDomain> Online = new Lazy<TestDomain>(() => FreshInstall.Create<TestDomain>(OnlineFolder.Value));

        /// <summary>
        /// 新安装目录；dbFile 不为空时带上这个数据库
        /// </summary>
        public static string NewFolder(string apiServer, string dbFile)
        {
            string folder = FreshInstall.NewFolder();
            if (dbFile != null)
            {
                File.Copy(dbFile, folder + "Elrivio.db");
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(folder + "Elrivio.Tests.dll.config");
            ((XmlElement)doc.SelectSingleNode("/configuration/appSettings/add[@key='ApiServer']")).SetAttribute("value", apiServer);
            doc.Save(folder + "Elrivio.Tests.dll.config");
            return folder;
        }
    }

    /// <summary>
    /// 学校服务器接口：客户端服务经 IocContainer 取得（与播放器、Windows 服务一样），对 stubs/SchoolServer 替身调用。
    /// 替身数据见 stubs/SchoolServer/SchoolData.json：student1（10001）报了 501（有协议 22）和组合班 520，student2（10002）的 501 已于 2020-06-30 过期
    /// </summary>
    public class ApiTests
    {
        private static readonly User Student1 = new User { UserId = "10001" };

        private static readonly User Student2 = new User { UserId = "10002" };

        public ApiTests()
        {
            SchoolServerHost.Start();
            IocContainer.GetInstance().Builder(typeof(Elrivio.Service.IDependency).Assembly);
        }

        private static T Resolve<T>()
        {
            return IocContainer.GetInstance().Resolve<T>();
        }

        private static void Online(string body)
        {
            Assert.Null(ApiDomain.Online.Value.Run(typeof(ApiTests).AssemblyQualifiedName, body));
        }

        [Fact]
        public void LoginReturnsTheUserOrFillsError()
        {
            string error = "";
            User user = Resolve<ILoginService>().Login("student1", "123456", ref error, "", 2, "");
            Assert.Equal("10001", user.UserId);
            Assert.Equal("13800000001", user.Mobile);

            Assert.Null(Resolve<ILoginService>().Login("student1", "12345", ref error, "", 2, ""));
            Assert.Equal("用户名或密码错误", error);
        }

        [Fact]
        public void RepeatRefusesPlayAfterALoginElsewhere()
        {
            string error = "", msg = "";
            User user = Resolve<ILoginService>().Login("student2", "654321", ref error, "", 2, "");
            Assert.True(Resolve<ICourseApiService>().Repeat(ref msg, user));

            // 同一账号在另一台电脑登录
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.UploadString(SchoolServerHost.Start() + "login", "{\"UserName\":\"student2\",\"Pwd\":\"654321\",\"LoginNum\":2}");
            }
            Assert.False(Resolve<ICourseApiService>().Repeat(ref msg, user));
            Assert.Contains("其他地方登录", msg);
        }

        [Fact]
        public void AgreementIsSignedThenReadBack()
        {
            ICourseApiService api = Resolve<ICourseApiService>();
            UserProtoco before = api.GetUserProtoco(Student1, "501");
            Assert.Equal("student1", before.userName);
            Assert.Equal("会计基础精讲班", before.myClassName);

            Assert.True(api.Addprotoco(Student1, "11010519491231002X", "501", "13900000009", "张明"));
            UserProtoco after = api.GetUserProtoco(Student1, "501");
            Assert.Equal("11010519491231002X", after.codeId);
            Assert.Equal("13900000009", after.tel);
            // 无需签署的班级不收签署
            Assert.False(api.Addprotoco(Student1, "11010519491231002X", "520", "13900000009", "张明"));

            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                Assert.Contains("学员服务协议", client.DownloadString(new Uri(api.PlayProtocoContent("501"))));
            }
        }

        [Fact]
        public void IsdownNeedsTheWaiverAndRefusesAnExpiredClass()
        {
            ICourseApiService api = Resolve<ICourseApiService>();
            string msg;
            Assert.False(api.Isdown("601", Student1, out msg));
            Assert.Contains("自律守则", msg);
            Assert.True(api.Canceldown(Student1, "601"));
            Assert.True(api.Isdown("601", Student1, out msg));
            Assert.False(string.IsNullOrEmpty(msg));

            Assert.True(api.Canceldown(Student2, "501"));
            Assert.False(api.Isdown("501", Student2, out msg));
            Assert.Contains("过期", msg);
        }

        [Fact]
        public void DetailCarriesTheDerivedKeys()
        {
            Online(nameof(DetailCarriesTheDerivedKeysBody));
        }

        private static void DetailCarriesTheDerivedKeysBody()
        {
            ClassDetailList detail = Resolve<IClassDetailService>().GetDetail(Student1, "501", "0", "0");
            Assert.Equal("501", detail.Id);
            Assert.Equal("31", detail.TeacherId);
            ClassChapter chapter = detail.MyClassChapter[0];
            Assert.Equal("501" + "2024" + "1" + "1", chapter.ChapterID);
            Assert.Equal(chapter.ChapterID + "7001", chapter.MyClassDetail[0].ClassDetailId);
            Assert.All(detail.MyClassChapter.SelectMany(x => x.MyClassDetail), x => Assert.Equal(new[] { "501", "31" }, new[] { x.myClassId, x.teacherId }));

            // 选了版本时以版本的班级为 Id
            ClassDetailList version = Resolve<IClassDetailService>().GetDetail(Student1, "501", "601", "32");
            Assert.Equal("601", version.Id);
            Assert.Equal("601", version.MyClassChapter[0].MyClassDetail[0].myClassId);
        }

        [Fact]
        public void SubClassesAndEditionsComeFromTheServer()
        {
            Online(nameof(SubClassesAndEditionsComeFromTheServerBody));
        }

        private static void SubClassesAndEditionsComeFromTheServerBody()
        {
            List<ScomtentClassInfo> subs = Resolve<IScomtentClassService>().GetClasScomtent(Student1, "520");
            Assert.Equal(new[] { "521", "522" }, subs.Select(x => x.MyClassId));
            Assert.Equal("赵老师", subs[0].TeacherName);

            TeacherEdition edition = Resolve<ITeacherEditionService>().GetTeacherEdition(Student1, "501");
            Assert.Equal(new[] { "2025", "2024" }, edition.Years.Select(x => x.Yearth));
            TeacherInfo newest = edition.Years[0].Teacher[0];
            Assert.Equal(new[] { "601", "32" }, new[] { newest.MyClassId, newest.TeacherId });
        }

        [Fact]
        public void ClassListAndDetailAreServedFromTheCacheOffline()
        {
            Online(nameof(FetchClassesBody));
            string offline = ApiDomain.NewFolder("http://127.0.0.1:1/", ApiDomain.OnlineFolder.Value + "Elrivio.db");
            Assert.Null(FreshInstall.Create<TestDomain>(offline).Run(typeof(ApiTests).AssemblyQualifiedName, nameof(ServeCacheOfflineBody)));
        }

        private static void FetchClassesBody()
        {
            Resolve<IClassListService>().DeleteALL(Student1.UserId);
            string error = "";
            List<ClassList> list = Resolve<IClassListService>().GetUsercourse(Student1, ref error);
            Assert.Equal(new[] { "501", "520" }, list[0].MyClassList.Select(x => x.MyClassId));
            Assert.Equal("2099-12-31 23:59:59", list[0].MyClassList[0].EndDateTime);
            Assert.NotNull(Resolve<IClassDetailService>().GetDetail(Student1, "501", "0", "0"));
        }

        private static void ServeCacheOfflineBody()
        {
            string error = "";
            List<ClassList> list = Resolve<IClassListService>().GetUsercourse(Student1, ref error);
            Assert.Equal(new[] { "501", "520" }, list[0].MyClassList.Select(x => x.MyClassId));
            Assert.Null(Resolve<IClassListService>().GetUsercourse(Student2, ref error));
            Assert.False(string.IsNullOrEmpty(error));

            ClassDetailList detail = Resolve<IClassDetailService>().GetDetail(Student1, "501", "0", "31");
            Assert.Equal("501", detail.Id);
            Assert.Equal(3, detail.MyClassChapter.Sum(x => x.MyClassDetail.Count));
            Assert.Null(Resolve<IClassDetailService>().GetDetail(Student1, "521", "0", "0"));
        }

        [Fact]
        public void ValidityWritesTheServersEndTimeIntoTheRows()
        {
            Online(nameof(ValidityWritesTheServersEndTimeIntoTheRowsBody));
        }

        private static void ValidityWritesTheServersEndTimeIntoTheRowsBody()
        {
            // student2 的 501 在本地还记着旧的截止时间
            Resolve<IDownloadItemService>().Save(new List<DownloadItem> { new DownloadItem { MyClassId = "501", UserId = "10002", EndTime = new DateTime(2099, 1, 1), UpdateTime = DateTime.Now.AddDays(-2), AddTime = DateTime.Now } });
            List<DownloadItem> downloads = Resolve<IDownloadItemService>().GetALL("10002");
            Resolve<ICourseApiService>().GetMyClassValidity(Student2, downloads);
            Assert.Equal(new DateTime(2020, 6, 30, 23, 59, 59), downloads[0].EndTime);
            Assert.Empty(Resolve<IDownloadItemService>().GetByEndTime(DateTime.Now, "10002"));

            List<VideoPlayRecord> records = new List<VideoPlayRecord> { new VideoPlayRecord { MyClassId = "501", EndTime = new DateTime(2099, 1, 1) } };
            Resolve<ICourseApiService>().GetMyClassValidity(Student2, records);
            Assert.Equal(new DateTime(2020, 6, 30, 23, 59, 59), records[0].EndTime);
        }
    }
}
