using System;
using AuxiliaryLibrary.MathLib;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.ML1
{
    /// <summary>
    /// Status reply of the serial protocol (67 bytes). After the 3 header bytes: flags (as in
    /// Setup, bits 6-7 the sample capacity 0 = 8K, 1 = 16K, 2 = 32K), averaging, current time
    /// (6), interval (2), alarm delay (2), high and low temperature alarm (3 each), battery level,
    /// firmware version (integer byte, fraction byte), PCB assembly, serial number (4 ASCII),
    /// comment (32 ASCII), reserved, checksum.
    /// </summary>
    [Serializable]
    public class Status : Setup
    {
        public override int InReportSize { get { return OpCodes.PacketSizeAck.Status; } }
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.Status; } }

        public MicroXDevice.SampleCapacityKEnum SampleCapacityK { get; set; }

        public Status(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
            SampleCapacityK = MicroXDevice.SampleCapacityKEnum.K8;
            TimerRunTime.Invalidate();
        }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.Status;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.Status;
        }

        protected override void PopulateReport()
        {
            OpCode.InitializeArray(ref OutReport);
            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            SignCheckSum(Index);
        }

        public override bool ParseAck(ref byte[] data)
        {
            bool verified = base.ParseAck(ref data);
            int Index = OpCodes.StartByte;

            if (VerifyAck(ref Index))
            {
                UnitRequiresSetup = false;
                PopulateStatus(ref Index);
                PopulateTime(ref Index);
                PopulateInterval(ref Index);
                PopulateAlarmInfo(ref Index);
                PopulateAlarms(ref Index);
                PopulateBatteryLevel(ref Index);
                PopulateFirmwareVersion(ref Index);
                PCBAssembly = InReport[Index++];
                PopulateStringIn(ref Index, MicroLiteIDevice.SNLength, ref _SN);
                PopulateStringIn(ref Index, MicroLiteIDevice.CommentLength, ref _Comment);
                InternalTemperatureSensorActive = true;

                OnStatusArrived(this);
            }
            return verified;
        }

        protected override void PopulateStatus(ref int Index)
        {
            byte flags = InReport[Index++];
            RunMode = (flags & 0x01) != 0;
            CyclicMode = (flags & 0x02) != 0;
            PushRun = (flags & 0x04) != 0;
            Fahrenheit = (flags & 0x08) != 0;
            StopOnKeyPress = (flags & 0x10) != 0;
            InternalTemperatureAlarm.Active = (flags & 0x20) != 0;
            switch ((flags & 0xC0) >> 6)
            {
                case 1: SampleCapacityK = MicroXDevice.SampleCapacityKEnum.K16; break;
                case 2: SampleCapacityK = MicroXDevice.SampleCapacityKEnum.K32; break;
                default: SampleCapacityK = MicroXDevice.SampleCapacityKEnum.K8; break;
            }
            AveragePoints = InReport[Index++];
        }

        protected override void PopulateTime(ref int Index)
        {
            CurrentTime = new Time();
            CurrentTime.Parse(InReport, ref Index);
        }

        protected override void PopulateInterval(ref int Index)
        {
            Interval = InReport[Index++];
            Interval += (ushort)(InReport[Index++] << 8);
        }

        protected override void PopulateAlarmInfo(ref int Index)
        {
            AlarmDelay = (ushort)(InReport[Index++] << 8);
            AlarmDelay += InReport[Index++];
        }

        protected override void PopulateAlarmsAux(ref int Index, ref Alarm AlarmValue, int SensorIndex)
        {
            AlarmValue.Fahrenheit = Fahrenheit;
            AlarmValue.TemperatureSensor = true;
            AlarmValue.High = ParseLimit(ref Index);
            AlarmValue.Low = ParseLimit(ref Index);
        }

        private IntegerFraction ParseLimit(ref int Index)
        {
            short integerPart = BitConverter.ToInt16(InReport, Index);
            Index += 2;
            ushort fractionPart = InReport[Index++];
            try
            {
                return new IntegerFraction(integerPart, fractionPart);
            }
            catch (Exception)
            {
                return new IntegerFraction();
            }
        }

        protected override void PopulateBatteryLevel(ref int Index)
        {
            BatteryLevel = InReport[Index++];
        }

        protected override void PopulateFirmwareVersion(ref int Index)
        {
            IntegerFraction version = new IntegerFraction();
            version.IntegerPart = Convert.ToInt16(InReport[Index++]);
            version.FractionalPartBaseMinus2 = Convert.ToUInt16(InReport[Index++]);
            FirmwareVersion = version.ToFloat();
        }
    }
}
