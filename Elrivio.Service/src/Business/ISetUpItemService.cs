using Elrivio.Entity;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 用户设置
    /// </summary>
    public interface ISetUpItemService : IDependency
    {
        /// <summary>
        /// 获取用户的设置，没有时返回 null
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        SetUpItem GetByUserId(string userId);

        /// <summary>
        /// 保存设置（按 UserID 新增或修改）
        /// </summary>
        /// <param name="item"></param>
        void AddOrUpdate(SetUpItem item);
    }
}
