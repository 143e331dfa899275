using Elrivio.Entity;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 班级的年份与版本（服务器获取，本地缓存于表 TeacherEdition(UserId, ClassId, Json)，每个班级一行，Json 为序列化的 TeacherEdition）
    /// </summary>
    public interface ITeacherEditionService : IDependency
    {
        /// <summary>
        /// 班级的年份与版本：有缓存用缓存，否则从服务器获取并缓存；没有时返回 null
        /// </summary>
        /// <param name="user"></param>
        /// <param name="classId"></param>
        /// <returns></returns>
        TeacherEdition GetTeacherEdition(User user, string classId);

        /// <summary>
        /// 删除所有用户的版本缓存
        /// </summary>
        void DeleteALL();
    }
}
