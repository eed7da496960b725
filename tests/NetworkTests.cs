/*
 * Exercises the networked parts of the core library against a local vendor server that each test
 * instance starts and Dispose stops. xUnit builds a new class instance for every test, so every
 * test gets its own server on a fresh port. Several tests stop the server partway through to show
 * what the code under test does once the backend can't be reached, such as serving a cached value
 * or clearing a list. The last three tests answer requests with their own listener from
 * TestSetup.Listen instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BoxHelper;
using quaravel.IntegratedMarketing.Core;
using quaravel.IntegratedMarketing.Core.Service;
using quaravel.IntegratedMarketing.Core.Util;
using VendorApi;
using Xunit;

namespace Tests
{
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// StartVendorApi also sets WebRequest.DefaultWebProxy, so requests to any host other than
        /// the local listeners go through this server.
        /// </summary>
        readonly VendorServer server = TestSetup.StartVendorApi();

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void OemSettingsAndAnnouncementsComeFromTheBackend()
        {
            Directory.CreateDirectory(PathService.ResPath);
            // The number in the OEM file picks which backend record InitService loads: "8" yields
            // a title, "9" yields none.
            File.WriteAllText(Path.Combine(PathService.ResPath, "OEM"), "8");
            DataService.InitService();
            Assert.Equal("网站标题", DataService.GetOEM("Title"));
            // The mixed-case key shows that the OEM lookup ignores case.
            Assert.Equal("网站标题", DataService.GetOEM("tITLE"));
            Assert.Null(DataService.GetOEM("Missing"));
            // The announcements are split into a pop-up list with one entry and a non-pop-up list
            // with two.
            Assert.Single(DataService.Announces_Pop);
            Assert.Equal(2, DataService.Announces_NoPop.Count);

            // A second InitService replaces the earlier OEM data instead of merging it, since the
            // title is gone afterwards.
            File.WriteAllText(Path.Combine(PathService.ResPath, "OEM"), "9");
            DataService.InitService();
            Assert.Null(DataService.GetOEM("tITLE"));
        }

        [Fact]
        public void TheVendorServerGivesAddressTimeAndVersions()
        {
            Assert.Equal("127.0.0.1", ValidateNetwork.GetIPAddress());
            // The server time only has to fall within a minute of the local clock.
            Assert.InRange(ValidateNetwork.GetDatatime(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(1.7, ValidateNetwork.GetSoftVersion(1));
            Assert.Equal(9999.9999, ValidateNetwork.GetSoftVersion(2));
        }

        [Fact]
        public void TheAgentIdOfTheGivenUserIsAskedOnceThenCached()
        {
            BoxDataExecute.SaveSetting("tester", "");
            // The logged-in name differs from the one passed in, so the lookups must use their
            // argument.
            BoxDataExecute.boxData.sUserName = "other";
            Assert.Equal("125748", BoxDataExecute.getAgentid("tester"));
            Assert.Equal("125135", BoxDataExecute.getAgentid("nobody"));
            // With the server stopped, the second "tester" lookup can only succeed from a cache
            // filled by the first call.
            server.Stop();
            BoxDataExecute.sAgentid = BoxDataExecute.getAgentid("tester");
            Assert.Equal("125748", BoxDataExecute.sAgentid);
            // isIxnobex depends on sAgentid: it is true for "125748" and false for "300001".
            Assert.True(BoxDataExecute.isIxnobex());
            BoxDataExecute.sAgentid = "300001";
            Assert.False(BoxDataExecute.isIxnobex());
        }

        [Fact]
        public void UserCentreSoftwareKeepsTheKnownAndAddsTheMissingAsFree()
        {
            BoxDataExecute.boxData.sUserName = "tester";
            BoxDataExecute.getUserCenterInfo();
            var list = BoxDataExecute.userInfoList;
            // The two known products come first and keep their own charge status and days.
            Assert.Equal(new[] { "邮件营销软件", "QQ营销软件标准版" }, list.Take(2).Select(s => s.SoftName));
            Assert.Equal("收费", list[0].ProUser);
            Assert.Equal("199", list[0].Days);
            Assert.Equal(9, list.Count);
            Assert.DoesNotContain(list, s => s.SoftName == "QQ营销软件专业版" || s.SoftName == "别家软件");
            Assert.All(list.Skip(2), s => Assert.Equal("免费", s.ProUser));

            // Once the backend is unreachable, the list ends up empty instead of keeping the
            // earlier results.
            server.Stop();
            BoxDataExecute.getUserCenterInfo();
            Assert.Empty(BoxDataExecute.userInfoList);
        }

        [Fact]
        public void OnlyTextAndScriptPagesAreFetched()
        {
            string site = TestSetup.Listen(c =>
            {
                // Echoing the query's type as the Content-Type lets one listener serve every case
                // below.
                c.Response.ContentType = c.Request.QueryString["type"];
                return "body";
            });
            Assert.Equal("body", GetUrl.GetUrlText(new Uri(site + "?type=text/plain")));
            Assert.Equal("body", GetUrl.GetUrlText(new Uri(site + "?type=application/javascript")));
            Assert.Null(GetUrl.GetUrlText(new Uri(site + "?type=image/png")));
        }

        [Fact]
        public void WinHttpFollowsRedirectsWithTheirCookiesAndPostsABody()
        {
            string site = TestSetup.Listen(c =>
            {
                // /home echoes the method, the Cookie header and the body, while every other path
                // redirects with a cookie: /login goes to home and anything else to loop, so /loop
                // redirects to itself.
                if (c.Request.Url.AbsolutePath == "/home")
                    return c.Request.HttpMethod + " " + c.Request.Headers["Cookie"] + " " + new StreamReader(c.Request.InputStream).ReadToEnd();
                c.Response.StatusCode = 302;
                c.Response.AddHeader("Location", c.Request.Url.AbsolutePath == "/login" ? "home" : "loop");
                c.Response.AddHeader("Set-Cookie", "sid=abc; path=/");
                return "";
            });
            WinHttpRequest login = WinHttpRequest.Create(site + "login", "POST", null);
            login.CookieCollection = new WinHttpCookieCollection();
            // "GET sid=abc " means the 302 turned the POST into a GET, the redirect's cookie was
            // sent, and the body was dropped, which leaves the trailing space.
            Assert.Equal("GET sid=abc ", login.ResponseText("user=tester", Encoding.UTF8));
            Assert.Equal("", login.CookieCollection.GetCookies("http://other.test/"));
            // An endless redirect chain yields an empty string rather than an exception.
            Assert.Equal("", WinHttpRequest.Create(site + "loop", "GET", null).ResponseText());

            WinHttpRequest post = WinHttpRequest.Create(site + "home", "POST", site);
            // The two spaces show an empty Cookie header, because this request has no cookie
            // collection.
            Assert.Equal("POST  a=1&b=2", post.ResponseText("a=1&b=2", Encoding.UTF8));

            WinHttpCookieCollection cookies = new WinHttpCookieCollection();
            // "login.test" is the host used for a cookie with no domain; the cart cookie names
            // domain .Shop.test and path /Cart.
            cookies.AddCookieByResponseHeaders("HTTP/1.1 200 OK\r\nSet-Cookie: cart=7; domain=.Shop.test; path=/Cart\r\nSet-Cookie: sid=abc; Max-Age=3600; SameSite=Lax\r\n", "login.test");
            // Domain and path match without regard to case, and the subdomain www matches
            // .shop.test.
            Assert.Equal("cart=7", cookies.GetCookies("http://www.shop.test/cart/list"));
            Assert.Equal("", cookies.GetCookies("http://www.shop.test/account"));
            Assert.Equal("", cookies.GetCookies("http://other.test/cart"));
            // The sid cookie has no domain, so it applies only to login.test.
            Assert.Equal("sid=abc", cookies.GetCookies("http://login.test/"));
        }
    }
}
