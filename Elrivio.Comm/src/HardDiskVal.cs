using System.IO;

namespace Elrivio.Comm
{
    /// <summary>
    /// 硬盘空间
    /// </summary>
    public static class HardDiskVal
    {
        /// <summary>
        /// 获取磁盘剩余空间（GB）
        /// </summary>
        /// <param name="driveRoot">如 D:\</param>
        /// <returns></returns>
        public static double GetHardDiskFreeSpace(string driveRoot)
        {
            return new DriveInfo(driveRoot).AvailableFreeSpace / 1024.0 / 1024.0 / 1024.0;
        }
    }
}
