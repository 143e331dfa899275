// 替身：视频云（此处拿不到）。MireMex/src/DownLoadVideo.cs 按固定域名访问它：
//   GET  http://player.tormezo.net/videojson/{vid}.js   视频信息 JSON（整段正文即 JSON 对象）
//   GET  mp4 / m3u8 / ts 包地址（来自视频信息 JSON，域名 mpv.tormezo.net、hls.tormezo.net）
//   POST http://api.tormezo.net/v2/elog/{user_id}/store 错误日志（收下后不保存，回 {"code":200}）
// 数据是 stubs/VideoCloud/data/ 下的文件（构建时复制到输出目录的 VideoCloudData/），按 URL 路径取用；
// 文件支持 Range（206），并按固定速度发送，好让一次下载持续一小会儿（可以在中途暂停）。
// 运行时用 stubs/hosts 把这些域名指到 127.0.0.1，本程序监听 80 端口（需 root），见 README。
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace VideoCloud
{
    /// <summary>
    /// 视频云替身
    /// </summary>
    public static class VideoCloudServer
    {
        /// <summary>
        /// 每次发送的字节数
        /// </summary>
        private const int ChunkSize = 1024;
        /// <summary>
        /// 两次发送间隔（毫秒），约 20KB/s
        /// </summary>
        private const int ChunkDelay = 50;

        private static HttpListener listener;
        private static string dataPath;

        /// <summary>
        /// 启动：dataPath 为空时用程序目录下的 VideoCloudData
        /// </summary>
        public static void Start(string path = null, int port = 80)
        {
            dataPath = path ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoCloudData");
            listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            HttpListener current = listener;
            Thread thread = new Thread(() => Listen(current)) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// 停止
        /// </summary>
        public static void Stop()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        private static void Listen(HttpListener current)
        {
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch
                {
                    return;
                }
                new Thread(() => Handle(context)) { IsBackground = true }.Start();
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "POST" && path.StartsWith("/v2/elog/") && path.EndsWith("/store"))
                {
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        reader.ReadToEnd();
                    }
                    WriteText(response, 200, "{\"code\":200}");
                    return;
                }
                // URL 路径对应数据目录下的文件，不许跳出数据目录
                string root = Path.GetFullPath(dataPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path).TrimStart('/')));
                if (context.Request.HttpMethod != "GET" || !file.StartsWith(root) || !File.Exists(file))
                {
                    WriteText(response, 404, "not found");
                    return;
                }
                if (file.EndsWith(".js"))
                {
                    WriteText(response, 200, File.ReadAllText(file, Encoding.UTF8));
                    return;
                }
                SendFile(context.Request, response, file);
            }
            catch (Exception ex)
            {
                // 客户端中途断开（暂停、删除）时写入失败
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                try { response.Close(); } catch { }
            }
        }

        private static void WriteText(HttpListenerResponse response, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// 发送文件，支持 "Range: bytes=N-" 与 "bytes=N-M"
        /// </summary>
        private static void SendFile(HttpListenerRequest request, HttpListenerResponse response, string file)
        {
            byte[] data = File.ReadAllBytes(file);
            long start = 0;
            long end = data.Length - 1;
            string range = request.Headers["Range"];
            response.AddHeader("Accept-Ranges", "bytes");
            if (!string.IsNullOrEmpty(range) && range.StartsWith("bytes="))
            {
                string[] parts = range.Substring(6).Split('-');
                start = long.Parse(parts[0]);
                if (parts.Length > 1 && parts[1] != "")
                {
                    end = Math.Min(long.Parse(parts[1]), data.Length - 1);
                }
                if (start >= data.Length || start > end)
                {
                    response.StatusCode = 416;
                    response.AddHeader("Content-Range", "bytes */" + data.Length);
                    response.ContentLength64 = 0;
                    return;
                }
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + start + "-" + end + "/" + data.Length);
            }
            else
            {
                response.StatusCode = 200;
            }
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = end - start + 1;
            for (long offset = start; offset <= end; offset += ChunkSize)
            {
                int count = (int)Math.Min(ChunkSize, end - offset + 1);
                response.OutputStream.Write(data, (int)offset, count);
                response.OutputStream.Flush();
                Thread.Sleep(ChunkDelay);
            }
        }
    }
}
