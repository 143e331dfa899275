using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elrivio.Entity
{
    /// <summary>
    /// 播放记录（表 VideoPlayRecord）
    /// </summary>
    public class VideoPlayRecord
    {
        /// <summary>
        /// 自增ID
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 班级ID
        /// </summary>
        public string MyClassId { get; set; } = "";

        /// <summary>
        /// 班级名称
        /// </summary>
        public string MyClassName { get; set; } = "";

        /// <summary>
        /// 视频标识
        /// </summary>
        public string OuterVideoId { get; set; } = "";

        /// <summary>
        /// 课节ID
        /// </summary>
        public string DCourseId { get; set; } = "";

        /// <summary>
        /// 课节名称
        /// </summary>
        public string DcourseName { get; set; } = "";

        /// <summary>
        /// 老师ID
        /// </summary>
        public string TeacherId { get; set; } = "";

        /// <summary>
        /// 年份
        /// </summary>
        public string YearTh { get; set; } = "";

        /// <summary>
        /// 老师名称
        /// </summary>
        public string TeacherName { get; set; } = "";

        /// <summary>
        /// 播放位置（秒）
        /// </summary>
        public string Position { get; set; } = "";

        /// <summary>
        /// 视频时长（秒）
        /// </summary>
        public string VideoTime { get; set; } = "";

        /// <summary>
        /// 清晰度 1/2/3
        /// </summary>
        public string BitRate { get; set; } = "";

        /// <summary>
        /// 班级截止时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 节序号
        /// </summary>
        public string JointIndex { get; set; } = "";

        /// <summary>
        /// 章序号
        /// </summary>
        public string ChapterIndex { get; set; } = "";

        /// <summary>
        /// 播放日期
        /// </summary>
        public DateTime PlayDate { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; } = "";

        /// <summary>
        /// 父级班级ID
        /// </summary>
        public string ParentClassid { get; set; } = "";

        /// <summary>
        /// 是否已同步
        /// </summary>
        public bool IsSynchro { get; set; }

        /// <summary>
        /// 是否删除 0/1
        /// </summary>
        public int IsDelete { get; set; }

        /// <summary>
        /// 开始播放时间
        /// </summary>
        public DateTime StartPlayTime { get; set; }
    }
}
