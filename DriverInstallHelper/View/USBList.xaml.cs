/*
 * USB device list that scrolls horizontally by one item width per left or right click. Each button
 * is enabled only while the viewer can move in that direction. Research takes the
 * MainWindowViewModel from the button's DataContext and starts its dispatcher timer.
 */
using System.Windows;
using System.Windows.Controls;
using DriverInstallHelper.ViewModel;

namespace DriverInstallHelper.View
{
    /// <summary>
    /// USBList.xaml 的交互逻辑
    /// </summary>
    public partial class USBList : UserControl
    {
        public USBList()
        {
            InitializeComponent();
        }

        private void leftButton_Click(object sender, RoutedEventArgs e)
        {
            // Item width is estimated as ActualWidth divided by Items.Count; with 3 items in 450
            // px, each click moves 150 px.
            usbScroll.ScrollToHorizontalOffset(usbScroll.HorizontalOffset - usbList.ActualWidth / usbList.Items.Count);
        }

        private void rightButton_Click(object sender, RoutedEventArgs e)
        {
            usbScroll.ScrollToHorizontalOffset(usbScroll.HorizontalOffset + usbList.ActualWidth / usbList.Items.Count);
        }

        private void usbScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Both buttons start enabled, and each later check can only turn one off. A hidden
            // viewer disables both.
            if (usbScroll.Visibility == Visibility.Visible)
            {
                leftButton.IsEnabled = true;
                rightButton.IsEnabled = true;

                if (usbScroll.HorizontalOffset == 0)
                {
                    leftButton.IsEnabled = false;
                }
                if (usbScroll.HorizontalOffset + usbScroll.ViewportWidth == usbScroll.ExtentWidth)
                {
                    rightButton.IsEnabled = false;
                }
                // 没有滚动条
                if (usbScroll.ViewportWidth >= usbScroll.ExtentWidth)
                {
                    leftButton.IsEnabled = false;
                    rightButton.IsEnabled = false;
                }
            }
            else
            {
                leftButton.IsEnabled = false;
                rightButton.IsEnabled = false;
            }
        }

        private void Research_Button_Click(object sender, RoutedEventArgs e)
        {
            Button currentBtn = (Button)sender;
            MainWindowViewModel mainViewModel = currentBtn.DataContext as MainWindowViewModel;
            // The view model comes from the clicked button's DataContext rather than a stored
            // field.
            mainViewModel.StartDispatcherTimer();
        }
    }
}
