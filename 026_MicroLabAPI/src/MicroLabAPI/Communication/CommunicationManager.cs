using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using AuxiliaryLibrary;
using DataNetBase.Devices;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;
using UsbLibrary;

namespace MicroLabAPI.Communication
{
    /// <summary>
    /// Finds the loggers on every link: HID devices, USB-serial ports, Bluetooth LE (BLEManager)
    /// and Wi-Fi (WiFiServer), reports arrivals and removals to the coordinator and hands the
    /// devices the link object they talk through (SetDeviceDelegate).
    /// </summary>
    public class CommunicationManager
    {
        /// <summary>
        /// Vendor of the USB chips in every logger of this module.
        /// </summary>
        public const uint LoggerVID = 0x10C4;

        /// <summary>
        /// USB-serial bridge of the serial loggers.
        /// </summary>
        public const uint USB2UARTPID = 0xEA60;

        /// <summary>
        /// Interval of the scan for plugged and unplugged USB devices.
        /// </summary>
        private const int ScanInterval = 2000;

        public static BLEManager BLEManager;
        public static WiFiServer WifiDevicesServer;

        public readonly HIDCommunication HID;
        public readonly COMCommunication COM;

        private readonly Form Parent;
        private Action<string, uint, uint> AddDevice;
        private Action<string> RemoveDeviceHandler;
        private System.Threading.Timer ScanTimer;

        public CommunicationManager(Form parent)
        {
            Parent = parent;
            HID = new HIDCommunication(this);
            COM = new COMCommunication(this);
        }

        public void RegisterAddDevice(Action<string, uint, uint> addDevice)
        {
            AddDevice = addDevice;
        }

        public void RegisterRemoveDevice(Action<string> removeDevice)
        {
            RemoveDeviceHandler = removeDevice;
        }

        /// <summary>
        /// Starts the Bluetooth manager and the Wi-Fi server object, and the periodic USB scan.
        /// </summary>
        public void Start()
        {
            if (BLEManager == null)
                BLEManager = new BLEManager();
            if (WifiDevicesServer == null)
                WifiDevicesServer = new WiFiServer(OnDeviceArrived);
            ScanTimer = new System.Threading.Timer(state => Scan(), null, 0, ScanInterval);
        }

        public void Stop()
        {
            if (ScanTimer != null)
                ScanTimer.Dispose();
            ScanTimer = null;
        }

        /// <summary>
        /// Scans the USB links now and tells when done, per product.
        /// </summary>
        public void ScanForDevices(DoneScanDevicesDelegate FinishedScanningForDevices)
        {
            HID.Scan();
            if (FinishedScanningForDevices != null)
                FinishedScanningForDevices(SettingsFile.MicroLabAPISettings.MicroLabSoftwareInfo);
            COM.Scan();
        }

        public void RemoveDevice(string UID)
        {
            HID.Forget(UID);
            COM.Forget(UID);
            OnDeviceRemoved(UID);
        }

        private void Scan()
        {
            try
            {
                HID.Scan();
            }
            catch (Exception e)
            {
                MicroXDevice.WriteToLog("ERROR HID scan - " + e.Message);
            }
        }

        internal void OnDeviceArrived(string UID, uint VID, uint PID)
        {
            AddDevice?.Invoke(UID, VID, PID);
        }

        internal void OnDeviceRemoved(string UID)
        {
            RemoveDeviceHandler?.Invoke(UID);
        }
    }

    /// <summary>
    /// The HID link: device paths are the UIDs.
    /// </summary>
    public class HIDCommunication
    {
        public readonly HIDManager HIDManager;

        public HIDCommunication(CommunicationManager manager)
        {
            HIDManager = new HIDManager(manager);
        }

        public void Scan()
        {
            HIDManager.Scan();
        }

        public void Forget(string UID)
        {
            HIDManager.Forget(UID);
        }
    }

    public class HIDManager
    {
        private readonly CommunicationManager Manager;
        private readonly Dictionary<string, SpecifiedDevice> Known = new Dictionary<string, SpecifiedDevice>();
        private readonly object ScanLock = new object();

        public HIDManager(CommunicationManager manager)
        {
            Manager = manager;
        }

        /// <summary>
        /// Reports the logger HID devices plugged in and pulled out since the last scan.
        /// </summary>
        public void Scan()
        {
            List<SpecifiedDevice> arrived = new List<SpecifiedDevice>();
            List<string> removed;
            lock (ScanLock)
            {
                List<SpecifiedDevice> present = SpecifiedDevice.FindDevices().Where(d => d.VID == CommunicationManager.LoggerVID).ToList();
                foreach (SpecifiedDevice device in present)
                {
                    if (!Known.ContainsKey(device.DevicePath))
                    {
                        Known[device.DevicePath] = device;
                        arrived.Add(device);
                    }
                }
                removed = Known.Keys.Where(path => !present.Any(d => d.DevicePath == path)).ToList();
                foreach (string path in removed)
                {
                    Known[path].Dispose();
                    Known.Remove(path);
                }
            }
            foreach (SpecifiedDevice device in arrived)
                Manager.OnDeviceArrived(device.DevicePath, device.VID, device.PID);
            foreach (string path in removed)
                Manager.OnDeviceRemoved(path);
        }

