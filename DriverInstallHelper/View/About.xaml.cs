/*
 * Drives a three-tab strip for the version, privacy and licence views. Each click handler paints
 * its own button as selected, with a blue background, the Over image and white text. It resets the
 * other two buttons to gray, black text and plain images, then puts a new page instance into the
 * main window's ContentArea. When MainWindow.isShowEULA is set at construction, only the licence
 * tab stays visible, aligned left and already painted as selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DriverInstallHelper.View
{
    /// <summary>
    /// About.xaml の相互作用ロジック
    /// </summary>
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
            // Changes only the look of the tabs; ContentArea is not set here, so this constructor
            // does not choose the displayed page.
            if (MainWindow.isShowEULA == true)
            {
                VersionBtn.Visibility = Visibility.Collapsed;
                PrivacyBtn.Visibility = Visibility.Collapsed;
                EULABtn.HorizontalAlignment = HorizontalAlignment.Left;
                EULABtn.Background = Brushes.Blue;
                EULAImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_21Over.png", UriKind.Relative));
                EULATxt.Foreground = Brushes.White;
            }
        }

        /// <summary>
        /// The cast requires Application.Current.MainWindow to be a MainWindow, otherwise it throws
        /// InvalidCastException. A fresh PageVersion is created on every click, so no page state
        /// survives switching tabs.
        /// </summary>
        private void btn_Version_Click(object sender, RoutedEventArgs e)
        {
            VersionBtn.Background = Brushes.Blue;
            PrivacyBtn.Background = Brushes.Gainsboro;
            EULABtn.Background = Brushes.Gainsboro;
            VersionImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_17Over.png", UriKind.Relative));
            PrivacyImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_18.png", UriKind.Relative));
            EULAImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_21.png", UriKind.Relative));
            VersionTxt.Foreground = Brushes.White;
            PrivacyTxt.Foreground = Brushes.Black;
            EULATxt.Foreground = Brushes.Black;
            ((MainWindow)Application.Current.MainWindow).ContentArea.Content = new PageVersion();
        }

        /// <summary>
        /// Mirrors the version handler with the privacy tab selected.
        /// </summary>
        private void btn_Privacy_Click(object sender, RoutedEventArgs e)
        {
            VersionBtn.Background = Brushes.Gainsboro;
            PrivacyBtn.Background = Brushes.Blue;
            EULABtn.Background = Brushes.Gainsboro;
            VersionImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_17.png", UriKind.Relative));
            PrivacyImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_18Over.png", UriKind.Relative));
            EULAImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_21.png", UriKind.Relative));
            VersionTxt.Foreground = Brushes.Black;
            PrivacyTxt.Foreground = Brushes.White;
            EULATxt.Foreground = Brushes.Black;
            ((MainWindow)Application.Current.MainWindow).ContentArea.Content = new PagePrivacy();
        }

        /// <summary>
        /// Mirrors the version handler with the licence tab selected; all three handlers repaint
        /// every button, so adding a tab means updating each of them.
        /// </summary>
        private void EULABtn_Click(object sender, RoutedEventArgs e)
        {
            VersionBtn.Background = Brushes.Gainsboro;
            PrivacyBtn.Background = Brushes.Gainsboro;
            EULABtn.Background = Brushes.Blue;
            VersionImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_17.png", UriKind.Relative));
            PrivacyImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_18.png", UriKind.Relative));
            EULAImg.Source = new BitmapImage(new Uri("../Resources/Drive_UI_21Over.png", UriKind.Relative));
            VersionTxt.Foreground = Brushes.Black;
            EULATxt.Foreground = Brushes.White;
            PrivacyTxt.Foreground = Brushes.Black;
            ((MainWindow)Application.Current.MainWindow).ContentArea.Content = new PageEULA();
        }
    }
}
