using Elrivio.Entity;
using System;
using System.Collections.Generic;

namespace Elrivio.Service.Business
{
    /// <summary>
    /// 离线下载（表 DownloadItem），查询从不返回 null
    /// </summary>
    public interface IDownloadItemService : IDependency
    {
        /// <summary>
        /// 获取用户的全部下载
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        List<DownloadItem> GetALL(string userId);

        /// <summary>
        /// 获取用户未过期（EndTime 晚于 now）的下载
        /// </summary>
        /// <param name="now"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        List<DownloadItem> GetByEndTime(DateTime now, string userId);

        /// <summary>
        /// 按班级和老师名称获取下载
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="teacherName"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        List<DownloadItem> GetByMyClassIdAndTeacherName(string myClassId, string teacherName, string userId);

        /// <summary>
        /// 按班级和老师ID获取下载，按章序号、排序排列
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="teacherId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        List<DownloadItem> GetByMyClassIdAndTeacherID(string myClassId, string teacherId, string userId);

        /// <summary>
        /// 新增下载
        /// </summary>
        /// <param name="items"></param>
        void Save(List<DownloadItem> items);

        /// <summary>
        /// 删除全部下载
        /// </summary>
        void DeleteALL();

        /// <summary>
        /// 删除班级和老师的下载
        /// </summary>
        /// <param name="myClassId"></param>
        /// <param name="teacherId"></param>
        /// <param name="userId"></param>
        void DeleteByMyclassId(string myClassId, string teacherId, string userId);

        /// <summary>
        /// 删除一条下载
        /// </summary>
        /// <param name="id"></param>
        void DeleteById(int id);
    }
}
