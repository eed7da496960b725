// Stand-in for the vendor's web servers (backend, API server and user centre): a small
// HttpListener on http://*:PORT/ that answers by path from the vendor data file named by
// VENDOR_DATA (Stubs.VendorData). Clients reach it through the proxy setting (http_proxy, or
// WebRequest.DefaultWebProxy), so the hosts and the address written in the code are never contacted.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace VendorApi
{
    public class VendorServer
    {
        private static readonly JsonSerializerSettings Escaped = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };
        private readonly HttpListener listener = new HttpListener();

        public VendorServer(int Port)
        {
            listener.Prefixes.Add(string.Format("http://*:{0}/", Port));
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                HttpListenerResponse response = context.Response;
                JToken answer = Answer(context.Request);
                if (answer == null)
                {
                    response.StatusCode = 404;
                }
                else
                {
                    byte[] body = Encoding.UTF8.GetBytes(answer.Type == JTokenType.String ? (string)answer : JsonConvert.SerializeObject(answer, Escaped));
                    response.ContentType = "text/html; charset=utf-8";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
        }

        /// <summary>
        /// The answer to one request by its path, or null for 404.
        /// </summary>
        private static JToken Answer(HttpListenerRequest request)
        {
            Func<string, string> query = name => (request.QueryString[name] ?? "").Trim();
            string path = request.Url.AbsolutePath.TrimStart('/').ToLowerInvariant();
            switch (path)
            {
                case "api/oem.php":
                    return Lookup("webOem", query("vid"));
                case "api/ip.php":
                    return request.RemoteEndPoint.Address.ToString();
                case "api/time.php":
                    return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                case "api/ver.php":
                    return Lookup("versions", query("sid"));
                case "commonapi/getagentid.ashx":
                    JToken agent = Lookup("agents", query("username"));
                    return agent == null ? null : new JObject(new JProperty("AgentID", agent));
                case "index.php":
                    return query("a") == "UserSoft" ? Lookup("userSofts", query("username")) ?? new JArray() : null;
            }
            JObject webOem = VendorData.Read<JObject>("webOem") ?? new JObject();
            bool announceLink = webOem.Properties().Any(oem =>
                oem.Value["AnnounceLink"] != null && new Uri((string)oem.Value["AnnounceLink"]).AbsolutePath.TrimStart('/').ToLowerInvariant() == path);
            return announceLink ? VendorData.Read<JArray>("announces") : null;
        }

        private static JToken Lookup(string Section, string Key)
        {
            JObject section = VendorData.Read<JObject>(Section);
            return section == null ? null : section[Key];
        }
    }
}
