/*
 * Shows the version text from Consts. Return restores the shared navigation bar and the list page
 * last shown in the main window.
 */
using DriverInstallHelper.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DriverInstallHelper.View
{
    /// <summary>
    /// PageVersion.xaml 的交互逻辑
    /// </summary>
    public partial class PageVersion : UserControl
    {
        public PageVersion()
        {
            InitializeComponent();
            VersionContent.Text = Consts.INFO_VERSION;
        }

        private void btn_Return_Click(object sender, RoutedEventArgs e)
        {
            // Relies on MainWindow.navigation and lastPage, which the main window's constructor
            // sets.
            MainWindow main = (MainWindow)Application.Current.MainWindow;
            main.NavigationArea.Content = MainWindow.navigation;
            main.ContentArea.Content = MainWindow.lastPage;
        }
    }
}
