using Elrivio.Entity;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 我的班级（服务器获取，本地缓存于表 ClassInfo）
    /// </summary>
    public interface IClassListService : IDependency
    {
        /// <summary>
        /// 获取用户的班级：有缓存用缓存，否则从服务器获取并缓存。失败返回 null（errorMsg 为提示），没有班级返回空列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        List<ClassList> GetUsercourse(User user, ref string errorMsg);

        /// <summary>
        /// 删除用户的班级缓存，下次重新从服务器获取
        /// </summary>
        /// <param name="userId"></param>
        void DeleteALL(string userId);

        /// <summary>
        /// 获取缓存的班级
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        ClassInfo GetByMyClassId(string myClassId, string userId);

        /// <summary>
        /// 修改班级的协议状态（只改 XieyiId）
        /// </summary>
        /// <param name="info">MyClassId、UserId、XieyiId</param>
        void UpdateXieYiState(ClassInfo info);
    }
}
