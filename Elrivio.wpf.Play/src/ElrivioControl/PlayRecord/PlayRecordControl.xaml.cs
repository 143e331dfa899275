/*
 * Lists the current user's video play records, grouped by day, and offers one button that deletes
 * them all. Loading runs inside the LoadProcessingFrm progress window. It fetches the records and
 * checks class validity with ICourseApiService when the network is up. Only records whose EndTime
 * is still ahead are kept, and screen changes go through the Dispatcher, waited on with Wait.
 * playRecordList is shared between that work and the rendering. PanelMsgEvent gives the owner the
 * record count, which is 0 after clearing. The global refresh event reloads the list, and its
 * handler is attached on load and detached on unload.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.LoadProcessing;
using Elrivio.wpf.Play.MessageBox;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Elrivio.wpf.Play.ElrivioControl.PlayRecord
{
    /// <summary>
    /// PlayRecordControl.xaml 的交互逻辑
    /// </summary>
    public partial class PlayRecordControl : UserControl
    {
        ILog logger = LogManager.GetLogger(typeof(PlayRecordControl));
        /// <summary>
        /// Replaced on each load with the filtered records; LoadPlayRecord reads it to build the
        /// groups.
        /// </summary>
        List<VideoPlayRecord> playRecordList = new List<VideoPlayRecord>();
        /// <summary>
        /// Carries this control and a record count: the valid count after loading, 0 after
        /// clearing.
        /// </summary>
        public event Action<PlayRecordControl, int> PanelMsgEvent;

        public PlayRecordControl()
        {
            InitializeComponent();
            //注册事件
            RegistrationEvent();
        }

        /// <summary>
        /// 注册事件
        /// </summary>
        void RegistrationEvent()
        {
            //加载控件
            this.Loaded += PlayRecordControl_Loaded;
            this.Unloaded += PlayRecordControl_Unloaded;
            //清空播放记录
            btnClearPlayLog.Click += BtnClearPlayLog_Click;
            //监听刷新视频播放记录
            GloadEvent.ReRefreshPlayRecordEvent += GloadEvent_ReRefreshPlayRecordEvent;
        }

        /// <summary>
        /// 点击【清空】按钮 --清空视频播放记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnClearPlayLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxFrom msgFrm = new MessageBoxFrom();
                msgFrm.Owner = Gload.GetInstance().MainFrm;
                msgFrm.Msg = "你确定要全部删除";
                bool? result = msgFrm.ShowDialog();
                // A ShowDialog result of false or null cancels, so only an explicit confirmation
                // deletes.
                if (result == true)
                {
                    //加载进度条
                    LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                    {
                        string userId = Gload.GetInstance().UserInfo.UserId;
                        //调用服务删除DB数据
                        IocContainer.GetInstance().Resolve<IVideoPlayRecordService>().Delete(userId);
                        //通知服从删除学习记录
                        Gload.GetInstance().NoticeDelstudylogService();
                        //ui线程执行
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // Gives the same empty state that a load with no valid records
                            // produces: no groups, the message shown and the button disabled.
                            panelControl.Children.Clear();
                            btnClearPlayLog.IsEnabled = false;
                            PanelMsg.Visibility = Visibility.Visible;
                            if (PanelMsgEvent != null && PanelMsg.Visibility == Visibility.Visible)
                            {
                                // Tells the owner that no records remain.
                                PanelMsgEvent(this, 0);
                            }
                        })).Wait();//同步等候完成后再修改进度状态

                    }, "正在玩命的加载，请稍后...");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载播放记录
        /// </summary>
        void LoadVideoPlayRecord()
        {
            try
            {
                //加载进度条
                LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                {
                    //获取全部数据
                    playRecordList = IocContainer.GetInstance().Resolve<IVideoPlayRecordService>().GetALL(Gload.GetInstance().UserInfo.UserId);
                    // The server check runs only when the network is available and there are
                    // records; otherwise the EndTime filter below uses the values exactly as
                    // loaded.
                    if (CommFunction.IsNetworkAvailable("") && playRecordList != null && playRecordList.Count > 0)
                    {
                        //是否超过一天
                        if (playRecordList[0].UpdateTime < DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd")))
                        {
                            //重新获取我的课（比较有效期与本地时间）
                            IocContainer.GetInstance().Resolve<ICourseApiService>().GetMyClassValidity(Gload.GetInstance().UserInfo, playRecordList);
                        }
                        else
                        {
                            //向服务器端精确比较
                            IocContainer.GetInstance().Resolve<ICourseApiService>().GetMyClassValidity(Gload.GetInstance().UserInfo, playRecordList);
                        }
                    }
                    //筛选有效期内
                    playRecordList = playRecordList.Where(x => x.EndTime > DateTime.Now).ToList();
                    //ui线程执行
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Checked after the EndTime filter, so a list with only expired records
                        // shows the message and disables clearing.
                        if (playRecordList.Count == 0)
                        {
                            btnClearPlayLog.IsEnabled = false;
                            PanelMsg.Visibility = Visibility.Visible;
                            return;
                        }
                        btnClearPlayLog.IsEnabled = true;
                        PanelMsg.Visibility = Visibility.Collapsed;
                        LoadPlayRecord();
                    })).Wait();//同步等候完成后再修改进度状态

                }, "正在玩命的加载，请稍后...");
                if (PanelMsgEvent != null)
                {
                    // Sends the filtered count, which can exceed the ten records on screen.
                    PanelMsgEvent(this, playRecordList.Count);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 刷新视频播放记录
        /// </summary>
        void GloadEvent_ReRefreshPlayRecordEvent()
        {
            // Runs the full load again, progress window and validity check included.
            LoadVideoPlayRecord();
        }
        /// <summary>
        /// 加载图文GD
        /// </summary>
        void LoadPlayRecord()
        {
            try
            {
                //清空
                panelControl.Children.Clear();
                //显示前10条数据
                List<VideoPlayRecord> videoPlayRecordList = playRecordList.Take(10).ToList();
                //分组播放日期
                List<string> dateList = videoPlayRecordList.Select(x => x.PlayDate.ToString("yyyy-MM-dd")).Distinct().ToList();
                // Builds one group per distinct date among the first ten records, listed newest
                // first within the day; e.g. plays at 10:00 and 08:00 on one day form one group in
                // that order.
                for (int i = 0; i < dateList.Count; i++)
                {
                    List<VideoPlayRecord> dayRecordList = videoPlayRecordList.Where(x => x.PlayDate.ToString("yyyy-MM-dd") == dateList[i]).OrderByDescending(x => x.PlayDate).ToList();
                    FirstItemControl firstItemControl = new FirstItemControl();
                    firstItemControl.PlayRecordItem = dayRecordList;
                    if (i == 0)
                    {
                        // Only the first group gets the top margin.
                        firstItemControl.Margin = new Thickness(0, 15, 0, 0);
                    }
                    if (dayRecordList.Count == 1 && (i + 1) != dateList.Count)
                    {
                        // A separator is added only to a day with a single record that is not the
                        // last group.
                        firstItemControl.SetSeparate();
                    }
                    panelControl.Children.Add(firstItemControl);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 加载控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PlayRecordControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The refresh event removed on unload is added again here, removed first so it
                // is never added twice.
                GloadEvent.ReRefreshPlayRecordEvent -= GloadEvent_ReRefreshPlayRecordEvent;
                // Lets a control that was unloaded and loaded again respond to refreshes once
                // more.
                GloadEvent.ReRefreshPlayRecordEvent += GloadEvent_ReRefreshPlayRecordEvent;
                //加载播放记录
                LoadVideoPlayRecord();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 卸载控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PlayRecordControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pairs with the subscription made in RegistrationEvent and again in Loaded.
                GloadEvent.ReRefreshPlayRecordEvent -= GloadEvent_ReRefreshPlayRecordEvent;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
