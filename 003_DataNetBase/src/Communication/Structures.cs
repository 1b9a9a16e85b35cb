/*
 * Holds Windows message numbers, device-change event codes and plain structs whose field order
 * mirrors the device broadcast headers those messages carry. It is hidden from the editor and the
 * designer and has no behaviour of its own.
 */
using System.ComponentModel;

namespace DataNetBase.Communication
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class Structures
    {
        // device change event - 537
        // modern device arrival/removal notifications via DBT_DEVICEARRIVAL etc.
        public const int WM_DEVICECHANGE = 537;
        public const int WM_PARENTNOTIFY = 528;
        public const int WM_LBUTTONCLICK = 513;
        /// <summary>
        /// Event codes delivered with a WM_DEVICECHANGE message, matching the DBT_ values named
        /// above.
        /// </summary>
        public enum DeviceEvent
        {
            Arrival = 0x8000,
            QueryRemove = 0x8001, RemovePending = 0x8003, RemoveComplete = 0x8004,
            Specific = 0x8005,
            Custom = 0x8006,
            NodesChange = 0x0007,
            QueryRemoveFailed = 0x8002
        }
        public enum DeviceType
        {
            OEM = 0,
            DeviceDevice = 1,
            Volume = 2,
            Port = 3,
            Net = 4
        }
        public enum VolumeFlags
        {
            Media = 0x0001,
            Net = 0x0002
        }
        /// <summary>
        /// Common header of every device broadcast. Size and Type are read first to tell which
        /// longer struct applies.
        /// </summary>
        public struct BroadcastHeader
        {
            public int Size;
            public DeviceType Type;
        }
        public struct DEV_BROADCAST_PORT_Fixed
        {
            public uint dbcp_size;
            public uint dbcp_devicetype;
            public uint dbcp_reserved;
        }
        /// <summary>
        /// Volume broadcast: the header fields come first, then Mask and Flags, whose bits are
        /// described by VolumeFlags.
        /// </summary>
        public struct Volume
        {
            public int Size;
            public DeviceType Type;
            public int Reserved;
            public int Mask;
            public int Flags;
        }
    }
}
