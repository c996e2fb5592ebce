/*
 * Copies the example folder, found beside start.sh, into a new temporary folder and deletes its
 * list store so the site starts with no lists. It then runs start.sh with a loopback port and that
 * folder. The port is found by binding to port 0 and releasing it. The constructor polls
 * Default.aspx once a second, up to 120 times, and throws if it never answers OK. Tests share
 * Client, Url and the Store path. Dispose kills the server process and deletes the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace PrisaNia.com.VirtualEarthWebPart.Tests
{
    // Starts a copy of the example site with the start script on a free loopback port; its store is its own.
    public class SiteFixture : IDisposable
    {
        public readonly string Store;
        public readonly string Url;
        /// <summary>
        /// Redirects are not followed, so a test can see a 302 answer and its Location header.
        /// </summary>
        public readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private readonly string site = Path.Combine(Path.GetTempPath(), "ve-site-" + Guid.NewGuid().ToString("N"));
        private readonly Process server;

        public SiteFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            Process.Start("cp", "-r " + Path.Combine(root, "example") + " " + site).WaitForExit();
            Store = Path.Combine(site, "App_Data", "Lists.xml");
            File.Delete(Store);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            server = Process.Start(new ProcessStartInfo("bash", Path.Combine(root, "start.sh") + " " + port + " " + site) { UseShellExecute = false });
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    if (Client.GetAsync(Url + "/Default.aspx").Result.StatusCode == HttpStatusCode.OK) return;
                }
                catch (AggregateException) { }
                Thread.Sleep(1000);
            }
            throw new Exception("the site did not start at " + Url);
        }

        public void Dispose()
        {
            Process.Start("kill", server.Id.ToString()).WaitForExit();
            server.WaitForExit(30000);
            Directory.Delete(site, true);
        }
    }
}