        public void Forget(string UID)
        {
            lock (ScanLock)
            {
                SpecifiedDevice device;
                if (Known.TryGetValue(UID, out device))
                {
                    device.Dispose();
                    Known.Remove(UID);
                }
            }
        }

        /// <summary>
        /// The opened device of this UID (SetDeviceDelegate of the HID loggers); null when no HID
        /// device has this UID (a logger reached another way, e.g. over Wi-Fi).
        /// </summary>
        public object AttachDeviceReference(string UID)
        {
            SpecifiedDevice device;
            lock (ScanLock)
            {
                if (!Known.TryGetValue(UID, out device))
                {
                    device = SpecifiedDevice.FindDevices().FirstOrDefault(d => d.DevicePath == UID);
                    if (device == null)
                        return null;
                    Known[UID] = device;
                }
            }
            if (!device.Open())
            {
                MicroXDevice.WriteToLog("Unable to open HID device " + UID);
                return null;
            }
            return device;
        }
    }

    /// <summary>
    /// The USB-serial link: port names are the UIDs. The same bridge is used by the receivers of
    /// the DataNet module, so the ports are looked at after that module's scan.
    /// </summary>
    public class COMCommunication
    {
        public DoneScanDevicesDelegate FinishedScanningForDevices;

        private readonly CommunicationManager Manager;
        private readonly HashSet<string> Known = new HashSet<string>();
        private readonly object ScanLock = new object();

        public COMCommunication(CommunicationManager manager)
        {
            Manager = manager;
        }

        /// <summary>
        /// Handler of the base settings' event raised when the DataNet module finished with the
        /// USB-serial ports.
        /// </summary>
        public void FinishedScanningForDataNet()
        {
            Scan();
            if (FinishedScanningForDevices != null)
                FinishedScanningForDevices(SettingsFile.MicroLabAPISettings.MicroLiteSoftwareInfo);
        }

        public void TryConnect()
        {
            Scan();
        }

        public void Connect(string port)
        {
            uint vid, pid;
            if (GetUsbIds(port, out vid, out pid) && IsLoggerBridge(vid, pid))
                Arrived(port, vid, pid);
        }

        public void Remove(string port)
        {
            lock (ScanLock)
            {
                if (!Known.Remove(port))
                    return;
            }
            Manager.OnDeviceRemoved(port);
        }

        public void Forget(string UID)
        {
            lock (ScanLock)
                Known.Remove(UID);
        }

        public void Scan()
        {
            foreach (string port in SerialPort.GetPortNames())
                Connect(port);
        }

        /// <summary>
        /// The port of this UID (SetDeviceDelegate of the serial loggers), opened.
        /// </summary>
        public object AttachDeviceReference(string UID)
        {
            return new Win32FileComPort(UID);
        }

        private void Arrived(string port, uint vid, uint pid)
        {
            lock (ScanLock)
            {
                if (!Known.Add(port))
                    return;
            }
            Manager.OnDeviceArrived(port, vid, pid);
        }

        private static bool IsLoggerBridge(uint vid, uint pid)
        {
            return vid == CommunicationManager.LoggerVID && pid == CommunicationManager.USB2UARTPID;
        }

        /// <summary>
        /// USB vendor and product of the device behind a serial port, from the system's device
        /// tree (the first parent of /sys/class/tty/NAME/device with an idVendor file); false when
        /// it is no USB port.
        /// </summary>
        private static bool GetUsbIds(string port, out uint vid, out uint pid)
        {
            vid = pid = 0;
            try
            {
                string device = "/sys/class/tty/" + Path.GetFileName(port) + "/device";
                if (!Directory.Exists(device))
                    return false;
                // The entries are links; their parents are those of the link targets.
                ProcessStartInfo readLink = new ProcessStartInfo("readlink", "-f " + device)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                string path;
                using (Process process = Process.Start(readLink))
                {
                    path = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();
                }
                for (int level = 0; level < 4 && !string.IsNullOrEmpty(path); level++, path = Path.GetDirectoryName(path))
                {
                    string vidFile = Path.Combine(path, "idVendor");
                    string pidFile = Path.Combine(path, "idProduct");
                    if (File.Exists(vidFile) && File.Exists(pidFile))
                    {
                        vid = Convert.ToUInt32(File.ReadAllText(vidFile).Trim(), 16);
                        pid = Convert.ToUInt32(File.ReadAllText(pidFile).Trim(), 16);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
