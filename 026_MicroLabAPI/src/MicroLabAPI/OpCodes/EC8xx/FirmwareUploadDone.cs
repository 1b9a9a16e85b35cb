/*
 * Sends the end-of-firmware-upload request, which holds only the send opcode written at StartByte
 * after the base report is prepared. Acknowledgements are not parsed here. RunPostEvents tells any
 * FinishedUploadingFileEvent subscriber that the file finished, always passing true.
 */
using System;

using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class FirmwareUploadDone : Generic.FirmwareUploadDone
    {
        public event FinishedUploadingFileDelegate FinishedUploadingFileEvent;

        public FirmwareUploadDone(MicroXDevice deviceInfo)
            : base(deviceInfo, 
                deviceInfo.Protocol
                )
        { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.FirmwareUploadDone;
        }

        protected override void InitializeOpCodeAck()
        {
        }

        public override bool ParseAck(ref byte[] data)
        {
            throw new NotSupportedException();
        }

        protected override bool VerifyAck(ref int Index)
        {
            throw new NotSupportedException();
        }

        public override void RunPostEvents()
        {
            // The null check avoids raising the event when there are no subscribers.
            if (FinishedUploadingFileEvent != null)
                FinishedUploadingFileEvent(true);
        }

        public override void Reset()
        {
            // Drops every subscriber, so callers must subscribe again after a Reset.
            FinishedUploadingFileEvent = null;
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();
            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
        }
    }
}
