/*
 * Runs one driver download for the download window. Download either skips the transfer, when a
 * file of the expected size is already at DestFile, or starts an asynchronous NewWebClient
 * download. Progress events update the bound percentage and detail properties through
 * PropertyChanged. The completion handler stores the outcome in
 * MainWindowViewModel.isDownloadSuccess and then raises CloseEvent. The static IsNetworkException
 * flag is shared with NewWebClient, which sets it on timeout just before cancelling, so the
 * completion handler can tell a timeout from a user cancel.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Net;
using DriverInstallHelper.View;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DriverInstallHelper.ViewModel
{
    class DownloadViewModel : INotifyPropertyChanged
    {
        public delegate void CloseHandler();
        /// <summary>
        /// Raised on each finished outcome of Download, including the skip path, and raised without
        /// a null check, so a handler must be attached before Download is called.
        /// </summary>
        public event CloseHandler CloseEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Static, so it is shared by all instances; NewWebClient sets it when its timer runs out,
        /// and DownloadFileCompleted clears it once it has been reported.
        /// </summary>
        public static bool IsNetworkException = false;

        #region
        public string URL { get; set; }
        /// <summary>
        /// Expected size in bytes; Download compares it with the length of an existing DestFile to
        /// decide whether to download again.
        /// </summary>
        public long URL_FileSize { get; set; }
        public string PromptText
        {
            get
            {
                return "Cannot find driver.\r\nplease click download button to download driver.";
            }
        }

        private string firstProgressDetail = string.Empty;
        public string FirstProgressDetail
        {
            get
            {
                return this.firstProgressDetail;
            }
            set
            {
                this.firstProgressDetail = value;
                this.OnProperty("FirstProgressDetail");
            }
        }
        private string secondProgressDetail = string.Empty;
        public string SecondProgressDetail
        {
            get
            {
                return this.secondProgressDetail;
            }
            set
            {
                this.secondProgressDetail = value;
                this.OnProperty("SecondProgressDetail");
            }
        }
        /// <summary>
        /// ダウンロード先ファイル名
        /// </summary>
        public string DestFile { get; set; }


        /// <summary>
        /// ダウンロード用プログレス
        /// </summary>
        private int firstProgressValue = 0;
        public int FirstProgressValue
        {
            get
            {
                return this.firstProgressValue;
            }
            set
            {
                this.firstProgressValue = value;
                this.OnProperty("FirstProgressValue");
            }
        }
        /// <summary>
        /// 解凍用プログレス
        /// </summary>
        private int secondProgressValue = 0;
        public int SecondProgressValue
        {
            get
            {
                return this.secondProgressValue;
            }
            set
            {
                this.secondProgressValue = value;
                this.OnProperty("SecondProgressValue");
            }
        }
        /// <summary>
        /// Set true when a transfer starts and set false at the end of every completion, whatever
        /// the outcome.
        /// </summary>
        public bool IsDownloading = false;
        /// <summary>
        /// Created anew by each Download that really transfers; CancelDownload relies on it, so
        /// cancelling only applies after such a Download.
        /// </summary>
        private NewWebClient client;
        #endregion

        /// <summary>
        /// Raises PropertyChanged for the named property so that bound progress bars and labels
        /// refresh.
        /// </summary>
        public void OnProperty(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #region Download
        public void Download()
        {
            //check file existed?
            Boolean isDownload = true;
            // An existing file whose length equals URL_FileSize counts as already downloaded; any
            // other length, including a partial file, is downloaded again.
            if (File.Exists(this.DestFile))
            {
                FileInfo fl = new FileInfo(this.DestFile);
                if (fl.Length == this.URL_FileSize)
                    isDownload = false;
            }

            if (isDownload)
            {
                MainWindowViewModel.Log("Download StartDownload");
                IsDownloading = true;
                // The 10 is the timeout in seconds, used both for the request timeouts and for the
                // stall timer.
                client = new NewWebClient(10);
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompleted);
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
                // The file name is passed as the user token, so the completion handler sees a
                // non-null UserState for this download.
                client.DownloadFileAsyncWithTimeout(new Uri(this.URL), this.DestFile, Path.GetFileName(this.DestFile));
            }
            else
            {
                 // Sets the same state as the success path of DownloadFileCompleted, so callers
                 // see the same result whether or not a transfer happened.
                 MainWindowViewModel.Log("Download DownloadFileIsExisted");
                 MainWindowViewModel.isDownloadSuccess = true;
                this.FirstProgressValue = 100;
                this.SecondProgressDetail = "Decompressing driver...";
                this.CloseEvent();
            }
            
        }
        //キャンセル
        public void CancelDownload()
        {
            // The stall timer is stopped first so it cannot fire and set IsNetworkException during
            // a user cancel, which would then be reported as a network error.
            client.StopTimer();
            client.CancelAsync();
            
        }

        #region Event handler
        public void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A completion without a user state is ignored except for clearing IsDownloading.
            if (e.UserState != null)
            {
                if (e.Cancelled)
                {
                    MainWindowViewModel.Log("DownloadFileCompleted DownloadCancelled");
                    MainWindowViewModel.isDownloadSuccess = false;
                    // Only the timeout path sets this flag; it is cleared here so that a later
                    // user cancel is not shown as a network failure.
                    if (DownloadViewModel.IsNetworkException)
                    {
                        DownloadViewModel.IsNetworkException = false;
                        MessageBox.Show(Consts.MSG_DOWNLOAD_ERR);
                        this.CloseEvent();
                        // After a failure the main window is shown modally again if it is hidden.
                        if (!(((MainWindow)Application.Current.MainWindow).IsVisible))
                        {
                            ((MainWindow)Application.Current.MainWindow).ShowDialog();
                        }
                    }
                    else
                    {
                        this.CloseEvent();
                    }
                }
                else
                {
                    // Every error, including a 407 proxy-authentication status found in the
                    // message, ends the same way: the same message box, a failed result,
                    // CloseEvent and the main window restored.
                    if (e.Error != null)
                    {
                        MainWindowViewModel.Log("DownloadFileCompleted DownloadError:" + e.Error.Message);
                        if (e.Error.Message.Contains("407"))
                        {
                            MessageBox.Show(Consts.MSG_DOWNLOAD_ERR);
                        }
                        else if (e.Error.GetType().Name == "WebException")
                        {
                            MessageBox.Show(Consts.MSG_DOWNLOAD_ERR);
                        }
                        else
                        {
                            MessageBox.Show(Consts.MSG_DOWNLOAD_ERR);
                        }
                        MainWindowViewModel.isDownloadSuccess = false;
                        
                        this.CloseEvent();
                        if (!(((MainWindow)Application.Current.MainWindow).IsVisible))
                        {
                            ((MainWindow)Application.Current.MainWindow).ShowDialog();
                        }
                    }
                    else
                    {
                        MainWindowViewModel.Log("DownloadFileCompleted DownloadSuccess");
                        MainWindowViewModel.isDownloadSuccess = true;
                        this.FirstProgressValue = 100;
                        this.SecondProgressDetail = "Decompressing driver...";
                        this.CloseEvent();
                    }


                }

            }

            IsDownloading = false;


        }
        public void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {

            // Example: at 50 percent with 1,572,864 of 3,145,728 bytes received, the first bar
            // shows 50, the second shows 25, and the detail reads 1 M/3 M because integer division
            // truncates the megabyte values.
            this.FirstProgressValue = e.ProgressPercentage;
            // Half of the download percentage, so during the download the second bar reaches at
            // most 50.
            this.SecondProgressValue = this.FirstProgressValue/2;
            this.FirstProgressDetail =
                string.Format(
                "Downloaded： %{0}, file size：{1} M/{2} M",
                this.FirstProgressValue.ToString(),
                (e.BytesReceived / 1024 / 1024).ToString(),
                (e.TotalBytesToReceive / 1024 / 1024).ToString()


                );



        }
        #endregion
        #endregion
    }
}
