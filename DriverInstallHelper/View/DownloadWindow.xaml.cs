/*
 * Hosts a download driven by the DownloadViewModel found in the window's DataContext. The
 * constructor hands the view model the URL, expected size and destination file, the Loaded handler
 * starts the download, and the view model's CloseEvent closes the window. Return and the close
 * button both cancel the download first; Return then closes this window and reopens the main
 * window modally. The remaining handlers supply maximize, minimize, drag and title double-click
 * behaviour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DriverInstallHelper.Model;
using DriverInstallHelper.ViewModel;
using System.Diagnostics;

namespace DriverInstallHelper.View
{
    /// <summary>
    /// DownloadWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DownloadWindow : Window
    {
        private DownloadViewModel viewModel;

        #region class DownloadWindow
        public DownloadWindow(string url, long fileSize, string destFile)
        {
            InitializeComponent();

            // The as-cast yields null when the DataContext is not a DownloadViewModel, and the
            // next line would then throw, so the markup has to supply one.
            this.viewModel = this.DataContext as DownloadViewModel;
            this.viewModel.CloseEvent += new DownloadViewModel.CloseHandler(CloseWindow);
            this.viewModel.URL = url;
            this.viewModel.URL_FileSize = fileSize;
            this.viewModel.DestFile = destFile;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Starting here rather than in the constructor means the window is shown before the
            // download begins.
            this.viewModel.Download();
        }

        private void CloseWindow()
        {
            this.Close();
        }

        /// <summary>
        /// Event "Return" button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Return_Click(object sender, RoutedEventArgs e)
        {
            // Cancels before closing so that the download does not keep running after the window
            // goes away.
            this.viewModel.CancelDownload();
            this.Hide();

            this.Opacity = 0;
            this.Close();

            ((MainWindow)Application.Current.MainWindow).ShowDialog();
        }

        /// <summary>
        /// Event button of video URL is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void URL_Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Consts.URL_VIDEO);
        }
        #endregion

        #region Event for windows controls
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // As with Return, the download stops before the window goes away.
            this.viewModel.CancelDownload();
            this.Close();
        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void WrapPanel_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }


        long lastTitleLeftDownTime = 0;
        private void Canvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Ticks are 100-nanosecond units, so dividing by 1000 gives 100-microsecond units, and
            // 2000 of them make 0.2 seconds.
            long now = DateTime.Now.Ticks / 1000;
            // Treats two presses within 0.2 seconds as a double-click. A first press at now=50000
            // is stored; a second press at 51500 fails the test 52000 < 51500, so the window
            // toggles and the stamp resets to 0, which makes the next press count as a first press
            // again.
            if (lastTitleLeftDownTime + 2000 < now)
            {
                lastTitleLeftDownTime = now;
                return;
            }
            lastTitleLeftDownTime = 0;
            btnMax_Click(null, null);
        }

        /// <summary>
        /// Toggles between maximized and normal the same way btnMax_Click does.
        /// </summary>
        private void Label_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }

        }
        #endregion
    }
}
