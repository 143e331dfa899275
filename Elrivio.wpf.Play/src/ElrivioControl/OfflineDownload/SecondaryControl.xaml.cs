/*
 * Shows the chapters of one downloaded course, identified by the MyClassId and TeacherId that the
 * caller sets before the control loads. LoadChapter reads the stored items for that pair into
 * DownloadList and queues one ChapterControl per distinct chapter onto ContentPanel. The start and
 * pause buttons walk those chapter controls and act on each download item they expose. The delete
 * button removes the stored rows and files for the pair, then returns to the offline course list.
 * Download-all opens VideoDownloadFrm and reloads the chapters when that dialog reports success.
 * Chapter events keep the panel in step: a deleted chapter is removed, and expanding one chapter
 * unloads the others.
 */
using Elrivio.Comm;
using Elrivio.wpf.Play.LoadProcessing;
using Elrivio.wpf.Play.MessageBox;
using Elrivio.wpf.Play.VideoDownload;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Elrivio.wpf.Play.ElrivioControl.OfflineDownload
{
    /// <summary>
    /// SecondaryControl.xaml 的交互逻辑
    /// </summary>
    public partial class SecondaryControl : UserControl
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SecondaryControl));

        public SecondaryControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }

        /// <summary>
        /// MyClassId, TeacherId and ParentClassid must be set before Loaded fires, because
        /// LoadChapter, delete and download-all all read them.
        /// </summary>
        public string MyClassId { get; set; }
        public string TeacherId { get; set; }
        /// <summary>
        /// Null until LoadChapter has run; the delete and download-all handlers do nothing while it
        /// is null or empty.
        /// </summary>
        private List<Entity.DownloadItem> DownloadList { get; set; }
        public string ParentClassid { get; set; }

        private void RegistrationEvent()
        {
            Loaded += SecondaryControl_Loaded;
            btnDownLoadALL.Click += BtnDownLoadALL_Click;
            btnGoBack.Click += BtnGoBack_Click;
            btnStartDownload.Click += BtnStartDownload_Click;
            btnPauseDownload.Click += BtnPauseDownload_Click;
            btnDelete.Click += btnDelete_Click;
        }

        private void SecondaryControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadChapter();
        }

        private void BtnStartDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialogResult = new MessageBoxFrom()
                {
                    Owner = Gload.GetInstance().MainFrm,
                    Msg = "你确定要全部开始下载吗？"
                }.ShowDialog();
                if (dialogResult == true)
                {
                    LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                    {
                        // The loop touches ContentPanel.Children, so it is queued to this
                        // control's dispatcher, and Wait holds the processing callback until every
                        // chapter has been walked.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                        {
                            for (int i = 0; i < ContentPanel.Children.Count; i++)
                            {
                                var item = ContentPanel.Children[i] as ChapterControl;
                                if (item != null)
                                {
                                    // Only items whose IsDownloadState is false are started, so
                                    // downloads already running are not restarted.
                                    var pauseList = item.GetALLDownloadJoint().Where(x => x.IsDownloadState == false).ToList();
                                    if (pauseList.Count > 0)
                                    {
                                        pauseList.ForEach(x =>
                                        {
                                            x.StartDownLoadVideo();
                                        });
                                    }
                                }
                            }
                        })).Wait();

                    }, "正在玩命的加载，请稍后...");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void BtnPauseDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialogResult = new MessageBoxFrom()
                {
                    Owner = Gload.GetInstance().MainFrm,
                    Msg = "你确定要全部暂停吗？"
                }.ShowDialog();
                if (dialogResult == true)
                {
                    LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                        {
                            for (int i = 0; i < ContentPanel.Children.Count; i++)
                            {
                                var item = ContentPanel.Children[i] as ChapterControl;
                                if (item != null)
                                {
                                    // Unlike the start action, pause is applied to every item,
                                    // whatever its current state.
                                    item.GetALLDownloadJoint().ForEach(x =>
                                    {
                                        x.PauseDownload();
                                    });
                                }
                            }
                        })).Wait();
                    }, "正在玩命的加载，请稍后...");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialogResult = new MessageBoxFrom()
                {
                    Owner = Gload.GetInstance().MainFrm,
                    Msg = "你确定要全部删除吗？"
                }.ShowDialog();
                if (dialogResult == true)
                {
                    LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                    {
                        if (DownloadList != null && DownloadList.Count > 0)
                        {
                            // Stored rows for this class, teacher and user are removed before any
                            // video file is deleted.
                            IocContainer.GetInstance().Resolve<Service.Business.IDownloadItemService>().DeleteByMyclassId(MyClassId, TeacherId, Gload.GetInstance().UserInfo.UserId);
                            DownloadList.ForEach(x =>
                            {
                                // Same quality mapping as the offline course list: unmatched Clear
                                // text passes 0.
                                int visClearDefinition = 0;
                                switch (x.Clear)
                                {
                                    case "标清":
                                        visClearDefinition = (int)Entity.EnumVideoQuality.标清;
                                        break;
                                    case "高清":
                                        visClearDefinition = (int)Entity.EnumVideoQuality.高清;
                                        break;
                                    case "超清":
                                        visClearDefinition = (int)Entity.EnumVideoQuality.超清;
                                        break;
                                    default:
                                        break;
                                }
                                Gload.GetInstance().DownLoadManage.DeleteVideo(x.outerVideoId, visClearDefinition, x.VideoFilePath, x.ClassDetailId);
                            });
                            // The download manager is restarted only when its queue still holds
                            // entries, so other queued downloads carry on after this course's
                            // videos are removed.
                            if (Gload.GetInstance().DownLoadManage.GetQueueCount() > 0)
                            {
                                Gload.GetInstance().DownLoadManage.StartDownLoad();
                            }

                            // Navigation runs on the UI thread and is waited on; when DownloadList
                            // is empty, nothing is deleted and the view stays.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                            {
                                BtnGoBack_Click(btnGoBack, null);
                            })).Wait();
                        }
                    }, "正在玩命删除教程，请稍后...");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void BtnDownLoadALL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DownloadList != null && DownloadList.Count > 0)
                {
                    // The end time and names come from the first loaded item; all items here share
                    // the same class and teacher ids.
                    VideoDownloadFrm form = new VideoDownloadFrm
                    {
                        MyClassId = MyClassId,
                        TeacherId = TeacherId,
                        EndTime = DownloadList[0].EndTime,
                        MyClassName = DownloadList[0].MyClassName,
                        TeacherName = DownloadList[0].TeacherName,
                        ParentClassid = ParentClassid,
                        Owner = Gload.GetInstance().MainFrm,
                    };
                    if (form.ShowDialog() == true)
                    {
                        // Chapters are rebuilt only when the dialog returns true; cancelling
                        // leaves the panel unchanged.
                        LoadChapter();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void LoadChapter()
        {
            try
            {
                // Cleared before the loader runs, so a reload after download-all does not
                // duplicate chapters.
                ContentPanel.Children.Clear();
                LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                {
                    // The user id here comes from DownLoadManage.userInfo, whereas the delete
                    // handler uses Gload's UserInfo.
                    DownloadList = IocContainer.GetInstance().Resolve<Service.Business.IDownloadItemService>().GetByMyClassIdAndTeacherID(MyClassId, TeacherId, Gload.GetInstance().DownLoadManage.userInfo.UserId);
                    if (DownloadList != null && DownloadList.Count > 0)
                    {
                        // Sorting by ChapterIndex before taking distinct ChapterIDs decides the
                        // order in which chapters are added.
                        DownloadList = DownloadList.OrderBy(x => x.ChapterIndex).ToList();
                        List<string> chapters = DownloadList.Select(x => x.ChapterID).Distinct().ToList();
                        int index = 0;
                        // Title update is queued separately; its position in the queue places it
                        // ahead of the chapter controls queued below.
                        ContentPanel.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                        {
                            lblCourseName.Text = DownloadList[0].MyClassName;
                            lblCourseName.ToolTip = DownloadList[0].MyClassName;
                        }));
                        foreach (var item in chapters)
                        {
                            ContentPanel.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                            {
                                var chapter = new ChapterControl();
                                chapter.DeleteChapterEvent += ChapterControl_DeleteChapterEvent;
                                chapter.TelescopicEvent += ChapterControl_TelescopicEvent;
                                // index is shared by all queued calls and incremented inside them;
                                // since they run in queue order, three chapters get Index 0, 1 and
                                // 2.
                                chapter.Index = index;
                                chapter.ChapterID = item;
                                // Every chapter receives the whole sorted list together with its
                                // own ChapterID.
                                chapter.DownloadList = DownloadList;
                                // The name comes from the first item of that chapter; because the
                                // id was taken from the same list, a match normally exists, and
                                // otherwise the name is null.
                                chapter.ChapterName = DownloadList.FirstOrDefault(k => k.ChapterID == item)?.ChapterName;
                                ContentPanel.Children.Add(chapter);
                                index++;
                            }));
                        }
                    }

                }, "正在玩命的加载，请稍后...");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void ChapterControl_DeleteChapterEvent(ChapterControl userControl)
        {
            try
            {
                ContentPanel.Children.Remove(userControl);
                // The panel's height shrinks by the removed chapter's height so no blank space
                // remains where it was.
                ContentPanel.Height -= userControl.Height;
                // Removing the last chapter leaves nothing to show, so the view returns to the
                // course list.
                if (ContentPanel.Children.Count == 0)
                {
                    BtnGoBack_Click(btnGoBack, null);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void BtnGoBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new OfflineCourseControl is created, so its Loaded handler reloads the list
                // from storage and reflects any deletions made here.
                GloadEvent.UserControlSwitchHandle(new OfflineCourseControl());
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void ChapterControl_TelescopicEvent(UserControl userControl)
        {
            try
            {
                foreach (UserControl u in ContentPanel.Children)
                {
                    var chapterControl = u as ChapterControl;
                    // Chapters are compared by CourseChapterGuid: every chapter other than the one
                    // that raised the event is unloaded, leaving a single expanded chapter.
                    if (chapterControl.CourseChapterGuid != (userControl as ChapterControl).CourseChapterGuid)
                    {
                        chapterControl.Unload();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
