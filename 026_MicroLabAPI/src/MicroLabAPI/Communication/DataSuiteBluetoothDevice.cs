using System;

namespace MicroLabAPI.Communication
{
    /// <summary>
    /// The Bluetooth identity of a BLE logger: its address (hex string) and the name shown for it.
    /// </summary>
    [Serializable]
    public class DataSuiteBluetoothDevice
    {
        public string Addres_string { get; set; }

        public string Name
        {
            get { return "BLE " + (Addres_string ?? string.Empty); }
        }
    }
}
