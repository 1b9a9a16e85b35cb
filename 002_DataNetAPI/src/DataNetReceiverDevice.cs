using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Timers;

using DataNetBase.Devices;

namespace DataNetAPI
{
    #region Device
    /// <summary>
    /// Class holding the DataNet(C) device information
    /// </summary>
    [Serializable()]
    public class DataNetReceiverDevice : DataNetDevice, System.Runtime.Serialization.ISerializable
    {
        #region public fields

        #region Browsable Fields
        /// <summary>
        /// Holds DataNetNetworkInfo Information.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public DataNetNetworkInformation _DataNetNetworkInfo;
        #endregion

        /// <summary>
        /// Network Information
        /// </summary>
        public DataNetNetworkInformation DataNetNetworkInfo
        {
            get
            {
                return _DataNetNetworkInfo;
            }
            set
            {
                _DataNetNetworkInfo = value;
            }
        }

        /// <summary>
        /// Returns List of Loggers that this device is allowed to receiver data from.
        /// Here we will automatically make substituting coordinators use the Network Filter as their logger filter.
        /// In theory there is no need to even store the filter in .dat files, but I will do it to be on the safer side.
        /// </summary>
        public List<uint> FilterDeviceList
        {
            get
            {
                // A substitute receiver never uses its own list while a non-substitute receiver
                // with an equal channel and network ID exists in the global device list; the first
                // such match wins, and its live list object is returned, so changes made through
                // it change the original receiver's filter.
                if (IsSubstituteReceiver)
                {
                    // Equality here is DataNetNetworkInformation.Equals, which compares channel
                    // and both ID bytes but ignores lock status.
                    foreach (DataNetDevice DataNetDeviceInfoToCheck in SettingsFile.DataNetAPISettings.DataNetDeviceInfoList)
                    {
                        if (DataNetDeviceInfoToCheck is DataNetReceiverDevice)
                        {
                            DataNetReceiverDevice DataNetReceiverInfoToCheck = (DataNetReceiverDevice)DataNetDeviceInfoToCheck;

                            // Don't check substitute devices, they have the SubstituteCoordinator.FilterList copied over from the original coordinator stored in their FilterDeviceList.
                            if (!DataNetReceiverInfoToCheck.IsSubstituteReceiver)
                            {
                                // We found a coordinator whose network info is identical. Return its FilterDeviceList.
                                if (this.DataNetNetworkInfo.Equals(DataNetReceiverInfoToCheck.DataNetNetworkInfo))
                                {
                                    return DataNetReceiverInfoToCheck._AllowedLoggerList;
                                }
                            }
                        }
                    }

                    // No original receiver has been found.
                    if (_AllowedLoggerList == null)
                    {
                        _AllowedLoggerList = new List<uint>();
                    }
                }
                return _AllowedLoggerList;

            }
            set
            {

                _AllowedLoggerList = value;
                // A null assignment is replaced by an empty list so the getter never hands out
                // null for a non-substitute device.
                if (_AllowedLoggerList == null)
                {
                    _AllowedLoggerList = new List<uint>();
                }
            }
        }

        /// <summary>
        /// User comment string for network.
        /// </summary>
        public String NetworkName
        {
            get
            {
                return _NetworkName;
            }
            set
            {
                _NetworkName = value;
            }
        }

        /// <summary>
        /// Indicates if the device will return a network name.
        /// </summary>
        public bool SupportsNetworkName
        {
            get
            {
                // Strictly greater: firmware 2.4 itself does not qualify, and float comparison
                // means a stored value just above 2.4 would.
                return base.FirmwareVersion > 2.4f;
            }
        }

