/*
 * Keeps a serializable, ordered list of email profiles and sends mail through the one that
 * SelectedIndex points at. Every send call quietly does nothing when the list is empty or no
 * profile can be selected. Subject and body text for device mails come from the selected profile's
 * templates. ReplaceAdd leaves a single entry for the Name it adds, and after deserialization it
 * merges in the default accounts from the software settings. Serialization stores the items
 * through the base list plus SelectedIndex, and each stored profile is re-initialized before the
 * defaults are merged.
 */
using SoftwareSpace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DataNetBase.Devices;
using DataNetBase.Settings;

namespace DataNetBase.Communication
{
    /*
     * Multiple email profiles are allowed per software. The profiles are serializable so a user does not have to enter
     * his username and password everytime.
     */
    [Serializable]
    public class EmailProfileInformationManager : SList<EmailProfileInformation>, ISerializable
    {
        #region Properties
        /// <summary>
        /// Position of the active profile; Update and deserialization write it, and reading
        /// SelectedProfile may reset it to 0.
        /// </summary>
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Null when no profile can be selected, so callers can test the name alone.
        /// </summary>
        public string SelectedProfileName
        {
            get
            {
                return (SelectedProfile == null) ? null : SelectedProfile.Name;
            }
        }
        /// <summary>
        /// Reading this has a side effect: an index past the end is rewritten to 0. With 2 profiles
        /// and SelectedIndex 3, it becomes 0 and the first profile is returned. With an empty list,
        /// index 0 is kept but the lookup throws, and the catch turns that, or any other lookup
        /// failure, into null.
        /// </summary>
        public EmailProfileInformation SelectedProfile
        {
            get
            {
                try
                {
                    if (SelectedIndex >= Count) SelectedIndex = 0;//hack when users deserialize old settings but the email profiles are from the software space
                    return this[SelectedIndex];
                }
                catch (Exception) { return null; }
            }
        }
        /// <summary>
        /// True as soon as one profile exists, whether or not SelectedIndex is valid, which is why
        /// the send methods also check SelectedProfile.
        /// </summary>
        public bool Active
        {
            get
            {
                return this.Count > 0;
            }
        }
        #endregion
        #region Constructors/Initializer
        public EmailProfileInformationManager()
            : base()
        {
            SelectedIndex = 0;
        }
        #endregion
        #region Email Management

        public void RegisterDevice(EmailProfileInformation.OnEmailSent OnSendEvent)
        {
        }
        public void UnregisterDevice(EmailProfileInformation.OnEmailSent OnSendEvent)
        {
        }
        public void SendEmail(EMailMessageInformation MsgInfo)
        {
            if (Active && SelectedProfile != null)
                SelectedProfile.SendEmail(MsgInfo);
        }
        /// <summary>
        /// Forwards every argument unchanged to the selected profile; nothing is sent when no
        /// profile is selected.
        /// </summary>
        public void SendEmail(GenericDevice DeviceInfo, string Subject, string TextMessage, List<BaseContactInformation> ContactList, List<string> Attachments, bool CheckIfContactWorks)
        {
            if (Active && SelectedProfile != null)
                SelectedProfile.SendEmail(DeviceInfo, Subject, TextMessage, ContactList, Attachments, CheckIfContactWorks);
        }
        /// <summary>
        /// DeviceInfo must not be null. Its serial number feeds the subject, and its comment and
        /// serial number feed the body, in that order, as template arguments.
        /// </summary>
        public void SendEmail(GenericDevice DeviceInfo, List<BaseContactInformation> ContactList, List<string> Attachments, bool CheckIfContactWorks)
        {
            this.SendEmail(DeviceInfo, GetSubject(DeviceInfo.SerialNumber.ToString()), GetBody(DeviceInfo.Comment, DeviceInfo.SerialNumber.ToString()), ContactList, Attachments, CheckIfContactWorks);
        }
        /// <summary>
        /// Returns an empty string instead of a template result when there is no selected profile.
        /// </summary>
        private string GetBody(string comment, string sn)
        {
            if (Active && SelectedProfile != null)
                return SelectedProfile.GetBody(new string[] { comment, sn });
            return string.Empty;
        }
        private string GetSubject(string sn)
        {
            if (Active && SelectedProfile != null)
                return SelectedProfile.GetSubject(new string[] { sn });
            return string.Empty;
        }
        /// <summary>
        /// Uses the profile passed in rather than the selected one, reloading it first so the test
        /// uses its current settings.
        /// </summary>
        public void SendTestEmail(EmailProfileInformation EmailProfileInfo, ContactInformation ContactInfo)
        {
            EmailProfileInfo.Reload();
            EmailProfileInfo.SendTestEmail(ContactInfo);
        }

