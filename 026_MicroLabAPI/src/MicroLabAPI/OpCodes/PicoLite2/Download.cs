/*
 * Sends the PicoLite2 download command and parses the download-info ack into start, end and
 * absolute end addresses plus a start time. Those addresses give the number of 61-sample packets
 * that DataPacket will parse. Anew, Next and GetDownloadInfo each set Command and then call
 * deviceInfo.Download(), so the command byte is chosen before the report is built. Anew also
 * resets the data packet's CurrentAddress to StartAddress.
 */
using System;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    #region Download

    [Serializable]
    public class Download : PicoLite.Download
    {
        /// <summary>
        /// Must equal the sample count per packet that DataPacket.ParseData loops over.
        /// </summary>
        public const decimal NUMBER_OF_SAMPLES_PER_PACKET = 61;
       

        /// <summary>
        /// Divisor for NumberOfPackets; subclasses can override it.
        /// </summary>
        protected virtual decimal InformationBytesPerPacket
        {
            get
            {
                return NUMBER_OF_SAMPLES_PER_PACKET;
            }
        }

        public Download(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
            Command = DownloadCommandEnum.Anew;
            // ParseAck fills this start time through PopulateDownloadTimeDate.
            StartTimeDate = new MicroLabAPI.OpCodes.PicoLite2.Time();

        }


        #region Send

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = MicroLabAPI.OpCodes.PicoLite2.OpCodes.Send.Download;
        }

        #endregion

        #region Receive

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.DownloadInfo;
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();
            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            // The command byte directly follows the opcode.
            OutReport[Index++] = Convert.ToByte(Command);
        }

        protected override void PopulateDownloadTimeDate(ref int Index)
        {
            StartTimeDate.Parse(InReport, ref Index);
        }

        protected override void PopulateAddresses(ref int Index)
        {
            // The memory-full flag from the last status read decides which end address counts.
            PopulateAddresses(ref Index, deviceInfo.OpCodes.Status.MemoryFull);
        }


        /// <summary>
        /// Reads three UInt16 fields in order: start, end and absolute end.
        /// </summary>
        protected override void PopulateAddresses(ref int Index, bool memoryFull)
        {
            StartAddress = BitConverter.ToUInt16(InReport, Index);
            Index += 2;

            try
            {
                EndAddress = BitConverter.ToUInt16(InReport, Index);
                Index += 2;
                AbsEndAddress = BitConverter.ToUInt16(InReport, Index);
                Index += 2;

                // An end below the start is replaced by the absolute end address.
                if (EndAddress < StartAddress)
                    EndAddress = AbsEndAddress;
            }
            catch
            {
                // If BitConverter cannot read the end fields, for example because the report is
                // too short, the range becomes empty unless the memory is full.
                EndAddress = StartAddress;
            }
            finally
            {
                // Runs after both the success and the failure path, so NumberOfPackets is always
                // recomputed.
                UInt16 realEndAddress = memoryFull ? AbsEndAddress : EndAddress;


                // Decimal division keeps the remainder for Ceiling. For example, start 0 and end
                // 100 give 100/61 ≈ 1.64, which rounds up to 2 packets.
                NumberOfPackets = Convert.ToUInt32(Math.Ceiling((realEndAddress - StartAddress) / InformationBytesPerPacket));
                deviceInfo.Log(">> StartAddress = " + StartAddress.ToString());
                deviceInfo.Log(">> EndAddress = " + EndAddress.ToString());
                deviceInfo.Log(">> realEndAddress = " + realEndAddress.ToString());
                deviceInfo.Log(">> NumberOfPackets = " + NumberOfPackets.ToString());
            }

        }

        protected override void PopulateMessageType(ref int Index)
        {
            throw new NotImplementedException();
        }

        protected override void PopulateDownloadInfo(ref int Index)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Methods

        public override void Anew()
        {
            // Resets the parser's address so a fresh download starts at the first address.
            deviceInfo.OpCodes.DataPacket.CurrentAddress = StartAddress;
            Command = DownloadCommandEnum.Anew;
            deviceInfo.Download();
        }


        public override void Next()
        {
            Command = DownloadCommandEnum.Next;
            deviceInfo.Download();
        }

        public override void Cancel()
        {
            throw new NotSupportedException();
        }

        public override void GetDownloadInfo()
        {
            Command = DownloadCommandEnum.GetDownloadInfo;
            deviceInfo.Download();
        }

        #endregion
    }


    #endregion
}
