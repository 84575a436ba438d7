/*
 * Side bar that switches the main window between the USB and network device lists. Each tab button
 * swaps both tab images and marks its own tab blue with white text. It then puts the shared page
 * from MainWindow's static fields into the content area and records it as lastPage. The About
 * button replaces both the navigation and content areas, and the Return buttons on those pages
 * restore MainWindow.navigation.
 */
using DriverInstallHelper.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DriverInstallHelper.View
{
    /// <summary>
    /// Navigation.xaml 的交互逻辑
    /// </summary>
    public partial class Navigation : UserControl
    {
        public Navigation()
        {
            InitializeComponent();
        }

        private void btn_USB_Click(object sender, RoutedEventArgs e)
        {
            USBImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Drive_UI_04Over.png", UriKind.Relative));
            NetImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Drive_UI_06.png", UriKind.Relative));

            USBPort.Background = Brushes.Blue;
            NetworkPort.Background = Brushes.Gainsboro;

            USBConnection.Foreground = Brushes.White;
            NetConnection.Foreground = Brushes.Black;

            // The cast assumes the application's main window is a MainWindow and throws otherwise.
            MainWindow main = (MainWindow)Application.Current.MainWindow;
            main.ContentArea.Content = MainWindow.usbListBox;
            MainWindow.lastPage = MainWindow.usbListBox;
        }

        private void btn_Network_Click(object sender, RoutedEventArgs e)
        {
            USBImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Drive_UI_04.png", UriKind.Relative));
            NetImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Drive_UI_06Over.png", UriKind.Relative));

            USBPort.Background = Brushes.Gainsboro;
            NetworkPort.Background = Brushes.Blue;

            USBConnection.Foreground = Brushes.Black;
            NetConnection.Foreground = Brushes.White;

            MainWindow main = (MainWindow)Application.Current.MainWindow;
            main.ContentArea.Content = MainWindow.networkListBox;
            MainWindow.lastPage = MainWindow.networkListBox;
        }

        private void btn_About_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = (MainWindow)Application.Current.MainWindow;
            main.NavigationArea.Content = new About();
            // lastPage is left unchanged, so the version page's Return button goes back to
            // whichever list was showing.
            main.ContentArea.Content = new PageVersion();
        }
    }
}
