using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.PicoLite
{
    /// <summary>
    /// Download command of the PicoLite family; its reply gives the start time and the address
    /// range of the recording.
    /// </summary>
    [Serializable]
    public abstract class Download : Generic.Download
    {
        public Download(MicroXDevice deviceInfo)
            : base(deviceInfo, deviceInfo.Protocol)
        {
        }

        public override bool ParseAck(ref byte[] data)
        {
            bool result = base.ParseAck(ref data);
            int Index = OpCodes.StartByte;
            if (VerifyAck(ref Index))
            {
                PopulateDownloadTimeDate(ref Index);
                PopulateAddresses(ref Index);
            }
            return result;
        }

        protected abstract void PopulateDownloadTimeDate(ref int Index);
        protected abstract void PopulateAddresses(ref int Index);
        protected abstract void PopulateAddresses(ref int Index, bool memoryFull);
    }
}
