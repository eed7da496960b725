/*
 * Network helpers built around one HTTP GET routine. GetURLText fetches a URL's body as text and
 * turns every failure into an empty string. GetIPAddress, GetDatatime and GetSoftVersion build
 * endpoint URLs from PublicConst.Domain, call it and convert the reply, and each maps failure to
 * its own fallback value. The extern declarations bind the update-check entry points of
 * UpdateLab.dll.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.IO;
using System.Text;

namespace quaravel.IntegratedMarketing.Core
{
    public static class ValidateNetwork
    {
        /// <summary>
        /// Unicode marshalling matches the W-suffixed exports, so each StringBuilder argument is
        /// passed as UTF-16.
        /// </summary>
        [DllImport("UpdateLab.dll", EntryPoint = "CheckUpdateW", CharSet = CharSet.Unicode)]
        public static extern void CheckUpdate(IntPtr Handle, System.Text.StringBuilder CheckURL, System.Text.StringBuilder BasePath, System.Text.StringBuilder MainProgramName, System.Text.StringBuilder RestartProgramName, System.Text.StringBuilder RestartParam, bool ForcedUpdate, bool ShutdownProgram);
        [DllImport("UpdateLab.dll", EntryPoint = "CheckUpdateV2W", CharSet = CharSet.Unicode)]
        public static extern void CheckUpdateV2(IntPtr Handle, System.Text.StringBuilder CheckURL, System.Text.StringBuilder BasePath, System.Text.StringBuilder MainProgramName, System.Text.StringBuilder RestartProgramName, System.Text.StringBuilder RestartParam, bool ForcedUpdate, bool ShutdownProgram, bool AutoComplete); //v2版开始支持更新包自动完成
        [DllImport("UpdateLab.dll")]
        public static extern bool GetUpdateStats();

        //V2 版开始新增 访问接口并获取返回字符串
        public static string GetURLText(string URL)
        {
            // Defaults to a 30-second timeout and UTF-8 decoding.
            return GetURLText(URL, 30, Encoding.UTF8);
        }
        /// <summary>
        /// 访问接口并获取返回字符串
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="Timeout"></param>
        /// <returns></returns>
        public static string GetURLText(string URL, int Timeout)
        {
            return GetURLText(URL, Timeout, Encoding.UTF8);
        }
        public static string GetURLText(string URL, int Timeout, Encoding e)
        {
            string Result = "";
            // Every exception is swallowed, including bad URLs, timeouts and the WebException that
            // GetResponse throws for error HTTP statuses. A failure and an empty body therefore
            // both return an empty string.
            try
            {
                HttpWebRequest hWebRequest = (HttpWebRequest)WebRequest.Create(URL);
                hWebRequest.Accept = "text/html, application/xhtml+xml, */*";
                hWebRequest.Headers.Add(HttpRequestHeader.AcceptLanguage, "zh-CN,zh");
                // Only deflate is offered, and AutomaticDecompression undoes it, so the reader
                // sees decompressed text.
                hWebRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "deflate");
                hWebRequest.AutomaticDecompression = DecompressionMethods.Deflate;
                hWebRequest.UserAgent = "Net Surfing Company";
                hWebRequest.KeepAlive = false;
                // Timeout is given in seconds: 5 becomes 5000 ms.
                hWebRequest.Timeout = Timeout * 1000;

                using (StreamReader sr = new StreamReader(hWebRequest.GetResponse().GetResponseStream(), e))
                {
                    Result = sr.ReadToEnd();
                }
            }
            catch
            {
            }
            return Result;
        }

        /// <summary>
        /// 获取IP地址
        /// </summary>
        /// <returns></returns>
        public static string GetIPAddress()
        {
            // The tick count makes each request URL distinct.
            string ServerURL = string.Format("http://{0}/API/IP.php?_={1}", PublicConst.Domain, DateTime.Now.Ticks);
            string IPAddress = GetURLText(ServerURL);
            if (IPAddress == null || IPAddress.Equals(""))
            {
                IPAddress = "";
            }
            return IPAddress;
        }

        /// <summary>
        /// 获取服务器时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetDatatime()
        {
            string ServerURL = string.Format("http://{0}/API/Time.php?_={1}", PublicConst.Domain, DateTime.Now.Ticks);
            string TimeStr = GetURLText(ServerURL, 5);
            DateTime LocalTime = DateTime.Now;
            try
            {
                // new DateTime() equals DateTime.MinValue, so an empty reply and an unparsable one
                // give the same result.
                if (TimeStr == null || TimeStr.Equals(""))
                {
                    LocalTime = new DateTime();
                }
                else
                {
                    // Parsed with the current culture's date format.
                    LocalTime = Convert.ToDateTime(TimeStr);
                }
            }
            catch
            {
                LocalTime = DateTime.MinValue;
            }
            return LocalTime;
        }

        /// <summary>
        /// 获取软件版本
        /// </summary>
        /// <returns></returns>
        public static double GetSoftVersion(int SoftID)
        {
            string ServerURL = string.Format("http://{0}/API/Ver.php?sid={1}&_{2}", PublicConst.Domain, SoftID, DateTime.Now.Ticks);
            string TimeStr = GetURLText(ServerURL,15);
            try
            {
                // A blank reply and a reply that is not a number both return 9999.9999.
                if (string.IsNullOrWhiteSpace(TimeStr))
                {
                    return 9999.9999;
                }
                else
                {
                    TimeStr = TimeStr.Trim();
                    return Convert.ToDouble(TimeStr);
                }
            }
            catch
            {
                return 9999.9999;
            }
        }

    }
}
