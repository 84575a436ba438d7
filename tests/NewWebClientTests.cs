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
        /// Serves one request on 127.0.0.1: the body in four parts with a pause before each of
        /// the last three, or, with stall set, its first part alone.
        /// </summary>
        private static string Serve(byte[] body, int pause, bool stall, CancellationToken stop)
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
                int part = body.Length / 4;
                for (int i = 0; i < 4; i++)
                {
                    if (i > 0)
                    {
                        if (stall)
                        {
                            stop.WaitHandle.WaitOne(TimeSpan.FromSeconds(20));
                            break;
                        }
                        Thread.Sleep(pause);
                    }
                    context.Response.OutputStream.Write(body, i * part, i < 3 ? part : body.Length - 3 * part);
                    context.Response.OutputStream.Flush();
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
        public void DownloadThatKeepsSendingSavesTheServedBytes()
        {
            byte[] body = new byte[200000];
            new Random(7).NextBytes(body);
            string file = Path.GetTempFileName();
            using (var stop = new CancellationTokenSource())
            {
                // Each part restarts the one-second count, though the whole takes longer.
                AsyncCompletedEventArgs result = Download(Serve(body, 500, false, stop.Token), file, 1);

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
                AsyncCompletedEventArgs result = Download(Serve(body, 0, true, stop.Token), file, 2);
                stop.Cancel();

                Assert.True(result.Cancelled);
                Assert.InRange((DateTime.Now - start).TotalSeconds, 1.5, 10);
            }
            File.Delete(file);
        }
    }
}
