/*
 * Hosts the license dialog that MainWindow opens modally. Its close button and its drag-to-move
 * panel behave like the main window's.
 */
using System.Windows;
using System.Windows.Input;

namespace DriverInstallHelper.View
{
    /// <summary>
    /// MainWindow_EULA.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow_EULA : Window
    {
        public MainWindow_EULA()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void WrapPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) this.DragMove();
        }
    }
}
