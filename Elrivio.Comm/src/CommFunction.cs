/*
 * Shared helpers for four jobs: probing the API server with a HEAD request, reading its Date
 * header as UTC+8 time, setting the Windows clock through kernel32, and validating resident ID
 * numbers by length, birth date and check digit. Both network methods use the ApiServer appSetting
 * and a 3-second timeout. The network and clock helpers log and return false or null instead of
 * throwing.
 */
using log4net;
using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Elrivio.Comm
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static class CommFunction
    {
        /// <summary>
        /// log4net
        /// </summary>
        private static ILog logger = LogManager.GetLogger(typeof(CommFunction));

        /// <summary>
        /// Sequential layout keeps these eight ushort fields in the Win32 SYSTEMTIME order that
        /// SetLocalTime reads; reordering them would fill the wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetLocalTime(ref SYSTEMTIME time);

        /// <summary>
        /// 网络是否可用：能否连上服务器（appSettings ApiServer），或传入的地址
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsNetworkAvailable(string url = "")
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    url = ConfigurationManager.AppSettings["ApiServer"];
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = 3000;
                // Any successful response proves the server is reachable. The response is disposed
                // at once so the connection is released.
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                // 服务器有应答（即使是错误码）也说明网络可用
                return e.Response != null;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// 获取网络时间（北京时间），取服务器应答的 Date；失败返回 null
        /// </summary>
        /// <returns></returns>
        public static DateTime? GetBeijingTime()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["ApiServer"]);
                request.Method = "HEAD";
                request.Timeout = 3000;
                using (WebResponse response = request.GetResponse())
                {
                    // The Date header is in GMT. AdjustToUniversal keeps it as UTC, and adding 8
                    // hours gives Beijing time: for example, a 02:30 GMT header yields 10:30.
                    return DateTime.Parse(response.Headers["Date"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).AddHours(8);
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 设置系统时间（需要管理员权限）
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static bool SetSystemDateTime(DateTime dt)
        {
            try
            {
                // SetLocalTime takes these values as local wall-clock time, so a GetBeijingTime
                // result matches the clock only on a machine set to UTC+8.
                SYSTEMTIME st = new SYSTEMTIME
                {
                    wYear = (ushort)dt.Year,
                    wMonth = (ushort)dt.Month,
                    wDayOfWeek = (ushort)dt.DayOfWeek,
                    wDay = (ushort)dt.Day,
                    wHour = (ushort)dt.Hour,
                    wMinute = (ushort)dt.Minute,
                    wSecond = (ushort)dt.Second,
                    wMilliseconds = (ushort)dt.Millisecond
                };
                // Returns false when Windows rejects the change, for example without administrator
                // rights.
                return SetLocalTime(ref st);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// 验证身份证号（15位或18位，18位校验末位）
        /// </summary>
        /// <param name="idNumber"></param>
        /// <returns></returns>
        public static bool IsIdCard(string idNumber)
        {
            if (string.IsNullOrEmpty(idNumber))
            {
                return false;
            }
            DateTime birth;
            if (idNumber.Length == 15)
            {
                // A 15-digit number stores the birth date as yyMMdd at offset 6. Prefixing 19
                // turns it into an eight-digit date, and this format has no check digit.
                return Regex.IsMatch(idNumber, @"^\d{15}$")
                    && DateTime.TryParseExact("19" + idNumber.Substring(6, 6), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out birth);
            }
            if (idNumber.Length != 18 || !Regex.IsMatch(idNumber, @"^\d{17}[\dXx]$")
                || !DateTime.TryParseExact(idNumber.Substring(6, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out birth))
            {
                return false;
            }
            // Each of the first 17 digits is multiplied by its weight and the products are summed.
            // sum % 11 then indexes the check-character string: remainder 0 requires 1, and
            // remainder 2 requires X. A lower-case x also passes because the last character is
            // upper-cased before the comparison.
            int[] weights = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
            int sum = 0;
            for (int i = 0; i < 17; i++)
            {
                sum += (idNumber[i] - '0') * weights[i];
            }
            return "10X98765432"[sum % 11] == char.ToUpper(idNumber[17]);
        }
    }
}
