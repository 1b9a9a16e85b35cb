/*
 * Custom binary serialization for GenericDevice through ISerializable and the serialization
 * callbacks. Before writing, OnSerializingMethod copies the live icon box positions into fields,
 * then GetObjectData stores each field under a string key. Reading runs the special constructor,
 * which restores the same keys, falls back to the alternative setup and event lists and tolerates
 * a few missing optional keys. Afterwards OnDeserialized marks the device offline and
 * OnDeserialization merges the serialized lists, fills in missing label positions and swaps the
 * contact lists for the application's real contact objects. Keys written here must match the keys
 * read in the constructor.
 */
using DataNetBase.Defintions;
using DataNetBase.DeviceIconBox;
using DataNetBase.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace DataNetBase.Devices
{
    public partial class GenericDevice
    {
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static object LoggerStatesResourceLock = new object();
        /// <summary>
        /// One day, built as 1 day, 0 hours, 0 minutes, 0 seconds.
        /// </summary>
        public static readonly TimeSpan DayTimeSpan = new TimeSpan(1, 0, 0, 0);
        public static int IconBoxSize = 64;

        /// <summary>
        /// Runs instead of the normal constructor, but field initializers still run, so every list
        /// already has an empty instance before these reads.
        /// </summary>
        public GenericDevice(SerializationInfo info, StreamingContext ctxt)
        {
            // Reads happen under the per-instance lock.
            lock (GenericDeviceLock)
            {
                // SerializationInfo.GetValue throws SerializationException for a missing key; any
                // required key missing here ends the remaining reads, shows the message in a
                // message box and leaves the later fields at their initializer values.
                try
                {
                    Tag = (string)info.GetValue("Tag", typeof(string));
                    UID = (string)info.GetValue("UID", typeof(string));
                    SerialNumber = (uint)info.GetValue("SerialNumber", typeof(uint));
                    FirmwareVersion = (float)info.GetValue("FirmwareVersion", typeof(float));
                    AssemblyVersion = (byte)info.GetValue("AssemblyVersion", typeof(byte));
                    PCBVersion = (byte)info.GetValue("PCBVersion", typeof(byte));
                    Comment = (string)info.GetValue("Comment", typeof(string));
                    BatteryLevel = (byte)info.GetValue("BatteryLevel", typeof(byte));
                    DataFilesDatesArray = (List<DateTime>)info.GetValue("DataFilesDatesArray", typeof(List<DateTime>));
                    IconLocationOnMap = (Point)info.GetValue("IconLocationOnMap", typeof(Point));
                    IconRelativeXLocationOnMap = (float)info.GetValue("IconRelativeXLocationOnMap", typeof(float));
                    IconRelativeYLocationOnMap = (float)info.GetValue("IconRelativeYLocationOnMap", typeof(float));
                    LabelRelativeXLocationOnMap = (float)info.GetValue("LabelRelativeXLocationOnMap", typeof(float));
                    LabelRelativeYLocationOnMap = (float)info.GetValue("LabelRelativeYLocationOnMap", typeof(float));
                    // GetObjectData writes either the Serialized pair or the live pair, so a
                    // missing Serialized key makes the code read the live pair instead; if both
                    // are missing, the initializer lists stay.
                    try
                    {
                        SerializedSetupInfoList = (GenericDeviceSetupInformationListWrapper)info.GetValue("SerializedSetupInfoList", typeof(GenericDeviceSetupInformationListWrapper));
                        SerializedEventList = (EventInformationList)info.GetValue("SerializedEventList", typeof(EventInformationList));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            SetupInfoList = (GenericDeviceSetupInformationListWrapper)info.GetValue("SetupInfoList", typeof(GenericDeviceSetupInformationListWrapper));
                            EventList = (EventInformationList)info.GetValue("EventList", typeof(EventInformationList));
                        }
                        catch (Exception ex)
                        {
                            WriteToLog("ERROR DataNetBase.Devices.GenericDevice Deserialization constructor GenericDevice" + ex.Message);
                        }
                    }
                    BatterySMSContactList = (SList<BaseContactInformation>)info.GetValue("BatterySMSContactList", typeof(SList<BaseContactInformation>));
                    BatteryEMailContactList = (SList<BaseContactInformation>)info.GetValue("BatteryEMailContactList", typeof(SList<BaseContactInformation>));
                    ConnectivitySMSContactList = (SList<BaseContactInformation>)info.GetValue("ConnectivitySMSContactList", typeof(SList<BaseContactInformation>));
                    ConnectivityEMailContactList = (SList<BaseContactInformation>)info.GetValue("ConnectivityEMailContactList", typeof(SList<BaseContactInformation>));
                    SMSBatteryAlarm = (bool)info.GetValue("SMSBatteryAlarm", typeof(bool));
                    EMailBatteryAlarm = (bool)info.GetValue("EMailBatteryAlarm", typeof(bool));
                    SMSConnectivityAlarm = (bool)info.GetValue("SMSConnectivityAlarm", typeof(bool));
                    EMailConnectivityAlarm = (bool)info.GetValue("EMailConnectivityAlarm", typeof(bool));
                    UnknownDevice = (bool)info.GetValue("UnknownDevice", typeof(bool));
                    ManualFirmwareUpdate = (bool)info.GetValue("ManualFirmwareUpdate", typeof(bool));
                    TargetVersion = (float)info.GetValue("TargetVersion", typeof(float));
                    LeftNetwork = (bool)info.GetValue("LeftNetwork", typeof(bool));
                    StackVersion = (float)info.GetValue("StackVersion", typeof(float));
                    // Data without this key gets IsDeviceIconBoxLoadable set to true.
                    try { IsDeviceIconBoxLoadable = (bool)info.GetValue("IsDeviceIconBoxLoadable", typeof(bool)); }
                    catch
                    {
                        try { IsDeviceIconBoxLoadable = true; }
                        catch { }
                    }

                    // Both keys are optional; if FWRevision is missing, MemorySize is not read
                    // either and both keep their defaults.
                    try
                    {
                        FWRevision = (byte)info.GetValue("FWRevision", typeof(byte));
                        MemorySize = (MemorySizeInfo)info.GetValue("MemorySize", typeof(MemorySizeInfo));
                    }
                    catch { }
                }
                catch (Exception ex)
                { MessageBox.Show(ex.Message); }
            }
        }

        [OnDeserialized()]
        public void OnDeserialized(StreamingContext context)
        {
            // Assigns the field rather than Offline, so no redraw, event or device count refresh
            // happens while the object graph is still being rebuilt.
            _Offline = true;
        }

        [OnSerializing()]
        public void OnSerializingMethod(StreamingContext context)
        {
            // Copies the icon box's current location and relative positions into the fields so
            // GetObjectData saves where the icon actually is; without an icon box, the stored
            // values are kept.
            if (DeviceIconBox != null)
            {
                IconLocationOnMap = DeviceIconBox.Location;
                IconRelativeXLocationOnMap = DeviceIconBox.RelativeX;
                IconRelativeYLocationOnMap = DeviceIconBox.RelativeY;
                LabelRelativeXLocationOnMap = DeviceIconBox.DeviceLabelRelativeX;
                LabelRelativeYLocationOnMap = DeviceIconBox.DeviceLabelRelativeY;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnDeserialization(Object sender)
        {
            // Appends rather than replaces, so any entries already in EventList and SetupInfoList
            // are kept ahead of the restored ones.
            if (SerializedEventList != null && SerializedEventList.Count > 0)
            {
                EventList.AddRange(SerializedEventList.ToArray());
            }
            if (SerializedSetupInfoList != null && SerializedSetupInfoList.DeviceSetupInfoList != null && SerializedSetupInfoList.DeviceSetupInfoList.Count > 0)
            {
                SetupInfoList.DeviceSetupInfoList.AddRange(SerializedSetupInfoList.DeviceSetupInfoList.ToArray());
            }
            // Backward compatibility methods
            if (LabelRelativeXLocationOnMap == 0.0f && LabelRelativeYLocationOnMap == 0.0f)
            {
                LabelRelativeXLocationOnMap = IconRelativeXLocationOnMap;
                LabelRelativeYLocationOnMap = IconRelativeYLocationOnMap;
            }
            try
            {
                // Each saved contact list is passed to GetRealContactList and replaced by the list
                // it returns; a failure is caught so the rest of deserialization is unaffected.
                BatterySMSContactList = SettingsFile.BaseSettings.GetRealContactList(BatterySMSContactList);
                BatteryEMailContactList = SettingsFile.BaseSettings.GetRealContactList(BatteryEMailContactList);
                ConnectivitySMSContactList = SettingsFile.BaseSettings.GetRealContactList(ConnectivitySMSContactList);
                ConnectivityEMailContactList = SettingsFile.BaseSettings.GetRealContactList(ConnectivityEMailContactList);
            }
            catch (Exception ex)
            {
                WriteToLog("ERROR GenericDevice OnDeserialization - " + ex.Message);
            }
        }

        /// <summary>
        /// Keys must match the names the deserialization constructor reads; adding a field means
        /// adding it in both places.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("Tag", Tag, typeof(string));
                info.AddValue("UID", UID, typeof(string));
                info.AddValue("SerialNumber", SerialNumber, typeof(uint));
                info.AddValue("FirmwareVersion", FirmwareVersion, typeof(float));
                info.AddValue("AssemblyVersion", AssemblyVersion, typeof(byte));
                info.AddValue("PCBVersion", PCBVersion, typeof(byte));
                info.AddValue("FWRevision", FWRevision, typeof(byte));
                info.AddValue("Comment", Comment, typeof(string));
                info.AddValue("BatteryLevel", BatteryLevel, typeof(byte));
                info.AddValue("DataFilesDatesArray", DataFilesDatesArray, typeof(List<DateTime>));
                info.AddValue("IconLocationOnMap", IconLocationOnMap, typeof(Point));
                info.AddValue("IconRelativeXLocationOnMap", IconRelativeXLocationOnMap, typeof(float));
                info.AddValue("IconRelativeYLocationOnMap", IconRelativeYLocationOnMap, typeof(float));
                info.AddValue("LabelRelativeXLocationOnMap", LabelRelativeXLocationOnMap, typeof(float));
                info.AddValue("LabelRelativeYLocationOnMap", LabelRelativeYLocationOnMap, typeof(float));
                // SerializableDataFile decides which pair of lists is stored, and the constructor
                // reads whichever pair it finds.
                if (SerializableDataFile)
                {
                    info.AddValue("SerializedSetupInfoList", SerializedSetupInfoList, typeof(GenericDeviceSetupInformationListWrapper));
                    info.AddValue("SerializedEventList", SerializedEventList, typeof(EventInformationList));
                }
                else
                {
                    info.AddValue("SetupInfoList", SetupInfoList, typeof(GenericDeviceSetupInformationListWrapper));
                    info.AddValue("EventList", EventList, typeof(EventInformationList));
                }
                info.AddValue("BatterySMSContactList", BatterySMSContactList, typeof(SList<BaseContactInformation>));
                info.AddValue("BatteryEMailContactList", BatteryEMailContactList, typeof(SList<BaseContactInformation>));
                info.AddValue("ConnectivitySMSContactList", ConnectivitySMSContactList, typeof(SList<BaseContactInformation>));
                info.AddValue("ConnectivityEMailContactList", ConnectivityEMailContactList, typeof(SList<BaseContactInformation>));
                info.AddValue("SMSBatteryAlarm", SMSBatteryAlarm, typeof(bool));
                info.AddValue("EMailBatteryAlarm", EMailBatteryAlarm, typeof(bool));
                info.AddValue("SMSConnectivityAlarm", SMSConnectivityAlarm, typeof(bool));
                info.AddValue("EMailConnectivityAlarm", EMailConnectivityAlarm, typeof(bool));
                info.AddValue("UnknownDevice", UnknownDevice, typeof(bool));
                info.AddValue("ManualFirmwareUpdate", ManualFirmwareUpdate, typeof(bool));
                info.AddValue("TargetVersion", TargetVersion, typeof(float));
                info.AddValue("LeftNetwork", LeftNetwork, typeof(bool));
                info.AddValue("StackVersion", StackVersion, typeof(float));
                info.AddValue("IsDeviceIconBoxLoadable", IsDeviceIconBoxLoadable, typeof(bool));
                info.AddValue("MemorySize", MemorySize, typeof(MemorySizeInfo));
            }
            catch (Exception ex)
            { WriteToLog("ERROR GenericDevice GetObjectData - " + ex.Message); }
        }
    }
}
