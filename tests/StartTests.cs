/*
 * Starts the built app as its own process with an incomplete mirror list and expects it to stay
 * open without contacting the one mirror URL.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SmartDownload.Tests
{
    public class StartTests
    {
        [Fact]
        public void OddArgumentsShowMessageAndDownloadNothing()
        {
            // Port 0 gets a free loopback port; the listener never accepts, so Pending only shows
            // whether the app tried to connect.
            TcpListener mirror = new TcpListener(IPAddress.Loopback, 0);
            mirror.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)mirror.LocalEndpoint).Port + "/update.zip";
            // After name and site come weight, URL, weight, so the last weight has no URL to go
            // with it.
            ProcessStartInfo info = new ProcessStartInfo(typeof(FormDownload).Assembly.Location, "Demo http://www.example.com 1 " + url + " 1");
            info.UseShellExecute = false;

            using (Process child = Process.Start(info))
            {
                try
                {
                    // 仍在等待消息框，且没有任何下载请求
                    Assert.False(child.WaitForExit(5000));
                    Assert.False(mirror.Pending());
                }
                finally
                {
                    // Killed in every case, because a child still waiting would otherwise outlive
                    // the test.
                    child.Kill();
                    mirror.Stop();
                }
            }
        }
    }
}
