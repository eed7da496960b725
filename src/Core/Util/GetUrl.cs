/*
 * Downloads a URL's body as a string, but only when the response is text or JavaScript. The two
 * shorter overloads forward to the full one, using Encoding.Default and a 30-second timeout where
 * not given. The full overload returns null on any failure, and its finally block closes the
 * reader, stream and response on every exit path.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Text;

namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class GetUrl
    {
        /// <summary>
        /// 获取文本数据
        /// </summary>
        /// <param name="Uri">网络地址</param>
        /// <returns>数据文本信息</returns>
        public static string GetUrlText(Uri Uri)
        {
            return GetUrlText(Uri, Encoding.Default, 30);
        }
        /// <summary>
        /// 获取文本数据
        /// </summary>
        /// <param name="Uri">网络地址</param>
        /// <param name="Coding">编码方式</param>
        /// <returns>数据文本信息</returns>
        public static string GetUrlText(Uri Uri, Encoding Coding)
        {
            return GetUrlText(Uri, Coding, 30);
        }
        /// <summary>
        /// 获取文本数据
        /// </summary>
        /// <param name="Uri">网络地址</param>
        /// <param name="Coding">编码方式</param>
        /// <param name="TimeOut">超时的秒数</param>
        /// <returns>数据文本信息</returns>
        public static string GetUrlText(Uri Uri, Encoding Coding, int TimeOut)
        {
            WebResponse httpResponse = null;
            Stream stream = null;
            StreamReader streamReader = null;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Uri);
                // The timeout is given in seconds, but HttpWebRequest expects milliseconds, so 30
                // becomes 30000.
                httpWebRequest.Timeout = TimeOut * 1000;

                httpResponse = httpWebRequest.GetResponse();
                if (!httpResponse.ContentType.ToLower().StartsWith("text/") && httpResponse.ContentType.ToLower().IndexOf("javascript") < 0)
                {
                    return null;
                }
                stream = httpResponse.GetResponseStream();
                streamReader = new StreamReader(stream, Coding);
                return streamReader.ReadToEnd();
            }
            catch (System.Net.WebException e)
            {
                return null;
            }
            catch (System.IO.IOException e)
            {
                return null;
            }
            catch (System.Exception e)
            {
                return null;
            }
            finally
            {
                // These are closed in reverse order of opening. Each is null-checked because an
                // exception can occur before it is assigned.
                if (streamReader != null)
                {
                    streamReader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
            }

        }
    }
}
