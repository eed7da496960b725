/*
 * Exposes one method to COM callers that opens a URL through the operating system shell, but only
 * when the URL parses as an absolute http or https address.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Diagnostics;
using System.Windows.Forms;

namespace quaravel.IntegratedMarketing.Core
{
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class HtmlPublic
    {

        public void Open_Url(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri))
                return;
            // Any other scheme is ignored without error.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return;
            Process.Start(uri.AbsoluteUri);
        }
    }
}
