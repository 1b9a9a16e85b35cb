/*
 * Decodes PicoLite2 timestamp download replies. Each reply starts with a two-byte packet address,
 * followed by entries of a reading and a time stamp that are added through AddReading until a
 * terminator, the report end or a failure. CurrentAddress follows the device address as bytes are
 * consumed and is compared with DownloadTimeStamp.EndAddress to stop the download. PacketNumber
 * and ExpectedNumberOfPackets drive the progress reported on deviceInfo. Only the ParseAck
 * overload that returns a Result is supported.
 */
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;
using DataNetBase.Defintions;
using System;
using System.Collections.Generic;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    [Serializable]
    public class TimeStampPacket : DataPacket
    {
        private List<DateTime> TimeStampHistory = new List<DateTime>();

        protected const int PACKET_DATETIME_LENGTH = 5;

        protected const int MAXIMUM_NUMBER_OF_ENTRIES = 10;

        protected override UInt16 PacketNumber
        {
            get
            {
                // Each packet covers 0x40 bytes, e.g. address 0x1080 with a start address of
                // 0x1000 is packet 2.
                return Convert.ToUInt16((PacketAddress - deviceInfo.OpCodes.DownloadTimeStamp.StartAddress) / 0x40);
            }
        }
        public override bool Valid
        {
            get
            {
                // A zero address means no packet has been parsed yet.
                return CurrentAddress != 0;
            }
        }

        public TimeStampPacket(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
        }

        protected override void InitializeOpCodeSend()
        {
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.TimeStampPacket;
        }

        public override bool ParseAck(ref byte[] data)
        {
            throw new NotSupportedException("Not Implemented. Use ParseAck(data, Status) instead.");
        }

        public override DataPacket.Result ParseAck(byte[] data)
        {
            base.ParseAck(ref data);
            int Index = OpCodes.StartByte;

            if (VerifyAck(ref Index))
            {
                // An address already past the end stops the download before anything is parsed.
                if (CurrentAddress > deviceInfo.OpCodes.DownloadTimeStamp.EndAddress)
                {
                    return Result.EndOfPackets;
                }

                if (ParseData(ref Index) == Result.EndOfPackets)
                {
                    return Result.EndOfPackets;
                }
            }
            // Also returned when VerifyAck fails, so a rejected reply does not end the download.
            return Result.NextPacketAvailable;
        }

        protected Result ParseData(ref int Index)
        {
            try
            {
                // Read in machine byte order.
                PacketAddress = BitConverter.ToUInt16(InReport, Index);
                Index += sizeof(ushort);
                CurrentAddress = PacketAddress;

                // Capped at 10 entries, and fewer close to the end address; it only feeds the
                // progress value.
                int EntriesToRead = Math.Min(MAXIMUM_NUMBER_OF_ENTRIES, deviceInfo.OpCodes.DownloadTimeStamp.EndAddress - (int)CurrentAddress);

                int ReadsCount = 0;
                // Stops one byte before the report end.
                while (Index < InReportSize - 1)
                {
                    try
                    {
                        int StartIndex = Index;
                        // With packet 2, 10 entries, 3 reads so far and 5 expected packets, this
                        // gives 100 × 23 / 50 = 46 in integer arithmetic.
                        deviceInfo.QueueProgress = Convert.ToByte(100 * ((PacketNumber * EntriesToRead) + ReadsCount) / ((ExpectedNumberOfPackets * EntriesToRead)));
                        ushort DigitalReading = GetDigitalReading(ref Index);
                        bool Disabled = false;

                        // A disabled entry still has its time parsed and its bytes counted, but no
                        // reading is added for it.
                        if (DigitalReading == 0xFFFF)
                        {
                            Disabled = true;
                        }

                        // 0xFF ends the download, while 0xFE and 0xFD are replaced by 0xF0 and
                        // 0x00.
                        if (DigitalReading == 0xFF)
                        {
                            return Result.EndOfPackets;
                        }
                        else if (DigitalReading == 0xFE)
                        {
                            DigitalReading = 0xF0;
                        }
                        else if (DigitalReading == 0xFD)
                        {
                            DigitalReading = 0x00;
                        }

                        // The type comes from the top two bits of the second byte after the
                        // reading, read before ParseTime moves Index.
                        PicoLite2TimeStampTypeEnum timeStampType = (PicoLite2TimeStampTypeEnum)(InReport[Index + 1] >> 6);

                        CurrentTime = ParseTime(ref Index);

                        // Advances by the bytes of the reading and the time stamp together.
                        CurrentAddress += Convert.ToUInt16(Index - StartIndex);

                        if (!Disabled)
                        {
                            AddReading(ref Index, DigitalReading, (Time)CurrentTime, true, timeStampType);
                        }

                        ReadsCount++;
                    }
                    catch (Exception ex)
                    {
                        // Any failure inside an entry ends the download instead of skipping that
                        // entry.
                        Console.Write(ex.Message);
                        return Result.EndOfPackets;
                    }
                }

                return Result.NextPacketAvailable;
            }
            catch (Exception ex)
            {
                // A failure reading the address clears ExpectedPacketTime before it is rethrown.
                ExpectedPacketTime = null;
                throw ex;
            }
        }

        private Time ParseTime(ref int Index)
        {
            MicroLabAPI.OpCodes.PicoLite2.Time timeStamp = new MicroLabAPI.OpCodes.PicoLite2.Time();
            // Time stamps are parsed relative to the download's StartTimeDate.
            timeStamp.ParseTimeStamp(InReport, ref Index, deviceInfo.OpCodes.Download.StartTimeDate);
            return timeStamp;
        }
    }
}
