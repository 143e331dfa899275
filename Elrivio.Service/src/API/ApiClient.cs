/*
 * Sends requests to the school server and turns its JSON replies into ApiResult objects. Get and
 * Post build an HttpWebRequest from the ApiServer setting plus a path and pass it to Send, which
 * writes any body, reads the whole reply and parses it. Callers then check Success and convert
 * Data with To, which uses the shared Serializer so that JSON nulls leave entity defaults in
 * place. Tokens is process-wide state keyed by user ID and read back when the duplicate-login
 * check runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Elrivio.Service.API
{
    /// <summary>
    /// 学校服务器接口：地址为 appSettings ApiServer（以 / 结尾，每次调用时读取），
    /// 读取用 GET 加查询参数，提交用 POST JSON；应答为 JSON {Code, Msg, Data}，Code 为 0 表示成功。
    /// 连不上服务器时抛出 WebException，由调用者记录日志或改用本地缓存。
    /// </summary>
    internal static class ApiClient
    {
        /// <summary>
        /// 反序列化时忽略 null，实体保持默认值（入库的字符串不能为 null）
        /// </summary>
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        /// <summary>
        /// 本进程登录得到的令牌：用户ID -> 令牌，检查重复登录时送回
        /// </summary>
        internal static readonly ConcurrentDictionary<string, string> Tokens = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// GET，query 为 名称、值 依次排列
        /// </summary>
        internal static ApiResult Get(string path, params string[] query)
        {
            // The setting is read on every call, so a changed config value takes effect on the
            // next request. The path is appended as is, which is why the setting must end with a
            // slash.
            string url = ConfigurationManager.AppSettings["ApiServer"] + path;
            if (query.Length > 0)
            {
                // Pairs are taken by index, so ("userId","7","myClassId","a b") gives
                // ?userId=7&myClassId=a%20b. Only values are escaped, and null becomes empty. With
                // an odd count, the last name is dropped because Length/2 rounds down.
                url += "?" + string.Join("&", Enumerable.Range(0, query.Length / 2).Select(i => query[2 * i] + "=" + Uri.EscapeDataString(query[2 * i + 1] ?? "")));
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            return Send(request, null);
        }

        /// <summary>
        /// POST JSON，cookie 为要带上的 Cookie 请求头（可为空）
        /// </summary>
        internal static ApiResult Post(string path, object body, string cookie = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["ApiServer"] + path);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            if (!string.IsNullOrEmpty(cookie))
            {
                request.Headers[HttpRequestHeader.Cookie] = cookie;
            }
            // The body is serialized with Json.NET's default settings, so null members are sent as
            // JSON null.
            return Send(request, JsonConvert.SerializeObject(body));
        }

        private static ApiResult Send(HttpWebRequest request, string body)
        {
            // The timeout is 10 seconds and covers the whole request. When it expires, GetResponse
            // throws WebException just as it does when the server cannot be reached.
            request.Timeout = 10000;
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            // GetResponse also throws WebException on a non-success HTTP status, so only replies
            // that carry a body reach the JSON parsing below.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // Only the envelope is parsed here. Data stays a raw JToken until a caller asks
                // for a concrete type through To.
                return JsonConvert.DeserializeObject<ApiResult>(reader.ReadToEnd());
            }
        }
    }

    /// <summary>
    /// 服务器应答
    /// </summary>
    internal class ApiResult
    {
        public int Code { get; set; }

        public string Msg { get; set; }

        public JToken Data { get; set; }

        /// <summary>
        /// Only Code 0 counts as success. Any other value, including a missing Code that defaults
        /// to 0, is judged by this comparison alone.
        /// </summary>
        public bool Success
        {
            get { return Code == 0; }
        }

        /// <summary>
        /// Data 转为 T，没有数据时为 default
        /// </summary>
        public T To<T>()
        {
            // Both an absent Data and an explicit JSON null give default(T). For example,
            // To<string>() returns null, and a list type also returns null rather than an empty
            // list.
            return Data == null || Data.Type == JTokenType.Null ? default(T) : Data.ToObject<T>(ApiClient.Serializer);
        }
    }
}
