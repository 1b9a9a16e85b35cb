/*
 * Requests the device's boomerang settings and assembles them from a series of replies. An Info
 * reply carries comment, author, time zone, temperature unit and alarm display; a Bank0 and a
 * Bank1 reply carry contact text, which is joined in ContactsStr and split into Emails. The action
 * type sits in the high nibble of the byte after the ack. lastActionType holds the previous type,
 * so IsCompatible can require the order Info, Bank0, Bank1; a reply out of that order is logged
 * and the info is requested again. The request is the send opcode plus one byte packing ActionType
 * and Method, and SetBoomerang reuses it.
 */
using System;
using System.Text;

using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class GetBoomerang : Boomerang
    {
        #region Properties
        /// <summary>
        /// Every call to IsCompatible updates this, including calls that reject the reply.
        /// </summary>
        private ActionTypeEnum lastActionType { get; set; }
        #endregion

        #region Constructors
        public GetBoomerang(MicroXDevice deviceInfo)
            : base(deviceInfo, deviceInfo.Protocol)
        {
            Method = MethodEnum.Get;
        }
        #endregion

        #region Methods
        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.GetBoomerang;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.GetBoomerang;
        }

        public override bool ParseAck(ref byte[] data)
        {
            // Cleared for every reply and set again only when Bank1 completes the contact list.
            Finished = false;
            bool result = base.ParseAck(ref data);
            int Index = OpCodes.StartByte;
            if (VerifyAck(ref Index))
            {
                ActionTypeEnum actionType = GetActionType(ref Index);
                // A reply out of order is not parsed; the whole sequence is requested from the
                // device again.
                if (!IsCompatible(actionType))
                {
                    deviceInfo.Log(" >> Boomerang sequence broken!!");
                    deviceInfo.GetBoomerangInfo();
                    return result;
                }
                switch (actionType)
                {
                    case ActionTypeEnum.Bank0:
                        // Bank0 starts a new contact string, and Bank1 appends to it and then
                        // splits it into Emails.
                        ContactsStr = string.Empty;
                        ParseContacts(ref Index);
                        deviceInfo.Log(" >> Boomerang: received bank0. ContactsStr = " + ContactsStr);
                        break;
                    case ActionTypeEnum.Bank1:
                        ParseContacts(ref Index);
                        PopulateContacts(ref Index);
                        deviceInfo.Log(" >> Boomerang: received bank1. ContactsStr = " + ContactsStr);
                        Finished = true;
                        break;
                    case ActionTypeEnum.Info:
                        PopulateParsedDetails(ref Index);
                        break;
                }
            }
            return result;
        }

        private bool IsCompatible(ActionTypeEnum actionType)
        {
            try
            {
                switch (actionType)
                {
                    case ActionTypeEnum.Bank0:
                        // Bank0 must follow Info and Bank1 must follow Bank0, while Info and any
                        // other type are accepted. So Info, Bank0, Bank1 passes, but Info followed
                        // by Bank1 fails at Bank1.
                        return lastActionType == ActionTypeEnum.Info;
                    case ActionTypeEnum.Bank1:
                        return lastActionType == ActionTypeEnum.Bank0;
                    default:
                        return true;
                }
            }
            catch 
            { 
                return false; 
            }
            finally
            {
                // Runs whether or not the check passed, so the next reply is judged against this
                // type, even a rejected one.
                lastActionType = actionType;
            }
        }

        protected ActionTypeEnum GetActionType(ref int Index)
        {
            // Only the high four bits hold the action type, so 0x21 gives 2; the low nibble holds
            // the method, as PopulateMethodAndActionCode packs it.
            return (ActionTypeEnum)(InReport[Index++] >> 4);
        }
        protected override void PopulateReport()
        {
            int Index = OpCodes.StartByte;
            PopulateReport(ref Index);
        }

        protected void PopulateReport(ref int index)
        {
            // The base report is prepared before any byte is written, then the opcode and the
            // packed byte follow; SetBoomerang goes on from the index this leaves.
            base.PopulateReport();
            PopulateOpCodeSend(ref index);
            PopulateMethodAndActionCode(ref index);
        }

        protected virtual void PopulateMethodAndActionCode(ref int Index)
        {
            deviceInfo.Log(" >> GetBOOMERANG: Sending boomerang with actiontype = " + ActionType.ToString());
            // ActionType goes in the high nibble and Method in the low one, so action 2 with
            // method 1 gives 0x21; each must be below 16 or they overlap.
            OutReport[Index++] = (byte)((byte)ActionType << 4 | (byte)Method);
        }

        protected void ParseContacts(ref int Index)
        {
            string tempstring = string.Empty;
            // Reads the rest of the report except its final byte as one string chunk.
            PopulateStringIn(ref Index, InReportSize - Index - 1, ref tempstring);
            ContactsStr += tempstring;
        }

        protected void PopulateContacts(ref int Index)
        {
            // Entries are split on whatever string ASCII decoding gives for byte 0xFF, and empty
            // pieces are dropped.
            string[] separators = { Encoding.ASCII.GetString(new byte[] { 0xFF }) };
            Emails.AddRange(ContactsStr.Split(separators, StringSplitOptions.RemoveEmptyEntries));
        }
        protected void PopulateParsedDetails(ref int Index)
        {
            try
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                string details = string.Empty;
                // Details are split on ';' into comment, author, time-zone byte, temperature byte
                // and alarm flag. A missing part throws and is caught below, so fields set before
                // it keep their new values.
                PopulateStringIn(ref Index, InReportSize - Index - 1, ref details);
                string[] parts = details.Split(';');
                Comment = parts[0];
                Author = parts[1];
                byte UTC = encoding.GetBytes(parts[2])[0];
                // The condition is also an assignment: PredefinedTimeZone becomes true unless the
                // byte is 0x1A, and only then is UTC stored. SetBoomerang writes 0x1A when no
                // predefined zone is set.
                if (PredefinedTimeZone = UTC != 0x1A)
                    this.UTC = UTC;
                byte temp = encoding.GetBytes(parts[3])[0];
                // Only 0x10 means Celsius; SetBoomerang's 0x11, or any other byte, means not
                // Celsius.
                ShowTemperatureInCelsius = temp == 0x10;
                DisplayAlarmLevels = (char)encoding.GetBytes(parts[4])[0] == '1';
            }
            catch
            {
                deviceInfo.Log("GetBoomerang Error");
            }
        }

        public override GenericOpCodeEnum GetOpCode(byte[] data)
        {
            // Only the low nibble of byte 2, where the method sits, is read: 1 means Get and
            // anything else means Set.
            return (data[2] & 0xF) == 0x01 ? GenericOpCodeEnum.GetBoomerang : GenericOpCodeEnum.SetBoomerang;
        }
        #endregion
    }
}
