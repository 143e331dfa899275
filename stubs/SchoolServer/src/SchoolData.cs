// 替身：学校 Web API 服务器的数据文件 SchoolData.json 的结构（代替学校服务器的数据库）。
using System.Collections.Generic;

namespace SchoolServer
{
    /// <summary>
    /// 数据文件
    /// </summary>
    public class SchoolData
    {
        public List<UserData> Users { get; set; } = new List<UserData>();
        public List<AgreementData> Agreements { get; set; } = new List<AgreementData>();
        public List<ClassData> Classes { get; set; } = new List<ClassData>();
        public List<EditionData> Editions { get; set; } = new List<EditionData>();
        public List<BlackData> BlackList { get; set; } = new List<BlackData>();
        public UpdateData Update { get; set; }
    }

    /// <summary>
    /// 学员及其所报班级
    /// </summary>
    public class UserData
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string NickName { get; set; }
        public string Mobile { get; set; }
        public string TrueName { get; set; }
        public string Bank { get; set; }
        public List<EnrollData> Classes { get; set; } = new List<EnrollData>();
    }

    /// <summary>
    /// 报班：班级与截止时间
    /// </summary>
    public class EnrollData
    {
        public string MyClassId { get; set; }
        public string EndDateTime { get; set; }
    }

    /// <summary>
    /// 协议
    /// </summary>
    public class AgreementData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string BzcName { get; set; }
        public string Html { get; set; }
    }

    /// <summary>
    /// 班级（主班、组合班的子班、新版班级）
    /// </summary>
    public class ClassData
    {
        public string MyClassId { get; set; }
        public string MyClassName { get; set; }
        public string AgreementId { get; set; }
        public string ZhuHeTf { get; set; }
        public string NewMyClassId { get; set; }
        public string Coverpic { get; set; }
        public string ClassId { get; set; }
        public List<string> SubClasses { get; set; } = new List<string>();
        public List<TeacherData> Teachers { get; set; } = new List<TeacherData>();
    }

    /// <summary>
    /// 班级中一位老师的课程（第一位为默认老师）
    /// </summary>
    public class TeacherData
    {
        public string TeacherId { get; set; }
        public string TeacherName { get; set; }
        public string YearTh { get; set; }
        public List<ChapterData> Chapters { get; set; } = new List<ChapterData>();
    }

    public class ChapterData
    {
        public string ID { get; set; }
        public int Order { get; set; }
        public string ChapterName { get; set; }
        public List<LessonData> Lessons { get; set; } = new List<LessonData>();
    }

    public class LessonData
    {
        public string dCourseId { get; set; }
        public string name { get; set; }
        public string outerVideoId { get; set; }
        public string orders { get; set; }
    }

    /// <summary>
    /// 一组班级共有的版本（年份 × 老师）
    /// </summary>
    public class EditionData
    {
        public List<string> ClassIds { get; set; } = new List<string>();
        public List<YearData> Years { get; set; } = new List<YearData>();
    }

    public class YearData
    {
        public string Yearth { get; set; }
        public List<VersionData> Teacher { get; set; } = new List<VersionData>();
    }

    public class VersionData
    {
        public string TeacherName { get; set; }
        public string VersionTitle { get; set; }
        public string MyClassId { get; set; }
        public string TeacherId { get; set; }
    }

    public class BlackData
    {
        public int ID { get; set; }
        public string ProcessName { get; set; }
    }

    /// <summary>
    /// 最新版本：版本号与新文件所在文件夹（相对数据目录）
    /// </summary>
    public class UpdateData
    {
        public string LastVer { get; set; }
        public string Folder { get; set; }
    }
}
