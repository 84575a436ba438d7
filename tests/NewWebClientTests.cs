using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DriverInstallHelper.ViewModel;
using Xunit;

namespace DriverInstallHelper.Tests
{
    public class NewWebClientTests
    {
        /// <summary>
        /// Serves one request on 127.0.0.1: the body's first part, then, unless stall is set, the
        /// rest.
        /// </summary>
        private static string Serve(byte[] body, bool stall, CancellationToken stop)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string prefix = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length / 2);
                context.Response.OutputStream.Flush();
                if (stall)
                {
                    stop.WaitHandle.WaitOne(TimeSpan.FromSeconds(20));
                }
                else
                {
                    context.Response.OutputStream.Write(body, body.Length / 2, body.Length - body.Length / 2);
                }
                context.Response.Close();
                listener.Stop();
            });
            return prefix + "driver.exe";
        }

        private static AsyncCompletedEventArgs Download(string url, string file, int timeout)
        {
            var done = new TaskCompletionSource<AsyncCompletedEventArgs>();
            var client = new NewWebClient(timeout);
            client.DownloadFileCompleted += (sender, e) => done.TrySetResult(e);
            client.DownloadFileAsyncWithTimeout(new Uri(url), file, Path.GetFileName(file));
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(15)));
            return done.Task.Result;
        }

        [Fact]
        public void DownloadSavesTheServedBytes()
        {
            byte[] body = new byte[200000];
            new Random(7).NextBytes(body);
            string file = Path.GetTempFileName();
            using (var stop = new CancellationTokenSource())
            {
                AsyncCompletedEventArgs result = Download(Serve(body, false, stop.Token), file, 10);

                Assert.Null(result.Error);
                Assert.False(result.Cancelled);
                Assert.Equal(body, File.ReadAllBytes(file));
            }
            File.Delete(file);
        }

        [Fact]
        public void StalledDownloadIsCancelledAfterTheTimeout()
        {
            byte[] body = new byte[200000];
            string file = Path.GetTempFileName();
            using (var stop = new CancellationTokenSource())
            {
                DateTime start = DateTime.Now;
                AsyncCompletedEventArgs result = Download(Serve(body, true, stop.Token), file, 2);
                stop.Cancel();

                Assert.True(result.Cancelled);
                Assert.InRange((DateTime.Now - start).TotalSeconds, 1.5, 10);
            }
            File.Delete(file);
        }
    }
}
