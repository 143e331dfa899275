using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elrivio.Entity
{
    /// <summary>
    /// 班级的年份与版本（按班级序列化为 JSON 存入表 TeacherEdition(UserId, ClassId, Json)）
    /// </summary>
    public class TeacherEdition
    {
        /// <summary>
        /// 年份
        /// </summary>
        [NotMapped]
        public List<Years> Years { get; set; } = new List<Years>();

        /// <summary>
        /// 老师
        /// </summary>
        [NotMapped]
        public List<TeacherInfo> Teacher { get; set; } = new List<TeacherInfo>();
    }
}
