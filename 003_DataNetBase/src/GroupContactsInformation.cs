/*
 * Represents a named group of contacts stored in an SList<ContactInformation>, with Name inherited
 * from BaseContactInformation. The two ordinary constructors build either an empty group or one
 * from an existing list and a name. The serialization constructor and GetObjectData add the
 * contact list to the base class's serialized data under the name "ContactList".
 */
using System;
using System.Linq;
using DataNetBase.Devices;

namespace DataNetBase
{
    /// <summary>
    /// GroupContactsInformation class that conatins a number of contacts and has specific working hours and vacation date,
    /// if a device has a group contact associated to it then the events will only be sent to the contacts inside the group
    /// if the group allows it 
    /// </summary>
    [Serializable, System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class GroupContactsInformation : BaseContactInformation
    {
        #region data
        public SList<ContactInformation> ContactList = null;
        #endregion data
        #region constructors
        public GroupContactsInformation()
        {
            ContactList = new SList<ContactInformation>();
            // Name starts empty rather than null.
            Name = "";
        }
        public GroupContactsInformation(SList<ContactInformation> ContactList, string GroupName)
        {
            // Stores the range covering all elements, 0 to Count, rather than the passed list
            // object itself.
            this.ContactList = ContactList.GetRange(0, ContactList.Count);
            this.Name = GroupName;
        }
        #endregion constructors

        #region serialization
        public GroupContactsInformation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) :
            base(info, ctxt)
        {
            try
            {
                // If this read fails, the error is only logged and ContactList keeps its
                // initializer value null, so callers must allow for a null list after
                // deserialization.
                ContactList = (SList<ContactInformation>)info.GetValue("ContactList", typeof(SList<ContactInformation>));


            }
            catch (Exception e)
            {
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR GroupContactsInformation BaseContactInformation - " + e.Message);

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
                base.GetObjectData(info, ctxt);

                // Written after the base data, under the same name the serialization constructor
                // reads.
                info.AddValue("ContactList", ContactList, typeof(SList<ContactInformation>));

            }
            catch (Exception e)
            {
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR GroupContactsInformation GetObjectData - " + e.Message);

            }
        }
        #endregion serialization
    }
}
