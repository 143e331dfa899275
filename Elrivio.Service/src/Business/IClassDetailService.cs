using Elrivio.Entity;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 课程详情（服务器获取，本地缓存于表 ClassDetailList、ClassChapter、ClassDetail）
    /// </summary>
    public interface IClassDetailService : IDependency
    {
        /// <summary>
        /// 课程详情：有缓存用缓存（离线时也可用），否则从服务器获取并缓存；都没有时返回 null。
        /// Id = (myClassId != "0" ? myClassId : id)，每节的 myClassId 为该 Id、teacherId 为该老师
        /// </summary>
        /// <param name="user"></param>
        /// <param name="id">课程（班级）ID</param>
        /// <param name="myClassId">选中版本的班级ID，"0" 为未选</param>
        /// <param name="teacherId">老师ID，"0" 为默认老师</param>
        /// <returns></returns>
        ClassDetailList GetDetail(User user, string id, string myClassId, string teacherId);

        /// <summary>
        /// 保存可下载状态 IsDown
        /// </summary>
        /// <param name="detail"></param>
        void UpdateCourseDetail(ClassDetailList detail);

        /// <summary>
        /// 删除用户的课程详情缓存
        /// </summary>
        /// <param name="userId"></param>
        void DeleteALL(string userId);
    }
}
