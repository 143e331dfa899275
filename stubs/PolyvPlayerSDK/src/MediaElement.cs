// 替身：第三方视频播放器 SDK 的播放控件 PolyvPlayerSDK.MediaElement（此处拿不到）。
// 只有 001 PlayVideo/Control/MediaPlay.xaml.cs 调用的成员。不解码、不渲染：控件按自己的时钟记录
// 打开的视频、播放状态与位置。
//   PlayVideo 本地播放（playType 1）在 <目录>video/<vid>/ 下找 <vid 去掉末两位>_<码率>.mp4 或 .m3u8
//   （下载 SDK 写下的文件名），时长取自 mp4 的 mvhd 或 m3u8 的 #EXTINF 之和；在线播放（playType 0）
//   此处没有视频流，从视频云替身（http://player.tormezo.net/videojson/<vid>.js，经 stubs/hosts）取视频信息，
//   取不到时返回 -4，时长取自其中的 duration（秒）。
//   Play、Pause、Close 与打开的结果都在调用返回之后（经 Dispatcher）才改变 MediaState 并触发事件，
//   和真控件一样：调用方在调用后立刻读到的仍是旧状态。
//   播放到时长末尾时记下 endPosition、转为暂停并触发 MediaEnded。
//   MediaFailed 只供订阅：打开失败由 PlayVideo 的返回值报告（ExceptionRoutedEventArgs 无公开构造函数）。
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PolyvPlayerSDK
{
    /// <summary>
    /// 视频播放控件
    /// </summary>
    public class MediaElement : Control
    {
        #region Attribute
        private string userId = string.Empty;
        private string secretKey = string.Empty;
        private string readToken = string.Empty;
        private string serverIp = string.Empty;
        private string selfIp = string.Empty;
        private string viewerName = string.Empty;

        /// <summary>
        /// 当前打开的视频（null 表示未打开）
        /// </summary>
        private string videoId;
        private MediaState mediaState = MediaState.Close;
        private TimeSpan? duration;
        private double downloadProgress;
        private double speedRatio = 1;
        private double volume = 0.5;

        /// <summary>
        /// 位置 = basePosition + 时钟走过的时间 × 倍速
        /// </summary>
        private TimeSpan basePosition = TimeSpan.Zero;
        private readonly Stopwatch clock = new Stopwatch();

        /// <summary>
        /// 每次打开视频加一；打开之前排队的状态变化随之作废
        /// </summary>
        private int generation;

        /// <summary>
        /// 检查是否播放到末尾
        /// </summary>
        private DispatcherTimer endTimer;
        #endregion

        #region Property
        /// <summary>
        /// ffmpeg 所在目录（真控件用它解码；替身只记下）
        /// </summary>
        public static string FFmpegDirectory { get; set; }

        /// <summary>
        /// 上一次播放结束时的位置
        /// </summary>
        public TimeSpan endPosition { get; private set; }

        /// <summary>
        /// 视频时长；未知时为 Automatic（HasTimeSpan 为 false）
        /// </summary>
        public Duration NaturalDuration
        {
            get { return duration.HasValue ? new Duration(duration.Value) : Duration.Automatic; }
        }

        /// <summary>
        /// 当前位置；设置即跳转，跳转完成后触发 SeekingEnded
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                TimeSpan position = basePosition;
                if (clock.IsRunning)
                {
                    position = basePosition + TimeSpan.FromTicks((long)(clock.Elapsed.Ticks * speedRatio));
                }
                if (duration.HasValue && position > duration.Value)
                {
                    position = duration.Value;
                }
                return position;
            }
            set
            {
                if (videoId == null)
                {
                    return;
                }
                TimeSpan position = value < TimeSpan.Zero ? TimeSpan.Zero : value;
                if (duration.HasValue && position > duration.Value)
                {
                    position = duration.Value;
                }
                basePosition = position;
                if (clock.IsRunning)
                {
                    clock.Restart();
                }
                Later(() => Raise(SeekingEnded));
            }
        }

        /// <summary>
        /// 播放状态：Play、Pause 或 Close
        /// </summary>
        public MediaState MediaState
        {
            get { return mediaState; }
        }

        /// <summary>
        /// 已缓冲的比例：本地文件为 1，在线播放（此处没有视频流）为 0
        /// </summary>
        public double DownloadProgress
        {
            get { return downloadProgress; }
        }

        /// <summary>
        /// 倍速（0.8-2.0）
        /// </summary>
        public double SpeedRatio
        {
            get { return speedRatio; }
            set
            {
                if (value <= 0)
                {
                    return;
                }
                // 先按旧倍速结算已走过的位置，再换倍速
                basePosition = Position;
                if (clock.IsRunning)
                {
                    clock.Restart();
                }
                speedRatio = value;
            }
        }

        /// <summary>
        /// 音量（0-1）
        /// </summary>
        public double Volume
        {
            get { return volume; }
            set { volume = Math.Max(0, Math.Min(1, value)); }
        }
        #endregion

        #region Event
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler BufferingEnded;
        public event RoutedEventHandler MediaEnded;
        public event RoutedEventHandler SeekingEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        #endregion

        #region Public
        /// <summary>
        /// 写入账号信息
        /// </summary>
        /// <returns>0 成功，-1 参数为空</returns>
        public int initAccountInfo(string userId, string secretKey, string readToken)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(secretKey) || string.IsNullOrEmpty(readToken))
            {
                return -1;
            }
            this.userId = userId;
            this.secretKey = secretKey;
            this.readToken = readToken;
            return 0;
        }

        /// <summary>
        /// 写入播放服务器信息（公网环境 selfIp 为空）
        /// </summary>
        /// <returns>0 成功</returns>
        public int initPlayerInfo(string serverIp, string selfIp, string viewerName)
        {
            this.serverIp = serverIp ?? string.Empty;
            this.selfIp = selfIp ?? string.Empty;
            this.viewerName = viewerName ?? string.Empty;
            return 0;
        }

        /// <summary>
        /// 打开视频并开始播放
        /// </summary>
        /// <param name="videoId">视频标识</param>
        /// <param name="bitRate">0 默认，1/2/3 清晰度</param>
        /// <param name="playType">0 在线，1 本地目录</param>
        /// <param name="directPath">本地下载根目录（以 "/" 结尾）</param>
        /// <returns>载入的清晰度 1-3；-1 参数错误，-4 视频信息获取失败，-5 无对应码率</returns>
        public int PlayVideo(string videoId, int bitRate, int playType, string directPath)
        {
            if (string.IsNullOrEmpty(videoId) || bitRate < 0 || bitRate > 3 || (playType != 0 && playType != 1) || string.IsNullOrEmpty(userId))
            {
                return -1;
            }
            int loadedRate;
            TimeSpan? length = null;
            double progress;
            if (playType == 1)
            {
                if (string.IsNullOrEmpty(directPath))
                {
                    return -1;
                }
                string folder = directPath + "video/" + videoId + "/";
                if (!Directory.Exists(folder))
                {
                    return -4;
                }
                string baseName = videoId.Length > 2 ? videoId.Substring(0, videoId.Length - 2) : videoId;
                loadedRate = 0;
                // 默认码率取本地最高的一种
                for (int rate = (bitRate == 0 ? 3 : bitRate); rate >= (bitRate == 0 ? 1 : bitRate); rate--)
                {
                    string mp4 = folder + baseName + "_" + rate + ".mp4";
                    string m3u8 = folder + baseName + "_" + rate + ".m3u8";
                    if (File.Exists(mp4))
                    {
                        loadedRate = rate;
                        length = ReadMp4Duration(mp4);
                        break;
                    }
                    if (File.Exists(m3u8))
                    {
                        loadedRate = rate;
                        length = ReadM3u8Duration(m3u8);
                        break;
                    }
                }
                if (loadedRate == 0)
                {
                    return -5;
                }
                progress = 1;
            }
            else
            {
                // 在线播放：视频信息取自视频云（下载 SDK 读的同一地址），取不到时返回 -4；时长取自其中的 duration（秒）
                string videoJson;
                try
                {
                    using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        videoJson = client.DownloadString("http://player.tormezo.net/videojson/" + videoId + ".js");
                    }
                }
                catch (WebException)
                {
                    return -4;
                }
                Match match = Regex.Match(videoJson, "\"duration\"\\s*:\\s*([0-9.]+)");
                if (match.Success)
                {
                    length = TimeSpan.FromSeconds(double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
                }
                loadedRate = bitRate == 0 ? 1 : bitRate;
                progress = 0;
            }

            generation++;
            int gen = generation;
            clock.Reset();
            basePosition = TimeSpan.Zero;
            this.videoId = videoId;
            duration = length;
            downloadProgress = progress;
            Later(() =>
            {
                if (gen != generation)
                {
                    return;
                }
                mediaState = MediaState.Play;
                clock.Restart();
                StartEndTimer();
                Raise(MediaOpened);
                Raise(BufferingEnded);
            });
            return loadedRate;
        }

        /// <summary>
        /// 播放（调用返回后才变为 Play）
        /// </summary>
        public void Play()
        {
            int gen = generation;
            Later(() =>
            {
                if (gen != generation || videoId == null || mediaState == MediaState.Play)
                {
                    return;
                }
                mediaState = MediaState.Play;
                clock.Restart();
            });
        }

        /// <summary>
        /// 暂停（调用返回后才变为 Pause）
        /// </summary>
        public void Pause()
        {
            int gen = generation;
            Later(() =>
            {
                if (gen != generation || mediaState != MediaState.Play)
                {
                    return;
                }
                basePosition = Position;
                clock.Reset();
                mediaState = MediaState.Pause;
            });
        }

        /// <summary>
        /// 关闭（调用返回后才变为 Close）
        /// </summary>
        public void Close()
        {
            int gen = generation;
            Later(() =>
            {
                if (gen != generation)
                {
                    return;
                }
                clock.Reset();
                basePosition = TimeSpan.Zero;
                videoId = null;
                duration = null;
                downloadProgress = 0;
                mediaState = MediaState.Close;
                if (endTimer != null)
                {
                    endTimer.Stop();
                }
            });
        }
        #endregion

        #region Private
        /// <summary>
        /// 在当前调用返回之后执行
        /// </summary>
        private void Later(Action action)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        private void Raise(RoutedEventHandler handler)
        {
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }

        private void StartEndTimer()
        {
            if (endTimer == null)
            {
                endTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = TimeSpan.FromMilliseconds(250) };
                endTimer.Tick += EndTimer_Tick;
            }
            endTimer.Start();
        }

        /// <summary>
        /// 播放到时长末尾：记下结束位置、转为暂停并触发 MediaEnded
        /// </summary>
        private void EndTimer_Tick(object sender, EventArgs e)
        {
            if (mediaState != MediaState.Play || !duration.HasValue || Position < duration.Value)
            {
                return;
            }
            basePosition = duration.Value;
            clock.Reset();
            mediaState = MediaState.Pause;
            endPosition = basePosition;
            Raise(MediaEnded);
        }

        /// <summary>
        /// m3u8 的时长：各片段 #EXTINF 秒数之和；读不到时为 null
        /// </summary>
        private static TimeSpan? ReadM3u8Duration(string path)
        {
            try
            {
                double seconds = 0;
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.StartsWith("#EXTINF:", StringComparison.Ordinal))
                    {
                        string value = line.Substring(8).Split(',')[0].Trim();
                        seconds += double.Parse(value, CultureInfo.InvariantCulture);
                    }
                }
                return seconds > 0 ? TimeSpan.FromSeconds(seconds) : (TimeSpan?)null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// mp4 的时长：moov/mvhd 中的 duration / timescale；读不到时为 null
        /// </summary>
        private static TimeSpan? ReadMp4Duration(string path)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    long end = reader.BaseStream.Length;
                    long moovEnd;
                    if (!FindBox(reader, "moov", end, out moovEnd) || !FindBox(reader, "mvhd", moovEnd, out moovEnd))
                    {
                        return null;
                    }
                    int version = reader.ReadByte();
                    reader.ReadBytes(3);
                    reader.ReadBytes(version == 1 ? 16 : 8);
                    long timescale = ReadUInt(reader, 4);
                    long length = ReadUInt(reader, version == 1 ? 8 : 4);
                    if (timescale <= 0)
                    {
                        return null;
                    }
                    return TimeSpan.FromSeconds((double)length / timescale);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 从当前位置到 end 之间找名为 type 的盒子，找到时停在其内容开头
        /// </summary>
        private static bool FindBox(BinaryReader reader, string type, long end, out long boxEnd)
        {
            boxEnd = 0;
            while (reader.BaseStream.Position + 8 <= end)
            {
                long start = reader.BaseStream.Position;
                long size = ReadUInt(reader, 4);
                string name = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (size == 1)
                {
                    size = ReadUInt(reader, 8);
                }
                else if (size == 0)
                {
                    size = end - start;
                }
                if (size < 8 || start + size > end)
                {
                    return false;
                }
                if (name == type)
                {
                    boxEnd = start + size;
                    return true;
                }
                reader.BaseStream.Position = start + size;
            }
            return false;
        }

        /// <summary>
        /// 读大端无符号整数
        /// </summary>
        private static long ReadUInt(BinaryReader reader, int bytes)
        {
            long value = 0;
            for (int i = 0; i < bytes; i++)
            {
                value = (value << 8) | reader.ReadByte();
            }
            return value;
        }
        #endregion
    }
}
