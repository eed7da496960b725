/*
 * Keeps an in-memory cookie jar grouped by domain and sends GET or POST requests through the
 * WinHTTP COM request object. ResponseText and ResponseBody run the same loop with WinHTTP's own
 * redirect handling turned off. Each hop is sent with the referer, the matching cookies from the
 * jar and the configured headers. Cookies from every response are stored under the authority just
 * requested, and up to ten Location redirects are followed before the final response is returned.
 * The jar is exposed through CookieCollection, so one collection assigned to several requests
 * carries cookies between them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Globalization;
using System.Text.RegularExpressions;
namespace quaravel.IntegratedMarketing.Core.Util
{
    /// <summary>
    /// A stored cookie. The default Domain "*" matches every host in GetCookies, and an Expires of
    /// DateTime.MaxValue means the cookie never lapses.
    /// </summary>
    public class WinHttpCookie
    {
        public string Name;
        public string Value;
        public string Domain;
        public string Path;
        public DateTime Expires;
        public WinHttpCookie()
        {
            Name = "";
            Value = "";
            Domain = "*";
            Path = "/";
            Expires = DateTime.MaxValue;
        }
    }
    /// <summary>
    /// Holds the cookies whose lowercased Domain equals this Domain. AddCookie keeps at most one
    /// group per domain.
    /// </summary>
    public class WinHttpDomain
    {
        public string Domain;
        public List<WinHttpCookie> Cookies;
        public WinHttpDomain()
        {
            Domain = "*";
            Cookies = new List<WinHttpCookie>();   
        }
    }
    public class WinHttpCookieCollection
    {
        public List<WinHttpDomain> DomainList;
        public WinHttpCookieCollection()
        {
            DomainList = new List<WinHttpDomain>();    
        }
        /// <param name="RequestHost">应答的主机和端口，没有Domain属性的Cookie只属于它</param>
        public void AddCookieByResponseHeaders(string ResponseHeaders, string RequestHost)
        {
            // Headers are split on CRLF. Only lines starting exactly with "Set-Cookie: ", in that
            // capitalisation and with one space, are used.
            string[] strHeaders = ResponseHeaders.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Each match is one name=value pair ending at ";" or at the end of the string. A
            // trailing HttpOnly or Secure flag is absorbed only by the last pair. For "sid=ab;
            // Path=/; HttpOnly" the matches are sid=ab and Path=/.
            Regex reg = new Regex("(.*?)=(.*?)(; ?|$)((HttpOnly|Secure)$)?");
            foreach (string Header in strHeaders)
            {
                if (Header.StartsWith("Set-Cookie: "))
                {
                    string strCookie = Header.Substring(12);
                    if (reg.IsMatch(strCookie))
                    {
                        string Name = "";
                        string Value = "";
                        // Without a Domain attribute, the cookie belongs only to the host and port
                        // that answered, as passed in RequestHost.
                        string Domain = RequestHost;
                        string Path = "/";
                        DateTime Expires = DateTime.MaxValue;
                        foreach (Match ItemMatch in reg.Matches(strCookie))
                        {
                            switch (ItemMatch.Groups[1].Value.ToUpper())
                            {
                                case "DOMAIN":
                                    // A leading dot is dropped, so ".example.com" is stored as
                                    // example.com and still matches subdomains through the suffix
                                    // test in GetCookies.
                                    Domain = (ItemMatch.Groups[2].Value.StartsWith(".") ? ItemMatch.Groups[2].Value.Substring(1) : ItemMatch.Groups[2].Value);
                                    break;
                                case "PATH":
                                    Path = ItemMatch.Groups[2].Value;
                                    break;
                                case "EXPIRES":
                                    try
                                    {
                                        // An unparseable date leaves the cookie with no expiry
                                        // rather than dropping it.
                                        Expires = Convert.ToDateTime(ItemMatch.Groups[2].Value, CultureInfo.InvariantCulture);
                                    }
                                    catch
                                    {
                                        Expires = DateTime.MaxValue;
                                    }
                                    break;
                                default:
                                    //只有第一对是名称和值，其后的Max-Age、SameSite等是属性
                                    if (Name == "")
                                    {
                                        Name = ItemMatch.Groups[1].Value;
                                        Value = ItemMatch.Groups[2].Value;
                                    }
                                    break;
                            }
                        }
                        // The cookie is passed on even when no name was found; AddCookie ignores
                        // nameless cookies.
                        AddCookie(new WinHttpCookie()
                        {
                            Name = Name,
                            Value = Value,
                            Domain = Domain,
                            Path = Path,
                            Expires = Expires
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Domain and Path are normalised before lookup: empty values become * or /, and both are
        /// lowercased. A cookie whose name already exists in the same domain overwrites that
        /// entry's value, path and expiry, whatever its old path was. Otherwise the cookie is
        /// added, creating the domain group if needed. The passed object itself is stored and
        /// modified.
        /// </summary>
        public void AddCookie(WinHttpCookie AddItem)
        {
            if (AddItem != null && !string.IsNullOrEmpty(AddItem.Name) && DomainList != null)
            {
                AddItem.Domain = (string.IsNullOrEmpty(AddItem.Domain) ? "*" : AddItem.Domain).ToLower();
                AddItem.Path = (string.IsNullOrEmpty(AddItem.Path) ? "/" : AddItem.Path).ToLower();
                int DomainIndex = DomainList.FindIndex(delegate(WinHttpDomain Item)
                {
                    return Item.Domain == AddItem.Domain;
                });
                if (DomainIndex > -1)
                {
                    int CookieIndex = DomainList[DomainIndex].Cookies.FindIndex(delegate(WinHttpCookie Item)
                    {
                        return Item.Name == AddItem.Name;
                    });
                    if (CookieIndex > -1)
                    {
                        DomainList[DomainIndex].Cookies[CookieIndex].Value = AddItem.Value;
                        DomainList[DomainIndex].Cookies[CookieIndex].Domain = AddItem.Domain;
                        DomainList[DomainIndex].Cookies[CookieIndex].Path = AddItem.Path;
                        DomainList[DomainIndex].Cookies[CookieIndex].Expires = AddItem.Expires;
                    }
                    else
                    {
                        DomainList[DomainIndex].Cookies.Add(AddItem);
                    }
                }
                else
                {
                    WinHttpDomain NewDomain = new WinHttpDomain();
                    NewDomain.Domain = AddItem.Domain;
                    NewDomain.Cookies.Add(AddItem);
                    DomainList.Add(NewDomain);
                }
            }
        }

        public string GetCookies(string URL)
        {
            List<string> lstCookie = new List<string>();
            URL = URL.ToLower();
            if (URL.StartsWith("http://"))
            {
                URL = URL.Substring(7);
            }
            else if (URL.StartsWith("https://"))
            {
                URL = URL.Substring(8);
            }
            string Domain;
            string Path;
            int PathIndex = URL.IndexOf('/');
            if (PathIndex > -1)
            {
                Domain = URL.Substring(0, PathIndex);
                Path = URL.Substring(PathIndex);
            }
            else
            {
                Domain = URL;
                Path = @"/";
            }
            foreach (WinHttpDomain domain in DomainList)
            {
                if (domain.Domain == "*" || domain.Domain == Domain || Domain.EndsWith("." + domain.Domain))
                {
                    foreach (WinHttpCookie cookie in domain.Cookies)
                    {
                        if (cookie.Expires > DateTime.Now)
                        {
                            if (cookie.Path == "/" || Path.StartsWith(cookie.Path))
                            {
                                lstCookie.Add(string.Format("{0}={1}", cookie.Name, cookie.Value));
                            }
                        }
                    }
                }
            }
            return string.Join("; ", lstCookie.ToArray());
        }
    }
    public class WinHttpRequest
    {
        private Uri m_RequestUri;
        private Uri m_Referer;
        /// <summary>
        /// Defaults to GET. The Method property and the three-argument Create accept only GET or
        /// POST and store the value in uppercase.
        /// </summary>
        private string m_Method = "GET";
        private WebHeaderCollection m_RequestHeaders = new WebHeaderCollection();
        /// <summary>
        /// Null unless set. Without a collection, no Cookie header is sent and response cookies are
        /// discarded.
        /// </summary>
        private WinHttpCookieCollection m_CookieCollection;

        public string Method
        {
            get
            {
                return m_Method;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Method");
                }
                else
                {
                    string strMethod = value.ToUpper();
                    if (strMethod != "GET" && strMethod != "POST")
                    {
                        throw new ArgumentOutOfRangeException("Method", "只能为GET或POST");
                    }
                    else
                    {
                        m_Method = strMethod;
                    }
                }
            }
        }
        public WebHeaderCollection RequestHeaders
        {
            get
            {
                return m_RequestHeaders;
            }
        }
        public WinHttpCookieCollection CookieCollection
        {
            get
            {
                return m_CookieCollection;
            }
            set
            {
                m_CookieCollection = value;
            }
        }

        /// <summary>
        /// Empty strings give a null Uri, while a non-empty invalid URL throws from the Uri
        /// constructor. Unlike the three-argument overload, this one adds no default headers.
        /// </summary>
        public static WinHttpRequest Create(string RequestURL, string RefererURL)
        {
            return new WinHttpRequest()
            {
                m_RequestUri = (string.IsNullOrEmpty(RequestURL) ? null : new Uri(RequestURL)),
                m_Referer = (string.IsNullOrEmpty(RefererURL) ? null : new Uri(RefererURL))
            };
        }

        /// <summary>
        /// Uses the Uri objects as given and, like the two-string overload, adds no default
        /// headers.
        /// </summary>
        public static WinHttpRequest Create(Uri RequestUri, Uri RefererUri)
        {
            return new WinHttpRequest()
            {
                m_RequestUri = RequestUri,
                m_Referer = RefererUri
            };
        }

        /// <summary>
        /// Validates both arguments, then sets browser-like Accept, language, charset, encoding and
        /// User-Agent headers, plus a form Content-Type for POST. SetRequestHeader can replace any
        /// of these afterwards.
        /// </summary>
        public static WinHttpRequest Create(string RequestURL, string Method, string RefererURL)
        {
            if (string.IsNullOrEmpty(RequestURL))
            {
                throw new ArgumentNullException("RequestURL");
            }
            if (string.IsNullOrEmpty(Method))
            {
                throw new ArgumentNullException("Method");
            }
            else
            {
                Method = Method.ToUpper();
                if (Method != "GET" && Method != "POST")
                {
                    throw new ArgumentOutOfRangeException("Method", "只能为GET或POST");
                }
            }
            WinHttpRequest request = new WinHttpRequest()
            {
                m_RequestUri = (string.IsNullOrEmpty(RequestURL) ? null : new Uri(RequestURL)),
                m_Referer = (string.IsNullOrEmpty(RefererURL) ? null : new Uri(RefererURL)),
                m_Method = Method
            };
            request.RequestHeaders.Add(HttpRequestHeader.Accept, "text/html, application/xhtml+xml, */*");
            request.RequestHeaders.Add(HttpRequestHeader.AcceptLanguage, "zh-Hans-CN,zh-Hans;q=0.5");
            request.RequestHeaders.Add(HttpRequestHeader.AcceptCharset, "utf-8,GBK;q=0.7,*;q=0.3");
            request.RequestHeaders.Add(HttpRequestHeader.AcceptEncoding, "identity"); //WinHTTP不解压应答
            request.RequestHeaders.Add(HttpRequestHeader.UserAgent, "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)");
            if (Method == "POST")
            {
                request.RequestHeaders.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
            }
            return request;
        }
        public string ResponseText()
        {
            return ResponseText(null);
        }
        /// <summary>
        /// Encoding.GetBytes throws on a null string, so the parameterless overload is the way to
        /// send no body.
        /// </summary>
        public string ResponseText(string PostData, Encoding Encode)
        {
            return ResponseText(Encode.GetBytes(PostData));
        }
        /// <summary>
        /// Runs the request loop and returns the final response body as text. A null or empty
        /// PostData sends no body.
        /// </summary>
        public string ResponseText(byte[] PostData)
        {
            if (m_RequestUri == null)
            {
                throw new Exception("未设置正确的网络地址");
            }
            WinHttp.WinHttpRequest winhttp = new WinHttp.WinHttpRequest();
            // Redirects are followed by the loop below instead, so the cookies from each hop are
            // stored and sent on to the next one.
            winhttp.Option[WinHttp.WinHttpRequestOption.WinHttpRequestOption_EnableRedirects] = false;
            winhttp.Option[WinHttp.WinHttpRequestOption.WinHttpRequestOption_EnableHttp1_1] = true;
            string url = m_RequestUri.AbsoluteUri;
            string Method = m_Method;
            int Redirects = 0;
            while (!string.IsNullOrEmpty(url))
            {
                // RequestUri keeps the hop being sent. It is used afterwards to resolve a relative
                // Location and to assign cookies that have no Domain attribute.
                Uri RequestUri = new Uri(url);
                winhttp.Open(Method, url, Type.Missing);
                // The same Referer is sent on every hop, rather than the previous hop's address.
                if (m_Referer != null)
                {
                    winhttp.SetRequestHeader("Referer", m_Referer.AbsoluteUri);
                }
                if (m_CookieCollection != null)
                {
                    string strCookies = m_CookieCollection.GetCookies(url);
                    if (!string.IsNullOrEmpty(strCookies))
                    {
                        winhttp.SetRequestHeader("Cookie", strCookies);
                    }
                }
                // Configured headers are applied after the Referer and Cookie headers, and blank
                // names or values are skipped.
                foreach (string HeaderName in m_RequestHeaders.AllKeys)
                {
                    string HeaderValue = m_RequestHeaders[HeaderName];
                    if (!string.IsNullOrEmpty(HeaderName) && !string.IsNullOrEmpty(HeaderValue))
                    {
                        winhttp.SetRequestHeader(HeaderName, HeaderValue);
                    }
                }
                if (PostData == null || PostData.Length < 1)
                {
                    winhttp.Send(Type.Missing);
                }
                else
                {
                    winhttp.Send(PostData);
                }
                //同WinHTTP，最多跟随10次重定向
                url = (winhttp.Status / 100 == 3 && Redirects++ < 10 ? winhttp.GetResponseHeader("Location") : "");
                // Redirects++ < 10 compares before incrementing, so the 1st to 10th 3xx responses
                // are followed. On the 11th the loop stops and that 3xx response is returned.
                if (!string.IsNullOrEmpty(url))
                {
                    // A relative Location such as /next is resolved against the hop just
                    // requested.
                    url = new Uri(RequestUri, url).AbsoluteUri;
                    if (winhttp.Status != 307 && winhttp.Status != 308)
                    {
                        //301、302、303之后以GET请求新地址，不再发送数据
                        Method = "GET";
                        PostData = null;
                    }
                }
                // This runs for every hop, including redirect responses, so cookies set by a
                // redirect reach the next request. RequestUri still names the hop that produced
                // these headers.
                if (m_CookieCollection != null)
                {
                    m_CookieCollection.AddCookieByResponseHeaders(winhttp.GetAllResponseHeaders(), RequestUri.Authority);
                }
            }
            return winhttp.ResponseText;
        }
        public byte[] ResponseBody()
        {
            return ResponseBody(null);
        }
        public byte[] ResponseBody(string PostData, Encoding Encode)
        {
            return ResponseBody(Encode.GetBytes(PostData));
        }
        /// <summary>
        /// Runs the same loop as ResponseText(byte[]), so any change to redirect or cookie handling
        /// has to be made in both.
        /// </summary>
        public byte[] ResponseBody(byte[] PostData)
        {
            if (m_RequestUri == null)
            {
                throw new Exception("未设置正确的网络地址");
            }
            WinHttp.WinHttpRequest winhttp = new WinHttp.WinHttpRequest();
            winhttp.Option[WinHttp.WinHttpRequestOption.WinHttpRequestOption_EnableRedirects] = false;
            winhttp.Option[WinHttp.WinHttpRequestOption.WinHttpRequestOption_EnableHttp1_1] = true;
            string url = m_RequestUri.AbsoluteUri;
            string Method = m_Method;
            int Redirects = 0;
            while (!string.IsNullOrEmpty(url))
            {
                Uri RequestUri = new Uri(url);
                winhttp.Open(Method, url, Type.Missing);
                if (m_Referer != null)
                {
                    winhttp.SetRequestHeader("Referer", m_Referer.AbsoluteUri);
                }
                if (m_CookieCollection != null)
                {
                    string strCookies = m_CookieCollection.GetCookies(url);
                    if (!string.IsNullOrEmpty(strCookies))
                    {
                        winhttp.SetRequestHeader("Cookie", strCookies);
                    }
                }
                foreach (string HeaderName in m_RequestHeaders.AllKeys)
                {
                    string HeaderValue = m_RequestHeaders[HeaderName];
                    if (!string.IsNullOrEmpty(HeaderName) && !string.IsNullOrEmpty(HeaderValue))
                    {
                        winhttp.SetRequestHeader(HeaderName, HeaderValue);
                    }
                }
                if (PostData == null || PostData.Length < 1)
                {
                    winhttp.Send(Type.Missing);
                }
                else
                {
                    winhttp.Send(PostData);
                }
                //同WinHTTP，最多跟随10次重定向
                url = (winhttp.Status / 100 == 3 && Redirects++ < 10 ? winhttp.GetResponseHeader("Location") : "");
                if (!string.IsNullOrEmpty(url))
                {
                    url = new Uri(RequestUri, url).AbsoluteUri;
                    if (winhttp.Status != 307 && winhttp.Status != 308)
                    {
                        //301、302、303之后以GET请求新地址，不再发送数据
                        Method = "GET";
                        PostData = null;
                    }
                }
                if (m_CookieCollection != null)
                {
                    m_CookieCollection.AddCookieByResponseHeaders(winhttp.GetAllResponseHeaders(), RequestUri.Authority);
                }
            }
            // ResponseBody is returned as an object and is cast to the byte array it holds.
            return (byte[])winhttp.ResponseBody;
        }
        /// <summary>
        /// Set replaces any existing value for the name, including the defaults added by Create.
        /// </summary>
        public void SetRequestHeader(string HeaderName, string HeaderValue)
        {
            m_RequestHeaders.Set(HeaderName,HeaderValue);
        }
        public void SetRequestHeader(HttpRequestHeader HeaderName, string HeaderValue)
        {
            m_RequestHeaders.Set(HeaderName, HeaderValue);
        }
    }
}
