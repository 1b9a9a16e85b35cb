using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataNetBase;
using DataNetBase.Devices;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.Generic
{
    /// <summary>
    /// Report-by-e-mail ("boomerang") settings kept in the logger: comment, author, time zone,
    /// display flags and the recipients. They travel in steps: Info, then the contact string in
    /// two banks.
    /// </summary>
    [Serializable]
    public abstract class Boomerang : OpCode
    {
        public enum ActionTypeEnum : byte
        {
            Info = 0,
            Bank0 = 1,
            Bank1 = 2,
        }

        public enum MethodEnum : byte
        {
            Get = 1,
            Set = 2,
        }

        /// <summary>
        /// Separator of the addresses in the contact string.
        /// </summary>
        protected const byte ContactSeparator = 0xFF;

        public string Author = string.Empty;
        public string Comment = string.Empty;
        public string ContactsStr = string.Empty;
        public List<string> Emails = new List<string>();
        public List<ContactInformation> Contacts = new List<ContactInformation>();
        public bool DisplayAlarmLevels;
        public bool ShowTemperatureInCelsius = true;
        public bool PredefinedTimeZone;
        public byte UTC;
        public bool Finished;

        public ActionTypeEnum ActionType { get; set; }
        public MethodEnum Method { get; set; }

        public Boomerang(MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType)
            : base(deviceInfo, ProtocolType)
        {
        }

        /// <summary>
        /// The recipients' addresses as one ASCII string, each one followed by the separator.
        /// </summary>
        public byte[] ContactsInBytes
        {
            get
            {
                List<byte> bytes = new List<byte>();
                foreach (ContactInformation contact in Contacts)
                {
                    if (string.IsNullOrEmpty(contact.Email))
                        continue;
                    bytes.AddRange(Encoding.ASCII.GetBytes(contact.Email));
                    bytes.Add(ContactSeparator);
                }
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// The details fit one report: after the opcode and the action byte, comment and author
        /// with four separators and three one-byte fields (see SetBoomerang).
        /// </summary>
        public bool Valid
        {
            get
            {
                return Comment != null && Author != null
                    && OpCodes.EC8xx.OpCodes.StartByte + 2 + Comment.Length + Author.Length + 7 <= OutReportSize;
            }
        }

        /// <summary>
        /// The received addresses as contacts.
        /// </summary>
        public List<ContactInformation> GetEmailContacts()
        {
            return Emails.Where(e => !string.IsNullOrEmpty(e)).Select(e => new ContactInformation { Email = e }).ToList();
        }

        /// <summary>
        /// Moves to the next step of the transfer; Success while there is one.
        /// </summary>
        public APIResult Next()
        {
            if (ActionType == ActionTypeEnum.Bank1)
            {
                return APIResult.Failed;
            }
            ActionType++;
            return APIResult.Success;
        }

        public void ResetActionType()
        {
            ActionType = ActionTypeEnum.Info;
        }

        /// <summary>
        /// Forgets what was received and starts the transfer anew.
        /// </summary>
        public void Reset()
        {
            ResetActionType();
            ContactsStr = string.Empty;
            Emails.Clear();
            Finished = false;
        }

        public virtual GenericOpCodeEnum GetOpCode(byte[] data)
        {
            return Method == MethodEnum.Get ? GenericOpCodeEnum.GetBoomerang : GenericOpCodeEnum.SetBoomerang;
        }
    }
}
