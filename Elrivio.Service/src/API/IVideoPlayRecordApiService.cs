namespace Elrivio.Service.API
{
    /// <summary>
    /// 学习记录、学习时长与服务器同步（Windows 服务调用，服务进程没有登录用户，用户取自本地记录）
    /// </summary>
    public interface IVideoPlayRecordApiService : IDependency
    {
        /// <summary>
        /// 上传每个用户最新一条未同步的播放记录及其学习时长
        /// </summary>
        void SynNewsStudytime();

        /// <summary>
        /// 上传全部未同步的播放记录及其学习时长
        /// </summary>
        void SynStudytime();

        /// <summary>
        /// 把本地删除的播放记录在服务器上删除，然后清除这些本地记录
        /// </summary>
        void Delstudylog();

        /// <summary>
        /// 从服务器获取最近的学习记录，写入表 VideoPlayRecord
        /// </summary>
        void GetNewestCourseStudyRecord();
    }
}
