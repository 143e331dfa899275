/*
 * Wraps an SDK media element in a WPF user control that loads online or locally downloaded videos,
 * reports playback events to the host and shows loading and error panels. Loaded runs Init, which
 * sets the FFmpeg directory, passes account and server details to the element and attaches the
 * media and network handlers; Unloaded detaches them again. LoadVideo chooses local playback only
 * when a matching file with the requested bit rate exists, then calls PlayVideo on the UI thread
 * and maps listed negative results to an error label. The media handlers hide the loading
 * indicator, apply StartPosition and SpeedRatio on open, and raise StartPlayEvent, EndPlayEvent
 * and PlayRetEvent. networkchanged stores availability in a field that the end handler reads, and
 * on recovery it may seek back near the position saved when the media ended.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Elrivio.Comm;
using log4net;
using PolyvPlayerSDK;
using MediaElement = PolyvPlayerSDK.MediaElement;

namespace Elrivio.wpf.Play.PlayVideo.Control
{
    /// <summary>
    /// MediaPlay.xaml 的交互逻辑
    /// </summary>
    public partial class MediaPlay : UserControl
    {
        /// <summary>
        /// 记录错误日志
        /// </summary>
        ILog logger = LogManager.GetLogger(typeof(MediaPlay));

        /// <summary>
        /// 网络检测
        /// </summary>
        private bool networkAvailable = true;
        /// <summary>
        /// Compact mode flag; the hover overlay in Media_MouseEnter and DockPanelPlay_MouseLeave
        /// acts only while it is true.
        /// </summary>
        private bool isMin = false;
        public bool IsMin
        {
            get { return isMin; }
            set
            {
                isMin = value;
                // Leaving compact mode hides the overlay at once, because the mouse handlers stop
                // touching it once the flag is false; setting true shows nothing until the pointer
                // enters.
                if (!isMin) { dockPanelMin.Visibility = Visibility.Hidden; }
            }
        }

        /// <summary>
        /// Read only in Media_MediaOpened, so it must be set before the media opens to affect that
        /// video.
        /// </summary>
        public TimeSpan StartPosition { get; set; }
        /// <summary>
        /// Applied on open only when greater than zero, so the default 0 keeps the element's own
        /// rate.
        /// </summary>
        public double SpeedRatio { get; set; }

        /// <summary>
        /// Written only when the media ends, from the element's endPosition; networkchanged uses it
        /// as the resume point after the network returns.
        /// </summary>
        public TimeSpan currentPosition = new TimeSpan(0, 0, 0);
        /// <summary>
        /// Raised with the natural duration when the media ends, and only if a handler is attached.
        /// </summary>
        public event Action<TimeSpan> EndPlayEvent;
        /// <summary>
        /// Raised on open with the natural duration, but only when the element reports one.
        /// </summary>
        public event Action<TimeSpan> StartPlayEvent;
        /// <summary>
        /// Carries the raw PlayVideo result before it is mapped to an error label.
        /// </summary>
        public event Action<int> PlayRetEvent;

        /// <summary>
        /// 0 for online playback and 1 for a local file, set by LoadVideo; network messages are
        /// shown only while it is 0.
        /// </summary>
        public int PlayType { get; set; }
        /// <summary>
        /// Bit rate last passed to PlayVideo by LoadVideo.
        /// </summary>
        public int BitRate { get; set; }

        public MediaPlay()
        {
            InitializeComponent();
            // Setup runs on each Loaded rather than here, so removing and re-adding the control
            // repeats the subscriptions that Unloaded removes.
            this.Unloaded += MediaPlay_Unloaded;
            this.Loaded += MediaPlay_Loaded;
        }
        /// <summary>
        /// 移除事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MediaPlay_Unloaded(object sender, RoutedEventArgs e)
        {
            // The null check guards only the element handlers; the network handler sits on a
            // static event, so it is removed regardless, otherwise NetworkChange would keep
            // referencing and calling this control.
            try
            {
                if (Media != null)
                {
                    Media.MediaOpened -= Media_MediaOpened;
                    Media.BufferingEnded -= Media_BufferingEnded;
                    Media.MediaEnded -= Media_MediaEnded;
                    Media.MediaFailed -= Media_MediaFailed;
                    Media.SeekingEnded -= Media_SeekingEnded;
                }
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= networkchanged;
            }
            catch (Exception ee)
            {
                //记录本次异常到日志文件
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 窗口加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MediaPlay_Loaded(object sender, RoutedEventArgs e)
        {
            // Exceptions are logged and swallowed so a failing setup does not propagate out of the
            // Loaded event.
            try
            {
                //初始化
                Init();

            }
            catch (Exception ee)
            {
                //记录本次异常到日志文件
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            try
            {
                //获取ffmpeg所在目录
                if (Application.Current == null)
                {
                    // Creating an Application when none exists makes Application.Current non-null
                    // for hosts that run this control without a WPF application object.
                    new Application();
                }
                if (String.IsNullOrEmpty(MediaElement.FFmpegDirectory))
                {
                    MediaElement.FFmpegDirectory = "./ffmpeg";
                }
                // The path is relative, so it resolves against the process working directory, not
                // the assembly location.
                MediaElement.FFmpegDirectory = "./ffmpeg";

                //写入用户的userid、secretkey和readToken信息
                Media.initAccountInfo(Gload.GetInstance().VideoUserId, Gload.GetInstance().VideoSecretkey, Gload.GetInstance().VideoReadToken);

                //写入serverip和selfip，如果当前环境是公网环境，则填写空字符串即可
                string serverip = "203.0.113.15";
                string selfip = "";
                string ypboss = "";
                // Runs on every Loaded, so account and server details are passed to the element
                // again each time the control is reattached.
                Media.initPlayerInfo(serverip, selfip, ypboss);

                // Handlers are attached on every Loaded and detached in MediaPlay_Unloaded, so
                // re-loading the control does not double them. The static network handler is
                // removed first, so it is never added twice.
                Media.MediaOpened += Media_MediaOpened;
                Media.BufferingEnded += Media_BufferingEnded;
                Media.MediaEnded += Media_MediaEnded;
                Media.MediaFailed += Media_MediaFailed;
                Media.SeekingEnded += Media_SeekingEnded;

                //监控网络状态
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= networkchanged;
                // networkchanged checks the calling thread itself, because this static event is
                // not tied to the control's dispatcher.
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(networkchanged);
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        private void Media_SeekingEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Seeking is finished, so the loading indicator that SetPosition showed is hidden
                // and the play panel restored.
                VideLoadin.Visibility = Visibility.Hidden;
                dockPanelPlay.Visibility = Visibility.Visible;
            }
            catch (Exception ee)
            {
                //记录本次异常到日志文件
                logger.Error(ee);
            }
        }
        private void Media_MediaFailed(object sender, ExceptionRoutedEventArgs ex)
        {
            try
            {
                // A failure clears the loading indicator just like seek and buffering end; no
                // message is shown and nothing is raised to the host.
                VideLoadin.Visibility = Visibility.Hidden;
                dockPanelPlay.Visibility = Visibility.Visible;
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        private void Media_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                // endPosition is saved even when no EndPlayEvent handler exists, so a later
                // network recovery can resume from it.
                currentPosition = Media.endPosition;
                // An end before the natural duration while the network is down writes the end
                // point back to Position; for example ending at 0:03:10 of a 0:05:00 video offline
                // sets Position to 0:03:10, while an end at 0:05:00, or any end while online,
                // writes nothing.
                if (currentPosition != Media.NaturalDuration.TimeSpan && !networkAvailable)
                {
                    Media.Position = currentPosition;
                }

                if (EndPlayEvent != null)
                {
                    // The loading indicator is hidden only inside this check, so with no handler
                    // attached it keeps its current visibility.
                    VideLoadin.Visibility = Visibility.Hidden;
                    // The host receives the full natural duration, not the end point, even when
                    // the end came early.
                    EndPlayEvent(Media.NaturalDuration.TimeSpan);
                }

            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        private void Media_BufferingEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                VideLoadin.Visibility = Visibility.Hidden;
                dockPanelPlay.Visibility = Visibility.Visible;
                // Any state other than Play, including a pause made by the user, is switched to
                // Play once buffering ends.
                if (Media.MediaState != MediaState.Play)
                {
                    Media.Play();
                }
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 监控网络变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void networkchanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            try
            {
                // Stored on every change, including during local playback, because
                // Media_MediaEnded reads it.
                networkAvailable = e.IsAvailable;
                // Messages and recovery apply only to online playback; for a local file (PlayType
                // 1) only the flag is updated.
                if (PlayType == 0 && !networkAvailable)
                {
                    // UI work is dispatched only when the event arrives off the UI thread; a call
                    // already on the UI thread updates the flag and does nothing else.
                    if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                    {
                        dockPanelNetworkChange.Dispatcher.Invoke(new Action(() =>
                        {
                            lblError.Content = "网络异常";
                            dockPanelNetworkChange.Visibility = Visibility.Visible;
                        }));
                    }
                }
                else if (PlayType == 0 && networkAvailable)
                {
                    if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                    {
                        dockPanelNetworkChange.Dispatcher.Invoke(new Action(() =>
                        {
                            //网络恢复时如果是在缓存中则重新播放
                            if (Media.DownloadProgress == 0 && Media.MediaState == MediaState.Pause)
                            {
                                // Only hours, minutes and seconds are counted; days and
                                // milliseconds are dropped. For example, 0:02:05.700 gives 125,
                                // and the resume point is one second earlier, 0:02:04, but never
                                // before the start.
                                int seconds = currentPosition.Hours * 60 * 60 + currentPosition.Minutes * 60 + currentPosition.Seconds;
                                TimeSpan position = new TimeSpan(0, 0, Math.Max(seconds - 1, 0));
                                // SetPosition also shows the loading indicator, which the seek,
                                // buffering or failure handler later hides.
                                SetPosition(position);
                            }
                            lblError.Content = "网络恢复";
                            // The recovery text is written but the panel is hidden in the same
                            // step, so it is not displayed.
                            dockPanelNetworkChange.Visibility = Visibility.Hidden;
                        }));
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void Media_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // A start position is applied only when its hours, minutes, seconds or
                // milliseconds are non-zero. The default zero leaves playback at the beginning.
                if (StartPosition.Hours > 0 || StartPosition.Minutes > 0 || StartPosition.Seconds > 0 || StartPosition.Milliseconds > 0)
                {
                    Media.Position = StartPosition;
                }
                // Zero or negative ratios are ignored, leaving the element at its current speed.
                if (SpeedRatio > 0)
                {
                    Media.SpeedRatio = SpeedRatio;
                }
                if (StartPlayEvent != null)
                {
                    // Only a known duration is reported; without one StartPlayEvent is not raised
                    // for this open.
                    if (Media.NaturalDuration.HasTimeSpan)
                    {
                        StartPlayEvent(Media.NaturalDuration.TimeSpan);
                    }
                }
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 开始播放视频
        /// </summary>
        /// <param name="videoId">视频id</param>
        /// <param name="bitRate">码率</param>
        /// <param name="videoFilePath">本地视频目录</param>
        public async void LoadVideo(string videoId, int bitRate = 2, string videoFilePath = "")
        {
            try
            {
                //如果该控件状态是播放则关闭
                if (Media.MediaState == MediaState.Play)
                {
                    Media.Close();
                }

                // Task.Run immediately dispatches back to the UI thread, so all the work below
                // runs there; exceptions from the dispatched work come back through Invoke and the
                // await, so the outer catch logs them.
                await Task.Run(() =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Defaults to online playback; only the branch below switches it to local.
                        int playType = 0;
                        // Local playback is tried only when a directory is given and either
                        // nothing is downloading or the download in progress is a different video;
                        // && binds tighter than ||, so these are two separate conditions. Example:
                        // loading video A with a path while A itself is downloading stays online.
                        if (Gload.GetInstance().DownLoadManage.downLoadFile != null && !string.IsNullOrEmpty(videoFilePath) && Gload.GetInstance().DownLoadManage.downLoadFile.VideoID != videoId
                            || !string.IsNullOrEmpty(videoFilePath) && Gload.GetInstance().DownLoadManage.downLoadFile == null)
                        {
                            int localBitRate = 0;
                            string directoryName = string.Empty;
                            // IsVideoExistence reports the local copy's bit rate through the ref
                            // argument.
                            if (Gload.GetInstance().DownLoadManage.IsVideoExistence(videoId, videoFilePath, ref localBitRate, ref directoryName))
                            {
                                // A local copy with a different bit rate is ignored and the video
                                // plays online at the requested rate; for example bitRate 2 with a
                                // local copy at 1 keeps playType 0.
                                if (localBitRate == bitRate)
                                {
                                    playType = 1;
                                    dockPanelNetworkChange.Visibility = Visibility.Hidden;
                                    bitRate = localBitRate;
                                    if (!String.IsNullOrEmpty(videoFilePath))
                                    {
                                        // Backslashes become forward slashes and a trailing slash
                                        // is appended when missing, so D:\cache\v becomes
                                        // D:/cache/v/.
                                        videoFilePath = videoFilePath.Replace("\\", "/");
                                        if (videoFilePath.Substring(videoFilePath.Length - 1, 1).IndexOf("/") < 0)
                                        {
                                            videoFilePath = videoFilePath + "/";
                                        }
                                    }
                                }
                            }
                        }
                        // The error panel is hidden before every attempt so a message from the
                        // previous video does not remain.
                        dockPanelNetworkChange.Visibility = Visibility.Hidden;
                        // The button label is reset to playing regardless of any earlier pause.
                        btnStartPlay.Tag = "播放";
                        PlayType = playType;
                        BitRate = bitRate;
                        // The loading indicator stays visible until the buffering, seeking or
                        // failure handler hides it.
                        VideLoadin.Visibility = Visibility.Visible;
                        // videoFilePath is passed even when playType stays 0, and in that case it
                        // is not normalised.
                        int result = Media.PlayVideo(videoId, bitRate, playType, videoFilePath);
                        // The host sees every result, including values the switch below does not
                        // list.
                        if (PlayRetEvent != null)
                        {
                            PlayRetEvent(result);
                        }
                        // Each listed negative result shows its text in the error panel; any other
                        // value leaves the panel hidden.
                        switch (result)
                        {
                            case -1:
                                //参数错误
                                lblError.Content = "参数错误";
                                dockPanelNetworkChange.Visibility = Visibility.Visible;
                                break;
                            case -2:
                                //流量超出
                                lblError.Content = "流量超标";
                                dockPanelNetworkChange.Visibility = Visibility.Visible;
                                break;
                            case -3:
                                //账号过期
                                lblError.Content = "账号过期";
                                dockPanelNetworkChange.Visibility = Visibility.Visible;
                                break;
                            case -4:
                                //视频获取失败
                                lblError.Content = "视频信息获取失败";
                                dockPanelNetworkChange.Visibility = Visibility.Visible;
                                break;
                            case -5:
                                //无对应码率
                                lblError.Content = "无对应码率";
                                dockPanelNetworkChange.Visibility = Visibility.Visible;
                                break;
                            case -6:
                                //网络异常
                                lblError.Content = "网络异常";
                                dockPanelNetworkChange.Visibility = Visibility.Visible;
                                break;
                        }
                    }));
                });
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 设置播放的位置
        /// </summary>
        /// <param name="position">位置</param>
        public void SetPosition(TimeSpan position)
        {
            try
            {
                // The loading indicator shown next is cleared by Media_SeekingEnded,
                // Media_BufferingEnded or Media_MediaFailed.
                Media.Position = position;
                VideLoadin.Visibility = Visibility.Visible;
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public void Pause()
        {
            try
            {
                // Only a playing element is paused; in any other state the button is left
                // unchanged.
                if (Media.MediaState == MediaState.Play)
                {
                    // The button takes the play style and pause label so it now offers resuming;
                    // both styles come from dockPanelMin's resources.
                    btnStartPlay.Style = dockPanelMin.Resources["btnPlayStyle"] as Style;
                    btnStartPlay.Tag = "暂停";
                    Media.Pause();
                }
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 播放
        /// </summary>
        public void Play()
        {
            try
            {
                // Only a paused element resumes; the button switches to the suspend style and
                // playing label.
                if (Media.MediaState == MediaState.Pause)
                {
                    btnStartPlay.Style = dockPanelMin.Resources["btnSuspendStyle"] as Style;
                    btnStartPlay.Tag = "播放";
                    Media.Play();
                }
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 关闭播放器
        /// </summary>
        public async void Close()
        {
            try
            {
                // Closes the element only; the button, panels and events are left as they are.
                Media.Close();
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 设置音量
        /// </summary>
        public void SetVolume(double volume)
        {
            try
            {
                Media.Volume = volume;
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        /// <summary>
        /// 获取当前音量
        /// </summary>
        /// <returns></returns>
        public double GetVolume()
        {
            try
            {
                return Media.Volume;
            }
            catch (Exception ee)
            {
                logger.Error(ee);
                // If reading the volume throws, 10 is returned.
                return 10;
            }
        }

        /// <summary>
        /// 设置倍速播放
        /// </summary>
        /// <param name="speed"></param>
        public void SetSpeed(double speed)
        {
            try
            {
                // The value goes to the element as given and the SpeedRatio property is not
                // updated, so the next open reapplies the older ratio when it is above zero.
                Media.SpeedRatio = speed;
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }


        /// <summary>
        /// 获取当期视频的播放状态
        /// </summary>
        /// <returns></returns>
        public string GetPlayState()
        {
            try
            {
                // States other than Pause, Play and Close, and any failure, give an empty string.
                if (Media.MediaState == MediaState.Pause)
                {
                    return "暂停";
                }
                else if (Media.MediaState == MediaState.Play)
                {
                    return "播放";
                }
                else if (Media.MediaState == MediaState.Close)
                {
                    return "关闭";
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ee)
            {
                logger.Error(ee);
                return "";
            }
        }
        private void Media_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Hover controls appear only in compact mode and only while a video is paused or
                // playing.
                if (IsMin)
                {
                    if (Media.MediaState == MediaState.Pause || Media.MediaState == MediaState.Play)
                    {
                        // Paused shows the play style and playing shows the suspend style,
                        // matching what a click on the button would do.
                        if (Media.MediaState == MediaState.Pause)
                        {
                            btnStartPlay.Style = dockPanelMin.Resources["btnPlayStyle"] as Style;
                        }
                        else if (Media.MediaState == MediaState.Play)
                        {
                            btnStartPlay.Style = dockPanelMin.Resources["btnSuspendStyle"] as Style;
                        }
                        dockPanelMin.Visibility = Visibility.Visible;
                        dockPanelMin.Background = Brushes.Black;
                        // The overlay gets a black background and spans three columns and three
                        // rows of its grid.
                        Grid.SetColumnSpan(dockPanelMin, 3);
                        Grid.SetRowSpan(dockPanelMin, 3);
                    }
                }
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }
        private void DockPanelPlay_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (IsMin)
                {
                    if (Media.MediaState == MediaState.Pause || Media.MediaState == MediaState.Play)
                    {
                        // Hidden under the same conditions as it was shown, so in any other state
                        // the overlay is left as it is.
                        dockPanelMin.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }

        private void btnStartPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Toggles by current state; a click in a closed or other state does nothing.
                if (Media.MediaState == MediaState.Pause)
                {
                    this.Play();
                }
                else if (Media.MediaState == MediaState.Play)
                {
                    Pause();
                }
            }
            catch (Exception ee)
            {
                logger.Error(ee);
            }
        }
    }
}
