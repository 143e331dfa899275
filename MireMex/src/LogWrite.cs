using log4net;

namespace MireMex
{
    /// <summary>
    /// 下载SDK日志，写入 log4net
    /// </summary>
    public class LogWrite
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(DownLoadVideo));

        /// <summary>
        /// 调试信息
        /// </summary>
        /// <param name="msg"></param>
        public void Debug(string msg)
        {
            logger.Debug(msg);
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        /// <param name="msg"></param>
        public void Error(string msg)
        {
            logger.Error(msg);
        }
    }
}
