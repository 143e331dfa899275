using Elrivio.Entity;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 播放记录（表 VideoPlayRecord）
    /// </summary>
    public interface IVideoPlayRecordService : IDependency
    {
        /// <summary>
        /// 获取班级、老师的播放记录，没有时返回 null
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="teacherId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        VideoPlayRecord GetByMyClassIdAndTeacherId(string myClassId, string teacherId, string userId);

        /// <summary>
        /// 修改播放记录（按 Id）
        /// </summary>
        /// <param name="record"></param>
        void Update(VideoPlayRecord record);

        /// <summary>
        /// 新增播放记录
        /// </summary>
        /// <param name="record"></param>
        void Save(VideoPlayRecord record);

        /// <summary>
        /// 获取用户的播放记录，最近播放的在前
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        List<VideoPlayRecord> GetALL(string userId);

        /// <summary>
        /// 清空用户的播放记录
        /// </summary>
        /// <param name="userId"></param>
        void Delete(string userId);

        /// <summary>
        /// 删除一条播放记录
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="id"></param>
        void Delete(string userId, int id);
    }
}
