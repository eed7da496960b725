// Stand-in for the Windows WinHTTP COM object (WinHttp.WinHttpRequest) that
// quaravel.IntegratedMarketing.Core.Util.WinHttpRequest drives: it does the request for real
// over the framework's HttpClient and follows redirects only when the option allows it.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace WinHttp
{
    public enum WinHttpRequestOption
    {
        WinHttpRequestOption_EnableRedirects = 6,
        /// <summary>
        /// This stub stores the option but never reads it, whereas WinHTTP uses it to choose
        /// between HTTP/1.1 and 1.0.
        /// </summary>
        WinHttpRequestOption_EnableHttp1_1 = 17,
    }

    public class WinHttpRequest
    {
        public readonly Dictionary<WinHttpRequestOption, object> Option = new Dictionary<WinHttpRequestOption, object>();

        private HttpRequestMessage request;
        private List<KeyValuePair<string, string>> headers;
        private HttpResponseMessage response;
        private byte[] body;

        /// <summary>
        /// Async is ignored here, and Send always blocks, whereas WinHTTP with Async true returns
        /// at once.
        /// </summary>
        public void Open(string Method, string Url, object Async)
        {
            request = new HttpRequestMessage(new HttpMethod(Method), Url);
            headers = new List<KeyValuePair<string, string>>();
        }

        public void SetRequestHeader(string Header, string Value)
        {
            headers.Add(new KeyValuePair<string, string>(Header, Value));
        }

        public void Send(object Body)
        {
            // Bodies other than byte arrays are dropped here, although WinHTTP also sends string
            // bodies.
            if (Body is byte[])
                request.Content = new ByteArrayContent((byte[])Body);
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            object redirects;
            HttpClientHandler handler = new HttpClientHandler { UseCookies = false };
            handler.AllowAutoRedirect = !Option.TryGetValue(WinHttpRequestOption.WinHttpRequestOption_EnableRedirects, out redirects) || (bool)redirects;
            using (HttpClient client = new HttpClient(handler))
            {
                response = client.SendAsync(request).Result;
                body = response.Content.ReadAsByteArrayAsync().Result;
            }
        }

        public int Status
        {
            get { return (int)response.StatusCode; }
        }

        public string GetResponseHeader(string Header)
        {
            IEnumerable<string> values;
            if (response.Headers.TryGetValues(Header, out values) || response.Content.Headers.TryGetValues(Header, out values))
                return string.Join(", ", values);
            return "";
        }

        public string GetAllResponseHeaders()
        {
            StringBuilder all = new StringBuilder();
            foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
            {
                foreach (string value in header.Value)
                    all.Append(header.Key).Append(": ").Append(value).Append("\r\n");
            }
            return all.ToString();
        }

        public string ResponseText
        {
            get
            {
                string charset = response.Content.Headers.ContentType == null ? null : response.Content.Headers.ContentType.CharSet;
                return (string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset)).GetString(body);
            }
        }

        public object ResponseBody
        {
            get { return body; }
        }
    }
}
