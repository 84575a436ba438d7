/*
 * Shows the license text from Consts. In the first-run dialog, OK stays disabled until the agree
 * box is checked; pressing it sets MainWindow.isAgreeEULA and closes the hosting window, and the
 * main window then reads that flag. When the license was already accepted, the agree controls are
 * hidden and a Return button restores the main window's navigation and last list page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DriverInstallHelper.ViewModel;

namespace DriverInstallHelper.View
{
    /// <summary>
    /// PageEULA.xaml 的交互逻辑
    /// </summary>
    public partial class PageEULA : UserControl
    {
        public PageEULA()
        {
            InitializeComponent();

            // Starts disabled so the user must tick the checkbox before OK works.
            btn_eula_ok.IsEnabled = false;

            if (MainWindow.isAgreeEULA)
            {
                this.agreePanel.Visibility = Visibility.Collapsed;
                this.agree.Visibility = Visibility.Collapsed;
                this.returnBtn.Visibility = Visibility.Visible;
            }

            content.Text = Consts.INFO_EULA;
        }

        private void CloseWindow()
        {
            try
            {
                // Closes whichever window contains this control, which in the first-run flow is
                // the modal EULA dialog.
                Window.GetWindow(this).Close();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// In the first-run dialog, closing without setting the flag counts as declining, so the
        /// main window shuts the app down.
        /// </summary>
        private void btn_eula_cancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void btn_eula_ok_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.isAgreeEULA = true;
            CloseWindow();
        }

        private void agree_Click(object sender, RoutedEventArgs e)
        {
            if (agree.IsChecked.Value)
            {
                btn_eula_ok.IsEnabled = true;
            }
            else
            {
                btn_eula_ok.IsEnabled = false;
            }
        }

        private void scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void btn_Return_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = (MainWindow)Application.Current.MainWindow;
            main.NavigationArea.Content = MainWindow.navigation;
            main.ContentArea.Content = MainWindow.lastPage;
        }
    }
}
