using Elrivio.Entity;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 组合班的子班级（服务器获取，本地缓存于表 ScomtentClassInfo）
    /// </summary>
    public interface IScomtentClassService : IDependency
    {
        /// <summary>
        /// 组合班的子班级：有缓存用缓存，否则从服务器获取并缓存；失败返回 null
        /// </summary>
        /// <param name="user"></param>
        /// <param name="myClassId">组合班ID</param>
        /// <returns></returns>
        List<ScomtentClassInfo> GetClasScomtent(User user, string myClassId);

        /// <summary>
        /// 删除用户的子班级缓存
        /// </summary>
        /// <param name="userId"></param>
        void DeleteALL(string userId);
    }
}
