using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elrivio.Entity
{
    /// <summary>
    /// 年份及其版本
    /// </summary>
    public class Years
    {
        /// <summary>
        /// 年份
        /// </summary>
        public string Yearth { get; set; } = "";

        /// <summary>
        /// 该年份的版本
        /// </summary>
        [NotMapped]
        public List<TeacherInfo> Teacher { get; set; } = new List<TeacherInfo>();
    }
}
