/*
 * Describes one device or printer entry for data binding: identity strings, flags for what kind of
 * entry it is and whether it is installed or default, and the location and size of its driver
 * download. Most properties are plain stored values whose setters raise no change notification, so
 * a bound view picks up a new value only when it reads the property again. The exceptions are
 * IsInstalled and IsDefault, whose setters raise PropertyChanged for Icon, making a bound view
 * re-read the computed Icon getter.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace DriverInstallHelper.Model
{
    public class DeviceInfo : INotifyPropertyChanged
    {
        public DeviceInfo()
        {

        }
        /// <summary>
        /// PrinterName starts as a copy of the name. isInstalled is set through the field, so no
        /// change event fires during construction.
        /// </summary>
        public DeviceInfo(string name, bool isInstalled = false) 
        {
            DeviceName = name;
            this.isInstalled = isInstalled;
            PrinterName = name;
        }

        public string DeviceName
        {
            get; set;
        }

        /// <summary>
        /// Read by Icon and SelectedIcon. Its setter raises nothing, so changing it after binding
        /// does not refresh a shown icon until another setter raises Icon.
        /// </summary>
        private bool isPrinter = false;   // default false
        public bool IsPrinter
        {
            get
            {
                return isPrinter;
            }
            set
            {
                isPrinter = value;
            }
        }

        private bool isInstalled =false;
        public bool IsInstalled
        {
            get
            {
                return isInstalled;
            }
            set
            {
                isInstalled = value;
                // Notifies Icon rather than IsInstalled, because the icon image is derived from
                // this flag; a binding to IsInstalled itself is not told of the change.
                OnPropertyChange("Icon");
            }
        }

        private string icon = "../Resources/Drive_UI_16.png";
        /// <summary>
        /// Recomputed on every read, so a value given to the setter lasts only until the next get.
        /// An installed printer gives the 16Over image, whether or not it is default, and a printer
        /// that is not installed gives 16. Any other entry gives 14Over when installed and 14
        /// otherwise.
        /// </summary>
        public string Icon
        {
            get
            {
                if (IsPrinter)
                {
                    if (isInstalled)
                    {
                        if (isDefault)
                        {
                            this.icon = "../Resources/Drive_UI_16Over.png";
                        }
                        else
                        {
                            this.icon = "../Resources/Drive_UI_16Over.png";
                        }
                    }
                    else
                    {
                        this.icon = "../Resources/Drive_UI_16.png";
                    }
                }
                else  // USB installer
                {
                    if (isInstalled)
                    {
                        this.icon = "../Resources/Drive_UI_14Over.png";
                    }
                    else
                    {
                        this.icon = "../Resources/Drive_UI_14.png";
                    }
                }
                return icon;
            }
            set
            {
                this.icon = value;
            }
        }

        private string selectedIcon = "../Resources/Drive_UI_16Over.png";
        /// <summary>
        /// Also recomputed on every read, from IsPrinter alone: printers get the 16Over image and
        /// other entries get 14Over. A value given to the setter is replaced on the next get.
        /// </summary>
        public string SelectedIcon
        {
            get
            {
                if (IsPrinter)
                {
                    this.selectedIcon = "../Resources/Drive_UI_16Over.png";
                }
                else  // USB installer
                {
                    this.selectedIcon = "../Resources/Drive_UI_14Over.png";
                }
                return selectedIcon;
            }
            set
            {
                this.selectedIcon = value;
            }
        }

        public string InstallIcon_All
        {
            get
            {
                // The dot resolves against the process's current directory, not necessarily the
                // program's folder, so the result changes if the working directory changes.
                return System.IO.Path.GetFullPath("." + "\\Resources\\Install.ico");
            }
        }

        private bool isDefault = false;
        public bool IsDefault
        {
            get
            {
                return isDefault;
            }
            set
            {
                isDefault = value;
                // Like IsInstalled, this raises only Icon, since the icon getter reads this flag.
                OnPropertyChange("Icon");
            }
        }

        private string ip = String.Empty;
        public string IP
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
            }
        }

        private string nodename = String.Empty;
        public string NodeName
        {
            get
            {
                return nodename;
            }
            set
            {
                nodename = value;
            }
        }

        private string printerName = String.Empty;
        public string PrinterName
        {
            get
            {
                return printerName;
            }
            set
            {
                printerName = value;
            }
        }

        private string portName = String.Empty;
        public string PortName
        {
            get
            {
                return portName;
            }
            set
            {
                portName = value;
            }
        }

        private string defaultPortName = String.Empty;
        public string DefaultPortName
        {
            get
            {
                return defaultPortName;
            }
            set
            {
                defaultPortName = value;
            }
        }

        private string pid = string.Empty;
        public string PID
        {
            get {
                return pid;
            }
            set{
                pid = value;
            }
        }

        private string vid = string.Empty;
        public string VID
        {
            get
            {
                return vid;
            }
            set
            {
                vid = value;
            }
        }

        private string deviceInfoID = string.Empty;
        public string DeviceInfoID
        {
            get
            {
                return deviceInfoID;
            }
            set
            {
                deviceInfoID = value;
            }
        }

        private string serialNumber = string.Empty;
        /// <summary>
        /// Prefixes stored non-empty text with S/N. followed by a space, so ABC reads back as S/N.
        /// ABC, and an empty value comes back empty. A null value is not equal to string.Empty, so
        /// it reads back as the prefix alone.
        /// </summary>
        public string DeviceSerialNumber
        {
            get
            {
                if (serialNumber == string.Empty)
                {
                    return serialNumber;
                }
                else
                {
                    return "S/N. " + serialNumber;
                }
            }
            set
            {
                serialNumber = value;
            }
        }

        private string usbSerialNumber = string.Empty;
        /// <summary>
        /// Same formatting as DeviceSerialNumber, applied to the USB serial number.
        /// </summary>
        public string USBSerialNumber
        {
            get
            {
                if (usbSerialNumber == string.Empty)
                {
                    return usbSerialNumber;
                }
                else
                {
                    return "S/N. " + usbSerialNumber;
                }
            }
            set
            {
                usbSerialNumber = value;
            }
        }

        private bool isUsb = false;
        public bool IsUsb
        {
            get
            {
                return isUsb;
            }
            set
            {
                isUsb = value;
            }
        }

        /// <summary>
        /// The driver download location and its size, stored as given without any checks.
        /// </summary>
        public string URL_Driver { get; set; }

        public long URL_Driver_Size { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only when there is a subscriber. It is called
        /// by the IsInstalled and IsDefault setters and is public for other callers.
        /// </summary>
        public void OnPropertyChange(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
