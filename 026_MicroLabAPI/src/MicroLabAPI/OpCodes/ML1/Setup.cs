using System;
using AuxiliaryLibrary.MathLib;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.ML1
{
    /// <summary>
    /// Setup command of the serial protocol. Layout: opcode (2), flags, averaging, current time
    /// (6), interval (2, low byte first), alarm delay (2, high byte first), high and low
    /// temperature alarm (3 each: 16-bit integer part, fraction byte), comment, checksum.
    /// </summary>
    [Serializable]
    public class Setup : Generic.Setup
    {
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.Setup; } }

        public Setup(MicroXDevice deviceInfo)
            : base(deviceInfo, ProtocolTypeEnum.ML1)
        {
            CurrentTime = new Time();
            TimerRunTime = new Time();
        }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.Setup;
        }

        protected override void InitializeOpCodeAck()
        {
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();

            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            PopulateSetup(ref Index);
            PopulateTime(ref Index);
            PopulateInterval(ref Index);
            PopulateAlarmInfo(ref Index);
            PopulateAlarms(ref Index);
            PopulateStringOut(ref Index, Comment ?? string.Empty, MicroLiteIDevice.CommentLength);
            SignCheckSum(Index);
        }

        /// <summary>
        /// Flags: bit 0 run, 1 cyclic, 2 push-to-run, 3 Fahrenheit, 4 stop on key press, 5
        /// temperature alarm active. Second byte: averaging points.
        /// </summary>
        protected override void PopulateSetup(ref int Index)
        {
            OutReport[Index++] = (byte)(Convert.ToByte(RunMode) |
                Convert.ToByte(CyclicMode) << 1 |
                Convert.ToByte(PushRun) << 2 |
                Convert.ToByte(Fahrenheit) << 3 |
                Convert.ToByte(StopOnKeyPress) << 4 |
                Convert.ToByte(InternalTemperatureAlarm.Active) << 5);
            OutReport[Index++] = AveragePoints;
        }

        protected override void PopulateTime(ref int Index)
        {
            CurrentTime = new Time(DateTime.Now);
            CurrentTime.Populate(ref OutReport, ref Index);
        }

        protected override void PopulateInterval(ref int Index)
        {
            OutReport[Index++] = (byte)(Interval & 0x00FF);
            OutReport[Index++] = (byte)((Interval & 0xFF00) >> 8);
        }

        protected override void PopulateAlarmInfo(ref int Index)
        {
            OutReport[Index++] = (byte)((AlarmDelay & 0xFF00) >> 8);
            OutReport[Index++] = (byte)(AlarmDelay & 0x00FF);
        }

        protected override void PopulateAlarms(ref int Index)
        {
            PopulateAlarmsAux(ref Index, ref InternalTemperatureAlarm, 0);
        }

        protected override void PopulateAlarmsAux(ref int Index, ref Alarm AlarmValue, int SensorIndex)
        {
            PopulateLimit(ref Index, AlarmValue.High);
            PopulateLimit(ref Index, AlarmValue.Low);
        }

        private void PopulateLimit(ref int Index, IntegerFraction Limit)
        {
            if (Limit == null)
                Limit = new IntegerFraction();
            byte[] bytes = BitConverter.GetBytes(Limit.IntegerPart);
            OutReport[Index++] = bytes[0];
            OutReport[Index++] = bytes[1];
            OutReport[Index++] = Convert.ToByte(Limit.FractionalPartBaseMinus2);
        }
    }
}
