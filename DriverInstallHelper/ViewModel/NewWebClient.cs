/*
 * Extends WebClient with per-request timeouts and a stall timer for asynchronous file downloads.
 * DownloadFileAsyncWithTimeout starts the timer alongside the download, and each progress event
 * resets it. If the timer raises TimeOver, the client sets DownloadViewModel.IsNetworkException
 * and cancels, so the cancelled completion is reported as a network failure.
 */
using System;
using System.Net;

namespace DriverInstallHelper.ViewModel
{
   public class NewWebClient : WebClient
    {
       private Calculagraph _timer;
       private int _timeOut;//单位 秒

        public int Timeout
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }
        public NewWebClient(int timeout)
        {
            this.Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = (HttpWebRequest)base.GetWebRequest(address);
            // Timeout is in seconds and these properties take milliseconds, so 10 becomes 10000.
            // The cast needs the address to produce an HttpWebRequest.
            request.Timeout = 1000 * this.Timeout;//设置超时提示
            request.ReadWriteTimeout = 1000 * Timeout;//设置超时提示
            return request;
        }
        public void DownloadFileAsyncWithTimeout(Uri address, string fileName, Object userToken)
        {
            // The timer and its handlers are created only on the first call, so repeated calls do
            // not attach duplicate handlers.
            if (_timer == null)
            {
                _timer = new Calculagraph(this);
                _timer.Timeout = this.Timeout;
                _timer.TimeOver += new TimeoutCaller(_timer_TimeOver);
                this.DownloadProgressChanged += new DownloadProgressChangedEventHandler(NewWebClient_DownloadProgressChanged);
            }
            //因为这样是使用线程下载，当线程已经启动在下载时，不能再调用下载
            this.DownloadFileAsync(address, fileName, userToken);
            //启动计时器
            _timer.Start();

        }
        void NewWebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            //如果下载过程中收到了下载的数据，把计时器归0
            _timer.Reset();
        }
        void _timer_TimeOver(object userdata)
        {

            DownloadViewModel.IsNetworkException = true;
            //超时后就取消异步的下载线程
            this.CancelAsync();

        }

        public void StopTimer()
        {
            _timer.Stop();
        }
    }
}
