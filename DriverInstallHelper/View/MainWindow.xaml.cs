/*
 * Runs the main window. Before the UI is built, it reads a machine-wide registry flag and may show
 * a modal license dialog; the answer decides whether the app goes on or shuts down. It then
 * creates one navigation bar and two list pages, kept in static fields so other pages can swap
 * them back into the content areas. Once the window has a handle, a message hook passes window
 * messages to a USB helper, whose attach and remove events go to the view model. Static helpers
 * check the registry for a running custom-installer process and query WMI for the OS version and
 * architecture.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using DriverInstallHelper.ViewModel;

using USBClassLibrary;
using EnumUSBClassLibrary;
using System.Diagnostics;
using System.Management;

namespace DriverInstallHelper.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Raises attach and remove events only when it gets messages through WndProc and is
        /// registered with this window's handle in RegisterForDeviceChanged.
        /// </summary>
        private USBClass USB = new USBClass();
        private MainWindowViewModel _viewModel = null;

        /// <summary>
        /// Shared page instances, created once in the constructor; the Navigation buttons and the
        /// Return buttons on other pages put these same objects back into the window.
        /// </summary>
        public static Navigation navigation;
        public static USBList usbListBox;
        public static NetworkList networkListBox;
        /// <summary>
        /// Page restored when leaving the About, EULA, privacy or version pages; the Navigation tab
        /// buttons update it.
        /// </summary>
        public static System.Windows.Controls.UserControl lastPage;

        /// <summary>
        /// The EULA page's OK button sets this to true while the dialog is open, and the
        /// constructor reads it after ShowDialog returns.
        /// </summary>
        public static bool isAgreeEULA = false;
        public static bool isShowEULA = true;

        public MainWindow()
        {
            InitializeComponent();
            if (CheckShowEULA())
            {
                MainWindowViewModel.Log("MainWindow CheckShowEULA True");
                MainWindow_EULA mainwindow = new MainWindow_EULA();
                mainwindow.NavigationArea.Content = new View.About();
                mainwindow.ContentArea.Content = new View.PageEULA();

               // ShowDialog blocks until the dialog closes, so isAgreeEULA already holds the
               // user's choice when the next check runs.
               mainwindow.ShowDialog();
               mainwindow.Close();
                if (isAgreeEULA)
                {
                    // Stores the acceptance so that CheckShowEULA returns false on later launches.
                    SetAgreeEULA();
                }
                else
                {
                    // When the user declines, the app shuts down and returns before any view model
                    // or page is created.
                    Application.Current.Shutdown();
                    return;
                }

                isShowEULA = false;
            }
            else
            {
                MainWindowViewModel.Log("MainWindow CheckShowEULA False");
                isAgreeEULA = true;
            }

            
            try
            {
                // Any exception while building the view model or pages is only logged, which
                // leaves the window without content.
                this.DataContext = new MainWindowViewModel();

                navigation = new Navigation();
                usbListBox = new USBList();
                networkListBox = new NetworkList();

                NavigationArea.Content = navigation;
                ContentArea.Content = usbListBox;
                lastPage = usbListBox;

                _viewModel = this.DataContext as MainWindowViewModel;
                // The view model keeps a reference back to this window in Tag.
                _viewModel.Tag = this;

                // Must run after _viewModel is set, because the handlers are bound to that
                // instance.
                DeviceChangedHandler();
            }
            catch (Exception ex)
            {
                MainWindowViewModel.Log("MainWindow InitializeError:" + ex.Message);
            }
        }

        /// <summary>
        /// Hands every message to the USB helper, which may set handled; this hook always returns
        /// zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            USB.ProcessWindowsMessage(msg, wParam, lParam, ref handled);
            return IntPtr.Zero;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The HWND exists only from this point, so device-change registration cannot move into
            // the constructor.
            base.OnSourceInitialized(e);
            RegisterForDeviceChanged();
        }

        private void RegisterForDeviceChanged()
        {
            HwndSource src = PresentationSource.FromVisual(this) as HwndSource;
            src.AddHook(new HwndSourceHook(WndProc));
            USB.RegisterForDeviceChange(true, src.Handle);
        }

        private void DeviceChangedHandler()
        {
            USB.USBDeviceAttached += new USBClass.USBDeviceEventHandler(_viewModel.USBPort_USBDeviceAttached);
            USB.USBDeviceRemoved += new USBClass.USBDeviceEventHandler(_viewModel.USBPort_USBDeviceRemoved);
        }

        /// <summary>
        /// Returns true (show the dialog) when the key is missing or its EULA value reads 0; any
        /// other value means the license was already accepted.
        /// </summary>
        private bool CheckShowEULA()
        {
            isShowEULA = true;
            string str = @"SOFTWARE\Brother\DriverInstallHelper";
            if (HandleRegistry.CheckLocalMachineRegistryKeyExist(str))
            {
                int val = HandleRegistry.GetLocalMachineRegistryValue<int>(str, "EULA");
                if (val == 0)
                    isShowEULA = true;
                else
                    isShowEULA = false;
            }
           
            return isShowEULA;
        }

        private void SetAgreeEULA()
        {
            string str = @"SOFTWARE\Brother\DriverInstallHelper";
            HandleRegistry.SetLocalMachineRegistryValue<int>(str, "EULA", 1);
        }

        static public void SetCustomInstallerProcessID(int processID)
        {
            string subKeyPath = @"SOFTWARE\Brother\DriverInstallHelper";
            HandleRegistry.SetLocalMachineRegistryValue<int>(subKeyPath, "CustomInstallerProcessID", processID);
        }

       /// <summary>
       /// Returns true when the key is missing, when no installer ID is recorded, or when no
       /// running process has the recorded ID. It returns false while that process is alive. A
       /// stale nonzero ID is reset to 0, so later calls skip the process scan.
       /// </summary>
       static public bool CheckCustomInstallerProcessID()
        {
            bool nRet = true;
            string str = @"SOFTWARE\Brother\DriverInstallHelper";
            if (HandleRegistry.CheckLocalMachineRegistryKeyExist(str))
            {
                int processID = HandleRegistry.GetLocalMachineRegistryValue<int>(str, "CustomInstallerProcessID");

                if (0 == processID)
                    return nRet;

                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    if (p.Id == processID)
                    {
                        nRet = false;
                        break;
                    }
                }

                if (true == nRet)
                {
                    SetCustomInstallerProcessID(0);
                }
            }

            return nRet;
        }

        static public bool CheckOSInfo()
        {
            // Reads Caption and OSArchitecture from Win32_OperatingSystem; if there are several
            // results, the last one wins.
            ManagementObjectSearcher mos = new ManagementObjectSearcher(new SelectQuery("select *from win32_OperatingSystem"));
            ManagementObjectCollection ManagObjCollection = mos.Get();
            string CurrentOSName = string.Empty;
            string CurrentOSArchName = string.Empty;

            foreach (ManagementObject managObj in ManagObjCollection)
            {
                // 操作系统名称
                CurrentOSName = managObj["Caption"].ToString();

                // 操作系统类型[32位OR64位]
                CurrentOSArchName = managObj["OSArchitecture"].ToString();
                managObj.Dispose();
            }
            ManagObjCollection.Dispose();
            mos.Dispose();

            if(string.IsNullOrEmpty(CurrentOSName) || string.IsNullOrEmpty(CurrentOSArchName))
            {
                return false;
            }

            // Example: "Microsoft Windows 10 Pro" becomes "10 Pro" and then "10", giving win_10.
            // Any other version word makes the method return false, but the architecture is still
            // set.
            CurrentOSName = CurrentOSName.Replace("Microsoft Windows", "").Trim();
            int begin_index = CurrentOSName.IndexOf(" ");
            if(begin_index > 0)
            {
                CurrentOSName = CurrentOSName.Substring(0, begin_index);
            }

            bool ret = true;
            // 系统版本
            if (CurrentOSName == "7")
            {
                MainWindowViewModel.CurrentOSID = OSID.win_7;
            }
            else if (CurrentOSName == "10")
            {
                MainWindowViewModel.CurrentOSID = OSID.win_10;
            }
            else
            {
                ret = false;
            }

            // 系统架构
            int index_x86 = CurrentOSArchName.IndexOf("32");
            int index_x64 = CurrentOSArchName.IndexOf("64");

            if(index_x86 >=0 && index_x64 < 0)
            {
                MainWindowViewModel.CurrentOSArch = OSArch.X86;
            }else if (index_x64 >=0 && index_x86 < 0)
            {
                MainWindowViewModel.CurrentOSArch = OSArch.X64;
            }
            else
            {
                MainWindowViewModel.CurrentOSArch = OSArch.Unknow;
            }

            return ret;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void WrapPanel_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Lets the user move the window by dragging this panel with the left button held down.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed) this.DragMove();
        }
    }
}
