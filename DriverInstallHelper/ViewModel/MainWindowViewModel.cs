using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using EnumUSBClassLibrary;
using DriverInstallHelper.Model;
using DriverInstallHelper.View;
using USBClassLibrary;

using System.Management;

using System.IO;
using System.Collections.ObjectModel;


using System.Xml;

using System.Runtime.InteropServices;
using System.Reflection;

using System.Diagnostics.CodeAnalysis;
using Reactive.Bindings;

namespace DriverInstallHelper.ViewModel
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        private const uint PRINTER_ATTRIBUTE_WORK_OFFLINE = 1024u;

        #region
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when no handler is attached.
        /// It runs on whichever thread calls the setter, which is a worker thread when
        /// UpdateDevices runs through BeginInvoke.
        /// </summary>
        public void OnPropertyChange(string name)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Maps a printer port name to its address, so that an installed printer can be matched
        /// against a device's IP or node name.
        /// </summary>
        private USBClassLibrary.RegistryOperation regOp = new RegistryOperation();

        /// <summary>
        /// Bound to UpdateDelegate. Its can-execute function always returns true, as do those of
        /// SetDefault and InstallDriverCommand_Custom.
        /// </summary>
        public  CommandAction UpdateCommand
        {
            get;
            private set;
        }


        public CommandAction SetDefault
        {
            get;
            private set;
        }

        public CommandAction InstallDriverCommand_Custom
        {
            get;
            private set;
        }

        /// <summary>
        /// The getter removes duplicates by DeviceInfoID from the backing field, writing the result
        /// back, and then returns a new sorted copy. Because each read builds a new collection, an
        /// index into it refers to this sorted order, which SelectedDevice relies on.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]

        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public ObservableCollection<DeviceInfo> UsbDeviceList
        {
            get
            {
                if (this.usbDeviceList.Count > 0)
                {
                    // Keeps the first entry of each DeviceInfoID group. For example, two entries
                    // with the same device instance id collapse to the one that was added first.
                    this.usbDeviceList = new ObservableCollection<DeviceInfo>(this.usbDeviceList.GroupBy(n => n.DeviceInfoID).Select(n => n.First()));
                }
                // The second ordering becomes the primary key, and because LINQ ordering is
                // stable, the name order survives within each group. For example, {B not
                // installed, A installed, C installed} becomes A, C, B: installed devices come
                // first, sorted by name.
                return new ObservableCollection<DeviceInfo>(this.usbDeviceList.ToList().OrderBy(n=>n.DeviceName).OrderByDescending(n=>n.IsInstalled));
            }
            set
            {
                // Only this setter updates UsbListIsEnable and raises notifications. Adding items
                // to the backing field directly does neither.
                this.usbDeviceList = value;
                if(this.usbDeviceList.Count > 0)
                {
                    this.UsbListIsEnable.Value = true;
                }
                else
                {
                    this.UsbListIsEnable.Value = false;
                }
                OnPropertyChange("UsbDeviceList");
                OnPropertyChange("UsbHeader");
            }
        }


        /// <summary>
        /// Reading this property also refreshes NetworkListIsEnable from the backing field's count,
        /// so NetHeader and SelectedDevice update that flag whenever they read it.
        /// </summary>
        public ObservableCollection<DeviceInfo> NetDeviceList
        {
            get
            {
                if (this.netDeviceList.Count > 0)
                {
                    this.NetworkListIsEnable.Value = true;
                }
                else
                {
                    this.NetworkListIsEnable.Value = false;
                }
                return new ObservableCollection<DeviceInfo>(this.netDeviceList.ToList().OrderBy(n => n.IP).OrderBy(n => n.DeviceName));
            }
            set
            {
                this.netDeviceList = value;
                if(this.netDeviceList.Count > 0)
                {
                    this.NetworkListIsEnable.Value = true;
                }
                else
                {
                    this.NetworkListIsEnable.Value = false;
                }
                OnPropertyChange("NetDeviceList");
                OnPropertyChange("NetHeader");
            }
        }

        private int selectedIndex = -1;
        /// <summary>
        /// At most one list has a selection. Setting this to 5 first sets NetSelectedIndex to -1.
        /// That setter sees -1 and does not call back here, so the recursion stops after one step.
        /// </summary>
        public  int USBSelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                if (value != -1)
                {
                    this.NetSelectedIndex = -1;
                }
                selectedIndex = value;
                OnPropertyChange("USBSelectedIndex");
                OnPropertyChange("SelectedDevice");
                OnPropertyChange("IsChangeToNetworkEnable");
                OnPropertyChange("IsSetDeviceDefaultEnable");
                OnPropertyChange("IsPrintTestPageEnable");
            }
        }

        private int netSelectedIndex = -1;
        /// <summary>
        /// Mirrors USBSelectedIndex: any value other than -1 clears the USB selection first. It
        /// notifies the same dependent properties, plus IsChangeToUsbEnable, which depends only on
        /// the network selection.
        /// </summary>
        public int NetSelectedIndex
        {
            get { 
                return netSelectedIndex;
            }
            set
            {
                if (value != -1)
                {
                    this.USBSelectedIndex = -1;
                }
                netSelectedIndex = value;
                OnPropertyChange("NetSelectedIndex");
                OnPropertyChange("SelectedDevice");
                OnPropertyChange("IsChangeToUsbEnable");
                OnPropertyChange("IsChangeToNetworkEnable");
                OnPropertyChange("IsSetDeviceDefaultEnable");
                OnPropertyChange("IsPrintTestPageEnable");
            }
        }

        /// <summary>
        /// A USB selection takes precedence over a network one. Each read goes through the list
        /// getters, so the index selects from a freshly sorted copy whose order matches what the
        /// lists display. Returns null when neither list has a selection.
        /// </summary>
        public DeviceInfo SelectedDevice
        {
            get
            {
                if (this.NetSelectedIndex != -1 || this.USBSelectedIndex != -1)
                {
                    if (this.USBSelectedIndex != -1)
                    {
                        return this.UsbDeviceList[this.USBSelectedIndex];
                    }
                    return this.NetDeviceList[this.NetSelectedIndex];
                }
                return null;
            }
        }

        /// <summary>
        /// For example, three network devices give "Network Device (3)". Reading the count also
        /// refreshes NetworkListIsEnable.
        /// </summary>
        public string NetHeader
        {
            get
            {
                return "Network Device (" + this.NetDeviceList.Count.ToString() + ")";
            }
        }

        public string UsbHeader
        {
            get
            {
                return "USB Device (" + this.UsbDeviceList.Count.ToString() + ")";
            }
        }

        public bool IsChangeToUsbEnable
        {
            get
            {
                // The index test comes first, so SelectedDevice is only dereferenced when a
                // network device is selected. An empty DefaultPortName disables switching to USB.
                return (this.NetSelectedIndex >= 0) && (SelectedDevice.IsInstalled) && (SelectedDevice.DefaultPortName != string.Empty);
            }
        }

        public bool IsSetDeviceDefaultEnable
        {
            get
            {
                if (SelectedDevice == null)
                {
                    return false;
                }
                    return SelectedDevice.IsInstalled;
            }
        }

        /// <summary>
        /// True in two cases. First, an installed USB device is selected and some network entry has
        /// the same DeviceName. Second, an installed network device is selected and at least two
        /// network entries share its name, since the negated "&lt; 2" means "&gt;= 2". For example,
        /// one model found at two IPs makes either entry eligible.
        /// </summary>
        public bool IsChangeToNetworkEnable
        {
            get
            {
                return ((this.USBSelectedIndex >= 0)
                    && (SelectedDevice.IsInstalled)
                    && this.NetDeviceList.Any(n => n.DeviceName == this.UsbDeviceList[this.USBSelectedIndex].DeviceName))
                    || ((this.NetSelectedIndex >= 0) && (SelectedDevice.IsInstalled) && !(this.NetDeviceList.Where(n => n.DeviceName == this.SelectedDevice.DeviceName).Count() < 2));
            }
        }

        public bool IsPrintTestPageEnable
        {
            get
            {
                return SelectedDevice != null ? SelectedDevice.IsInstalled : false;
            }
        }

        /// <summary>
        /// The flags are created in the constructor with the initial value true.
        /// DistinctUntilChanged notifies subscribers only when the value actually changes, and
        /// RaiseLatestValueOnSubscribe gives each new subscriber the current value.
        /// </summary>
        public ReactiveProperty<bool> UsbListIsEnable { get; }
        public ReactiveProperty<bool> NetworkListIsEnable { get; }

        /// <summary>
        /// Once Tag is set, the list box is enabled exactly when progress is not visible.
        /// ListBoxIsEnable's own setter raises nothing, so this setter raises that notification.
        /// The constructor sets this before Tag is assigned, so ListBoxIsEnable keeps its initial
        /// true at that point.
        /// </summary>
        public Visibility ProgressVisibility
        {
            get
            {
                return progressVisibility;
            }
            set
            {
                progressVisibility = value;
                if (Tag != null)
                {
                    ListBoxIsEnable = value != Visibility.Visible;
                }
                OnPropertyChange("ProgressVisibility");
                OnPropertyChange("ListBoxIsEnable");
            }
        }

        public Visibility DownloadVisibility
        {
            get
            {
                return downloadVisibility;
            }
            set
            {
                downloadVisibility = value;
                OnPropertyChange("DownloadVisibility");
            }
        }

        /// <summary>
        /// The setter stores the value without raising PropertyChanged. Bound views learn of
        /// changes only through the ProgressVisibility setter.
        /// </summary>
        public bool ListBoxIsEnable
        {
            get
            {
                return listBoxIsEnable;
            }
            set
            {
                listBoxIsEnable = value;
            }
        }


        #endregion


        #region Network Command
        NativeMethods.PRINTER_INFO_2[] printerInfoes = new NativeMethods.PRINTER_INFO_2[0];
        NativeMethods.PORT_INFO_2[] ports = new NativeMethods.PORT_INFO_2[0];
        public DispatcherTimer DispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Expected to hold the main window. SendCommand casts it to MainWindow in order to close
        /// the window, and ProgressVisibility changes ListBoxIsEnable only when this is non-null.
        /// </summary>
        public object Tag;
        
        /// <summary>
        /// Read by GetDownloadUrl_Service to choose the catalog entry for the running OS and
        /// architecture, and written to the log by SendCommand.
        /// </summary>
        public static OSID CurrentOSID;
        public static OSArch CurrentOSArch;

        /// <summary>
        /// Used with delegate BeginInvoke, which runs UpdateDevices on a thread-pool thread and
        /// calls UpdateCompleted when it finishes.
        /// </summary>
        private delegate void UpdateDeviceCallback();
        private delegate int ChangePortCallback();
        private delegate void SendCommandCallback();

        /// <summary>
        /// Backing stores for the two lists. The public getters return sorted copies that share the
        /// same DeviceInfo objects, so flags set on a returned item, such as IsDefault, are seen
        /// through these fields.
        /// </summary>
        private ObservableCollection<DeviceInfo> usbDeviceList = new ObservableCollection<DeviceInfo>();
        private ObservableCollection<DeviceInfo> netDeviceList = new ObservableCollection<DeviceInfo>();
        #endregion

        private Visibility progressVisibility = Visibility.Collapsed;
        private Visibility downloadVisibility = Visibility.Collapsed;
        private bool listBoxIsEnable = true;
        /// <summary>
        /// Read by InstallDriver and GetStartExePath after the download dialog closes. isStartExe
        /// is set to true by SendCommand after an installer starts, and nothing in this class
        /// resets it, so later InstallDriver calls in the same process do not launch again.
        /// </summary>
        public static bool isDownloadSuccess = false;
        public static bool isStartExe = false;
       
        #region

        /// <summary>
        /// The reactive flags must exist before the background UpdateDevices starts, because the
        /// list setters write them. The initial scan passes true, so the network search file is
        /// regenerated before it is read.
        /// </summary>
        public MainWindowViewModel()
        {
            UpdateCommand = new CommandAction(UpdateDelegate, () => true);
            SetDefault = new CommandAction(SetDefaultPrinter, () => true);
            InstallDriverCommand_Custom = new CommandAction(InstallDriver, () => true);

            ProgressVisibility = Visibility.Visible;
            UsbListIsEnable = new ReactiveProperty<bool>(true, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            NetworkListIsEnable = new ReactiveProperty<bool>(true, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            new UpdateDeviceCallback(delegate
            {
                this.UpdateDevices(true);
            }).BeginInvoke(UpdateCompleted, null);
        }

        
        /// <summary>
        /// start dispatcher timer
        /// </summary>
        public void StartDispatcherTimer()
        {
            //loading progress icon
            ProgressVisibility = Visibility.Visible;

            // Shows progress and runs a full rescan, including a network search refresh, on a pool
            // thread. UpdateCompleted hides progress when the rescan ends.
            new UpdateDeviceCallback(delegate
            {
                this.UpdateDevices(true);
            }).BeginInvoke(UpdateCompleted, null);
        }

        #endregion


        #region InstallDriver_Custom

        /// <summary>
        /// Expects the command parameter to be a DeviceInfo and refuses devices already marked
        /// installed. GetStartExePath returns nonzero codes and exits here: 2 when there is no
        /// network, 3 for an empty URL, 4 for an empty path and 5 when the download failed. Each of
        /// these shows a message or writes a log line. On success the installer starts only if
        /// isDownloadSuccess is set and no installer has been started yet.
        /// </summary>
        private void InstallDriver(object parameter)
        {
            MainWindow main = (MainWindow)App.Current.MainWindow;
            
            DeviceInfo info = parameter as DeviceInfo;

            //if device already install then can not install again.
            if (info.IsInstalled == true)
            {
                MessageBox.Show(main, Consts.MSG_UNINSTALL, main.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            string targetDeviceName = info.DeviceName;
            string startExePath = string.Empty;

            //Download ExecuteFile
            if (GetStartExePath(info.URL_Driver, info.URL_Driver_Size, ref startExePath) != 0)
            {
                return;
            }

            if (isDownloadSuccess)
            {
                //if customized installer(ex.:device printer) have been started then exit InstallDriver
                if (isStartExe == true)
                {
                    Log("InstallDriver isStartExe=true not startup exe again!");
                    return;
                }

                Log("InstallDriver try to start :" + startExePath);
                this.ProgressVisibility = Visibility.Visible;
                //start customized installer
                SendCommand(startExePath, info.DeviceName);
            }
        }

        /// <summary>
        /// download executable file
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="fileSize"></param>
        /// <param name="downloadFile">save path</param>
        private void DownloadFile(string url, long fileSize, string downloadFile)
        {
            Log("DownloadFile fileSize [" + fileSize + "] URL=" + url);

            // The main window is hidden before the modal dialog opens, and ShowDialog blocks until
            // the dialog closes. This method does not show the main window again; SendCommand
            // later closes it once an installer launches.
            DownloadWindow downloadWin = new DownloadWindow(url, fileSize, downloadFile);
            downloadWin.Owner = (MainWindow)Application.Current.MainWindow;
            ((MainWindow)Application.Current.MainWindow).Hide();
            downloadWin.ShowDialog();
        }

        /// <summary>
        /// Get download file url from xml file and fileSize
        /// </summary>
        private int GetStartExePath(string URL, long fileSize, ref string startExe)
        {
            //before download check
         
            int ret = DownloadPreCheck();

            if(ret != 0)
            {
                return ret;
            }

            if (string.IsNullOrEmpty(URL))
            {
                MainWindow main = (MainWindow)Application.Current.MainWindow;
                MessageBox.Show(main, Consts.MSG_DOWNLOAD_ERR, main.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return 3;
            }
            // The saved file name is the last segment of the URL. For example, a URL ending in
            // "/setup.exe" is saved as setup.exe in the DriverInstallHelper folder under the temp
            // path.
            string downloadFile = Path.Combine(Path.GetTempPath(), "DriverInstallHelper") + @"\" + Path.GetFileName(URL);

            //Download execute file
            DownloadFile(URL, fileSize, downloadFile);

            //download fail
            if (isDownloadSuccess == false)
            {
                Log("GetStartExePath isDownloadSuccess=false" );
                return 5;
            }

            startExe = downloadFile;
            Log("GetStartExePath startExe=" + startExe);
            if (string.IsNullOrEmpty(startExe))
            {
                MainWindow main = (MainWindow)Application.Current.MainWindow;
                MessageBox.Show(main, Consts.MSG_DOWNLOAD_ERR, main.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return 4;
            }

        

            return 0;
        }

        /// <summary>
        /// Resolves a device model to its driver URL and byte size. Empty models and lookups that
        /// find no match return without touching the ref outputs, so callers pass in an empty
        /// string and 0. Any exception resets both outputs to empty and 0. The catalog comes from
        /// an embedded resource when Consts.NOT_DOWNLOAD_XML is set, and otherwise from device.xml
        /// in the temp folder.
        /// </summary>
        private void GetDownloadUrl_Service(string model ,bool isPrinter, ref string URL_Driver,ref long URL_Driver_Size )
        {
            if (string.IsNullOrEmpty(model))
            {
                return;
            }

            Log("GetDownloadUrl_Service model = " + model);
            try
            {

                //read xml file
                string currentOSId = CurrentOSID.ToString();
                XmlDocument serviceXml = new XmlDocument();

                if (Consts.NOT_DOWNLOAD_XML)
                {
                    System.IO.Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream("DriverInstallHelper.device.xml");
                    serviceXml.Load(st);
                }
                else
                {
                    string deviceFile = Path.Combine(Path.Combine(Path.GetTempPath(), "DriverInstallHelper"), "device.xml");
                    serviceXml.Load(deviceFile);
                }

                XmlElement rootElement = serviceXml.DocumentElement;

                XmlNode devicesNode = null;
                if (isPrinter)
                {
                    // The root's first child holds printers and its second holds other devices.
                    // XmlNodeList returns null for an index out of range, so a root with fewer
                    // children ends at the null check below. Comment and whitespace nodes also
                    // count as children.
                    devicesNode = rootElement.ChildNodes[0];
                }
                else
                {
                    devicesNode = rootElement.ChildNodes[1];
                }

                if(devicesNode ==null)
                {
                    return;
                }

                //find model
                if(model.Contains("Brother"))
                {
                    model = model.Replace("Brother","").Trim();
                }
                if (model.Contains("series"))
                {
                    model = model.Replace("series", "").Trim();
                }
                if (model.Contains("-"))
                {
                    model = model.Replace("-", "").Trim();
                }
                if (model.Contains("_"))
                {
                    model = model.Replace("_", "").Trim();
                }

                Log("GetDownloadUrl_Service model for trim = " + model);


                XmlNode deviceNode = null;
                for (int j = 0; j < devicesNode.ChildNodes.Count; j++)
                {
                    var tempNode = devicesNode.ChildNodes[j];
                    if (tempNode.Name == model)
                    {
                        deviceNode = tempNode;
                        break;
                    }
                }

                if (deviceNode == null)
                {
                    Log("GetDownloadUrl_Service printer not support");
                    return;
                }

                XmlNode osNode = null;
                for (int j = 0; j < deviceNode.ChildNodes.Count; j++)
                {
                    var tempNode = deviceNode.ChildNodes[j];
                    string temp = tempNode.OuterXml;
                    // The match is a substring test on the child's whole markup, so the OS id may
                    // appear in an attribute or in the text. The first matching child wins. A
                    // 64-bit OS needs "x64" present; otherwise "x64" must be absent.
                    if (CurrentOSArch == OSArch.X64)
                    {
                        if (temp.Contains(currentOSId) && temp.Contains("x64"))
                        {
                            osNode = tempNode;
                            break;
                        }
                    }
                    else
                    {
                        if (temp.Contains(currentOSId) && (!temp.Contains("x64")))
                        {
                            osNode = tempNode;
                            break;
                        }
                    }
                }

                Log("GetDownloadUrl_Service OS not found [" + currentOSId + " " + CurrentOSArch);
                //Get specified os node by finding currentOSId
                if (osNode == null)
                {
                    return;
                }

                //Get download url
                URL_Driver = osNode.InnerText.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");

                string size = osNode.InnerXml;
                size = size.Replace("<file size=\"", "");
                int index = size.IndexOf('"');
                size = size.Substring(0, index);
                URL_Driver_Size = long.Parse(size);


            }
            catch(Exception)
            {
                URL_Driver = string.Empty;
                URL_Driver_Size = 0;
            }

            Log("GetDownloadUrl_Service get url [" + URL_Driver_Size + "] " + URL_Driver);

        }

        /// <summary>
        /// check network before download
        /// </summary>
        /// <returns>return 0 or error num ,error beign no interface or network not alibaled </returns>
        private int DownloadPreCheck()
        {
            MainWindow main = (MainWindow)Application.Current.MainWindow;
          
            //check network issue.
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show(main, Consts.MSG_DOWNLOAD_ERR, main.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return 2;
            }


            //all check response
            return 0;
        }
        #endregion


        #region Command
        /// <summary>
        /// Finds the first local printer whose driver name contains the device name and whose port
        /// resolves to the device's IP or node name. On a match it copies that printer's name and
        /// port onto the device, as a side effect, before returning true.
        /// </summary>
        private bool IsInstalled(DeviceInfo device)
        {
            var printerNames = GetInstalledPrinters(NativeMethods.PrinterEnumFlags.PRINTER_ENUM_LOCAL)
                .Where(n => n.pDriverName.Contains(device.DeviceName) && CheckPort(device, n))
                .Select(n => new { n.pPrinterName, n.pPortName })
                .FirstOrDefault();
            if (printerNames != null)
            {
                device.PrinterName = printerNames.pPrinterName;
                device.PortName = printerNames.pPortName;
                return true;
            }
            return false;
        }

        private bool CheckPort(DeviceInfo device, NativeMethods.PRINTER_INFO_2 printer)
        {
            // Port names containing an underscore are shortened to the part before the first one.
            // For example, "PORT1_2" is looked up as "PORT1", and the registry address found for
            // it is compared with the device's IP and node name.
            string portName = printer.pPortName.Contains("_") ? printer.pPortName.Split('_').First() : printer.pPortName;
            string portAddr = regOp.GetPortAddrByName(portName);
            if (portAddr == device.IP || portAddr == device.NodeName)
            {
                return true;
            }
            return false;
        }



        private string GetDefaultPrinterName()
        {
            // Uses a 256-character buffer whose size is passed by reference. Returns an empty
            // string whenever the native call reports failure, so a machine with no default
            // printer matches nothing in UpdateDevices.
            var sb = new StringBuilder(256);
            int size = sb.Capacity;
            if (NativeMethods.GetDefaultPrinter(sb, ref size))
            {
                return sb.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Same flow as StartDispatcherTimer: shows progress, then rescans with a network search
        /// refresh on a pool thread.
        /// </summary>
        private void UpdateDelegate(object parameter)
        {
            this.ProgressVisibility = Visibility.Visible;

            new UpdateDeviceCallback(delegate
            {
                this.UpdateDevices(true);
            }).BeginInvoke(UpdateCompleted, null);
        }

        /// <summary>
        /// Core Function
        /// </summary>
        /// <param name="flag">isNeedUpdateConfigFile</param>
        public void UpdateDevices(bool flag)
        {
            string defaultname = GetDefaultPrinterName();
            Log("UpdateDevices GetDefaultPrinterName:" + defaultname);

            NetDeviceList = GetNetworkDevices(flag);
            Log("UpdateDevices NetDeviceList " + NetDeviceList.Count);
            UsbDeviceList = GetUsbDevices();
            Log("UpdateDevices UsbDeviceList " + UsbDeviceList.Count);


            //add debug device in usblist.
            if(Consts.ADD_DEBUG_USB_DEVICE)
            {
                DeviceInfo device = new DeviceInfo();
                device.IsPrinter = true;
                device.DefaultPortName = string.Empty;
                device.IsInstalled = true;
                device.PrinterName = "DebugPrinter";
                device.DeviceName = "DebugPrinter";
                device.USBSerialNumber = "TESTTESTTEST";

                string driverUrl = string.Empty;
                long driverUrlSize = 0;
                GetDownloadUrl_Service(device.DeviceName, device.IsPrinter, ref driverUrl, ref driverUrlSize);
                device.URL_Driver = driverUrl;
                device.URL_Driver_Size = driverUrlSize;

                usbDeviceList.Add(device);
            }

            //add debug device in netlist.
            if (Consts.ADD_DEBUG_NET_DEVICE)
            {
                DeviceInfo device = new DeviceInfo();
                device.IsPrinter = true;
                device.DefaultPortName = string.Empty;
                device.IsInstalled = false;
                device.PrinterName = "Brother DCP-B7535DW series";
                device.DeviceName = "Brother DCP-B7535DW series";

                string driverUrl = string.Empty;
                long driverUrlSize = 0;
                GetDownloadUrl_Service(device.DeviceName, device.IsPrinter, ref driverUrl, ref driverUrlSize);
                device.URL_Driver = driverUrl;
                device.URL_Driver_Size = driverUrlSize;

                netDeviceList.Add(device);
            }

            // The getter returns a copy, but it holds the same DeviceInfo objects, so setting
            // IsDefault below marks the stored item.
            var defaultDevice = NetDeviceList.Where(n => n.PrinterName == defaultname).FirstOrDefault();
            if(defaultDevice == null)
            {
                defaultDevice = usbDeviceList.Where(n => n.PrinterName == defaultname).FirstOrDefault();
            }
            if (defaultDevice != null)
            {
                defaultDevice.IsDefault = true;
            }
        }

        /// <summary>
        /// Runs as the BeginInvoke completion callback on the worker thread, whether or not
        /// UpdateDevices threw.
        /// </summary>
        private void UpdateCompleted(IAsyncResult ar)
        {
            this.ProgressVisibility = Visibility.Collapsed;
            
        }

        /// <summary>
        /// Returns an empty list when a requested search refresh fails, when the search file is
        /// missing, or when any exception occurs. Candidates must carry the maker prefix. Names
        /// containing "DS" in any case are treated as scanners and checked through the registry;
        /// all others are treated as printers and matched against local printers. A device is kept
        /// only when the catalog yields a URL and a positive size.
        /// </summary>
        private ObservableCollection<DeviceInfo> GetNetworkDevices(bool isNeedUpdateConfigFile = false)
        {
            ObservableCollection<DeviceInfo> finalDeviceList = new ObservableCollection<DeviceInfo>();

            try
            {
                string outputFile = Path.Combine(Path.Combine(Path.GetTempPath(), "DriverInstallHelper"), "deviceInfo.txt");

                if (isNeedUpdateConfigFile)
                {
                    if (!RefreshNetworkConfigFile(outputFile))
                    {
                        return finalDeviceList;
                    }
                }

                if (!File.Exists(outputFile))
                {
                    return finalDeviceList;
                }

                //get device list from the device info file

                ObservableCollection<DeviceInfo> potentialDeviceList = GetDeviceFromNetworkConfigFile(outputFile);

                NativeMethods.PRINTER_INFO_2[] printerInfoes = GetInstalledPrinters(NativeMethods.PrinterEnumFlags.PRINTER_ENUM_LOCAL);

                foreach (DeviceInfo device in potentialDeviceList)
                {
                    if (device.DeviceName.StartsWith("Brother"))
                    {
                        // deviceInfo is reassigned to the parsed device in both branches, so the
                        // device's own fields are updated. The IsInstalled value set while parsing
                        // is replaced here.
                        DeviceInfo deviceInfo = new DeviceInfo();

                        if(device.DeviceName.ToUpper().Contains("DS"))
                        {
                            //For single network Scanner device.
                            deviceInfo = device;
                            device.IsInstalled = CheckNetScannerInstall(device.DeviceName, device.IP);
                            deviceInfo.IsPrinter = false;
                        }
                        else
                        {
                            //For printer MFC device

                            deviceInfo = device;
                            deviceInfo.IsPrinter = true;

                            //Check isInstalled by IP or Nodename
                            deviceInfo.IsInstalled = false;

                            foreach (NativeMethods.PRINTER_INFO_2 info in printerInfoes)
                            {
                                string portAddr = regOp.GetPortAddrByName(info.pPortName);
                                if (string.IsNullOrEmpty(portAddr))
                                {
                                    continue;
                                }
                                // Printers whose port has no registered address, or an address
                                // other than this device's IP or node name, are skipped before any
                                // model comparison.
                                if (!((portAddr == device.IP) || (portAddr == device.NodeName)))
                                    continue;

                                //Check installed model by comparing the model names
                                string installedModel = GetModelName(info.pDriverName);
                                string inputModel = GetModelName(device.DeviceName);
                                if (installedModel == inputModel)
                                {
                                    deviceInfo.IsInstalled = true;
                                    deviceInfo.PrinterName = info.pPrinterName;
                                    break;
                                }

                            }
                        }


                        //Get Download URL_Driver
                        string driverUrl = string.Empty;
                        long driverUrlSize = 0;
                        GetDownloadUrl_Service(device.DeviceName, device.IsPrinter, ref driverUrl, ref driverUrlSize);

                        if (!string.IsNullOrEmpty(driverUrl) && driverUrlSize > 0)
                        {
                            deviceInfo.URL_Driver = driverUrl;
                            deviceInfo.URL_Driver_Size = driverUrlSize;
                            finalDeviceList.Add(deviceInfo);
                        }
                    }
                }
                return finalDeviceList;
            }
            catch
            {
                return new ObservableCollection<DeviceInfo>();
            }
        }

        /// <summary>
        /// Returns false for an empty name or IP, or on any exception. Otherwise it looks through
        /// subkeys of a machine registry path whose names contain "LAN" in any case, and reports
        /// installed when one subkey has ModelName equal to the bare model name and IpAddress equal
        /// to the given IP.
        /// </summary>
        private bool CheckNetScannerInstall(string deviceName, string ip)
        {
            bool isInstall = false;

            if (string.IsNullOrEmpty(deviceName) || string.IsNullOrEmpty(ip))
            {
                return isInstall;
            }

            try
            {
                //get model name
                string modelname = GetModelName(deviceName);

                string regPath = "SOFTWARE\\Brother\\Brother MFL-Pro\\BrMfInfo";

                var subNameList = EnumUSBClassLibrary.HandleRegistry.EnumrateLocalMachineSubKeyNames(regPath);
                foreach (var subname in subNameList)
                {
                    //find lan keyname
                    if (subname.ToUpper().Contains("LAN"))
                    {
                        // subname ex."LAN424DEA"
                        string regLanPath = regPath + "\\" + subname;

                        //get model name value
                        string modelValue = EnumUSBClassLibrary.HandleRegistry.GetLocalMachineRegistryValue<string>(regLanPath, "ModelName");
                        string ipValue = EnumUSBClassLibrary.HandleRegistry.GetLocalMachineRegistryValue<string>(regLanPath, "IpAddress");

                        if (!string.IsNullOrEmpty(modelValue) && !string.IsNullOrEmpty(ipValue)
                            && (modelValue == modelname) && (ipValue == ip))
                        {
                            isInstall = true;
                            break;
                        }
                    }
                    else
                    {
                        continue;
                    }

                }
                return isInstall;
            }
            catch
            {

            }

            return isInstall;
        }

        /// <summary>
        /// Strips the maker prefix, trims, and keeps text up to the first space. For example,
        /// "&lt;maker&gt; ABC-1234 series" gives "ABC-1234". A name without the prefix gives an
        /// empty string, because the result is only filled in inside the prefix branch, and a null
        /// name also gives an empty string through the catch.
        /// </summary>
        private string GetModelName(string devicename)
        {

            string modelname = string.Empty;
            try
            {
                //remove maker prefix
                string brs = "Brother";
                if (devicename.StartsWith(brs))
                {
                    modelname = devicename.Remove(0, brs.Length);
                    modelname = modelname.Trim();
                }

                //remove series or others
                int index = modelname.IndexOf(" ");
                if (index > 0)
                {
                    modelname = modelname.Substring(0, index);
                }
            }
            catch
            {

            }
            return modelname;
        }
        /// <summary>
        /// search network devices and write them to the output file
        /// </summary>
        /// <param name="outputFile"></param>
        /// <returns></returns>
        private bool RefreshNetworkConfigFile(string outputFile)
        {

            IntPtr agentoidFile = Marshal.StringToCoTaskMemAuto(Path.Combine(Path.Combine(Path.GetTempPath(), "DriverInstallHelper"), "agentoid.dat"));
            // search net utility is failure if return value is not 0
            if (NativeMethods.SearchNetworkPrinter(Marshal.StringToCoTaskMemAuto(outputFile), agentoidFile) != 0)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Event-handler overload that runs the search and then UpdateDevices(false) on a new
        /// thread, so the caller's thread is not blocked. Passing false avoids a second search
        /// inside UpdateDevices. ProgressVisibility is not changed on this path.
        /// </summary>
        public void RefreshNetworkConfigFile(object sender, EventArgs e)
        {
            try
            {
                //Callback method, just do SearchNetworkPrinter, which would be 130ms +. So we use another thread to not block UI thread.
                Thread updateThread = new Thread(new ThreadStart(() =>
                {
                    //Search network device
                    string outputFile = Path.Combine(Path.Combine(Path.GetTempPath(), "DriverInstallHelper"), "deviceInfo.txt");

                    RefreshNetworkConfigFile(outputFile);

                    UpdateDevices(false);
                }));
                updateThread.Start();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets the system default printer from the selected device's printer name, then rebuilds
        /// both lists on the calling thread. Passing false reuses the existing search file, so only
        /// the IsDefault marking and install states are recomputed.
        /// </summary>
        private void SetDefaultPrinter(object parameter)
        {
            NativeMethods.SetDefaultPrinter(SelectedDevice.PrinterName);
            UpdateDevices(false);
        }

        /// <summary>
        /// For Network Device
        /// </summary>
        /// <param name="outputFile">device info file</param>
        /// <returns>device info file to device list</returns>
        private ObservableCollection<DeviceInfo> GetDeviceFromNetworkConfigFile(string outputFile)
        {
            ObservableCollection<DeviceInfo> temp = new ObservableCollection<DeviceInfo>();
            try
            {
             
                using (FileStream fs = new FileStream(outputFile, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string[] devStrArr = sr.ReadToEnd().Replace("\n", "").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string devStr in devStrArr)
                        {
                            string[] field = devStr.Replace("\"", "").Split(',');
                            if (field[5].ToLower().StartsWith("brother"))
                            {
                                DeviceInfo deviceInfo = new DeviceInfo(field[5], false);
                                deviceInfo.IP = field[1];
                                deviceInfo.DeviceInfoID = deviceInfo.IP;
                                deviceInfo.NodeName = field[4];
                                deviceInfo.IsInstalled = IsInstalled(deviceInfo);
                                deviceInfo.URL_Driver = string.Empty;

                                deviceInfo.DeviceSerialNumber = field[6];

                                temp.Add(deviceInfo);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
                // An IOException, for example while the file is locked, is handled by calling this
                // method again until a read no longer throws one.
                temp = GetDeviceFromNetworkConfigFile(outputFile);
            }
            catch
            { 
                
            }
            return temp;
        }

        /// <summary>
        /// Uses the two-call EnumPrinters pattern. The first call, with no buffer, reports the
        /// needed size. If it succeeds, there is nothing to read and null is returned. Error 122
        /// triggers allocating cbNeeded bytes and a second call. Any other error, or a failed
        /// second call, throws a Win32Exception with the error code from the first call.
        /// </summary>
        private NativeMethods.PRINTER_INFO_2[] GetInstalledPrinters(NativeMethods.PrinterEnumFlags Flags)
        {
            uint cbNeeded = 0;
            uint cReturned = 0;
            if (NativeMethods.EnumPrinters(Flags, null, 2, IntPtr.Zero, 0, ref cbNeeded, ref cReturned))
            {
                return null;
            }
            int lastWin32Error = Marshal.GetLastWin32Error();
            if (lastWin32Error == 122) //ERROR_INSUFFICIENT_BUFFER
            {
                IntPtr ptr = Marshal.AllocHGlobal((int)cbNeeded);
                if (NativeMethods.EnumPrinters(Flags, null, 2, ptr, cbNeeded, ref cbNeeded, ref cReturned))
                {
                    var printerInfo2List = new NativeMethods.PRINTER_INFO_2[cReturned];
                    Int64 offset = ptr.ToInt64();
                    Type type = typeof(NativeMethods.PRINTER_INFO_2);
                    int increment = Marshal.SizeOf(type);
                    // The returned buffer begins with cReturned consecutive PRINTER_INFO_2
                    // structures, so each one is read at a stride of the marshalled structure
                    // size.
                    for (int i = 0; i < cReturned; i++)
                    {
                        printerInfo2List[i] = (NativeMethods.PRINTER_INFO_2)Marshal.PtrToStructure(new IntPtr(offset), type);
                        offset += increment;
                    }
                    Marshal.FreeHGlobal(ptr);
                    return printerInfo2List;
                }
            }
            throw new System.ComponentModel.Win32Exception(lastWin32Error);
        }

        /// <summary>
        /// Appends one line per call in the form "[&lt;local time&gt;.&lt;milliseconds&gt;]message"
        /// to DriverInstall.log in the temp folder, creating the folder and the file when missing.
        /// Any failure is rethrown as a general Exception whose message starts with "Log Create
        /// Error:".
        /// </summary>
        public static void Log(string message)
        {
            try
            {
              
                string tempPath = Path.Combine(Path.GetTempPath(), "DriverInstallHelper");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                string filePath = tempPath + @"\DriverInstall.log";
                if (!File.Exists(filePath))
                {
                    FileStream file = File.Create(filePath);
                    file.Close();
                }
                using (StreamWriter sw = new StreamWriter(filePath, true, Encoding.Default))
                {
                    sw.WriteLine("[" + DateTime.Now + "." + DateTime.Now.Millisecond + "]" + message);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Log Create Error:" + e.Message);
            }
        }

        /// <summary>
        /// Starts the downloaded file as a process, records its id through
        /// MainWindow.SetCustomInstallerProcessID, logs the device name and OS id separated by a
        /// tab, then closes the main window through its dispatcher and sets isStartExe. Every
        /// exception is swallowed, so if Tag is not a MainWindow, isStartExe stays false. The
        /// return value is always the empty string.
        /// </summary>
        private string SendCommand(string command, string deviceName)
        {
            string returnStr = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(command))
                {
                    return returnStr;
                }

                System.Diagnostics.Process Proc = new System.Diagnostics.Process();
                Proc.StartInfo.FileName = command;
                Proc.Start();

              
                
                //save custominstall process
                MainWindow.SetCustomInstallerProcessID(Proc.Id);

                if (!string.IsNullOrEmpty(deviceName))
                {
                    Log(deviceName + "\t" + CurrentOSID);
                }


                var mainWindow = Tag as MainWindow;
                mainWindow.Dispatcher.Invoke(new Action(() => mainWindow.Close()));
                isStartExe = true;
            }
            catch
            {
            }


            return returnStr;
        }

        #endregion


        #region USBPort_USBDeviceAttached_Command

        /// <summary>
        /// Any USB attach or removal triggers a full rescan with a network search refresh.
        /// </summary>
        public void USBPort_USBDeviceAttached(object sender, USBClassLibrary.USBClass.USBDeviceEventArgs e)
        {
            StartDispatcherTimer();
        }

        public void USBPort_USBDeviceRemoved(object sender, USBClassLibrary.USBClass.USBDeviceEventArgs e)
        {
            StartDispatcherTimer();
        }
       

        /// <summary>
        /// Builds the USB list from the SetupDi enumeration and returns an empty list when it finds
        /// nothing. A device without a printer port is treated as a scanner, with its install state
        /// and model name read by instance id and serial number. Otherwise it is a printer, with
        /// its install state, printer name and default port read by hardware id and port. Devices
        /// without a catalog URL and positive size are left out.
        /// </summary>
        private ObservableCollection<DeviceInfo> GetUsbDevices()
        {
            var deviceList = new ObservableCollection<DeviceInfo>();

            List<EnumUSBClassLibrary.SetupDiRootClass.FoundUsbDeviceInfo> listFound = SetupDiRootClass.EnumrateUsbDeviceInfo();
            if ((listFound == null) || (listFound.Count <= 0))
            {
                return deviceList;
            }

            foreach (EnumUSBClassLibrary.SetupDiRootClass.FoundUsbDeviceInfo info in listFound)
            {
                DeviceInfo device = new DeviceInfo();

                //set device id
                device.DeviceInfoID = info.deviceInstanceId;
                device.USBSerialNumber = info.serialNumber;


                //devie is printer or scanner ?
                if (string.IsNullOrEmpty(info.printerPort))
                {
                    //scanner

                    device.IsPrinter = false;

                    device.IsInstalled = BrUsbCommon.CheckScannerInstall(info.deviceInstanceId, info.serialNumber);
                    device.DeviceName = BrUsbCommon.GetUSBScannerModelName(info.deviceInstanceId, info.serialNumber);
                }
                else
                {
                    //printer
                    device.IsPrinter = true;
                    device.DefaultPortName = string.Empty;

                    string printerName = string.Empty;
                    string defaultPortName = string.Empty;
                    device.IsInstalled = BrUsbCommon.CheckPrinterInstall(info.hardwareId, info.printerPort, ref printerName, ref defaultPortName);

                    device.PrinterName = printerName;
                    // A null or empty default port is stored as string.Empty, which is the value
                    // IsChangeToUsbEnable tests against.
                    if (string.IsNullOrEmpty(defaultPortName))
                    {
                        device.DefaultPortName = string.Empty;
                    }
                    else
                    {
                        device.DefaultPortName = defaultPortName;
                    }


                    device.DeviceName = BrUsbCommon.GetUSBPrinterModelName(info.hardwareId);

                }

                //set printername == devicename if printername is nullorempty
                if (string.IsNullOrEmpty(device.PrinterName))
                {
                    device.PrinterName = device.DeviceName;
                }

                device.IsUsb = true;

                //set pid and vid for set default path command
                string pid = string.Empty;
                string vid = string.Empty;
                BrUsbCommon.GetPIDVID(info.deviceInstanceId, ref pid, ref vid);
                device.PID = pid;
                device.VID = vid;

                //Get download url
                string URL_Driver = string.Empty;
                long URL_Driver_Size = 0;
                GetDownloadUrl_Service(device.DeviceName, device.IsPrinter, ref URL_Driver, ref URL_Driver_Size);

                if (!string.IsNullOrEmpty(URL_Driver) && URL_Driver_Size > 0)
                {
                    device.URL_Driver = URL_Driver;
                    device.URL_Driver_Size = URL_Driver_Size;
                    deviceList.Add(device);
                }


            }

            return deviceList;
        }

        #endregion

        public static string getfile()
        {
            return "a";
        }
    }
}
