/*
 * Holds one contact's phone, title, email, daily working hours, vacation range, resend count and
 * disconnection-alert flag, and decides from the current clock whether the contact should be
 * reached. ConatctIsWorking combines a date check against the vacation range with a time-of-day
 * check against the working hours. Only the TimeOfDay part of the working times and only the Date
 * part of the vacation dates are used. Static helpers compare contacts by email, and the
 * serialization constructor and GetObjectData read and write the same named values on top of the
 * base class's data.
 */
using System;
using System.Linq;

namespace DataNetBase
{
    /// <summary>
    /// ContactInformation is the class that conatins all the information about the contacts and therir working hours and times i.e email, phone number, start and stop working times, 
    /// vacations from and to dates.
    /// </summary>
    [Serializable,System.ComponentModel.Browsable(false),System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class ContactInformation : BaseContactInformation
    {
        #region data
        private string _PhoneNumber;
        private string _Title;
        private string _Email;

        private DateTime _StartWorkingTime;
        private DateTime _StopWorkingTime;
        private DateTime _VacationFromDate;
        private DateTime _VacationToDate;
        private byte _NumberOfResend;
        public bool ReceiveDisconnectionAlerts;
        #endregion data

        /// <summary>
        /// This is only a loose check: the value must be non-empty and contain both '@' and '.'
        /// anywhere, in any order, so "a.b@c" passes. Email must not be null, because Contains is
        /// called on it after the empty-string test.
        /// </summary>
        public bool ValidEmail
        {
            get
            {
                return this.Email != string.Empty && Email.Contains('@') && Email.Contains('.');

            }
        }
        #region properties
        public string PhoneNumber 
        {
            get
            {
                return _PhoneNumber;
            }
            set
            {
                _PhoneNumber = value;
            }
        }

        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value;
            }

        }
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                _Email = value;
            }

        }
        public DateTime StartWorkingTime
        {
            get
            {
                return _StartWorkingTime;
            }
            set
            {
                _StartWorkingTime = value;
            }

        }
        public DateTime StopWorkingTime
        {
            get
            {
                return _StopWorkingTime;
            }
            set
            {
                _StopWorkingTime = value;
            }

        }
        public DateTime VacationFromDate
        {
            get
            {
                return _VacationFromDate;
            }
            set
            {
                _VacationFromDate = value;
            }

        }
        public DateTime VacationToDate
        {
            get
            {
                return _VacationToDate;
            }
            set
            {
                _VacationToDate = value;
            }

        }
        public byte NumberOfResend
        {
            get
            {
                return _NumberOfResend;

            }
            set
            {
                _NumberOfResend = value;
            }
        }
        #endregion properties

        #region constructor
        public ContactInformation()
        {
            // Start and stop both at today's midnight makes them equal, which CheckWorkingTime
            // treats as working at any hour; the date part is never compared there.
            StartWorkingTime = new DateTime(DateTime.Now.Year,DateTime.Now.Month, DateTime.Now.Day,00,00,00);
            StopWorkingTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,00,00,00);

            // Both vacation dates at DateTime.MinValue make the vacation range a single day long
            // past, so CheckVacationDates reports the contact as not on vacation.
            VacationToDate = VacationFromDate = DateTime.MinValue;

            ReceiveDisconnectionAlerts = false;
        }
        #endregion constructor
        
        #region private functions
        /// <summary>
        /// Returns true when today lies outside the inclusive From..To range, compared by date
        /// only. If From is after To the range is empty and this always returns true.
        /// </summary>
        private bool CheckVacationDates()
        {
            return !(this.VacationFromDate.Date <= DateTime.Now.Date && DateTime.Now.Date <= this.VacationToDate.Date);
        }
               
        /// <summary>
        /// Compares times of day only, with inclusive bounds. Equal start and stop mean working all
        /// day.
        /// </summary>
        private bool CheckWorkingTime()
        {
            if (StartWorkingTime.TimeOfDay == StopWorkingTime.TimeOfDay)
                return true;

            // Stop before start is an overnight shift, e.g. start 22:00 and stop 06:00. At 23:00
            // the first test below returns true and at 12:00 the second returns false. At 03:00
            // neither matches, so the method falls through to true.
            if (StopWorkingTime.TimeOfDay < StartWorkingTime.TimeOfDay)
            {
                if (DateTime.Now.TimeOfDay > StartWorkingTime.TimeOfDay)
                    return true;

                if(StopWorkingTime.TimeOfDay < DateTime.Now.TimeOfDay && DateTime.Now.TimeOfDay < StartWorkingTime.TimeOfDay)
                    return false;
            }
            else
            {
                // This is a same-day shift, e.g. 09:00 to 17:00: 08:00 or 18:00 give false, while
                // 09:00, 12:00 and exactly 17:00 give true.
                if (StartWorkingTime.TimeOfDay > DateTime.Now.TimeOfDay || StopWorkingTime.TimeOfDay < DateTime.Now.TimeOfDay)
                    return false;
            }
            return true;
        }

    
        
        #endregion private functions
        
        #region public functions 
        /// <summary>
        /// ConatctIsWorking returns true if the curren time is between the start and stop working hours and the current day is not between the vacation from and to dates
        /// </summary>
        public bool ConatctIsWorking()
        {      
           return CheckVacationDates() && CheckWorkingTime();
        }
        /// <summary>
        /// SamePhoneNumber checks if two phone numbers are same while ignoring the international/local code i.e '+' or '0'
        /// </summary>
        public bool SamePhoneNumber(string PhoneNum)
        {
            // If either number has fewer than 7 characters the result is false, even when both are
            // identical.
            if (PhoneNumber.Length < 7 || PhoneNum.Length < 7)
                return false;
            // both international
            if (PhoneNumber[0] == '+' && PhoneNum[0] == '+')
                return PhoneNumber == PhoneNum;
            //both local
            if(PhoneNumber[0] == '0' && PhoneNum[0] == '0')
                return PhoneNumber == PhoneNum;
            // one is local and the other is dialing code + local code 
            if(PhoneNumber[0] == '+')
                return PhoneNumber.EndsWith(PhoneNum.Substring(1, PhoneNum.Length-1));
            // one is local and the other is dialing code + local code 
            if(PhoneNum[0] == '+')
                return PhoneNum.EndsWith(PhoneNumber.Substring(1, PhoneNumber.Length - 1));
            // Reached when neither number starts with '+' and they don't both start with '0'; only
            // an exact match counts here.
            return PhoneNumber == PhoneNum;

        }
        /// <summary>
        /// ContainsEmail is a static function that returns true if the contats lists contains the specified email
        /// </summary>
        public static bool ContainsEmail(ContactInformation contactInfo, ContactInformation[] contactInfos)
        {
            // The == comparison is ordinal and case-sensitive, and two null emails also count as
            // equal.
            return ((from contact in contactInfos where contact.Email == contactInfo.Email select contact).Count() > 0);
        }
        /// <summary>
        /// CompareEmailList is a static function that returns true if the contact lists are the same meaning they have the same email for each index
        /// </summary>
        public static bool CompareEmailList(ContactInformation[] list1, ContactInformation[] list2)
        {
            // Order is ignored: the lists need equal length and every list1 email present
            // somewhere in list2. Duplicates are not counted, so [a, a] against [a, b] returns
            // true.
            if (list1.Count() == list2.Count())
            {
                return (from contact in list1 where ContainsEmail(contact, list2) select contact).Count() 
                    == list1.Count();
            }
            return false;
        }
        #endregion public functions

        #region serialization
        /// <summary>
        /// Reads the values GetObjectData writes, after the base constructor has run. The first
        /// missing or mistyped value stops the reads. That field and those after it keep their
        /// defaults (null strings, DateTime.MinValue, 0, false), and the error is only logged.
        /// </summary>
        public ContactInformation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) : base(info, ctxt)
        {
            try
            {
                PhoneNumber = (String)info.GetValue("PhoneNumber", typeof(String));
                Title = (String)info.GetValue("Title", typeof(String));
                Email = (String)info.GetValue("Email", typeof(String));

                StartWorkingTime = (DateTime)info.GetValue("StartWorkingTime", typeof(DateTime));
                StopWorkingTime = (DateTime)info.GetValue("StopWorkingTime", typeof(DateTime));
                VacationFromDate = (DateTime)info.GetValue("VacationFromDate", typeof(DateTime));
                VacationToDate = (DateTime)info.GetValue("VacationToDate", typeof(DateTime));

                NumberOfResend = (byte)info.GetValue("NumberOfResend", typeof(byte));
                ReceiveDisconnectionAlerts = (bool)info.GetValue("ReceiveDisconnectionAlerts", typeof(bool));

            }
            catch (Exception e)
            {
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR ContactInformation ContactInformation - " + e.Message);

            }

        }

        [System.Runtime.Serialization.OnDeserialized()]
        public void OnDeserialization(System.Runtime.Serialization.StreamingContext ctxt)
        {

        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            try
            {
                // Base data goes first, and the names used below must stay in step with the
                // serialization constructor. Any failure is logged and swallowed, so a partial
                // record can be produced.
                base.GetObjectData(info, ctxt);
                info.AddValue("PhoneNumber", PhoneNumber, typeof(String));
                info.AddValue("Title", Title, typeof(String));
                info.AddValue("Email", Email, typeof(String));

                info.AddValue("StartWorkingTime", StartWorkingTime, typeof(DateTime));
                info.AddValue("StopWorkingTime", StopWorkingTime, typeof(DateTime));
                info.AddValue("VacationFromDate", VacationFromDate, typeof(DateTime));
                info.AddValue("VacationToDate", VacationToDate, typeof(DateTime));

                info.AddValue("NumberOfResend", NumberOfResend, typeof(byte));
                info.AddValue("ReceiveDisconnectionAlerts", ReceiveDisconnectionAlerts, typeof(bool));


            }
            catch (Exception e)
            {
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR ContactInformation GetObjectData - " + e.Message);

            }

        }

        #endregion serialization

    }
}
