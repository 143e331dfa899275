/*
 * Lists the current user's downloaded offline courses as one card per class and teacher pair, and
 * lets the user delete all of them at once. On load, VideoDownload may first refresh class
 * validity over the network, then re-reads the stored items into downloadList and hands that list
 * to LoadData, which builds the cards on the panel's dispatcher. Clicking a card switches to a
 * SecondaryControl for that pair. The clear action reuses the same downloadList to delete video
 * files and then stored rows. PanelMsgEvent reports the resulting item count to the host after a
 * load and after a clear.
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
using System.Windows.Input;

namespace Elrivio.wpf.Play.ElrivioControl.OfflineDownload
{
    /// <summary>
    /// OfflineCourseControl.xaml 的交互逻辑
    /// </summary>
    public partial class OfflineCourseControl : UserControl
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(OfflineCourseControl));
        /// <summary>
        /// Shared by VideoDownload, LoadData and BtnClear_Click, so the clear action deletes
        /// exactly what the last load showed; it is reassigned inside the loader callback.
        /// </summary>
        List<Entity.DownloadItem> downloadList = new List<Entity.DownloadItem>();

        public OfflineCourseControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }

        /// <summary>
        /// Carries this control and an item count: downloadList.Count after a load, or 0 after a
        /// successful clear, so the host can react to an empty or non-empty list.
        /// </summary>
        public event Action<OfflineCourseControl, int> PanelMsgEvent;

        private void RegistrationEvent()
        {
            Loaded += OfflineCourseControl_Loaded;
            btnClear.Click += BtnClear_Click;
        }

        private void OfflineCourseControl_Loaded(object sender, RoutedEventArgs e)
        {
            VideoDownload();
        }

        private void VideoDownload()
        {
            try
            {
                // Resets the view before each load, because a previous clear leaves panelContrl
                // disabled and emptied and btnClear may have been disabled by an empty load.
                downloadList.Clear();
                btnClear.IsEnabled = true;
                panelContrl.IsEnabled = true;
                panelContrl.Children.Clear();

                LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                {
                    //网络加载成功重新检验班级状态
                    if (CommFunction.IsNetworkAvailable(""))
                    {
                        List<Entity.DownloadItem> list = IocContainer.GetInstance().Resolve<Service.Business.IDownloadItemService>().GetALL(Gload.GetInstance().UserInfo.UserId);
                        if (list != null && list.Count > 0)
                        {
                            // Only the first item's UpdateTime is checked, against midnight today:
                            // an UpdateTime of yesterday 23:00 is earlier than today 00:00, so
                            // validity is refreshed for the whole list; one from this morning
                            // skips the call.
                            if (list[0].UpdateTime < DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd")))
                            { IocContainer.GetInstance().Resolve<Service.API.ICourseApiService>().GetMyClassValidity(Gload.GetInstance().UserInfo, list); }
                        }
                    }
                    // Read again after the possible validity refresh, passing the current time and
                    // user id; this result is what the panel shows and what a later clear deletes.
                    downloadList = IocContainer.GetInstance().Resolve<Service.Business.IDownloadItemService>().GetByEndTime(DateTime.Now, Gload.GetInstance().UserInfo.UserId);
                    if (downloadList != null && downloadList.Count > 0)
                    {
                        // Waiting on the queued operation keeps the callback from returning until
                        // LoadData has run on the panel's thread; LoadData then queues the card
                        // creation without waiting, so cards can appear slightly later.
                        panelContrl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                        {
                            PanelMsg.Visibility = Visibility.Hidden;
                            LoadData();
                        })).Wait();
                    }
                    else
                    {
                        // Empty or null result: the clear button is disabled and the empty-state
                        // message is shown instead of cards.
                        panelContrl.Dispatcher.Invoke(() =>
                        {
                            btnClear.IsEnabled = false;
                            PanelMsg.Visibility = Visibility.Visible;
                        });
                    }
                }, "正在玩命的加载，请稍后...");
                if (PanelMsgEvent != null)
                {
                    // Raised after LoadProcessingFrm.Show returns.
                    PanelMsgEvent(this, downloadList.Count);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void LoadData()
        {
            try
            {
                // Each distinct class id becomes a group; the count label is only updated when at
                // least one class exists.
                List<string> listMyClassIds = downloadList.Select(x => x.MyClassId).Distinct().ToList();
                if (listMyClassIds.Count > 0)
                {
                    lblOfflineCourse.Content = "离线课程总数" + listMyClassIds.Count;
                }
                for (var i = 0; i < listMyClassIds.Count; i++)
                {
                    // Within one class, items are ordered by AddTime before the teacher ids are
                    // de-duplicated, so a class taught by two teachers produces two cards.
                    var listTeacherId = downloadList.Where(x => x.MyClassId == listMyClassIds[i])
                        .OrderBy(x => x.AddTime).Select(x => x.TeacherId).Distinct().ToList();
                    // Copied to a local because the card is built in a deferred dispatcher call;
                    // capturing i instead would read the loop counter after it had advanced.
                    var myclassId = listMyClassIds[i];
                    foreach (var item in listTeacherId)
                    {
                        panelContrl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                        {
                            var newItem = new ItemOfflineCourse();
                            // Each card receives only the items matching both its class id and its
                            // teacher id; Item_MouseDown relies on that to read the pair from the
                            // first entry.
                            newItem.DownloadList = downloadList.Where(k => k.MyClassId == myclassId && k.TeacherId == item).ToList();
                            newItem.MouseDown += Item_MouseDown;
                            panelContrl.Children.Add(newItem);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void Item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ItemOfflineCourse itemOfflineCourse = sender as ItemOfflineCourse;
                // Cards with no items ignore the click; otherwise the first item supplies
                // MyClassId, TeacherId and ParentClassid for the detail view.
                if (itemOfflineCourse.DownloadList.Count > 0)
                {
                    GloadEvent.UserControlSwitchHandle(new SecondaryControl() { MyClassId = itemOfflineCourse.DownloadList[0].MyClassId, TeacherId = itemOfflineCourse.DownloadList[0].TeacherId, ParentClassid = itemOfflineCourse.DownloadList[0].ParentClassid });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialogResult = new MessageBoxFrom()
                {
                    Owner = Gload.GetInstance().MainFrm,
                    Msg = "你确定要全部删除"
                }.ShowDialog();
                if (dialogResult == true)
                {
                    LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                    {
                        // Downloads are paused before any file is deleted.
                        Gload.GetInstance().DownLoadManage.PauseDownload();
                        downloadList.ForEach(x =>
                        {
                            int visClearDefinition = 0;
                            // Maps the item's Clear text to the matching EnumVideoQuality value;
                            // text that matches none of the three cases passes 0 to DeleteVideo.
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

                        // Stored rows are removed only after every video delete call has been
                        // made, and only the listed rows whose videos were deleted above.
                        downloadList.ForEach(x => IocContainer.GetInstance().Resolve<Service.Business.IDownloadItemService>().DeleteById(x.Id));
                    }, "正在玩命删除教程，请稍后...");
                    // Runs after LoadProcessingFrm.Show returns: the panel is emptied and disabled
                    // and the empty-state message shown; btnClear stays enabled until the next
                    // load.
                    panelContrl.Children.Clear();
                    panelContrl.IsEnabled = false;
                    PanelMsg.Visibility = Visibility.Visible;
                    // The visibility check always passes here, since it was set just above, so
                    // only the null check decides whether 0 is reported.
                    if (PanelMsgEvent != null && PanelMsg.Visibility == Visibility.Visible)
                    {
                        PanelMsgEvent(this, 0);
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
