using System;

namespace MicroLabAPI.Communication
{
    /// <summary>
    /// Wi-Fi parameters of a Wi-Fi logger: the server it connects to and the network it joins.
    /// </summary>
    [Serializable]
    public class WirelessComParams
    {
        public string WifiIPAdrress = "";
        public string WifiNetworkName = "";
        public string WifiPassword = "";

        public int WifiPort { get; set; }
    }
}
