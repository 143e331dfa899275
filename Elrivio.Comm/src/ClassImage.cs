/*
 * Returns a class cover image from a per-user disk cache. When the cache file is absent, it
 * downloads the image once from the cover URL. Any failure is logged and yields null.
 */
using log4net;
using System;
using System.Drawing;
using System.IO;
using System.Net;

namespace Elrivio.Comm
{
    /// <summary>
    /// 班级封面图片，按用户和班级缓存在本地
    /// </summary>
    public static class ClassImage
    {
        /// <summary>
        /// log4net
        /// </summary>
        private static ILog logger = LogManager.GetLogger(typeof(ClassImage));

        /// <summary>
        /// 获取班级封面，没有返回 null
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="myClassId"></param>
        /// <param name="coverpic">封面地址</param>
        /// <returns></returns>
        public static Image GetClassImage(string userId, string myClassId, string coverpic)
        {
            try
            {
                // The cache path is BaseDirectory\ClassImage\{userId}\{myClassId}.jpg, so the same
                // class seen by two users is stored twice.
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "ClassImage\\" + userId + "\\" + myClassId + ".jpg";
                if (!File.Exists(filePath))
                {
                    // With no cached file and no URL there is nothing to download, so the method
                    // returns null without touching the disk.
                    if (string.IsNullOrEmpty(coverpic))
                    {
                        return null;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    using (WebClient client = new WebClient())
                    {
                        // Once this file exists it is never downloaded again, even if coverpic
                        // later points elsewhere.
                        client.DownloadFile(coverpic, filePath);
                    }
                }
                // 读入内存，不锁定缓存文件
                return Image.FromStream(new MemoryStream(File.ReadAllBytes(filePath)));
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }
    }
}
