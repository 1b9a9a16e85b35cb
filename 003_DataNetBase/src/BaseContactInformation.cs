using System;
using System.Text;
using System.Runtime.Serialization;
using DataNetBase.Devices;
using System.ComponentModel;

namespace DataNetBase
{
    /// <summary>
    /// Contains the base description for a contact.
    /// </summary>
    [Serializable][Browsable(false)][EditorBrowsable(EditorBrowsableState.Never)]
    public class BaseContactInformation : ISerializable
    {
        /// <summary>How a contact list is reached.</summary>
        public enum Type : byte { EMail, SMS, GSM }

        ///<summary>Holds the contact name</summary>
        private string _Name;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        ///<summary>Random generator used to get new ID's</summary>
        private static Random IDGenerator = new Random();

        ///<summary>Unique number assigned to each new contact.</summary>
        private int _ContactID = 0;

        /// <summary>
        /// Gets or sets the contact identifier.
        /// </summary>
        /// <value>
        /// The contact identifier.
        /// </value>
        public int ContactID 
        {
            get {return _ContactID; }
            set { _ContactID = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseContactInformation"/> class.
        /// </summary>
        public BaseContactInformation()
        {
            // Each new contact gets a nonzero ID. The deserialization constructor does not call
            // this, so a stored contact keeps its stored ID.
            GenerateNewID();
        }

        /// <summary>
        /// Generates a new identifier.
        /// </summary>
        public void GenerateNewID()
        {
            // An ID is assigned only while ContactID is 0, so calling this on a contact that
            // already has an ID changes nothing. Next(1, Int32.MaxValue) never returns 0, so the
            // loop runs once. IDs are random and are not checked against other contacts.
            while (ContactID == 0)
                ContactID = IDGenerator.Next(1, Int32.MaxValue);          
        }

        /// <summary>Gets the name of a contact. If it is a group, to beginning part of the string is a group identifier in the language chosen by the user.</summary>
        /// <value>The name.</value>
        public string GetName
        {
            get
            {
                // For groups, the localized text MSG832 is put in front of the name. Name itself
                // is unchanged.
                if (this is GroupContactsInformation) return Settings.SettingsFile.BaseSettings.GetString("MSG832") + Name;
                else return Name;
            }
        }
        /// <summary>Initializes a new instance of the <see cref="BaseContactInformation" /> class.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="ctxt">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        public BaseContactInformation(SerializationInfo info, StreamingContext ctxt)
        {
            // Name is read before ContactID. If the ID key is missing, the name is kept, the ID
            // stays 0, and no new ID is generated.
            try
            {
                Name = (string)info.GetValue("Name", typeof(string));
                ContactID = (int)info.GetValue("ContactID", typeof(int));
            }
            catch (Exception ERR)
            {
                GenericDevice.WriteToLog("ERROR BaseContactInformation BaseContactInformation - " + ERR.Message);
            }
        }

        /// <summary>
        /// Runs after this instance has been deserialized.
        /// </summary>
        /// <param name="ctxt">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {
        }

        /// <summary>
        /// Populates a System.Runtime.Serialization.SerializationInfo with the data needed to serialize the target 
        /// object.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="ctxt">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // This is virtual so derived contact types can add their own values. An override that
            // does not call this method leaves Name and ContactID unwritten.
            try
            {
                info.AddValue("Name", Name, typeof(string));
                info.AddValue("ContactID", ContactID, typeof(int));
            }
            catch (Exception ERR)
            {
                GenericDevice.WriteToLog("ERROR BaseContactInformation GetObjectData - " + ERR.Message);
            }
        }
    }
}
