/*
 * Sends boomerang settings one part per request, using GetBoomerang's header of opcode plus packed
 * action and method byte, with Method fixed to Set. PopulateReport rejects invalid settings.
 * Depending on ActionType it then appends either the ';'-separated details (Info) or one slice of
 * up to 61 contact bytes (the first slice for Bank0, the next for Bank1). No acknowledgement is
 * expected: OpCodeAck is null and ParseAck throws.
 */
using System;

using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class SetBoomerang : GetBoomerang
    {
        #region Constructors
        public SetBoomerang(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
            // Runs after the GetBoomerang constructor has set Get, so the packed byte carries Set.
            Method = MethodEnum.Set;
        }
        #endregion

        #region Methods
        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.SetBoomerang;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = null;
        }

        public override bool ParseAck(ref byte[] data)
        {
            throw new NotSupportedException();
        }

        protected override void PopulateReport()
        {
            // Checked before anything is written, so an invalid object throws before this call
            // writes to OutReport.
            if (!Valid)
                throw new Exception("Invalid BoomerangInfo");

            int Index = OpCodes.StartByte;
            // Writes the shared header and leaves Index on the first payload byte.
            PopulateReport(ref Index);

            deviceInfo.Log("SetBoomerang action: " + ActionType.ToString());
            MicroXDevice.WriteToLogFile("SetBoomerang action: " + ActionType.ToString());
            switch (ActionType)
            {
                case ActionTypeEnum.Bank0:
                case ActionTypeEnum.Bank1:
                    PopulateEmails(ref Index);
                    break;
                case ActionTypeEnum.Info:
                    PopulateDetails(ref Index);
                    break;
            }
        }
        /// <summary>
        /// Writes comment;author;zone;temperature;alarm, the order GetBoomerang splits on ';'.
        /// Comment and Author go out at full length, so a ';' inside them would shift every later
        /// field.
        /// </summary>
        protected void PopulateDetails(ref int Index)
        {
            deviceInfo.Log("SetBoomerang Comment: " + Comment);
            PopulateStringOut(ref Index, Comment, Comment.Length);
            OutReport[Index++] = (byte)';';
            PopulateStringOut(ref Index, Author, Author.Length);
            // Next comes one zone byte: the stored UTC when PredefinedTimeZone is set, otherwise
            // 0x1A, which GetBoomerang reads back as no predefined zone.
            OutReport[Index++] = (byte)';';

            // Timezone
            if (PredefinedTimeZone)
                OutReport[Index++] = UTC;
            else
                OutReport[Index++] = (byte)0x1A;
            // The temperature byte follows: 0x10 for Celsius, otherwise 0x11; GetBoomerang treats
            // only 0x10 as Celsius.
            OutReport[Index++] = (byte)';';

            // Display temperature
            OutReport[Index++] = Convert.ToByte(ShowTemperatureInCelsius ? (byte)0x10 : (byte)0x11);
            // The alarm flag is the character '1' or '0', matching GetBoomerang's test for '1'.
            OutReport[Index++] = (byte)';';

            // Alarms
            OutReport[Index++] = Convert.ToByte(DisplayAlarmLevels ? (byte)'1' : (byte)'0');
        }
        protected void PopulateEmails(ref int Index)
        {
            // Read email contacts
            byte[] bytes = ContactsInBytes;
            int numberOfBytes;

            if (ActionType == ActionTypeEnum.Bank0)
            {
                // Bank0 takes up to the first 61 bytes; with 100 contact bytes it sends 61 here
                // and Bank1 sends the other 39.
                numberOfBytes = Math.Min(bytes.Length, 61);
                Array.Copy(bytes, 0, OutReport, Index, numberOfBytes);
                Index += numberOfBytes;
            }
            else if (ActionType == ActionTypeEnum.Bank1)
            {
                // Bank1 takes at most bytes 61 to 121. With 61 or fewer contact bytes the count is
                // zero or negative and nothing is copied; bytes past 122 are not sent.
                numberOfBytes = Math.Min(bytes.Length - 61, 61);
                if (numberOfBytes > 0)
                    Array.Copy(bytes, 61, OutReport, Index, numberOfBytes);
            }
        }
        #endregion
    }
}
