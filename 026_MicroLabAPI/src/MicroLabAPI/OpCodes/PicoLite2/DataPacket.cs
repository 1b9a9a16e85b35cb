/*
 * Turns download acknowledgements into timed sensor readings, one sample byte per memory address,
 * and moves a running clock forward by the sampling interval. ParseAck checks the ack opcode and
 * stops once CurrentAddress reaches the absolute end address. Otherwise it hands the report to
 * ParseData, which reads a two-byte packet address and then up to 61 sample bytes. Marker bytes
 * are skipped or clamped. Each remaining byte goes through the first sensor's conversion and the
 * device calibration before it reaches AddSensorReading. CurrentTime, CurrentAddress and the
 * first-packet timestamp carry over between packets, so InitializeTime must set CurrentTime before
 * the first packet is parsed.
 */
#define CRC
using System;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Sensors;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    #region DataPacket

    [Serializable]
    public class DataPacket : PicoLite.DataPacket
    {
        #region Constructors

        public DataPacket(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// Replaces the ExceedsMaximum marker during parsing. It equals Readings.Maximum, and
        /// OnlineDataPacket also uses it as the upper bound for a valid sample.
        /// </summary>
        protected const byte MAXIMUM_DIGITAL_VALUE = 240;
        /// <summary>
        /// Marks a sample slot that holds no reading. ParseData consumes the byte and still
        /// advances the clock, so later samples keep their times.
        /// </summary>
        public const byte DUMMY = (byte)MicroLabAPI.OpCodes.PicoLite2.OpCodes.Readings.SAMPLE_DUMMY;

        /// <summary>
        /// Set together with FirstPacketDateTime when the first packet of a download is parsed.
        /// </summary>
        private DateTime startTime;

        #endregion

        #region Transmit Methods

        protected override void InitializeOpCodeSend()
        {
        }

        protected override void InitializeOpCodeAck()
        {
            // VerifyAck compares the received opcode against this value.
            OpCodeAck = OpCodes.Ack.DataPacket;
        }

        /// <summary>
        /// Gets data packet from device
        /// </summary>
        /// <param name="data">Array representing the report sent by device</param>
        /// <returns></returns>
        public override bool ParseAck(ref byte[] data)
        {
            return base.ParseAck(ref data);
        }

        public override Result ParseAck(byte[] InReport)
        {
            // Only the overload that takes FirstPacketDateTime can parse data packets.
            throw new NotSupportedException();
        }

        public override Result ParseAck(byte[] data, ref DateTime FirstPacketDateTime)
        {
            base.ParseAck(ref data);
            // Byte 0 of the report is the report number, so parsing starts at StartByte (1).
            int Index = OpCodes.StartByte;
            if (VerifyAck(ref Index))
            {
                // Once the address reaches AbsEndAddress no samples remain, so the report's data
                // is not read.
                if (CurrentAddress >= deviceInfo.OpCodes.Download.AbsEndAddress)
                    return Result.EndOfPackets;
                else
                    return ParseData(ref Index, ref FirstPacketDateTime);
            }
            else
            {
                // A non-matching ack does not end the download; the caller is told to keep going.
                return Result.NextPacketAvailable;
            }
        }

        /// <summary>
        /// Used only on a full memory, right after the sample at EndAddress - 1. It moves the
        /// shared StartTimeDate back by one interval for each address from EndAddress up to
        /// AbsEndAddress, then restarts CurrentTime from it. For example, with AbsEnd 1000 and End
        /// 400 the start moves back 600 intervals. It changes Download.StartTimeDate itself, so
        /// every call shifts it again.
        /// </summary>
        private void DecreaseCurrentTimeByCycleStartTime()
        {
            int lastAddress = deviceInfo.OpCodes.Download.AbsEndAddress - deviceInfo.OpCodes.Download.EndAddress;
            deviceInfo.OpCodes.Download.StartTimeDate.Decrease(deviceInfo.TimeBetweenSamples * lastAddress);
            CurrentTime = new MicroLabAPI.OpCodes.PicoLite2.Time(deviceInfo.OpCodes.Download.StartTimeDate);
        }

        /// <summary>
        /// Returns true when every byte from Index to the end of the 65-byte report is 0xFF. It
        /// also returns true when Index is already at or past ReportSize.
        /// </summary>
        private bool IsReportFilledWith0xFFs(int Index)
        {
            for (int i = Index; i < OpCodes.ReportSize; i++)
            {
                if(InReport[i] != 0xFF)
                    return false;
            }

            return true;
        }

        protected override Result ParseData(ref int Index, ref DateTime FirstPacketDateTime)
        {
            // Matches Download.NUMBER_OF_SAMPLES_PER_PACKET, the value used to predict how many
            // packets will arrive.
            int TempNumberOfSamplesPerPacket = 61;
            try
            {

                // The packet's first memory address, read with BitConverter in machine byte order.
                PacketAddress = BitConverter.ToUInt16(InReport, Index);

                Index += 2;
                // The caller passes DateTime.MinValue to mark the first packet. Only then is the
                // first-packet time set, one second before CurrentTime.
                if (FirstPacketDateTime == DateTime.MinValue)
                {
                    FirstPacketDateTime = CurrentTime.ToDateTime().AddSeconds(-1);
                    startTime = FirstPacketDateTime;
                }
                // Each packet is placed by its own address, not by counting from earlier packets.
                CurrentAddress = PacketAddress;

                // An address below StartAddress yields Error without adding any reading.
                if (CurrentAddress < deviceInfo.OpCodes.Download.StartAddress)
                    return Result.Error;

                // A full memory is read up to AbsEndAddress; otherwise reading stops at
                // EndAddress.
                int realEndAddress = deviceInfo.OpCodes.Status.MemoryFull ? deviceInfo.OpCodes.Download.AbsEndAddress : deviceInfo.OpCodes.Download.EndAddress;

                // Stops after 61 samples or at the end address, whichever comes first. For
                // example, with addresses 0 to 100, the first packet reads 0-60 and the second
                // reads 61-99 and then stops.
                for (int i = 0; i < TempNumberOfSamplesPerPacket && CurrentAddress < realEndAddress; i++)
                {
                    if ((long)CurrentAddress == deviceInfo.OpCodes.Download.AbsEndAddress - 1)
                        Console.Write("ALRIGHT!!");

                    // A flush byte consumes its address but does not move CurrentTime forward.
                    if (InReport[Index] == (byte)MicroLabAPI.OpCodes.PicoLite2.OpCodes.Readings.FlushByte)
                        Index++;
                    else
                    {
                        // A dummy byte keeps its time slot but adds no reading, so
                        // GetDigitalReading's own dummy branch is never reached from here.
                        if (InReport[Index] == DUMMY)
                        {
                            ++Index;
                        }
                        else
                        {
                            // Overwrites the markers in InReport itself: 254 becomes 240 and 253
                            // becomes 0.
                            if (InReport[Index] == (byte)MicroLabAPI.OpCodes.PicoLite2.OpCodes.Readings.ExceedsMaximum)
                                InReport[Index] = MAXIMUM_DIGITAL_VALUE;
                            else if (InReport[Index] == (byte)MicroLabAPI.OpCodes.PicoLite2.OpCodes.Readings.ExceedsMinimum)
                                InReport[Index] = (byte)MicroLabAPI.OpCodes.PicoLite2.OpCodes.Readings.Minimum;

                            // Integer percentage of the address range. For example, start 0, end
                            // 200 and current 50 give 25. The loop condition keeps realEndAddress
                            // above StartAddress here, so the divisor is never zero.
                            deviceInfo.QueueProgress = Convert.ToByte(((100 * (CurrentAddress - deviceInfo.OpCodes.Download.StartAddress)) / (realEndAddress - deviceInfo.OpCodes.Download.StartAddress)));
                            ushort Reading = GetDigitalReading(ref Index);

                            // Stamped with the running clock. IncludeTimeStamp is false, so no
                            // annotated timestamp or event is recorded.
                            AddReading(ref Index, Reading, (Time)CurrentTime, false, DataNetBase.Defintions.PicoLite2TimeStampTypeEnum.NoTimeStamp);
                        }

                        CurrentTime.Increase(deviceInfo.TimeBetweenSamples);
                    }

                    // On a full memory, after the last address before EndAddress the clock is
                    // rebased for the remaining addresses.
                    if (CurrentAddress + 1 == deviceInfo.OpCodes.Download.EndAddress)
                    {
                        if (deviceInfo.OpCodes.Status.MemoryFull)
                        {
                            DecreaseCurrentTimeByCycleStartTime();
                        }
                    }
                    // The address advances for every byte, including flush and dummy bytes.
                    CurrentAddress++;
                    
                }

                return (CurrentAddress < realEndAddress) ? Result.NextPacketAvailable : Result.EndOfPackets;

            }
            catch (Exception e)
            {
                // ExpectedPacketTime is cleared before the exception is rethrown.
                ExpectedPacketTime = null;
                throw e;
            }
        }

        /// <summary>
        /// Always consumes exactly one byte. A dummy byte yields UInt16.MaxValue; any other byte is
        /// widened unchanged.
        /// </summary>
        protected virtual ushort GetDigitalReading(ref int Index)
        {
            if (InReport[Index] == DUMMY)
            {
                Index++;

                return UInt16.MaxValue;
            }

            else
                return Convert.ToUInt16(InReport[Index++]);
        }

        /// <summary>
        /// Converts the digital value through the first sensor's conversion, applies the device
        /// calibration and reports the result through AddSensorReading. With IncludeTimeStamp set,
        /// StampTime is first shifted by the device's TimeDifferenceInSeconds. An annotated
        /// timestamp is then added, and event or Button1 types also go into the device's event
        /// list.
        /// </summary>
        protected virtual void AddReading(ref int Index, ushort Reading, Time StampTime, Boolean IncludeTimeStamp, DataNetBase.Defintions.PicoLite2TimeStampTypeEnum PicoLite2TimeStampType)
        {
            if (IncludeTimeStamp)
                StampTime.Increase(((PicoLiteIIDevice)deviceInfo).TimeDifferenceInSeconds);

            float readingToUpdate = deviceInfo.SensorInfoList[0].GetSensorValueFromDigitalValue(Reading, true, false);
            ((PicoLiteDevice)deviceInfo).IncorporateCalibrationIntoReading(ref readingToUpdate);
            AddSensorReading(SensorIndexEnum.DigitalAnalog, readingToUpdate, StampTime.ToDateTime());

            if (IncludeTimeStamp)
            {
                var ats = new DataNetBase.Defintions.AnnotatedTimeStamp(StampTime.ToDateTime(), readingToUpdate, PicoLite2TimeStampType);
                addTimeStamp(ats);

                if(PicoLite2TimeStampType == DataNetBase.Defintions.PicoLite2TimeStampTypeEnum.TimeStampFromEvent)
                    deviceInfo.EventList.AddTimeStamp(ats, EventTypeEnum.UARTtimeStamp);
                else if(PicoLite2TimeStampType == DataNetBase.Defintions.PicoLite2TimeStampTypeEnum.Button1TimeStamp)
                    deviceInfo.EventList.AddTimeStamp(ats, EventTypeEnum.Button1TimeStamp);

            }

           
        }

        /// <summary>
        /// Overridable hook; by default timestamps go to the DigitalAnalog sensor.
        /// </summary>
        protected virtual void addTimeStamp(DataNetBase.Defintions.AnnotatedTimeStamp ats)
        {
            AddTimeStamp(SensorIndexEnum.DigitalAnalog, ats);
        }

        #endregion

        protected override void PopulateReport()
        {
            // Data packets are only received, so building an outgoing report is rejected.
            throw new Exception("Illegal function call PopulateReport");

        }

        /// <summary>
        /// Wraps the given time in the PicoLite2 Time type that ParseData advances per sample.
        /// </summary>
        public override void InitializeTime(MicroLabAPI.OpCodes.Time time)
        {
            CurrentTime = new Time(time);
        }
    }

    #endregion
}
