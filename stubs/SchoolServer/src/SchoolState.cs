// 替身：学校 Web API 服务器的业务规则。数据来自 SchoolData.json，客户端送来的内容保存在内存中，
// 每个应答都由这两者算出。班级截止时间已过即为过期（有效期、下载权限），替身从不放行。
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SchoolServer
{
    /// <summary>
    /// 数据与内存状态
    /// </summary>
    public class SchoolState
    {
        private readonly object sync = new object();

        private readonly string dataDir;

        private readonly SchoolData data;

        private readonly Random random = new Random();

        /// <summary>验证码：会话ID -> 验证码</summary>
        public Dictionary<string, string> Captchas { get; } = new Dictionary<string, string>();

        /// <summary>登录会话：用户ID -> 最近一次登录的令牌</summary>
        public Dictionary<string, string> Sessions { get; } = new Dictionary<string, string>();

        /// <summary>签署的协议：用户ID|班级ID -> 签署内容</summary>
        public Dictionary<string, JObject> Signatures { get; } = new Dictionary<string, JObject>();

        /// <summary>放弃7天无理由（取得下载权限）：用户ID|班级ID</summary>
        public HashSet<string> Waivers { get; } = new HashSet<string>();

        /// <summary>学习记录（每个用户、班级、老师一条）</summary>
        public List<JObject> StudyRecords { get; } = new List<JObject>();

        /// <summary>学习时长（每次观看一条）</summary>
        public List<JObject> StudyTimes { get; } = new List<JObject>();

        /// <summary>违规记录</summary>
        public List<JObject> Violations { get; } = new List<JObject>();

        public SchoolState(string dataDir)
        {
            this.dataDir = dataDir;
            data = JsonConvert.DeserializeObject<SchoolData>(File.ReadAllText(Path.Combine(dataDir, "SchoolData.json")));
        }

        /// <summary>
        /// 按路径处理 JSON 接口，未知路径返回 null
        /// </summary>
        public ApiReply Dispatch(string path, NameValueCollection query, string body, string sessionId, string baseUrl)
        {
            JObject json = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            lock (sync)
            {
                switch (path)
                {
                    case "login": return Login(json, sessionId);
                    case "user/repeat": return Repeat((string)json["UserId"], (string)json["Token"]);
                    case "class/list": return ClassList(query["userId"]);
                    case "class/sub": return SubClasses(query["userId"], query["myClassId"]);
                    case "class/detail": return Detail(query["userId"], query["myClassId"], query["teacherId"]);
                    case "class/edition": return Edition(query["userId"], query["classId"]);
                    case "class/canceldown": return Canceldown((string)json["UserId"], (string)json["MyClassId"]);
                    case "class/isdown": return Isdown(query["userId"], query["myClassId"]);
                    case "class/validity": return Validity((string)json["UserId"], json["MyClassIds"].Values<string>());
                    case "protoco/user": return UserProtoco(query["userId"], query["myClassId"]);
                    case "protoco/sign": return Sign(json);
                    case "protoco/content": return AgreementUrl(query["myClassId"], baseUrl);
                    case "study/record": return UploadRecords((string)json["UserId"], json["Records"].Children<JObject>());
                    case "study/time": return UploadTimes((string)json["UserId"], json["Times"].Children<JObject>());
                    case "study/newest": return NewestRecords(query["userId"]);
                    case "study/delete": return DeleteRecords((string)json["UserId"], json["Records"].Children<JObject>());
                    case "blacklist": return ApiReply.Ok(data.BlackList);
                    case "violation/upload": return UploadViolations(json["Users"].Children<JObject>());
                    default: return null;
                }
            }
        }

        #region 登录

        /// <summary>
        /// 新验证码，返回图片（BMP）与会话ID
        /// </summary>
        public byte[] NewCaptcha(out string sessionId)
        {
            lock (sync)
            {
                sessionId = Guid.NewGuid().ToString("N");
                string code = random.Next(1000, 10000).ToString();
                Captchas[sessionId] = code;
                return Captcha.Bitmap(code, random);
            }
        }

        /// <summary>
        /// 登录。客户端第4次尝试时才显示验证码，那一次送来的验证码是显示之前读的，
        /// 所以 LoginNum 大于4（验证码已显示过）时才核对验证码。
        /// </summary>
        private ApiReply Login(JObject json, string sessionId)
        {
            int loginNum = (int?)json["LoginNum"] ?? 0;
            if (loginNum > 4)
            {
                string expected;
                if (sessionId == null || !Captchas.TryGetValue(sessionId, out expected)
                    || !string.Equals(expected, ((string)json["Code"] ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return ApiReply.Fail("验证码错误");
                }
                Captchas.Remove(sessionId);
            }
            UserData user = data.Users.FirstOrDefault(u => u.UserName == (string)json["UserName"]);
            if (user == null || user.Password != (string)json["Pwd"])
            {
                return ApiReply.Fail("用户名或密码错误");
            }
            string token = Guid.NewGuid().ToString("N");
            Sessions[user.UserId] = token;
            return ApiReply.Ok(new { user.UserId, user.NickName, user.Mobile, Token = token });
        }

        /// <summary>
        /// 是否仍是该账号最近一次登录（同一账号在别处登录后，旧的登录不能再播放）
        /// </summary>
        private ApiReply Repeat(string userId, string token)
        {
            string current;
            if (Sessions.TryGetValue(userId ?? "", out current) && current == token)
            {
                return ApiReply.Ok(null);
            }
            return ApiReply.Fail("您的账号已在其他地方登录，请重新登录");
        }

        #endregion

        #region 班级

        private UserData FindUser(string userId)
        {
            return data.Users.FirstOrDefault(u => u.UserId == userId);
        }

        private ClassData FindClass(string myClassId)
        {
            return data.Classes.FirstOrDefault(c => c.MyClassId == myClassId);
        }

        /// <summary>
        /// 报一个班能进入的全部班级：本班、子班、新版班级及其各版本
        /// </summary>
        private HashSet<string> Reach(string myClassId)
        {
            HashSet<string> ids = new HashSet<string>();
            Queue<string> queue = new Queue<string>();
            queue.Enqueue(myClassId);
            while (queue.Count > 0)
            {
                string id = queue.Dequeue();
                if (!ids.Add(id))
                {
                    continue;
                }
                ClassData c = FindClass(id);
                List<string> next = new List<string>();
                if (c != null)
                {
                    next.AddRange(c.SubClasses);
                    next.Add(c.NewMyClassId);
                }
                foreach (EditionData edition in data.Editions.Where(e => e.ClassIds.Contains(id)))
                {
                    next.AddRange(edition.ClassIds);
                    next.AddRange(edition.Years.SelectMany(y => y.Teacher).Select(t => t.MyClassId));
                }
                foreach (string n in next.Where(n => !string.IsNullOrEmpty(n) && n != "0"))
                {
                    queue.Enqueue(n);
                }
            }
            return ids;
        }

        /// <summary>
        /// 用户能进入该班级时返回其截止时间（多个报班取最晚），否则 null
        /// </summary>
        private DateTime? EndDate(UserData user, string myClassId)
        {
            if (user == null)
            {
                return null;
            }
            List<DateTime> ends = user.Classes.Where(e => Reach(e.MyClassId).Contains(myClassId ?? ""))
                .Select(e => DateTime.Parse(e.EndDateTime, CultureInfo.InvariantCulture)).ToList();
            return ends.Count > 0 ? ends.Max() : (DateTime?)null;
        }

        private int CourseNum(ClassData c)
        {
            TeacherData teacher = c.Teachers.FirstOrDefault();
            if (teacher != null)
            {
                return teacher.Chapters.Sum(ch => ch.Lessons.Count);
            }
            return c.SubClasses.Select(FindClass).Where(s => s != null).Sum(s => CourseNum(s));
        }

        private ApiReply ClassList(string userId)
        {
            UserData user = FindUser(userId);
            if (user == null)
            {
                return ApiReply.Fail("用户不存在");
            }
            var list = user.Classes.Select(e => new { e, c = FindClass(e.MyClassId) }).Where(x => x.c != null).Select(x =>
            {
                AgreementData agreement = data.Agreements.FirstOrDefault(a => a.Id == x.c.AgreementId);
                // 0 未签署，1 无需签署，大于1 已签署的协议ID
                string xieyiId = agreement == null ? "1" : Signatures.ContainsKey(user.UserId + "|" + x.c.MyClassId) ? agreement.Id : "0";
                return new
                {
                    x.c.MyClassId,
                    XieyiId = xieyiId,
                    x.c.MyClassName,
                    tecaherName = x.c.Teachers.Select(t => t.TeacherName).FirstOrDefault() ?? "",
                    courseNum = CourseNum(x.c).ToString(),
                    x.e.EndDateTime,
                    x.c.Coverpic,
                    BzcName = agreement == null ? "" : agreement.BzcName,
                    XieyiName = agreement == null ? "" : agreement.Name,
                    x.c.ZhuHeTf,
                    x.c.NewMyClassId
                };
            }).ToList();
            return ApiReply.Ok(list);
        }

        private ApiReply SubClasses(string userId, string myClassId)
        {
            ClassData c = FindClass(myClassId);
            if (c == null || EndDate(FindUser(userId), myClassId) == null)
            {
                return ApiReply.Fail("您未购买该班级");
            }
            return ApiReply.Ok(c.SubClasses.Select(FindClass).Where(s => s != null).Select(s => new
            {
                s.MyClassId,
                s.MyClassName,
                TeacherName = s.Teachers.Select(t => t.TeacherName).FirstOrDefault() ?? "",
                s.NewMyClassId
            }).ToList());
        }

        /// <summary>
        /// 班级某位老师的章节与课节，teacherId 为 "0" 时取默认老师
        /// </summary>
        private ApiReply Detail(string userId, string myClassId, string teacherId)
        {
            ClassData c = FindClass(myClassId);
            if (c == null || EndDate(FindUser(userId), myClassId) == null)
            {
                return ApiReply.Fail("您未购买该班级");
            }
            TeacherData teacher = string.IsNullOrEmpty(teacherId) || teacherId == "0"
                ? c.Teachers.FirstOrDefault() : c.Teachers.FirstOrDefault(t => t.TeacherId == teacherId);
            if (teacher == null)
            {
                return ApiReply.Fail("该班级没有这位老师的课程");
            }
            return ApiReply.Ok(new
            {
                c.MyClassId,
                c.MyClassName,
                teacher.TeacherName,
                teacher.TeacherId,
                c.Coverpic,
                teacher.YearTh,
                CourseNum = teacher.Chapters.Sum(ch => ch.Lessons.Count).ToString(),
                IsDown = Waivers.Contains(userId + "|" + myClassId) ? 1 : 0,
                c.ClassId,
                MyClassChapter = teacher.Chapters.Select(ch => new
                {
                    ch.ID,
                    ch.Order,
                    ch.ChapterName,
                    MyClassDetail = ch.Lessons
                })
            });
        }

        private ApiReply Edition(string userId, string classId)
        {
            if (EndDate(FindUser(userId), classId) == null)
            {
                return ApiReply.Fail("您未购买该班级");
            }
            EditionData edition = data.Editions.FirstOrDefault(e => e.ClassIds.Contains(classId));
            if (edition == null)
            {
                return ApiReply.Ok(null);
            }
            List<VersionData> teachers = edition.Years.SelectMany(y => y.Teacher).GroupBy(t => t.TeacherId).Select(g => g.First()).ToList();
            return ApiReply.Ok(new { edition.Years, Teacher = teachers });
        }

        /// <summary>
        /// 放弃7天无理由，取得该班级的下载权限
        /// </summary>
        private ApiReply Canceldown(string userId, string myClassId)
        {
            if (EndDate(FindUser(userId), myClassId) == null)
            {
                return ApiReply.Fail("您未购买该班级");
            }
            Waivers.Add(userId + "|" + myClassId);
            return ApiReply.Ok(null);
        }

        /// <summary>
        /// 下载权限：已购买、未过期、已放弃7天无理由
        /// </summary>
        private ApiReply Isdown(string userId, string myClassId)
        {
            DateTime? end = EndDate(FindUser(userId), myClassId);
            if (end == null)
            {
                return ApiReply.Fail("您未购买该班级，不能下载");
            }
            if (end.Value < DateTime.Now)
            {
                return ApiReply.Fail("该班级已于" + end.Value.ToString("yyyy-MM-dd") + "过期，不能下载");
            }
            if (!Waivers.Contains(userId + "|" + myClassId))
            {
                return ApiReply.Fail("请先同意《学员自律守则》后再下载");
            }
            return ApiReply.Ok(null, "已开通下载权限");
        }

        /// <summary>
        /// 各班级的截止时间，未购买的为空
        /// </summary>
        private ApiReply Validity(string userId, IEnumerable<string> myClassIds)
        {
            UserData user = FindUser(userId);
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string id in myClassIds.Where(x => x != null).Distinct())
            {
                DateTime? end = EndDate(user, id);
                result[id] = end == null ? "" : end.Value.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return ApiReply.Ok(result);
        }

        #endregion

        #region 协议

        private ApiReply UserProtoco(string userId, string myClassId)
        {
            UserData user = FindUser(userId);
            ClassData c = FindClass(myClassId);
            if (c == null || EndDate(user, myClassId) == null)
            {
                return ApiReply.Fail("您未购买该班级");
            }
            JObject signed;
            Signatures.TryGetValue(userId + "|" + myClassId, out signed);
            return ApiReply.Ok(new
            {
                trueName = signed != null ? (string)signed["TrueName"] : user.TrueName,
                userName = user.UserName,
                myClassName = c.MyClassName,
                myClassId = c.MyClassId,
                tel = signed != null ? (string)signed["Tel"] : "",
                bank = user.Bank,
                codeId = signed != null ? (string)signed["CodeId"] : ""
            });
        }

        private ApiReply Sign(JObject json)
        {
            string userId = (string)json["UserId"];
            string myClassId = (string)json["MyClassId"];
            ClassData c = FindClass(myClassId);
            if (c == null || EndDate(FindUser(userId), myClassId) == null)
            {
                return ApiReply.Fail("您未购买该班级");
            }
            if (!data.Agreements.Any(a => a.Id == c.AgreementId))
            {
                return ApiReply.Fail("该班级无需签署协议");
            }
            if (string.IsNullOrWhiteSpace((string)json["TrueName"]) || string.IsNullOrWhiteSpace((string)json["CodeId"]))
            {
                return ApiReply.Fail("请填写姓名与身份证号");
            }
            Signatures[userId + "|" + myClassId] = json;
            return ApiReply.Ok(c.AgreementId);
        }

        private ApiReply AgreementUrl(string myClassId, string baseUrl)
        {
            ClassData c = FindClass(myClassId);
            AgreementData agreement = c == null ? null : data.Agreements.FirstOrDefault(a => a.Id == c.AgreementId);
            if (agreement == null)
            {
                return ApiReply.Fail("该班级没有协议");
            }
            return ApiReply.Ok(baseUrl + "protoco/page/" + agreement.Id);
        }

        /// <summary>
        /// 协议页面
        /// </summary>
        public string AgreementPage(string id)
        {
            AgreementData agreement = data.Agreements.FirstOrDefault(a => a.Id == id);
            return agreement == null ? null : agreement.Html;
        }

        #endregion

        #region 学习记录、违规

        private static string RecordKey(JObject record)
        {
            return (string)record["MyClassId"] + "|" + (string)record["TeacherId"];
        }

        /// <summary>
        /// 学习记录：每个用户、班级、老师保留最新的一条
        /// </summary>
        private ApiReply UploadRecords(string userId, IEnumerable<JObject> records)
        {
            foreach (JObject record in records)
            {
                record["UserId"] = userId;
                JObject old = StudyRecords.FirstOrDefault(r => (string)r["UserId"] == userId && RecordKey(r) == RecordKey(record));
                if (old != null && (DateTime)old["PlayDate"] > (DateTime)record["PlayDate"])
                {
                    continue;
                }
                StudyRecords.Remove(old);
                StudyRecords.Add(record);
            }
            return ApiReply.Ok(StudyRecords.Count(r => (string)r["UserId"] == userId));
        }

        /// <summary>
        /// 学习时长：同一次观看（同一开始时间）只记一次，返回该用户今日学习秒数
        /// </summary>
        private ApiReply UploadTimes(string userId, IEnumerable<JObject> times)
        {
            foreach (JObject time in times)
            {
                time["UserId"] = userId;
                StudyTimes.RemoveAll(t => (string)t["UserId"] == userId && RecordKey(t) == RecordKey(time)
                    && (string)t["DCourseId"] == (string)time["DCourseId"] && (DateTime)t["StartPlayTime"] == (DateTime)time["StartPlayTime"]);
                StudyTimes.Add(time);
            }
            double seconds = StudyTimes.Where(t => (string)t["UserId"] == userId && ((DateTime)t["StartPlayTime"]).Date == DateTime.Today)
                .Sum(t => Math.Max(0, ((DateTime)t["EndPlayTime"] - (DateTime)t["StartPlayTime"]).TotalSeconds));
            return ApiReply.Ok((long)seconds);
        }

        /// <summary>
        /// 最近的学习记录，最新在前，带班级截止时间
        /// </summary>
        private ApiReply NewestRecords(string userId)
        {
            UserData user = FindUser(userId);
            if (user == null)
            {
                return ApiReply.Fail("用户不存在");
            }
            List<JObject> list = StudyRecords.Where(r => (string)r["UserId"] == userId).OrderByDescending(r => (DateTime)r["PlayDate"]).Take(20)
                .Select(r =>
                {
                    JObject copy = (JObject)r.DeepClone();
                    copy["EndTime"] = EndDate(user, (string)r["MyClassId"]) ?? DateTime.MinValue;
                    return copy;
                }).ToList();
            return ApiReply.Ok(list);
        }

        private ApiReply DeleteRecords(string userId, IEnumerable<JObject> records)
        {
            int count = 0;
            foreach (JObject record in records)
            {
                // 只删删除时已有的记录，之后又学习的不删
                count += StudyRecords.RemoveAll(r => (string)r["UserId"] == userId && RecordKey(r) == RecordKey(record) && (DateTime)r["PlayDate"] <= (DateTime)record["PlayDate"]);
            }
            return ApiReply.Ok(count);
        }

        private ApiReply UploadViolations(IEnumerable<JObject> users)
        {
            List<JObject> list = users.ToList();
            Violations.AddRange(list);
            return ApiReply.Ok(list.Count);
        }

        #endregion

        #region 版本更新

        /// <summary>
        /// 最新版本：版本号、大小（显示文本）、安装包地址
        /// </summary>
        public object UpdateLatest(string baseUrl)
        {
            byte[] zip = UpdatePackage(data.Update.LastVer + ".zip");
            if (zip == null)
            {
                return null;
            }
            string size = zip.Length >= 1024 * 1024 ? (zip.Length / 1024.0 / 1024.0).ToString("0.0") + "MB" : (zip.Length / 1024.0).ToString("0.0") + "KB";
            return new { data.Update.LastVer, LastVerSize = size, PackageUrl = baseUrl + "update/package/" + data.Update.LastVer + ".zip" };
        }

        /// <summary>
        /// 安装包：把最新版本文件夹里的文件即时压缩成 zip，文件名为 版本号.zip
        /// </summary>
        public byte[] UpdatePackage(string fileName)
        {
            string folder = Path.Combine(dataDir, data.Update.Folder);
            if (fileName != data.Update.LastVer + ".zip" || !Directory.Exists(folder))
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        string name = file.Substring(folder.Length).TrimStart('/', '\\').Replace('\\', '/');
                        using (Stream entry = archive.CreateEntry(name).Open())
                        {
                            byte[] bytes = File.ReadAllBytes(file);
                            entry.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                return stream.ToArray();
            }
        }

        #endregion
    }
}
