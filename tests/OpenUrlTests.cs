using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using quaravel.IntegratedMarketing.Core;
using Xunit;

namespace Tests
{
    public class OpenUrlTests
    {
        [Fact]
        public void OnlyAbsoluteWebLinksReachProcessStart()
        {
            // Mono runs a link given to Process.Start as a program looked up in PATH, so a script of the
            // test's own at PATH/https:/shop.test/a%20b records the one link that gets through; any
            // other link that reached Process.Start would throw, as no such program is there.
            string dir = TestSetup.NewFolder();
            string program = Path.Combine(dir, "https:", "shop.test", "a%20b");
            Directory.CreateDirectory(Path.GetDirectoryName(program));
            File.WriteAllText(program, "#!/bin/sh\necho opened > '" + program + ".log'\n");
            Process.Start("chmod", "+x '" + program + "'").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));

            HtmlPublic page = new HtmlPublic();
            foreach (string link in new[] { "file:///etc/passwd", "javascript:alert(1)", "/relative/page", "", null, " https://shop.test/a b " })
                page.Open_Url(link);
            for (int i = 0; i < 50 && !File.Exists(program + ".log"); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(program + ".log"));
        }
    }
}
