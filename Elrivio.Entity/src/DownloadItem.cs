using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elrivio.Entity
{
    /// <summary>
    /// 离线下载（表 DownloadItem）
    /// </summary>
    public class DownloadItem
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
        /// 老师ID
        /// </summary>
        public string TeacherId { get; set; } = "";

        /// <summary>
        /// 老师名称
        /// </summary>
        public string TeacherName { get; set; } = "";

        /// <summary>
        /// 父级班级ID
        /// </summary>
        public string ParentClassid { get; set; } = "";

        /// <summary>
        /// 年份
        /// </summary>
        public string YearTh { get; set; } = "";

        /// <summary>
        /// 班级截止时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; }

        /// <summary>
        /// 0 排队或未完成，1 下载完成
        /// </summary>
        public int IsDownloadState { get; set; }

        /// <summary>
        /// 节标识
        /// </summary>
        public string ClassDetailId { get; set; } = "";

        /// <summary>
        /// 视频标识
        /// </summary>
        public string outerVideoId { get; set; } = "";

        /// <summary>
        /// 下载根目录（以 \ 结尾）
        /// </summary>
        public string VideoFilePath { get; set; } = "";

        /// <summary>
        /// 清晰度：超清、高清、标清
        /// </summary>
        public string Clear { get; set; } = "";

        /// <summary>
        /// 章标识
        /// </summary>
        public string ChapterID { get; set; } = "";

        /// <summary>
        /// 章名称
        /// </summary>
        public string ChapterName { get; set; } = "";

        /// <summary>
        /// 章序号
        /// </summary>
        public long ChapterIndex { get; set; }

        /// <summary>
        /// 节序号
        /// </summary>
        public long JointIndex { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Orders { get; set; }

        /// <summary>
        /// 课节ID
        /// </summary>
        public string dCourseId { get; set; } = "";

        /// <summary>
        /// 节名称
        /// </summary>
        public string name { get; set; } = "";

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; } = "";

        /// <summary>
        /// 视频大小
        /// </summary>
        public long VideoSize { get; set; }

        /// <summary>
        /// 已下载字节
        /// </summary>
        public long ReceiveBytes { get; set; }
    }
}
