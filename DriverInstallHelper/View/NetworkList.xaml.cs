/*
 * Network device list whose left and right buttons scroll the horizontal viewer by one item width.
 * Each button is enabled only while there is room to scroll that way. The action buttons take the
 * MainWindowViewModel from their DataContext: Download runs the custom install command for the
 * selected device, and Research starts the view model's dispatcher timer.
 */
using System.Windows;
using System.Windows.Controls;
using DriverInstallHelper.ViewModel;
using System;

namespace DriverInstallHelper.View
{
    /// <summary>
    /// NetworkList.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkList : UserControl
    {
        public NetworkList()
        {
            InitializeComponent();
        }

        private void leftButton_Click(object sender, RoutedEventArgs e)
        {
            // The step is the list's ActualWidth divided by its item count; for example, 600 px
            // over 4 items moves 150 px per click.
            scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset - networkList.ActualWidth / networkList.Items.Count);
        }

        private void rightButton_Click(object sender, RoutedEventArgs e)
        {
            scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset + networkList.ActualWidth / networkList.Items.Count);
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel mainViewModel = ((Button)sender).DataContext as MainWindowViewModel;
            mainViewModel.InstallDriverCommand_Custom.Execute(mainViewModel.SelectedDevice);
        }

        private void scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Checks apply in order: both buttons on, then left off at offset 0, then right off
            // when the viewport's right edge reaches the extent, then both off when everything
            // fits. A hidden viewer disables both buttons.
            if (scroll.Visibility == Visibility.Visible)
            {
                leftButton.IsEnabled = true;
                rightButton.IsEnabled = true;

                if (scroll.HorizontalOffset == 0)
                {
                    leftButton.IsEnabled = false;
                }
                if (scroll.HorizontalOffset + scroll.ViewportWidth == scroll.ExtentWidth)
                {
                    rightButton.IsEnabled = false;
                }
                // 没有滚动条
                if (scroll.ViewportWidth >= scroll.ExtentWidth)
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
            
            mainViewModel.StartDispatcherTimer();
        }
    }
}
