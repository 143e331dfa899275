using Elrivio.Entity;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 违规进程（表 BlackList、ViolationUser）
    /// </summary>
    public interface IViolationService : IDependency
    {
        /// <summary>
        /// 获取黑名单，从不返回 null
        /// </summary>
        /// <returns></returns>
        List<BlackList> GetBlackList();

        /// <summary>
        /// 保存违规记录
        /// </summary>
        /// <param name="list"></param>
        void SaveViolationUser(List<ViolationUser> list);

        /// <summary>
        /// 获取违规记录
        /// </summary>
        /// <param name="flag">1 取未上传（IsUpload = 0）的记录，其它取全部</param>
        /// <returns></returns>
        List<ViolationUser> GetViolationUser(int flag);
    }
}
