using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elrivio.Entity
{
    /// <summary>
    /// 章（表 ClassChapter）
    /// </summary>
    public class ClassChapter
    {
        /// <summary>
        /// 章标识
        /// </summary>
        public string ChapterID { get; set; } = "";

        /// <summary>
        /// 章ID
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// 排序
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// 章名称
        /// </summary>
        public string ChapterName { get; set; } = "";

        /// <summary>
        /// 节
        /// </summary>
        [NotMapped]
        public List<ClassDetail> MyClassDetail { get; set; } = new List<ClassDetail>();

        /// <summary>
        /// 老师ID
        /// </summary>
        public string TeacherId { get; set; } = "";

        /// <summary>
        /// 班级ID
        /// </summary>
        public string MyClassId { get; set; } = "";

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; } = "";
    }
}
