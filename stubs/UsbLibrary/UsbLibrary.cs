// Stand-in for the third-party USB HID library that 026 names (UsbLibrary): the members 026 calls,
// plus the enumeration its communication manager needs. The HID work is handed on to HidSharp
// (Linux hidraw, Windows HID, macOS IOKit).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using HidSharp;

namespace UsbLibrary
{
    /// <summary>
    /// Device interface classes as the Windows set-up API names them.
    /// </summary>
    public static class Win32Usb
    {
        public static readonly Guid HIDGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");
        public static readonly Guid USB2UARTGuid = new Guid("86e0d1e0-8089-11d0-9ce4-08003e301f73");
    }

    /// <summary>
    /// A vendor/product pair and the interface class a logger of that kind shows.
    /// </summary>
    public class DeviceDescription
    {
        public uint VID { get; private set; }
        public uint PID { get; private set; }
        public Guid Guid { get; private set; }

        public DeviceDescription(uint vid, uint pid, Guid guid)
        {
            VID = vid;
            PID = pid;
            Guid = guid;
        }

        public DeviceDescription(int vid, int pid, Guid guid)
            : this((uint)vid, (uint)pid, guid)
        {
        }

        public bool Matches(uint vid, uint pid)
        {
            return VID == vid && PID == pid;
        }
    }

    public class USBDataReceivedEventArgs : EventArgs
    {
        public readonly byte[] data;

        public USBDataReceivedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public class DataSendEventArgs : EventArgs
    {
        public readonly byte[] data;

        public DataSendEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public delegate void DataRecievedEventHandler(object sender, USBDataReceivedEventArgs args);
    public delegate void DataSendEventHandler(object sender, DataSendEventArgs args);

    /// <summary>
    /// One opened HID device: input reports arrive on a reader thread as AppDataRecieved (report
    /// ID at index 0), SendData writes one output report.
    /// </summary>
    public class SpecifiedDevice : IDisposable
    {
        public event DataRecievedEventHandler AppDataRecieved;
        public event DataSendEventHandler AppDataSent;

        private readonly HidDevice device;
        private HidStream stream;
        private Thread reader;
        private volatile bool closing;

        /// <summary>
        /// Raised once when the device stops answering (unplugged).
        /// </summary>
        public event EventHandler Removed;

        public string DevicePath { get { return device.DevicePath; } }
        public uint VID { get { return (uint)device.VendorID; } }
        public uint PID { get { return (uint)device.ProductID; } }
        public int OutputReportLength { get { return device.GetMaxOutputReportLength(); } }

        private SpecifiedDevice(HidDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Every connected HID device (vendor, product, path).
        /// </summary>
        public static IEnumerable<SpecifiedDevice> FindDevices()
        {
            return DeviceList.Local.GetHidDevices().Select(d => new SpecifiedDevice(d));
        }

        public bool Open()
        {
            if (stream != null)
                return true;
            HidStream s;
            if (!device.TryOpen(out s))
                return false;
            stream = s;
            stream.ReadTimeout = Timeout.Infinite;
            closing = false;
            reader = new Thread(ReadLoop) { IsBackground = true, Name = "HID " + device.DevicePath };
            reader.Start();
            return true;
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[Math.Max(device.GetMaxInputReportLength(), 1)];
            while (!closing)
            {
                int count;
                try
                {
                    count = stream.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    break;
                }
                if (count <= 0)
                    continue;
                byte[] data = new byte[count];
                Array.Copy(buffer, data, count);
                AppDataRecieved?.Invoke(this, new USBDataReceivedEventArgs(data));
            }
            if (!closing)
                Removed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes one output report; a shorter array is padded with zeros to the report length.
        /// </summary>
        public void SendData(byte[] data)
        {
            if (stream == null && !Open())
                throw new InvalidOperationException("Unable to open HID device " + device.DevicePath);
            int length = Math.Max(OutputReportLength, data.Length);
            byte[] report = new byte[length];
            Array.Copy(data, report, data.Length);
            stream.Write(report, 0, report.Length);
            AppDataSent?.Invoke(this, new DataSendEventArgs(data));
        }

        public void Dispose()
        {
            closing = true;
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }
    }
}
