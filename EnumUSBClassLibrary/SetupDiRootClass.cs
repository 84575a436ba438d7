/*
 * Lists present USB devices and LPT-enumerated devices through SetupAPI and builds one summary
 * record per device. EnumrateUsbDeviceInfo gets device node handles from
 * EnumrateUsbDeviceInstanceHandle. For each handle it reads the instance id and serial number. It
 * then walks either a composite device's children or a printer's child node to fill in the port,
 * hardware id and BrDit flag. EnumrateLptDeviceInfo opens its own device set and reads the same
 * properties straight from each node. Both return null, not an empty list, when nothing is found
 * or the set cannot be opened.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EnumUSBClassLibrary
{
	public class SetupDiRootClass
	{
		/// <summary>
		/// One record per top-level USB device; each string field stays null when its lookup
		/// returns null or empty.
		/// </summary>
		public struct FoundUsbDeviceInfo
		{
			public string deviceInstanceId;
			public string serialNumber;
			public string printerPort;
			public string hardwareId;
			public bool isBrDit;
			public bool isCompositeDevice;

			public override string ToString()
			{
				// Puts each of the six fields on its own line.
				return string.Format("deviceInstanceId:{0}\nserialNumber:{1}\nprinterPort:{2}\nhardwareId:{3}\nisBrDit:{4}\nisCompositeDevice:{5}",
					deviceInstanceId,
					serialNumber,
					printerPort,
					hardwareId,
					isBrDit,
					isCompositeDevice);
			}
		}

		/// <summary>
		/// EnumrateLptDeviceInfo sets only printerPort, hardwareId and isBrDit; the other strings
		/// stay null.
		/// </summary>
		public struct FoundLptDeviceInfo
		{
			public string deviceInstanceId;
			public string serialNumber;
			public string printerPort;
			public string hardwareId;
			public bool isBrDit;
		}

		/// <summary>
		/// Adds one entry for every handle found, even when no property could be read, so a
		/// non-null result is never empty.
		/// </summary>
		public static List<FoundUsbDeviceInfo> EnumrateUsbDeviceInfo()
		{
			List<FoundUsbDeviceInfo> result = null;

			List<uint> deviceHandles = EnumrateUsbDeviceInstanceHandle();

			if (deviceHandles != null)
			{
				foreach (uint devInst in deviceHandles)
				{
					FoundUsbDeviceInfo info = new FoundUsbDeviceInfo();
					info.deviceInstanceId = null;
					info.printerPort = null;
					info.serialNumber = null;
					info.isBrDit = false;
					info.isCompositeDevice = false;

					string deviceInstanceId = SetupDiCommon.GetDeviceInstanceId(devInst);


					// The serial lookup is keyed by the instance id, so it is skipped when no id
					// was read.
					if (!string.IsNullOrEmpty(deviceInstanceId))
					{
						info.deviceInstanceId = deviceInstanceId;

						string serialNumber = SetupDiCommon.GetSerialNumber(deviceInstanceId);

						if (!string.IsNullOrEmpty(serialNumber))
						{
							info.serialNumber = serialNumber;
						}
					}

					// The composite test comes first, so a composite device never takes the
					// single-printer branch below.
					if (SetupDiCommon.IsCompositeDevice(devInst))
					{
						info.isCompositeDevice = true;

						List<uint> childDevices = SetupDiCommon.EnumrateChildDeviceInstanceHandle(devInst);

						if (childDevices != null)
						{
							// Later children overwrite earlier ones. The last printer child with
							// values sets printerPort and hardwareId, and an image child's id
							// always replaces the parent's id.
							foreach (uint child in childDevices)
							{
								// Starts at the child itself, so a non-printer child that is not
								// a BrDit device reaches the image and port checks with its own
								// handle.
								uint device = child;

								if (SetupDiPrinterClass.IsPrinterDevice(child))
								{
									// Port, BrDit and hardware id are read from the printer node's
									// own child, not from the printer node.
									device = SetupDiCommon.GetChildDeviceInstanceHandle(child);
									
									string printerPort = SetupDiPrinterClass.GetPrinterPort(device);

									if (!string.IsNullOrEmpty(printerPort))
									{
										info.printerPort = printerPort;
									}

									if (SetupDiCommon.IsBrditDevice(device))
									{
										info.isBrDit = true;
										// For a BrDit device the hardware id is read one level
										// further down than the port.
										device = SetupDiCommon.GetChildDeviceInstanceHandle(device);
									}

									string hardwareId = SetupDiCommon.GetDeviceRegistryPropertyValue(device, (uint)SetupDiCommon.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID, (uint)SetupDiCommon.RegistryTypes.REG_SZ);

									if (!string.IsNullOrEmpty(hardwareId))
									{
										info.hardwareId = hardwareId;
									}
								}
								else
								{
									if (SetupDiCommon.IsBrditDevice(child))
									{
										info.isBrDit = true;
										device = SetupDiCommon.GetChildDeviceInstanceHandle(child);
									}
									

									// device is the child, or the child's child when the child is
									// BrDit, so the image and port checks look at that node.
									if (SetupDiImageClass.IsImageDevice(device))
									{
										string subDeviceInstanceId = SetupDiCommon.GetDeviceInstanceId(device);

										if (!string.IsNullOrEmpty(subDeviceInstanceId))
										{
											info.deviceInstanceId = subDeviceInstanceId;
										}
									}
									else if (SetupDiPortClass.IsPortDevice(device))
									{
										string subDeviceInstanceId = SetupDiCommon.GetDeviceInstanceId(device);

										// A port child fills the id only when it is still empty:
										// when the parent id lookup failed and no image child came
										// first. For example, a parent id "A" plus a port child
										// "B" keeps "A".
										if (!string.IsNullOrEmpty(subDeviceInstanceId) && string.IsNullOrEmpty(info.deviceInstanceId))
										{
											info.deviceInstanceId = subDeviceInstanceId;
										}
									}
								}

								
							}
						}

						
					}
					else if (SetupDiPrinterClass.IsPrinterDevice(devInst))
					{
						// Unlike the composite branch, here the port and the hardware id are both
						// read from the same child node, even when it is BrDit.
						uint device = SetupDiCommon.GetChildDeviceInstanceHandle(devInst);
						if (SetupDiCommon.IsBrditDevice(device))
						{
							info.isBrDit = true;
						}
						string printerPort = SetupDiPrinterClass.GetPrinterPort(device);

						if (!string.IsNullOrEmpty(printerPort))
						{
							info.printerPort = printerPort;
						}


						string hardwareId = SetupDiCommon.GetDeviceRegistryPropertyValue(device, (uint)SetupDiCommon.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID, (uint)SetupDiCommon.RegistryTypes.REG_SZ);

						if (!string.IsNullOrEmpty(hardwareId))
						{
							info.hardwareId = hardwareId;
						}

					}

					// The list is created lazily on the first add, which is why an empty
					// enumeration yields null.
					if (result == null)
					{
						result = new List<FoundUsbDeviceInfo>();
					}

					result.Add(info);
				}
				
			}

			return result;
		}

		/// <summary>
		/// Returns the handles of present devices exposing the USB device interface class, or null
		/// when the set is invalid or holds no devices.
		/// </summary>
		public static List<uint> EnumrateUsbDeviceInstanceHandle()
		{
			List<uint> foundDeviceHandles = null;

			Guid classGuid = new Guid(SetupDiCommon.DeviceInterfaceClass.USBDEVICE);

			IntPtr hwndParent = IntPtr.Zero;

			IntPtr hDevInfoSet = SetupDiCommon.SetupDiGetClassDevs(
				ref classGuid,
				null,
				hwndParent,
				(uint)(SetupDiCommon.DiGetClassFlags.DIGCF_DEVICEINTERFACE | SetupDiCommon.DiGetClassFlags.DIGCF_PRESENT));

			if (hDevInfoSet != (IntPtr)SetupDiCommon.OpenConstants.INVALID_HANDLE_VALUE)
			{
				SetupDiCommon.SP_DEVINFO_DATA DevInfoData = new SetupDiCommon.SP_DEVINFO_DATA();
				// SetupAPI requires cbSize to equal the struct size before SetupDiEnumDeviceInfo
				// will fill it.
				DevInfoData.cbSize = (uint)Marshal.SizeOf(DevInfoData);
				// Index i rises until SetupDiEnumDeviceInfo returns false past the last item; the
				// one struct is reused and only its DevInst value is copied out.
				for (uint i = 0; SetupDiCommon.SetupDiEnumDeviceInfo(hDevInfoSet, i, ref DevInfoData); ++i)
				{
					if (foundDeviceHandles == null)
					{
						foundDeviceHandles = new List<uint>();
					}

					foundDeviceHandles.Add(DevInfoData.DevInst);
				}
				// Frees the set opened above; only the uint DevInst values outlive it.
				SetupDiCommon.SetupDiDestroyDeviceInfoList(hDevInfoSet);
			}

			return foundDeviceHandles;
		}

		public static List<FoundLptDeviceInfo> EnumrateLptDeviceInfo()
		{
			List<FoundLptDeviceInfo> result = null;

			// With DIGCF_ALLCLASSES the class GUID is ignored, so an empty one is passed and the
			// LPTENUM enumerator does the filtering.
			Guid classGuid = new Guid();

			IntPtr hwndParent = IntPtr.Zero;
			IntPtr hDevInfoSet = SetupDiCommon.SetupDiGetClassDevs(
				ref classGuid,
				SetupDiCommon.SetupDiEnumrator.LPTENUM,
				hwndParent,
				(uint)(SetupDiCommon.DiGetClassFlags.DIGCF_ALLCLASSES | SetupDiCommon.DiGetClassFlags.DIGCF_PRESENT));

			if (hDevInfoSet != (IntPtr)SetupDiCommon.OpenConstants.INVALID_HANDLE_VALUE)
			{
				SetupDiCommon.SP_DEVINFO_DATA DevInfoData = new SetupDiCommon.SP_DEVINFO_DATA();
				DevInfoData.cbSize = (uint)Marshal.SizeOf(DevInfoData);
				for (uint i = 0; SetupDiCommon.SetupDiEnumDeviceInfo(hDevInfoSet, i, ref DevInfoData); ++i)
				{
					FoundLptDeviceInfo info = new FoundLptDeviceInfo();
					info.deviceInstanceId = null;
					info.printerPort = null;
					info.serialNumber = null;
					info.isBrDit = false;

					if (SetupDiCommon.IsBrditDevice(DevInfoData.DevInst))
					{
						info.isBrDit = true;
					}

					// The port is read from the enumerated node itself, with no child step as in
					// the USB path.
					string printerPort = SetupDiPrinterClass.GetPrinterPort(DevInfoData.DevInst);

					if (!string.IsNullOrEmpty(printerPort))
					{
						info.printerPort = printerPort;
					}


					string hardwareId = SetupDiCommon.GetDeviceRegistryPropertyValue(DevInfoData.DevInst, (uint)SetupDiCommon.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID, (uint)SetupDiCommon.RegistryTypes.REG_SZ);

					if (!string.IsNullOrEmpty(hardwareId))
					{
						info.hardwareId = hardwareId;
					}

					if (result == null)
					{
						result = new List<FoundLptDeviceInfo>();
					}

					result.Add(info);

				}
				SetupDiCommon.SetupDiDestroyDeviceInfoList(hDevInfoSet);
			}

			return result;
		}
	}
}