        /// <summary>
        /// Checks the index bounds directly instead of reading SelectedProfile, so an out-of-range
        /// index is never reset here. Failures are only written to the console.
        /// </summary>
        public void SendEmail(string emailAddress, string emailSubject, string emailMessage)
        {
            try
            {
                if ((this.Count > this.SelectedIndex) && (this.SelectedIndex >= 0) && (this[this.SelectedIndex] != null))
                    this[this.SelectedIndex].SendEmail(emailAddress, emailSubject, emailMessage);
            }
            catch (Exception e)
            {
                System.Console.Write(e.Message);
            }
        }
        #endregion
        #region Email Profile
        /// <summary>
        /// Replaces the whole list and then selects the entry whose Name matches the given profile.
        /// The list is already replaced when Reload runs, so a reload failure (written to the
        /// console) does not undo it.
        /// </summary>
        public void Update(List<EmailProfileInformation> list, EmailProfileInformation emailProfileInformation)
        {
            base.Clear();
            base.AddRange(list);
            this.SelectedIndex = base.FindIndex(x => x.Name == emailProfileInformation.Name);
            try
            {
                emailProfileInformation.Reload();
            }
            catch (Exception e)
            {
                System.Console.Write(e.Message);
            }
            
        }

        public void ReplaceAdd(SMTPSettings profileInfo)
        {

            this.ReplaceAdd(new EmailProfileInformation(profileInfo));

        }

        /// <summary>
        /// Puts the profile where the first same-named entry was, after removing every entry with
        /// that name. A name not yet present goes to the front. Example: [A, B, A2] with A2 named
        /// like A, replacing A gives index 0, leaves [B], and ends as [new A, B].
        /// </summary>
        public void ReplaceAdd(EmailProfileInformation profileInfo)
        {
            List<EmailProfileInformation> resultList = this.FindAll(x => x.Name == profileInfo.Name);

            int index = 0;

            if (resultList.Count > 0)
            {
                index = this.IndexOf(resultList[0]);
                this.RemoveAll(x => x.Name == profileInfo.Name);
            }

            this.Insert(index, profileInfo); 
        }
        private void DiscardRedundant()
        {
        }
        #endregion

        #region ISerializable Members
        /// <summary>
        /// The base constructor restores the items first. If the "SelectedIndex" value cannot be
        /// read, the error is logged and the index keeps its default of 0.
        /// </summary>
        public EmailProfileInformationManager(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)//this reads/deserializes all the items of Email Info
        {
            try
            {
                SelectedIndex = (int)info.GetValue("SelectedIndex", typeof(int));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR EmailProfileInformationManager EmailProfileInformationManager - " + e.Message);
            }
        }
        /// <summary>
        /// Called after the EmailProfileInformationManager has been deserialized.
        /// Initializes every profile and then adds or replaces the default email accounts.
        /// </summary>
        /// <param name="ctxt"></param>
        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {
            // Existing profiles are initialized before the defaults are merged, so ReplaceAdd
            // swaps out already initialized entries by name.
            foreach (EmailProfileInformation item in this)
            {
                item.Initialize(); 
            }

            this.DiscardRedundant();

            //add/update new profiles
            foreach (SoftwareSpace.SMTPSettings profileInfo in SettingsFile.BaseSettings.SoftwareInfo.DefaultEmailAccounts)
            {

                ReplaceAdd(profileInfo);
                
            }
        }
        /// <summary>
        /// Writes the items through the base list, then SelectedIndex under the same key the
        /// deserializing constructor reads. Errors are logged, not thrown.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                base.GetObjectData(info, ctxt);
                info.AddValue("SelectedIndex", (object)SelectedIndex, typeof(int));
            }
            catch (Exception e) { GenericDevice.WriteToLog("ERROR EmailProfileInformationManager GetObjectData - " + e.Message); }
        }
        #endregion
    }
}
