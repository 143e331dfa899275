using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elrivio.Entity
{
    /// <summary>
    /// 课程详情（表 ClassDetailList，键 Id + TeacherId + UserId）
    /// </summary>
    public class ClassDetailList
    {
        /// <summary>
        /// 班级ID（版本ID，未选版本时为课程ID）
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// 班级ID
        /// </summary>
        public string MyClassId { get; set; } = "";

        /// <summary>
        /// 班级名称
        /// </summary>
        public string MyClassName { get; set; } = "";

        /// <summary>
        /// 老师名称
        /// </summary>
        public string TeacherName { get; set; } = "";

        /// <summary>
        /// 老师ID
        /// </summary>
        public string TeacherId { get; set; } = "";

        /// <summary>
        /// 封面图片地址
        /// </summary>
        public string Coverpic { get; set; } = "";

        /// <summary>
        /// 年份
        /// </summary>
        public string YearTh { get; set; } = "";

        /// <summary>
        /// 课程数
        /// </summary>
        public string CourseNum { get; set; } = "";

        /// <summary>
        /// 是否可下载 0/1
        /// </summary>
        public int IsDown { get; set; }

        /// <summary>
        /// 章
        /// </summary>
        [NotMapped]
        public List<ClassChapter> MyClassChapter { get; set; } = new List<ClassChapter>();

        /// <summary>
        /// 课程ID（题库地址用）
        /// </summary>
        public string ClassId { get; set; } = "";

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; } = "";
    }
}
