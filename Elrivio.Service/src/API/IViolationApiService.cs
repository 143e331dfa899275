using Elrivio.Entity;
using System.Collections.Generic;

namespace Elrivio.Service.API
{
    /// <summary>
    /// 违规相关的服务器接口（Windows 服务调用）
    /// </summary>
    public interface IViolationApiService : IDependency
    {
        /// <summary>
        /// 从服务器获取黑名单，存入表 BlackList
        /// </summary>
        void GetBlackList();

        /// <summary>
        /// 上传违规记录，成功后标记为已上传（IsUpload = 1）
        /// </summary>
        /// <param name="list"></param>
        void UploadViolationUser(List<ViolationUser> list);
    }
}
