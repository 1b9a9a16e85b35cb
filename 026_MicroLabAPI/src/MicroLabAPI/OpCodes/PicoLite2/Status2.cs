/*
 * Parses the PicoLite2 second status reply, reading the setup time, the recording start time and a
 * time difference in seconds, in that order, from one shared position. The request holds only the
 * Status2 send opcode. RunTime and the time difference are also copied onto deviceInfo, which is
 * cast to PicoLiteIIDevice and so must be of that type.
 */
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.PicoLite;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    [System.Serializable]
    public class Status2 : Setup
    {
        private static readonly byte[] sendOpCode = { 0x1A };
        private static readonly byte[] receiveOpCode = { 0x22 };

        public Status2(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
        }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = PicoLite.OpCodes.Send.Status2;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = PicoLite.OpCodes.Ack.Status2;
        }

        public override bool ParseAck(ref byte[] data)
        {
            // The base result is returned either way; fields are only filled when VerifyAck
            // passes.
            bool success = base.ParseAck(ref data);

            int ParsePosition = deviceInfo.StartByte;

            if (VerifyAck(ref ParsePosition))
            {
                // Each parse moves the shared position past its field, so this order fixes the
                // offsets.
                parserSetupTime(ref ParsePosition);                 // Timestamp device is setup (can be time zero setting)

                parseRunTime(ref ParsePosition);                    // Timestamp device actually started recording

                parseTimeDifference(ref ParsePosition);
            }

            return (success);
        }

        protected override void PopulateReport()
        {
            OpCode.InitializeArray(ref OutReport);
            int Index = PicoLite.OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
        }

        private void parseTimeDifference(ref int Index)
        {
            // Four bytes in machine byte order, read as a signed count of seconds. It is the last
            // field, so Index is not advanced.
            TimeDifferenceSeconds = System.BitConverter.ToInt32(InReport, Index);
            deviceInfo.Log("[Status2] TimeDifferenceInSeconds: " + TimeDifferenceSeconds.ToString() + " seconds [" + InReport[Index].ToString("X") + ", " + InReport[Index + 1].ToString("X") + ", " + InReport[Index + 2].ToString("X") + ", " + InReport[Index + 3].ToString("X") + "]");
            deviceInfo.Log("parseTimeDifference = " + TimeDifferenceSeconds.ToString());
            ((PicoLiteIIDevice)deviceInfo).TimeDifferenceInSeconds = TimeDifferenceSeconds;
        }

        private void parseRunTime(ref int Index)
        {
            // Parse advances Index to the next field.
            RunTime.Parse(InReport, ref Index);
            deviceInfo.Log("RunTime = " + RunTime.ToString());
            ((PicoLiteIIDevice)deviceInfo).RunTime = RunTime.ToDateTime();
        }

        private void parserSetupTime(ref int Index)
        {
            SetupTime.Parse(InReport, ref Index);
            deviceInfo.Log("SetupTime = " + SetupTime.ToString());
        }
    }
}
