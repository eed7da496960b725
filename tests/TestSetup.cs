/*
 * Shared helpers for the tests: temp folders, free loopback ports, starting the vendor server with
 * the process-wide proxy, and a small HTTP listener. The assembly attribute turns off parallel
 * test runs, because tests change global state such as WebRequest.DefaultWebProxy, PATH and static
 * fields of the code under test.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VendorApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestSetup
    {
        /// <summary>Points the stand-ins at the tests' own vendor data.</summary>
        public static void UseTestData()
        {
            // The variable points at vendor-data.json beside the test assembly; StartVendorApi
            // sets it before it constructs the server.
            Environment.SetEnvironmentVariable("VENDOR_DATA", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vendor-data.json"));
        }

        public static string NewFolder()
        {
            // A Guid in the name keeps each folder apart from every other run and test.
            string dir = Path.Combine(Path.GetTempPath(), "box-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 makes the system choose a free port, which is read back and released for the
            // caller to bind.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts the vendor web API stand-in and sends every request for another host through it.</summary>
        public static VendorServer StartVendorApi()
        {
            UseTestData();
            int port = FreePort();
            VendorServer server = new VendorServer(port);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port, true);
            return server;
        }

        /// <summary>A listener of the test's own on 127.0.0.1 that answers each request with the body the handler gives, deflated where the request allows it.</summary>
        public static string Listen(Func<HttpListenerContext, string> handler)
        {
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // This is a background thread, so its endless accept loop doesn't keep the test
            // process alive.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(handler(context));
                    Stream output = context.Response.OutputStream;
                    // A missing Accept-Encoding header is treated as an empty string.
                    if ((context.Request.Headers["Accept-Encoding"] ?? "").Contains("deflate"))
                    {
                        // The header has to be added before anything is written, because the
                        // response headers go out with the first write.
                        context.Response.AddHeader("Content-Encoding", "deflate");
                        output = new DeflateStream(output, CompressionMode.Compress);
                    }
                    output.Write(body, 0, body.Length);
                    // Closing the deflate stream writes its final block and closes the response
                    // stream under it.
                    output.Close();
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return prefix;
        }
    }
}
