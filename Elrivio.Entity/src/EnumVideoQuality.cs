namespace Elrivio.Entity
{
    /// <summary>
    /// 清晰度（值即码率 1/2/3）
    /// </summary>
    public enum EnumVideoQuality
    {
        /// <summary>
        /// 标清
        /// </summary>
        标清 = 1,

        /// <summary>
        /// 高清
        /// </summary>
        高清 = 2,

        /// <summary>
        /// 超清
        /// </summary>
        超清 = 3
    }
}
