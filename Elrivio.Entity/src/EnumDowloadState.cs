namespace Elrivio.Entity
{
    /// <summary>
    /// 下载选择状态
    /// </summary>
    public enum EnumDowloadState
    {
        /// <summary>
        /// 未下载（排队中或未完成）
        /// </summary>
        NoSelect = 0
    }
}
