using System.Collections.Generic;

namespace Elrivio.Entity
{
    /// <summary>
    /// 我的班级列表
    /// </summary>
    public class ClassList
    {
        /// <summary>
        /// 班级
        /// </summary>
        public List<ClassInfo> MyClassList { get; set; } = new List<ClassInfo>();
    }
}
