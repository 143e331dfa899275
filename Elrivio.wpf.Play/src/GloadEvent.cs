/*
 * Static events let windows and user controls notify each other without holding references to one
 * another. Each event is paired with a Handle method that raises it, and that method does nothing
 * when no handler is attached. Subscribers such as the main window attach in code and must detach
 * themselves, because a static event keeps every attached handler, and the object behind it,
 * reachable.
 */
using Elrivio.Entity;
using System;
using System.Windows.Controls;

namespace Elrivio.wpf.Play
{
    public class GloadEvent
    {
        /// <summary>
        /// Raised to request a page change; the subscriber decides how the control passed in is
        /// shown.
        /// </summary>
        public static event Action<UserControl> UserControlSwitchEvent;
        /// <summary>
        /// 页面切换处理方法
        /// </summary>
        /// <param name="userControl"></param>
        public static void UserControlSwitchHandle(UserControl userControl)
        {
            // With no subscriber the request is dropped, so a page switch raised before the main
            // window has registered has no effect.
            if (UserControlSwitchEvent != null)
            {
                UserControlSwitchEvent(userControl);
            }
        }

        /// <summary>
        /// MainFrm answers this by running its logout sequence, so raising it closes the main
        /// window and opens the login window.
        /// </summary>
        public static event Action ReLoginEvent;
        /// <summary>
        /// 重新登录处理方法
        /// </summary>
        public static void ReLoginEventHandle()
        {
            if (ReLoginEvent != null)
            {
                ReLoginEvent();
            }
        }
        public static event Action PlayVideoMyClassEvent;
        /// <summary>
        /// 刷新播放视频位置处理方法
        /// </summary>
        public static void PlayVideoMyClassHandle()
        {
            if (PlayVideoMyClassEvent != null)
            {
                PlayVideoMyClassEvent();
            }
        }

        public static event Action<ClassDetail,int,int> MenuJointPlayVideoEvent;
        /// <summary>
        /// 目录联动处理方法
        /// </summary>
        /// <param name="courseDetail">播放的视频</param>
        /// <param name="chapterIndex">章节所在的下标</param>
        /// <param name="joinIndex">视频在章节中的下标</param>
        public static void MenuJointPlayVideoHandle(ClassDetail courseDetail,int chapterIndex,int joinIndex)
        {
            if (MenuJointPlayVideoEvent != null)
            {
                MenuJointPlayVideoEvent(courseDetail, chapterIndex,joinIndex);
            }
        }

        public static event Action<ClassDetail> UpdateClassListEvent;
        /// <summary>
        /// 更新我的课程处理方法
        /// </summary>
        public static void UpdateClassListHandle(ClassDetail courseDetail)
        {
            if (UpdateClassListEvent != null)
            {
                UpdateClassListEvent(courseDetail);
            }
        }

        public static event Action<bool> DownLoadJointCheckedEvent;
        /// <summary>
        /// 设置是否播放下载课件联动方法
        /// </summary>
        public static void DownLoadJointCheckedHandle(bool isChecked)
        {
            if (DownLoadJointCheckedEvent != null)
            {
                DownLoadJointCheckedEvent(isChecked);
            }
        }

        public static event Action ReRefreshPlayRecordEvent;
        /// <summary>
        /// 刷新播放记录
        /// </summary>
        public static void ReRefreshPlayRecordHandle()
        {
            if (ReRefreshPlayRecordEvent != null)
            {
                ReRefreshPlayRecordEvent();
            }
        }
    }
}
