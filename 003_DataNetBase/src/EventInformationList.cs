/*
 * Keeps a time-ordered list of events that is stored as one encrypted file per month, and defines
 * the serializable records and event arguments for SMS and e-mail sending, mail server and GSM
 * settings, and saved graphs. Events enter a list through AddTimeStamp or through a backward merge
 * from another sorted list. The static load and save methods build each month's file name from a
 * common folder and naming scheme, then read or write the file through AuxiliaryLibrary.Tools.IO.
 * SMS sending keeps its progress inside SMSMessageInformation: a contact index, a retry counter
 * for the current contact and a resend schedule that drops contacts between rounds. The
 * ISerializable types here write named values in GetObjectData and read the same names back in
 * their serialization constructors, logging failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.ComponentModel;
using DataNetBase.Devices;
using System.IO;

namespace DataNetBase
{
    #region EventInformationList Class

    /// <summary>
    /// A list of EventInformation kept in ascending EventTime order. AddTimeStamp sorts after each
    /// insert, UpdateEventInfoList inserts at the sorted position, and the range loader sorts once
    /// at the end.
    /// </summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class EventInformationList : SList<EventInformation>
    {
        /// <summary>
        /// A static instance shared across the program. The load and save methods below do not use
        /// it; they work on the GeneralEventInformationList held in
        /// Settings.SettingsFile.BaseSettings.
        /// </summary>
        [NonSerialized]
        public static EventInformationList GeneralEventInformationList;

        #region EventInformationList class constructors

        public EventInformationList()
        {
        }

        /// <summary>
        /// Builds the list from an existing SList by passing it to the base constructor;
        /// SaveGeneralEventList uses this to wrap a GetRange slice.
        /// </summary>
        public EventInformationList(SList<EventInformation> EventList)
            : base(EventList)
        {
        }

        /// <summary>
        /// The serialization constructor. It hands everything to the base class, so only what SList
        /// stores is read back.
        /// </summary>
        public EventInformationList(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }

        #endregion

        /// <summary>
        /// Comparison used by every Sort call in this class; it gives ascending order by EventTime,
        /// and ties compare as equal.
        /// </summary>
        private static int CompareByEventTime(EventInformation EventInfo1, EventInformation EventInfo2)
        {
            return (EventInfo1.EventTime.CompareTo(EventInfo2.EventTime));
        }

        /// <summary>
        /// An entry counts as a duplicate only when both its time and its description equal the
        /// stamp's Time and Comment. The same time with a different comment is still added.
        /// </summary>
        public void AddTimeStamp(Defintions.AnnotatedTimeStamp TimeStamp, EventTypeEnum eType)
        {
            if (Exists(delegate(EventInformation EventInfo) { return EventInfo.EventTime == TimeStamp.Time && EventInfo.EventDescription == TimeStamp.Comment; }) == false)
            {
                Add(new EventInformation(TimeStamp.Time, eType, TimeStamp.Comment));
                // The whole list is re-sorted after each single Add, which keeps the ascending
                // order that UpdateEventInfoList's backward walk depends on.
                Sort(CompareByEventTime);
            }
        }



        /// <summary>
        /// Merges the source's entries into this list. Both lists must already be in ascending time
        /// order. FilterForDay limits the merge to one calendar day, and DateTime.MinValue turns
        /// the filter off. A match is judged by EventTime alone, so a source entry with the same
        /// time as an existing one is skipped even if its description differs.
        /// </summary>
        public void UpdateEventInfoList(EventInformationList SourceEventInfoList, DateTime FilterForDay)
        {
            if (SourceEventInfoList.Count < 1)
                return;
            // Both pointers start at the newest entry and only move backwards. Each source entry
            // is therefore looked for only among entries not already passed, which keeps the merge
            // to one pass over each list.
            int CheckPointer = SourceEventInfoList.Count - 1;
            int MainPointer = this.Count - 1;
            bool TimeStampFound = false;
            
            while (CheckPointer >= 0)
            {
                if (SourceEventInfoList[CheckPointer].EventTime.Date == FilterForDay.Date || FilterForDay == DateTime.MinValue)
                {
                    TimeStampFound = false;
                    // Walks this list backwards until it finds an equal time or reaches an earlier
                    // one. An equal time still falls through to the decrement below, so the next
                    // source entry continues below the match.
                    while (MainPointer >= 0 && TimeStampFound == false)
                    {
                        if (this[MainPointer].EventTime == SourceEventInfoList[CheckPointer].EventTime)
                            TimeStampFound = true;
                        else if (this[MainPointer].EventTime < SourceEventInfoList[CheckPointer].EventTime)
                        {
                            // The loop stops without decrementing, so MainPointer stays on the
                            // last earlier entry and the insert at MainPointer + 1 lands just
                            // after it. For example, with times 10, 20, 40 here and 30 in the
                            // source, the walk stops on 20 (index 1) and 30 is inserted at index
                            // 2.
                            break;
                        }
                        MainPointer--;
                        // Processes pending window messages between steps so a long merge does not
                        // freeze the user interface.
                        Application.DoEvents();
                    }
                    // If the walk ran off the start, MainPointer is -1 and the entry goes to index
                    // 0. The same EventInformation object is inserted, so both lists then refer to
                    // it.
                    if (TimeStampFound == false)
                        Insert(MainPointer + 1, SourceEventInfoList[CheckPointer]);
                }
                CheckPointer--;
            }
        }



        /// <summary>
        /// The month number is not zero-padded, so month 3 of year Y gives "Events Y-3" and month
        /// 11 gives "Events Y-11". There is no extension, and the day and time are ignored, so
        /// every date in a month maps to one file.
        /// </summary>
        public static string GetFileName(DateTime EventsDateTime)
        {
            return "Events " + EventsDateTime.Year.ToString() + "-" + EventsDateTime.Month.ToString();
        }



        /// <summary>
        /// Returns the "Events" folder under the all-users settings path with a trailing backslash,
        /// and creates the folder if needed. Any failure returns an empty string, which every
        /// caller here checks before building a file name.
        /// </summary>
        public static string GetFilePath()
        {
            try
            {
                string FilePath = Settings.SettingsFile.AllUsersPath + "\\Events\\";
                DirectoryInfo Folder = new DirectoryInfo(FilePath);
                if (Folder.Exists == false)
                    Folder.Create();
                return FilePath; 
            }
            catch (Exception)
            {
                return "";
            }
        }




        /// <summary>
        /// Loads every monthly file from FromDate's month through ToDate's month, joins them and
        /// sorts the result by time. If ToDate's month is not later than FromDate's, only
        /// FromDate's month is loaded. The method never returns null; when the first load gives
        /// null it returns an empty list.
        /// </summary>
        public static EventInformationList LoadEventList(DateTime FromDate, DateTime ToDate)
        {            
            EventInformationList EventInfoList = LoadEventList(FromDate);

            if (EventInfoList == null)
            {
                EventInfoList = new EventInformationList();
                return EventInfoList; 
            }

            try
            {
                TimeSpan DayTimeSpan = new TimeSpan(1, 0, 0, 0);
                EventInformationList AdditionalEventInfoList;
                DateTime NewDate;
                // Months are compared as Year * 12 + Month, so the span crosses year ends. For
                // example, from month 11 to month 2 of the next year the indexes differ by 3, so
                // the loop runs three times and four files are read in total.
                while (FromDate.Year * 12 + FromDate.Month < ToDate.Year * 12 + ToDate.Month)
                {
                    Application.DoEvents();
                    // Steps to the first day of the next month. It starts on the 27th, which every
                    // month has, and adds one day at a time until the month changes. From a 30-day
                    // month this takes four steps: 28, 29, 30 and then the 1st.
                    NewDate = new DateTime(FromDate.Year, FromDate.Month, 27);
                    for (int i = 0; i < 31; i++)
                    {
                        NewDate += DayTimeSpan;
                        if (NewDate.Month != FromDate.Month)
                        {
                            // FromDate now carries the 1st of the new month, which is both the
                            // next file to load and the value the loop condition checks again.
                            FromDate = NewDate;
                            break;
                        }
                    }
                    AdditionalEventInfoList = LoadEventList(FromDate);
                    // Monthly files are appended one after another, so the sort that follows is
                    // what restores time order across them.
                    EventInfoList.AddRange(AdditionalEventInfoList);
                }
                if (EventInfoList != null)
                    EventInfoList.Sort(CompareByEventTime);
                else
                    EventInfoList = new EventInformationList();
            }
            catch (Exception)
            {
            }

            return EventInfoList;
        }




        /// <summary>
        /// Reads one month's file. Any exception, including a missing file or a failed decryption,
        /// gives an empty list. This private overload is what the public range loader calls for
        /// each month.
        /// </summary>
        private static EventInformationList LoadEventList(DateTime EventsDateTime)
        {
            EventInformationList LoadEventInformationList = new EventInformationList();

            try
            {
                string FilePath = GetFilePath();
                if (FilePath != "")
                {
                    string FileName = FilePath + GetFileName(EventsDateTime);
                    using (AuxiliaryLibrary.Tools.IO IOFile = new AuxiliaryLibrary.Tools.IO(FileName, false))
                    {
                        // Whatever DecryptAndDeserialize returns replaces the empty list created
                        // above.
                        LoadEventInformationList = IOFile.DecryptAndDeserialize<EventInformationList>();
                    }
                }
            }
            catch (Exception)
            {
                LoadEventInformationList = new EventInformationList();
            }

            return LoadEventInformationList;
        }




        /// <summary>
        /// Replaces the shared general event list with the contents of EventsDateTime's month file.
        /// The list is reset to empty before the read, so a missing path, a missing file or any
        /// exception leaves an empty list rather than the previous one.
        /// </summary>
        public static void LoadGeneralEventList(DateTime EventsDateTime)
        {
            Settings.SettingsFile.BaseSettings.GeneralEventInformationList = new EventInformationList();

            try
            {
                string FilePath = GetFilePath();
                if (FilePath != "")
                {
                    string FileName = FilePath + GetFileName(EventsDateTime);
                    using (AuxiliaryLibrary.Tools.IO IOFile = new AuxiliaryLibrary.Tools.IO(FileName, false))
                    {
                        Settings.SettingsFile.BaseSettings.GeneralEventInformationList = IOFile.DecryptAndDeserialize<EventInformationList>();
                    }
                }
            }
            catch (Exception)
            {
                Settings.SettingsFile.BaseSettings.GeneralEventInformationList = new EventInformationList();
            }
        }




        /// <summary>
        /// Writes the shared general list to its monthly file or files. An empty list writes
        /// nothing, so an existing file is not overwritten with no entries. Every exception is
        /// swallowed.
        /// </summary>
        public static void SaveGeneralEventList()
        {
            try
            {
                if (Settings.SettingsFile.BaseSettings.GeneralEventInformationList.Count > 0)
                {
                    string FilePath = GetFilePath();
                    if (FilePath != "")
                    {
                        // The first and last entries are compared by month number only. When they
                        // differ, the entries up to the last one with the first entry's month go
                        // to that month's file. Once written they are removed, so the rest is saved
                        // under the month of the new first entry.
                        if (Settings.SettingsFile.BaseSettings.GeneralEventInformationList[Settings.SettingsFile.BaseSettings.GeneralEventInformationList.Count - 1].EventTime.Month != Settings.SettingsFile.BaseSettings.GeneralEventInformationList[0].EventTime.Month)
                        {
                            // Worked case: entries in months 3, 3, 4, 4 give LastMonth = 3 and
                            // LastIndexForMonth = 1. The first two entries go to the month-3 file,
                            // are removed, and the call below writes the remaining two to the
                            // month-4 file. Only Month is compared, so the same month in different
                            // years is treated as one.
                            int LastMonth = Settings.SettingsFile.BaseSettings.GeneralEventInformationList[0].EventTime.Month;
                            int LastIndexForMonth = Settings.SettingsFile.BaseSettings.GeneralEventInformationList.FindLastIndex(delegate(EventInformation EventInfo) { return EventInfo.EventTime.Month == LastMonth; });
                            EventInformationList SaveEventInfoList = new EventInformationList(Settings.SettingsFile.BaseSettings.GeneralEventInformationList.GetRange(0, LastIndexForMonth + 1));
                            // The entries are removed only if that write succeeded. Otherwise the
                            // full list stays and the next line writes all of it under the first
                            // entry's month.
                            if (SaveEventList(FilePath + GetFileName(SaveEventInfoList[0].EventTime), SaveEventInfoList))
                                Settings.SettingsFile.BaseSettings.GeneralEventInformationList.RemoveRange(0, LastIndexForMonth + 1);
                        }
                        // The list is not reset after a successful save. Entries from the month
                        // just written stay in memory unless the split above removed them.
                        SaveEventList(FilePath + GetFileName(Settings.SettingsFile.BaseSettings.GeneralEventInformationList[0].EventTime), Settings.SettingsFile.BaseSettings.GeneralEventInformationList);
                    }
                }
            }
            catch (Exception)
            {
            }
        }




        /// <summary>
        /// Any error while writing is swallowed; the result tells whether the file was written.
        /// </summary>
        private static bool SaveEventList(string FileName, EventInformationList SaveEventInformationList)
        {
            try
            {
                using (AuxiliaryLibrary.Tools.IO IOFile = new AuxiliaryLibrary.Tools.IO(FileName, false))
                {
                    // The whole list replaces the file's contents. LoadEventList and
                    // LoadGeneralEventList read it back through DecryptAndDeserialize with the
                    // same IO class.
                    IOFile.EncryptAndSerialize(SaveEventInformationList);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    #endregion

    #region SMSEventInformation Class

    /// <summary>
    /// An event that also carries the recipients of an SMS. RecipientsString is stored in addition
    /// to what the base class serializes.
    /// </summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SMSEventInformation : EventInformation
    {
        public String RecipientsString;



        public SMSEventInformation(EventTypeEnum SMSEventType, string MessageText, string eRecipientsString)
            : base(SMSEventType)
        {
            this.EventType = SMSEventType;
            this.EventDescription = MessageText;
            this.RecipientsString = eRecipientsString;
        }



        /// <summary>
        /// Formats the event time with the DateTimeFormat setting, then the message text and the
        /// recipients, and places ListSeparator after each of the three, including the last. With
        /// "," as separator the result is "time,text,recipients,".
        /// </summary>
        public string GetAsString(string ListSeparator)
        {
            String SplittedMessage = EventTime.ToString(Settings.SettingsFile.BaseSettings.DateTimeFormat) + ListSeparator;
            SplittedMessage += EventDescription + ListSeparator;
            SplittedMessage += RecipientsString + ListSeparator;
            return SplittedMessage;
        }



        /// <summary>
        /// Reads the base fields first, then RecipientsString. If that value is missing, the error
        /// is logged and RecipientsString stays null.
        /// </summary>
        public SMSEventInformation(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            try
            {
                RecipientsString = (String)info.GetValue("RecipientsString", typeof(String));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR SMSEventInformation SMSEventInformation\n" + e.Message);
            }
        }



        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {
        }



        /// <summary>
        /// Base values are written first, under the key names that the serialization constructor
        /// reads back. A failure is logged and not rethrown, so a partial record can be written.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                base.GetObjectData(info, ctxt);
                info.AddValue("RecipientsString", RecipientsString, typeof(String));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR SMSEventInformation GetObjectData\n" + e.Message);
            }
        }
    }

    #endregion

    #region InfoMessageEventArgs Class

    /// <summary>
    /// Event data for an informational message. The one-argument constructor leaves APILog false.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class InfoMessageEventArgs : EventArgs
    {
        public String InfoMessage;
        public bool APILog;

        public InfoMessageEventArgs(String InfoMessage, bool APILog)
        {
            this.InfoMessage = InfoMessage;
            this.APILog = APILog;
        }

        public InfoMessageEventArgs(String InfoMessage) : this(InfoMessage, false) { }
    }

    #endregion

    #region SMSMessageInformation Class

    /// <summary>
    /// Tracks sending one SMS text to a list of contacts: which contact is current, how many
    /// retries it has left and when the next resend round is due. The device reference is not
    /// serialized.
    /// </summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SMSMessageInformation : ISerializable
    {
        /// <summary>
        /// A resend round is scheduled 4 minutes 59 seconds after CheckAndUpdateIfMoreResends is
        /// called.
        /// </summary>
        private static readonly TimeSpan ResendInterval = new TimeSpan(0, 4, 59);
        /// <summary>
        /// Retries for one contact after a failed send. With 3 retries a contact gets up to four
        /// attempts before GetNextContact moves on.
        /// </summary>
        private static readonly byte MaxRetries = 3;

        public byte MessageType;        
        public GenericDevice GenericDeviceInfo = null;
        public String SMSMessage = "";
        public SList<ContactInformation> SMSContactList = null;
        /// <summary>
        /// Starts at -1 so that the first call to advance moves to index 0.
        /// </summary>
        public short CurrentContactIndex = -1;
        public byte RetriesIfFailedToSend = MaxRetries;
        public short Resends = 0;
        public DateTime NextSendingTime = DateTime.Now;
        public bool CancelResends = false;



        // Constructor for normal SMSe
        public SMSMessageInformation(SList<ContactInformation> SMSContactList, String SMSMessage, byte MessageType)
        {            
            CancelResends = false;
            // The contact list is taken through GetRange over the full count, not stored by
            // reference.
            this.SMSContactList = SMSContactList.GetRange(0, SMSContactList.Count);
            this.SMSMessage = SMSMessage;
            this.MessageType = MessageType;
        }



        // Constructor for SMSes flowing into the SMS Console
        public SMSMessageInformation(GenericDevice GenericDeviceInfo, SList<BaseContactInformation> SMSContactGroupList, String SMSMessage, byte MessageType)
        {
            CancelResends = false;
            this.GenericDeviceInfo = GenericDeviceInfo;
            this.SMSMessage = SMSMessage;
            this.MessageType = MessageType;
            SMSContactList = new SList<ContactInformation>();
            GroupContactsInformation ContactGroupInfo;
            ContactInformation CurrentContactInfo;
            for (int ContactGroupIndex = 0; ContactGroupIndex < SMSContactGroupList.Count; ContactGroupIndex++)
            {
                if (SMSContactGroupList[ContactGroupIndex] is ContactInformation)
                {
                    CurrentContactInfo = (ContactInformation)SMSContactGroupList[ContactGroupIndex];
                    if (SMSContactList.Find(delegate(ContactInformation ContactInfo) { return ContactInfo == CurrentContactInfo; }) == null)
                        SMSContactList.Add(CurrentContactInfo);
                }
                else
                {
                    ContactGroupInfo = (GroupContactsInformation)SMSContactGroupList[ContactGroupIndex];
                    // Empty groups are skipped. When the list is still empty, a group's members
                    // are added without the duplicate check, so a contact repeated inside that
                    // first group is kept twice.
                    if (ContactGroupInfo.ContactList.Count > 0)
                        if (SMSContactList.Count > 0)
                        {
                            foreach (ContactInformation CurrentContactInfoOfGroup in ContactGroupInfo.ContactList)
                                if (SMSContactList.Find(delegate(ContactInformation ContactInfo) { return ContactInfo == CurrentContactInfoOfGroup; }) == null)
                                    SMSContactList.Add(CurrentContactInfoOfGroup);
                        }
                        else
                        {
                            foreach (ContactInformation CurrentContactInfoOfGroup in ContactGroupInfo.ContactList)
                                SMSContactList.Add(CurrentContactInfoOfGroup);
                        }
                }
            }
        }



        /// <summary>
        /// Moves to the next contact and gives it a fresh set of MaxRetries. Past the end it
        /// returns null, which tells the caller this round is finished. CurrentContactIndex still
        /// grows on each such call.
        /// </summary>
        private ContactInformation GetNextContact()
        {
            try
            {
                CurrentContactIndex++;
                if (CurrentContactIndex < SMSContactList.Count)
                {
                    RetriesIfFailedToSend = MaxRetries;
                    return SMSContactList[CurrentContactIndex];
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }



        /// <summary>
        /// On success it advances. On failure it returns the same contact again while retries
        /// remain, taking one retry each time. Trace: failures at index 0 drop the retries 3, 2, 1,
        /// 0 and return contact 0 three more times; the fourth failure advances to index 1 with
        /// retries reset to 3.
        /// </summary>
        public ContactInformation GetNextContact(bool LastMessageWasSentSuccessfully)
        {
            if (LastMessageWasSentSuccessfully)
                return GetNextContact();
            else
            {                
                // A failure reported before any contact was taken is treated as belonging to
                // contact 0.
                if (CurrentContactIndex < 0)
                    CurrentContactIndex = 0;
                if (RetriesIfFailedToSend > 0)
                {
                    RetriesIfFailedToSend--;
                    if (CurrentContactIndex < SMSContactList.Count)
                        return SMSContactList[CurrentContactIndex];
                    else
                        return null;
                }
                else
                    return GetNextContact();
            }                   
        }



        /// <summary>
        /// Prepares the next resend round and reports whether anyone is left to send to.
        /// MessageType 8 never resends. Otherwise the index is reset so the next round starts from
        /// the first contact, the next sending time is set, and contacts whose NumberOfResend is
        /// below Resends are removed. Resends itself is not changed here.
        /// </summary>
        public bool CheckAndUpdateIfMoreResends()
        {
            if (MessageType == 8)
                return false;
            else
            {
                int ContactIndex = 0;
                try
                {
                    CurrentContactIndex = -1;
                    NextSendingTime = DateTime.Now + ResendInterval;
                    // The loop runs backwards so that RemoveAt does not shift the entries still to
                    // be checked. For example, with Resends = 2, a contact with NumberOfResend 1
                    // is removed and one with 2 is kept.
                    for (ContactIndex = SMSContactList.Count - 1; ContactIndex >= 0; ContactIndex--)
                    {
                        if (SMSContactList[ContactIndex].NumberOfResend < Resends)
                            SMSContactList.RemoveAt(ContactIndex);
                    }
                    return SMSContactList.Count > 0;
                }
                catch
                {
                    return false;
                }
            }
        }



        /// <summary>
        /// Removes one contact so later rounds skip it. AnyMoreResends then reports whether any
        /// contacts remain.
        /// </summary>
        public void RemoveFromResends(ContactInformation ContactInfo)
        {
            SMSContactList.Remove(ContactInfo);
        }



        public bool AnyMoreResends()
        {
            return SMSContactList.Count > 0;
        }

        #region SMSMessageInformation Class constructors

        /// <summary>
        /// Reads the values in the same key names that GetObjectData writes. GenericDeviceInfo is
        /// not part of the stored data, so it is null after loading. If a key is missing, the reads
        /// after it are skipped and those fields keep their initial values, such as
        /// RetriesIfFailedToSend = MaxRetries.
        /// </summary>
        public SMSMessageInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                SMSMessage = (String)info.GetValue("SMSMessage", typeof(String));
                SMSContactList = (SList<ContactInformation>)info.GetValue("SMSContactList", typeof(SList<ContactInformation>));
                CurrentContactIndex = (short)info.GetValue("CurrentContactIndex", typeof(short));                
                RetriesIfFailedToSend = (byte)info.GetValue("RetriesIfFailedToSend", typeof(byte));                
                Resends = (short)info.GetValue("Resends", typeof(short));
                NextSendingTime = (DateTime)info.GetValue("NextSendingTime", typeof(DateTime));
                MessageType = (byte)info.GetValue("MessageType", typeof(byte));
                CancelResends = (bool)info.GetValue("CancelResends", typeof(bool));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR SMSMessageInformation SMSMessageInformation - " + e.Message);
            }
        }


        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {

        }

        #endregion

        /// <summary>
        /// Stores every field except GenericDeviceInfo. Errors are logged and not rethrown.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("SMSMessage", SMSMessage, typeof(String));
                info.AddValue("SMSContactList", SMSContactList, typeof(SList<ContactInformation>));
                info.AddValue("CurrentContactIndex", CurrentContactIndex, typeof(short));               
                info.AddValue("RetriesIfFailedToSend", RetriesIfFailedToSend, typeof(byte));                
                info.AddValue("Resends", Resends, typeof(short));
                info.AddValue("NextSendingTime", NextSendingTime, typeof(DateTime));
                info.AddValue("MessageType", MessageType, typeof(byte));
                info.AddValue("CancelResends", CancelResends, typeof(bool));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR SMSMessageInformation GetObjectData - " + e.Message);
            }
        }
    }

    #endregion

    #region EMailMessageInformation Class

    /// <summary>
    /// An e-mail to send: subject, text, attachment paths, sender address and the resolved contact
    /// list. Only subject, text, contacts and attachments are serialized.
    /// </summary>
    [Serializable]
    public class EMailMessageInformation : ISerializable
    {
        public GenericDevice GenericDeviceInfo = null;
        public String Subject = "";
        public String TextMessage = "";
        public SList<ContactInformation> ContactList = null;
        public List<string> AttachmentFilePathList = null;
        public string FromAddress = string.Empty;


        // This is kept for compatability purposes
        public EMailMessageInformation(GenericDevice GenericDeviceInfo, SList<ContactInformation> ContactList, String Subject, String TextMessage, List<string> AttachmentFilePathList, String FromAddress)
        {
            this.GenericDeviceInfo = GenericDeviceInfo;
            this.ContactList = ContactList;            
            this.Subject = Subject;
            this.TextMessage = TextMessage;
            this.AttachmentFilePathList = AttachmentFilePathList;
            this.FromAddress = FromAddress;
        }



        /// <summary>
        /// Builds the recipient list with the same flattening and duplicate rules as the SMS group
        /// constructor, then drops every contact whose ConatctIsWorking() returns false.
        /// </summary>
        public EMailMessageInformation(GenericDevice GenericDeviceInfo, List<BaseContactInformation> ContactGroupList, String Subject, String TextMessage, List<string> AttachmentFilePathList, String FromAddress)
        {
            this.GenericDeviceInfo = GenericDeviceInfo;
            this.Subject = Subject;
            this.TextMessage = TextMessage;
            this.AttachmentFilePathList = AttachmentFilePathList;
            this.FromAddress = FromAddress;
            ContactList = new SList<ContactInformation>();
            GroupContactsInformation ContactGroupInfo;
            ContactInformation CurrentContactInfo;
            
            for (int ContactGroupIndex = 0; ContactGroupIndex < ContactGroupList.Count; ContactGroupIndex++)
            {
                if (ContactGroupList[ContactGroupIndex] is ContactInformation)
                {
                    CurrentContactInfo = (ContactInformation)ContactGroupList[ContactGroupIndex];
                    if (ContactList.Find(delegate(ContactInformation ContactInfo) { return ContactInfo == CurrentContactInfo; }) == null)
                        ContactList.Add(CurrentContactInfo);
                }
                else
                {
                    ContactGroupInfo = (GroupContactsInformation)ContactGroupList[ContactGroupIndex];
                    if (ContactGroupInfo.ContactList.Count > 0)
                        if (ContactList.Count > 0)
                        {
                            foreach (ContactInformation CurrentContactInfoOfGroup in ContactGroupInfo.ContactList)
                                if (ContactList.Find(delegate(ContactInformation ContactInfo) { return ContactInfo == CurrentContactInfoOfGroup; }) == null)
                                    ContactList.Add(CurrentContactInfoOfGroup);
                        }
                        else
                        {
                            foreach (ContactInformation CurrentContactInfoOfGroup in ContactGroupInfo.ContactList)
                                ContactList.Add(CurrentContactInfoOfGroup);
                        }
                }
            }
            if (ContactList.Count > 0)
            {
                // The removal runs backwards so that RemoveAt does not shift the indexes still to
                // be checked.
                for (int ContactIndex = ContactList.Count - 1; ContactIndex >= 0; ContactIndex--)
                    if (ContactList[ContactIndex].ConatctIsWorking() == false)
                        ContactList.RemoveAt(ContactIndex);
            }                
        }
        
        #region EMailMessageInformation Class constructors

        /// <summary>
        /// GenericDeviceInfo and FromAddress are not stored, so after loading GenericDeviceInfo is
        /// null and FromAddress is string.Empty from its initializer.
        /// </summary>
        public EMailMessageInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {                
                Subject = (String)info.GetValue("Subject", typeof(String));
                TextMessage = (String)info.GetValue("TextMessage", typeof(String));
                ContactList = (SList<ContactInformation>)info.GetValue("ContactList", typeof(SList<ContactInformation>));
                AttachmentFilePathList = (List<string>)info.GetValue("AttachmentFilePathList", typeof(List<string>));                 
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR EMailMessageInformation EMailMessageInformation - " + e.Message);
            }
        }

        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {
        }

        #endregion

        /// <summary>
        /// Writes the four values that the serialization constructor reads back under the same
        /// names.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("Subject", Subject, typeof(String));
                info.AddValue("TextMessage", TextMessage, typeof(String));
                info.AddValue("ContactList", ContactList, typeof(SList<ContactInformation>));
                info.AddValue("AttachmentFilePathList", AttachmentFilePathList, typeof(List<string>));                
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR EMailMessageInformation GetObjectData - " + e.Message);
            }
        }
    }

    #endregion

    #region EMailSettingsInformation Class

    /// <summary>
    /// Mail server settings for notifications. Defaults apply only through the parameterless
    /// constructor.
    /// </summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class EMailSettingsInformation : ISerializable
    {
        public bool SendEMailNotifications;

        public String ServerName;
        public int ServerTimeout;
        public int ServerPort;
        public bool AuthLogin;
        public String UserName;
        public String Password;
        public bool UseSSL;
        public bool UseStartTls;
        public String FromAddress;



        /// <summary>
        /// Sets a timeout of 30 and port 25, the standard SMTP port. The other fields keep their
        /// type defaults: false, 0 or null.
        /// </summary>
        public EMailSettingsInformation()
        {
            ServerTimeout = 30;
            ServerPort = 25;
        }



        #region EMailSettingsInformation Class constructors

        /// <summary>
        /// This constructor does not run the parameterless one, so the 30 and 25 defaults do not
        /// apply here. If a read fails before ServerTimeout or ServerPort, those fields stay 0, and
        /// the fields after the failing key keep their type defaults.
        /// </summary>
        public EMailSettingsInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                SendEMailNotifications = (bool)info.GetValue("SendEMailNotifications", typeof(bool));                
                UseStartTls = (bool)info.GetValue("UseStartTls", typeof(bool));
                UseSSL = (bool)info.GetValue("UseSSL", typeof(bool));
                AuthLogin = (bool)info.GetValue("AuthLogin", typeof(bool));
                ServerTimeout = (int)info.GetValue("ServerTimeout", typeof(int));
                ServerPort = (int)info.GetValue("ServerPort", typeof(int));
                ServerName = (String)info.GetValue("ServerName", typeof(String));
                UserName = (String)info.GetValue("UserName", typeof(String));
                Password = (String)info.GetValue("Password", typeof(String));
                FromAddress = (String)info.GetValue("FromAddress", typeof(String));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR EMailSettingsInformation EMailSettingsInformation - " + e.Message);
            }
        }

        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {

        }

        #endregion

        /// <summary>
        /// The key names written here must match the ones the serialization constructor reads; the
        /// order of the calls does not matter.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("SendEMailNotifications", SendEMailNotifications, typeof(bool));                 
                info.AddValue("UseStartTls", UseStartTls, typeof(bool));
                info.AddValue("UseSSL", UseSSL, typeof(bool));
                info.AddValue("AuthLogin", AuthLogin, typeof(bool));
                info.AddValue("ServerTimeout", ServerTimeout, typeof(int));
                info.AddValue("ServerPort", ServerPort, typeof(int));
                info.AddValue("ServerName", ServerName, typeof(String));
                info.AddValue("UserName", UserName, typeof(String));
                info.AddValue("Password", Password, typeof(String));
                info.AddValue("FromAddress", FromAddress, typeof(String));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR EMailSettingsInformation GetObjectData - " + e.Message);
            }
        }
    }

    #endregion

    #region TestEventArgs Class

    /// <summary>
    /// Event data saying whether a test targets e-mail (Email true) or not, and which contact it is
    /// for.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class TestEventArgs : EventArgs
    {
        public bool Email;
        public ContactInformation ContactInfo;

        public TestEventArgs(bool Email, ContactInformation ContactInfo)
        {
            this.Email = Email;
            this.ContactInfo = ContactInfo;
        }
    }

    #endregion

    #region GSMConnectionStatusEventArgs Class

    /// <summary>
    /// Event data that carries only whether the GSM connection is up.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GSMConnectionStatusEventArgs : EventArgs
    {
        public bool Connected;

        public GSMConnectionStatusEventArgs(bool Connected)
        {
            this.Connected = Connected;
        }
    }

    #endregion

    #region GSMInformation Class

    /// <summary>
    /// Serial-port settings for a GSM device and its optional PIN.
    /// </summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GSMInformation : ISerializable
    {
        public bool GSMEnabled;
        public int PortNumber;
        public int BaudRate;
        public int CommTimeout;
        public bool RequiresPin;
        public String PinCode;

        public GSMInformation()
        {
        }

        /// <summary>
        /// Leaves RequiresPin false and PinCode null; set those separately when a PIN is needed.
        /// </summary>
        public GSMInformation(bool GSMEnabled, int PortNumber, int BaudRate, int CommTimeout)
        {
            this.GSMEnabled = GSMEnabled;
            this.PortNumber = PortNumber;
            this.BaudRate = BaudRate;
            this.CommTimeout = CommTimeout;
        }

        #region GSMInformation class constructors

        /// <summary>
        /// Reads PinCode first. If any key is missing, that field and all later ones keep their
        /// type defaults, and the error is logged.
        /// </summary>
        public GSMInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                PinCode = (String)info.GetValue("PinCode", typeof(String));
                RequiresPin = (bool)info.GetValue("RequiresPin", typeof(bool));
                GSMEnabled = (bool)info.GetValue("GSMEnabled", typeof(bool));
                PortNumber = (int)info.GetValue("PortNumber", typeof(int));
                BaudRate = (int)info.GetValue("BaudRate", typeof(int));
                CommTimeout = (int)info.GetValue("CommTimeout", typeof(int));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR GSMInformation GSMInformation - " + e.Message);
            }
        }

        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {

        }

        #endregion

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("PinCode", PinCode, typeof(String));
                info.AddValue("RequiresPin", RequiresPin, typeof(bool));
                info.AddValue("GSMEnabled", GSMEnabled, typeof(bool));
                info.AddValue("PortNumber", PortNumber, typeof(int));
                info.AddValue("BaudRate", BaudRate, typeof(int));
                info.AddValue("CommTimeout", CommTimeout, typeof(int));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR GSMInformation GetObjectData - " + e.Message);
            }
        }
    }

    #endregion

    #region GraphInformation Class

    /// <summary>
    /// A named graph and the plot settings it is built from. The tree node is runtime-only and is
    /// null after loading.
    /// </summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GraphInformation : ISerializable, IDeserializationCallback
    {
        public String GraphName;
        public SList<BasePlotInformation> GraphPlotInfoArray;
        [NonSerialized]
        public TreeNode GraphTreeNode;

        #region GraphInformation class constructors
        /// <summary>
        /// Copies ten display and scale settings from each PlotInformation into a new
        /// BasePlotInformation, keeping the input order. Only these copies are stored, not the
        /// PlotInformation objects.
        /// </summary>
        public GraphInformation(String GraphName, List<PlotInformation> PlotInfoArray)
        {
            this.GraphName = GraphName;
            GraphPlotInfoArray = new SList<BasePlotInformation>();
            BasePlotInformation NewBasePlotInfo;
            foreach (PlotInformation CurrentPlotInfo in PlotInfoArray)
            {
                NewBasePlotInfo = new BasePlotInformation();
                NewBasePlotInfo.SerialNumber = CurrentPlotInfo.SerialNumber;
                NewBasePlotInfo.PlotSensorInfo = CurrentPlotInfo.SensorInfo;
                NewBasePlotInfo.ScaleMinimum = CurrentPlotInfo.ScaleMinimum;
                NewBasePlotInfo.ScaleMaximum = CurrentPlotInfo.ScaleMaximum;
                NewBasePlotInfo.MinimumSample = CurrentPlotInfo.MinimumSample;
                NewBasePlotInfo.MaximumSample = CurrentPlotInfo.MaximumSample;
                NewBasePlotInfo.Autoscale = CurrentPlotInfo.Autoscale;
                NewBasePlotInfo.PlotColor = CurrentPlotInfo.PlotColor;
                NewBasePlotInfo.PlotWidth = CurrentPlotInfo.PlotWidth;
                NewBasePlotInfo.MinimumRangeToDisplay = CurrentPlotInfo.MinimumRangeToDisplay;
                GraphPlotInfoArray.Add(NewBasePlotInfo);
            }
            
        }

        public GraphInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                GraphName = (String)info.GetValue("GraphName", typeof(String));
                GraphPlotInfoArray = (SList<BasePlotInformation>)info.GetValue("GraphPlotInfoArray", typeof(SList<BasePlotInformation>));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR GraphInformation GraphInformation - " + e.Message);
            }
        }

        /// <summary>
        /// The IDeserializationCallback hook. It does nothing, so GraphTreeNode must be set again
        /// after loading.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
        }

        #endregion

        /// <summary>
        /// Only the name and the plot list are written. Anything else, including GraphTreeNode, is
        /// absent after deserialization.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("GraphName", GraphName, typeof(String));
                info.AddValue("GraphPlotInfoArray", GraphPlotInfoArray, typeof(SList<BasePlotInformation>));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR GraphInformation GetObjectData - " + e.Message);
            }
        }
    }

    #endregion
}
