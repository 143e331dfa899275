using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elrivio.Entity
{
    /// <summary>
    /// 违规记录（表 ViolationUser）
    /// </summary>
    public class ViolationUser
    {
        /// <summary>
        /// 自增ID
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 是否已上传 0 未上传，1 已上传
        /// </summary>
        public int IsUpload { get; set; }

        /// <summary>
        /// 黑名单ID
        /// </summary>
        public int BlackId { get; set; }

        /// <summary>
        /// 违规时间
        /// </summary>
        public DateTime AddDate { get; set; }

        /// <summary>
        /// 进程名
        /// </summary>
        public string ProcessName { get; set; } = "";

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserId { get; set; }
    }
}