        /// <summary>
        /// Returns string containing device name information. This string is what is stored into the DB.
        /// For receivers/coordinators, returns network name instead of the comment.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public override string DeviceNameInformationStringForDB
        {
            get
            {
                // Coordinators and substitute receivers store network name and ID in the database
                // so the record identifies the network rather than the unit comment.
                if ((DeviceType == DeviceTypeEnum.ZigBeeCoordinator) || (DeviceType == DeviceTypeEnum.SubstituteReceiver))
                {
                    return NetworkNameFullString + " ; " + NetworkIDFullString; ;
                }
                else
                {
                    return base.DeviceNameInformationStringForDB;
                }
            }
        }

        /// <summary>
        /// Creates a receiver device from a generic device.
        /// </summary>
        /// <param name="DataNetDeviceInfo">Device to copy from.</param>
        /// <returns>New receiver device.</returns>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public static DataNetReceiverDevice Create(DataNetDevice DataNetDeviceInfo)
        {
            try
            {
                // Merge copies the generic device's data into a new receiver; the network info is
                // then reset to the default of channel 0 and ID 0.0, so any network identity is
                // not carried over.
                DataNetReceiverDevice NewDevice = AuxiliaryLibrary.Tools.Transformation.Merge<DataNetReceiverDevice>(DataNetDeviceInfo);
                NewDevice.DataNetNetworkInfo = new DataNetNetworkInformation();
                return NewDevice;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region non-public fields

        #region Browsable Fields
        /// <summary>
        /// Holds Allowed Logger List Information.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public List<uint> _AllowedLoggerList = new List<uint>();

        /// <summary>
        /// Network user comment.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string _NetworkName = "";
        #endregion

        /// <summary>
        /// Used to control access to the file.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Object DataNetReceiverDeviceLock = new Object();

        #endregion

        #region construction
        /// <summary>
        /// Plain constructor (parameterless)
        /// </summary>
        public DataNetReceiverDevice()
            : base((DeviceTypeEnum)(byte)255, null)
        {
            DataNetNetworkInfo = new DataNetNetworkInformation();

            // Write To Log
            WriteToLog("DataNetReceiverDevice");
        }

        /// <summary>
        /// Parameterized constructor with coordinator reference.
        /// </summary>
        /// <param name="MyCoordinator">Reference to sensor owner.</param>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public DataNetReceiverDevice(Coordinator MyCoordinator)
            : base((DeviceTypeEnum)(byte)255, MyCoordinator)
        {
            DataNetNetworkInfo = new DataNetNetworkInformation();

            // Write To Log
            WriteToLog("DataNetReceiverDevice");
        }


        #endregion

        #region private function members


        #endregion

        #region public functions members
        /// <summary>
        /// Locks/Unlocks network for device joining.
        /// </summary>
        /// <param name="Enable">Enable = true when network is unlocked for receivers to join.</param>
        /// <returns></returns>
        public APIResult LockNetwork(bool Enable)
        {
            // Network commands are only accepted by a real coordinator; substitute receivers are
            // refused even when connected.
            if (this.DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
            {
                return APIResult.Error_CannotPerformRequest;
            }

            // The type check runs before the connection check, so a non-coordinator reports
            // CannotPerformRequest even when disconnected.
            if (this.MyCoordinator == null)
            {
                return APIResult.Error_NeedCoordinatorConnection;
            }

            return MyCoordinator.LockUnlockNetwork(Enable);
        }

        /// <summary>
        /// Forms a new network with a random ID.
        /// </summary>
        /// <returns></returns>
        public APIResult FormNewNetwork()
        {
            if (this.DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
            {
                return APIResult.Error_CannotPerformRequest;
            }

            if (this.MyCoordinator == null)
            {
                return APIResult.Error_NeedCoordinatorConnection;
            }

            return MyCoordinator.FormNewNetwork();
        }

        /// <summary>
        /// Refresh Network.
        /// </summary>
        /// <returns></returns>
        public APIResult RefreshNetwork()
        {
            if (this.DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
            {
                return APIResult.Error_CannotPerformRequest;
            }

            if (this.MyCoordinator == null)
            {
                return APIResult.Error_NeedCoordinatorConnection;
            }

            return MyCoordinator.RefreshNetwork();
        }

        /// <summary>
        /// Set External Alarm Status.
        /// </summary>
        /// <param name="ExternalAlarmStatus"></param>
        /// <returns></returns>
        public APIResult SetExternalAlarmStatus(bool ExternalAlarmStatus)
        {
            if (this.DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
            {
                return APIResult.Error_CannotPerformRequest;
            }

            if (this.MyCoordinator == null)
            {
                return APIResult.Error_NeedCoordinatorConnection;
            }

            return MyCoordinator.SetExternalAlarmStatus(ExternalAlarmStatus);
        }

        /// <summary>
        /// Create the message header.
        /// </summary>
        /// <param name="MessageTime">Alarm time.</param>
        /// <param name="ShowAlarmString">Include alarm string.</param>
        /// <returns>returns message.</returns>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public override string CreateMessageHeader(DateTime MessageTime, bool ShowAlarmString)
        {
            // Header layout is product name with optional alarm text, then a name line, serial
            // line and time line, each ending in a newline.
            string Message;

            // Write The Product Name And Alarm String To Message
            Message = SettingsFile.BaseSettings.ProductName + " ";
            if (ShowAlarmString) Message += SettingsFile.BaseSettings.GetString("MSG265");
            Message += "\n";

            // Receivers with firmware above 2.4 are labelled by network name, older ones by the
            // fixed word Receiver; other devices use their comment.
            if (this.IsReceiver)
            {
                if (this.SupportsNetworkName)
                {
                    Message += "Network " + this.NetworkName + "\n";
                }
                else
                {
                    Message += "Receiver" + "\n";
                }
            }
            else
            {
                Message += SettingsFile.BaseSettings.GetString("MSG103") + " " + this.Comment + " " + "\n";
            }

            Message += SettingsFile.BaseSettings.GetString("MSG529") + " " + this.SerialNumber.ToString() + " " + "\n";

            // Write Message Time
            Message += MessageTime.ToString(SettingsFile.BaseSettings.DateTimeFormat) + " \n";

            return Message;
        }

        /// <summary>
        /// Create the SMS message header.
        /// </summary>
        /// <param name="MessageTime">Alarm time.</param>
        /// <returns>returns message.</returns>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public override string CreateSMSMessageHeader(DateTime MessageTime)
        {
            // Single-line form of the header for SMS, with parts separated by commas, for example
            // "Product - Network Cold Room, S/N 1234, " followed by the formatted time.
            string Message;

            // Write The Product Name And Alarm String To Message
            Message = SettingsFile.BaseSettings.ProductName + " - ";

            if (this.IsReceiver)
            {
                if (this.SupportsNetworkName)
                {
                    Message += "Network " + this.NetworkName + ", ";
                }
                else
                {
                    Message += "Receiver" + ", ";
                }
            }
            else
            {
                Message += this.Comment + ", ";
            }

            Message += "S/N " + this.SerialNumber.ToString() + ", ";

            // Write Message Time
            Message += MessageTime.ToString(SettingsFile.BaseSettings.DateTimeFormat);

            return Message;
        }

        /// <summary>
        /// Retrieve a DeviceCapabilities object containing all the dynamically checked capabilities for this device.
        /// </summary>
        /// <returns>DeviceCapabilities</returns>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public override DeviceCapabilityList WhatCanDeviceDo()
        {
            DeviceCapabilityList RetVal = base.WhatCanDeviceDo();

            if (DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
            {
                // In production mode an online coordinator always gets SetNetworkName enabled,
                // regardless of firmware; the Contains check prevents adding it twice.
                if ((SettingsFile.BaseSettings.ProductionMode) && (Offline == false))   // In production mode, only display stuff online capable devices are supposed to do.
                {
                    if (RetVal.Contains(DeviceCapabilitiesEnum.SetNetworkName) == false)
                    {
                        RetVal.Add(DeviceCapabilitiesEnum.SetNetworkName, true, true, SettingsFile.BaseSettings.GetString("MSG032"));
                    }
                }
                else
                {
                    // Outside production mode the capability is listed only after status has been
                    // received, and is enabled only when the firmware supports network names.
                    if ((Offline == false) && (ReceivedStatus))
                    {
                        RetVal.Add(DeviceCapabilitiesEnum.SetNetworkName, true, this.SupportsNetworkName, SettingsFile.BaseSettings.GetString("MSG032"));
                    }
                }
            }

            return RetVal;
        }

        /// <summary>
        /// Set network comment.
        /// </summary>
        /// <returns></returns>
        public APIResult SetReceiverNetworkName(string NewNetworkName)
        {
            // Unlike the network commands, no device type check is made here; only a coordinator
            // connection is required.
            if (this.MyCoordinator == null)
            {
                return APIResult.Error_NeedCoordinatorConnection;
            }

            // The current serial number is passed back unchanged so only the name is altered.
            return MyCoordinator.SetReceiverNetworkNameSerialNumber(this, this.SerialNumber, NewNetworkName);
        }

        /// <summary>
        /// Set network name and serial number.
        /// </summary>
        /// <returns></returns>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public APIResult SetReceiverNetworkNameSerialNumber(string NewComment, uint NewSerialNumber)
        {
            if (this.MyCoordinator == null)
            {
                return APIResult.Error_NeedCoordinatorConnection;
            }

            return MyCoordinator.SetReceiverNetworkNameSerialNumber(this, NewSerialNumber, NewComment);
        }

        #endregion

        #region constructors

        #region Serialization
        /// <summary>
        /// constructor for deserialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public DataNetReceiverDevice(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
            : base(info, ctxt)
        {
            try
            {
                // Any missing key aborts the remaining reads; the exception is only logged, so
                // later fields keep their field-initializer values, and the list can stay null if
                // the stored value was null.
                this.DataNetNetworkInfo = (DataNetNetworkInformation)info.GetValue("DataNetNetworkInfo", typeof(DataNetNetworkInformation));

                this._AllowedLoggerList = (List<uint>)info.GetValue("AllowedLoggerList", typeof(List<uint>));

                this.NetworkName = (String)info.GetValue("NetworkName", typeof(String));
            }
            catch (Exception ex)
            {
                WriteToLog("ERROR DataNetAPI.DataNetReceiverDevice DataNetReceiverDevice - " + ex.Message);
            }
        }

        /// <summary>
        /// Populates a System.Runtime.Serialization.SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="ctxt">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // Serialization is serialized per instance so concurrent saves do not interleave
            // writes to the same info.
            lock (DataNetReceiverDeviceLock)
            {
                try
                {
                    // Let Parent Do Its Stuff
                    base.GetObjectData(info, ctxt);

                    // Key names here must match those read in the deserialization constructor or
                    // saved files will not load these values.
                    info.AddValue("DataNetNetworkInfo", this.DataNetNetworkInfo, typeof(DataNetNetworkInformation));

                    info.AddValue("AllowedLoggerList", this._AllowedLoggerList, typeof(List<uint>));

                    info.AddValue("NetworkName", this.NetworkName, typeof(String));
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so a failed save can produce a partial
                    // record without notifying the caller.
                    WriteToLog("ERROR DataNetAPI.DataNetReceiverDevice GetObjectData - " + ex.Message);
                }
            }
        }

        #endregion

        #endregion
    }
    #endregion

    #region Supporting Classes
    /// <summary>
    /// Class holding the DataNet(C) device network information
    /// </summary>
    [Serializable()]
    public class DataNetNetworkInformation : System.Runtime.Serialization.ISerializable
    {
        #region public fields

        #region Browsable Fields
        /// <summary>
        /// Holds _NetworkChannel Information.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public byte _NetworkChannel = 0;

        /// <summary>
        /// Holds _NetworkID Information.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public byte[] _NetworkID = new byte[2];

        /// <summary>
        /// Network Locked.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool _NetworkLockStatus = false;
        #endregion

        /// <summary>
        /// Network Channel
        /// </summary>
        public Byte NetworkChannel
        {
            get
            {
                return this._NetworkChannel;
            }
            set
            {
                this._NetworkChannel = value;
            }
        }

        /// <summary>
        /// Returns one string Info.
        /// </summary>
        public string NetworkString
        {
            get
            {
                // Format is channel.ID0.ID1 in decimal, e.g. channel 15 with ID bytes 18 and 52
                // gives "15.18.52"; production mode appends the ID in hex, "[1234]".
                string BufferString = this.NetworkChannel.ToString() + "." + this._NetworkID[0].ToString() + "." + this._NetworkID[1].ToString();

                if (SettingsFile.BaseSettings.ProductionMode)
                {
                    BufferString = BufferString + "[" + BitConverter.ToString(this._NetworkID).Replace("-", "") + "]";
                }

                return BufferString;
            }
        }

        /// <summary>
        /// Network lock status.
        /// </summary>
        public bool NetworkLockStatus
        {
            get
            {
                return this._NetworkLockStatus;
            }
            set
            {
                // The change time is stamped only on an actual transition, so repeating the same
                // status keeps the original timestamp.
                if (this._NetworkLockStatus != value)
                {
                    this._NetworkLockStatus = value;
                    this._TimeOfLockUnlockChange = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Time of last lock/unlock change.
        /// </summary>
        public DateTime TimeOfLockUnlockChange
        {
            get
            {
                return this._TimeOfLockUnlockChange;
            }
        }

        /// <summary>
        /// Holds _TimeOfLockUnlockChange Information.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public DateTime _TimeOfLockUnlockChange = DateTime.MinValue;

        #endregion

        #region non-public fields

        #endregion

        #region construction
        /// <summary>
        /// Plain constructor (parameterless)
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public DataNetNetworkInformation()
        {
            this._NetworkChannel = 0;
            this._NetworkID[0] = 0;
            this._NetworkID[1] = 0;
            this._NetworkLockStatus = false;
            this._TimeOfLockUnlockChange = DateTime.MinValue;
        }

        /// <summary>
        /// Override equals to provide checking for network equivalency.
        /// </summary>
        /// <param name="oObject"></param>
        /// <returns></returns>
        public override bool Equals(object oObject)
        {
            // Test for correct object types.
            if (!(oObject is DataNetNetworkInformation))
            {
                return false;
            }

            DataNetNetworkInformation DataNetNetworkInfoToCheck = (DataNetNetworkInformation)oObject;

            if (this._NetworkChannel != DataNetNetworkInfoToCheck._NetworkChannel)
            {
                return false;
            }

            if (this._NetworkID[0] != DataNetNetworkInfoToCheck._NetworkID[0])
            {
                return false;
            }

            if (this._NetworkID[1] != DataNetNetworkInfoToCheck._NetworkID[1])
            {
                return false;
            }

            return true;
        }
        #endregion

        #region non-public member functions
        /// <summary>
        /// Setting network parameters.
        /// </summary>
        /// <param name="NetworkChannel"></param>
        /// <param name="NetworkIDByte1"></param>
        /// <param name="NetworkIDByte2"></param>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool SetNetworkParameters(Byte NetworkChannel, Byte NetworkIDByte1, Byte NetworkIDByte2, bool NetworkIsLocked)
        {
            // The result reports whether the network identity changed; a lock status change alone
            // returns false.
            bool RetValue = (this.NetworkChannel != NetworkChannel) || (this._NetworkID[0] != NetworkIDByte1) || (this._NetworkID[1] != NetworkIDByte2);

            this.NetworkChannel = NetworkChannel;
            this._NetworkID[0] = NetworkIDByte1;
            this._NetworkID[1] = NetworkIDByte2;
            // Set through the property so a lock transition updates the change time.
            this.NetworkLockStatus = NetworkIsLocked;

            return RetValue;
        }


        #endregion

        #region Serialization
        /// <summary>
        /// constructor for deserialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public DataNetNetworkInformation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            try
            {
                this._NetworkChannel = (byte)info.GetValue("_NetworkChannel", typeof(byte));

                // The stored array replaces the default two-byte array; later indexing assumes it
                // holds at least two bytes.
                this._NetworkID = (byte[])info.GetValue("_NetworkID", typeof(byte[]));

                this._NetworkLockStatus = (bool)info.GetValue("_NetworkLockStatus", typeof(bool));

                this._TimeOfLockUnlockChange = (DateTime)info.GetValue("_TimeOfLockUnlockChange", typeof(DateTime));
            }
            catch (Exception ex)
            {
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.DataNetNetworkInformation DataNetNetworkInformation - " + ex.Message);
            }
        }

        /// <summary>
        /// Implements OnDeserialization for ISerializable to allow proper checking and updating of data.
        /// </summary>
        /// <param name="ctxt"></param>
        [System.Runtime.Serialization.OnDeserializedAttribute]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void OnDeserialization(System.Runtime.Serialization.StreamingContext ctxt)
        {
        }

        /// <summary>
        /// Populates a System.Runtime.Serialization.SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="ctxt">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            try
            {
                info.AddValue("_NetworkChannel", this._NetworkChannel, typeof(byte));

                info.AddValue("_NetworkID", this._NetworkID, typeof(byte[]));

                info.AddValue("_NetworkLockStatus", this._NetworkLockStatus, typeof(bool));

                info.AddValue("_TimeOfLockUnlockChange", this._TimeOfLockUnlockChange, typeof(DateTime));
            }
            catch (Exception ex)
            {
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.DataNetNetworkInformation GetObjectData - " + ex.Message);
            }
        }
        #endregion
    }
    #endregion

    #region DataNetEvents
    /// <summary>
    /// EventArgs class for a device changed, published via DataNetAPI.CurrentSensorChanged event.
    /// </summary>
    public class DataNetDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Sensor Device Information
        /// </summary>
        public DataNetDevice DataNetDeviceInfo;

        /// <summary>
        /// DataNetDeviceEventArgs class constructor
        /// </summary>
        public DataNetDeviceEventArgs(DataNetDevice DataNetDeviceInfo)
        {
            this.DataNetDeviceInfo = DataNetDeviceInfo;
        }
    }

    /// <summary>
    /// Structure that hold device sensor data (DataNetDevice). Creates a combined sensor data stream from the different reports that come from the device (ambient temperature, external temperature, humidity, etc. reports).
    /// </summary>
    public struct SampleInfo
    {
        /// <summary>
        /// Sensor Time Sampled
        /// </summary>
        public DateTime SampleTime;

        /// <summary>
        /// Sensor Sample Value
        /// </summary>
        public float SampleValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SampleInfo(DateTime SampleTime, float SampleValue)
        {
            this.SampleTime = SampleTime;
            this.SampleValue = SampleValue;
        }
    }

    /// <summary>
    /// EventArgs class for a new sample of data for a device. Published via DataNetAPI.DataNetDeviceData event.
    /// </summary>
    public class DataNetDeviceDataEventArgs : DataNetDeviceEventArgs
    {
        /// <summary>
        /// Holds all sensor data to be communicated to DataNetAPI consumers.
        /// </summary>
        public List<SampleInfo>[] SensorsDataArray = new List<SampleInfo>[6];

        /// <summary>
        /// DataNetDeviceDataEventArgs class constructor
        /// </summary>
        public DataNetDeviceDataEventArgs(DataNetDevice DataNetDeviceInfo)
            : base(DataNetDeviceInfo)
        {
            // Always six lists, one per sensor slot, each created empty so consumers can add
            // without null checks.
            for (int i = 0; i < 6; i++)
            {
                this.SensorsDataArray[i] = new List<SampleInfo>();
            }
        }
    }

    #endregion

}
