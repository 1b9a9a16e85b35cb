/*
 * Holds device objects and finds them by serial number, network ID, address, device type or UID.
 * Every typed search funnels into FindDevices<TType>(string, PropertyMatchEnum), which reads the
 * chosen property through reflection and compares it with the requested value as text; the typed
 * overloads first convert their argument with ToString. Add keeps at most one device per runtime
 * type and serial number and raises OnDeviceAddedToListEvent before storing it. Get<TType> builds
 * filtered copies through that same Add. WhatCanDevicesDo merges the capability lists of all
 * devices so a menu can reflect the whole selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections;
using System.ComponentModel;
using DataNetBase.Settings;
using DataNetBase;
using System.Reflection;

namespace DataNetBase.Devices
{
    /// <summary>
    /// Carries one GenericLogger to event handlers.
    /// </summary>
    public class GenericLoggerEventArgs : EventArgs
    {
        public GenericLogger DeviceInfo;

        public GenericLoggerEventArgs(GenericLogger DeviceInfo)
        {
            this.DeviceInfo = DeviceInfo;
        }
    }

    [Serializable()]      
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DeviceList<T>: SList<T>, IDeviceList
        where T : GenericDevice, ISerializable
    {
        /// <summary>
        /// Write-only: setting it pushes the value onto every device currently in the list, and
        /// devices added later are not touched.
        /// </summary>
        public bool SerializableDataFile
        {
            set
            {
                foreach (var t in this)
                    t.SerializableDataFile = value;
            }
        }

        /// <summary>
        /// Raised from Add with the new device before it is stored, and only when Add actually
        /// stores it; AddRange does not raise it.
        /// </summary>
        public event OnDeviceAddedToListDelegate OnDeviceAddedToListEvent = null;

        public DeviceList()
            : base()
        {
        }      

        /// <summary>
        /// Deserialization constructor; restoring the items is left to SList&lt;T&gt;.
        /// </summary>
        public DeviceList(SerializationInfo info, StreamingContext ctxt): base( info, ctxt)
        {
           
        }

        /// <summary>
        /// Each device is checked against TType first, so match only ever sees devices of that
        /// type. An exception thrown by match is logged and counts as no match. When nothing
        /// matches, the result is a one-element array holding null rather than an empty array.
        /// </summary>
        public TType[] Find<TType>(Predicate<TType> match) where TType : GenericDevice, ISerializable
        {
            List<T> devices = FindAll(gDevice =>
            {
                try
                {
                    if (gDevice is TType)
                        return match((TType)(object)gDevice);
                    return false;
                }
                catch (Exception ex) { GenericDevice.WriteToLog("ERROR DeviceList Find<TType>1 - " + ex.Message); return false; }
            });

            TType[] devs = devices.OfType<TType>().ToArray();
            if (devs.Length == 0)
                devs = new TType[1] { default(TType) };
            return devs;
        }

        public TType[] FindDevices<TType>(string Value, PropertyMatchEnum MatchType) where TType : GenericDevice, ISerializable
        {
            try
            {
                var bindFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                var type = typeof(TType);
                var properties = type.GetProperties(bindFlags);
                // The enum's integer value indexes PropertyMatchStr, so PropertyMatchEnum and that
                // array must list the properties in the same order. The property is looked up on
                // TType, including non-public ones. If TType has no such property, the result is
                // empty.
                var info = type.GetProperty(PropertyMatch.PropertyMatchStr[(int)MatchType], bindFlags);
                if (info == null) return new TType[] {};
                return (TType[])FindAll(delegate(T DeviceInfo)
                {
                    var ret = false;
                    try
                    {
                        // Value is compared with the property's ToString text, so a serial number
                        // 1234 matches the string "1234". A null property never matches, and a
                        // device whose property cannot be read is logged and skipped.
                        var obj = type.GetProperty(PropertyMatch.PropertyMatchStr[(int)MatchType], bindFlags).GetValue(DeviceInfo, null);
                        ret = obj != null && Value == obj.ToString();
                    }
                    catch (Exception ex)
                    {
                        GenericDevice.WriteToLog("ERROR DeviceList Find<TType>2 - " + ex.Message);
                    }
                    return ret;
                }).OfType<TType>().ToArray();
            }
            catch (Exception e)
            {
                // Any other failure yields an empty array, never null.
                GenericDevice.WriteToLog("ERROR DeviceList Find<TType>3 - " + e.Message);
                return new TType[0];
            }
        }

        /// <summary>
        /// Reads the property as declared on GenericLogger and casts its value to string. Any
        /// exception, including a failure of that cast for a non-string property, is logged and
        /// returns null instead of an array.
        /// </summary>
        public GenericLogger[] FindDevices(string Value, PropertyMatchEnum MatchType)
        {
            try
            {
                return (GenericLogger[])FindAll(delegate(T DeviceInfo)
                {
                    return Value == (string)typeof(GenericLogger).GetProperty(PropertyMatch.PropertyMatchStr[(int)MatchType]).GetValue(DeviceInfo, null);
                }).OfType<GenericLogger>().ToArray();
            }
            catch (Exception ex)
            {
                GenericDevice.WriteToLog("ERROR DeviceList FindDevices - " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the first device with this address. When none matches, indexing the empty array
        /// throws, and the exception is caught to return null.
        /// </summary>
        public T FindDevice(UInt64 Parameter)
        {
            try
            {
                return FindDevices<T>(Parameter)[0];
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Same pattern keyed on NetworkID: the first match, or null when none is found.
        /// </summary>
        public T FindDevice(UInt16 Parameter)
        {
            try
            {
                return FindDevices<T>(Parameter)[0];
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Same pattern keyed on SerialNumber: the first match, or null when none is found.
        /// </summary>
        public T FindDevice(UInt32 Parameter)
        {
            try
            {
                return FindDevices<T>(Parameter)[0];
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Same pattern keyed on the DeviceType name: the first match, or null when none is found.
        /// </summary>
        public T FindDevice(Enum Parameter)
        {
            try
            {
                return FindDevices<T>(Parameter)[0];
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public TType[] FindDevices<TType>(UInt32 SerialNumber) where TType : GenericDevice, ISerializable
        {
            return FindDevices<TType>(SerialNumber.ToString(), PropertyMatchEnum.SerialNumber);
        }

        public TType[] FindDevices<TType>(UInt16 NetworkID) where TType : GenericDevice, ISerializable
        {
            return FindDevices<TType>(NetworkID.ToString(), PropertyMatchEnum.NetworkID);
        }

        public TType[] FindDevices<TType>(UInt64 Address) where TType : GenericDevice, ISerializable
        {
            return FindDevices<TType>(Address.ToString(), PropertyMatchEnum.Address);
        }

        // Enum.ToString() is somwehat dynamic in determining what the underlying data structure is so UInt32, and UInt64 enums are OK.
        public TType[] FindDevices<TType>(Enum DeviceType) where TType : GenericDevice, ISerializable
        {
            return FindDevices<TType>(DeviceType.ToString(), PropertyMatchEnum.DeviceType);
        }

        public TType[] FindDevices<TType>(string UID) where TType : GenericDevice, ISerializable
        {
            return FindDevices<TType>(UID, PropertyMatchEnum.UID);
        }

        public T[] FindDevices(UInt32 SerialNumber)
        {
            return FindDevices<T>(SerialNumber.ToString(), PropertyMatchEnum.SerialNumber);
        }

        /// <summary>
        /// Narrows in two passes: the serial number matches are copied into a temporary list, which
        /// is then searched by device type. For example, two devices sharing serial 500 but of
        /// different types leave only the one whose type name matches.
        /// </summary>
        public T[] FindDevices(UInt32 SerialNumber, Enum DeviceType)
        {
            DeviceList<T> matches = new DeviceList<T>();
            matches.AddRange(FindDevices<T>(SerialNumber.ToString(), PropertyMatchEnum.SerialNumber));
            return matches.FindDevices<T>(DeviceType);
        }

        public T[] FindDevices(UInt16 NetworkID)
        {
            return FindDevices<T>(NetworkID.ToString(), PropertyMatchEnum.NetworkID);
        }

        public T[] FindDevices(UInt64 Address)
        {
            return FindDevices<T>(Address.ToString(), PropertyMatchEnum.Address);
        }

        public T[] FindDevices(Enum DeviceType)
        {
            return FindDevices<T>(DeviceType.ToString(), PropertyMatchEnum.DeviceType);
        }

        public T[] FindDevices(string UID)
        {
            return FindDevices<T>(UID, PropertyMatchEnum.UID);
        }

        /// <summary>
        /// Does nothing for an empty list. Otherwise it hands the device manager a GenericDevice
        /// copy of the list together with the device that was clicked.
        /// </summary>
        public void OpenMultiSetupDialog(GenericDevice ClickedDevice)
        {
            if (Count < 1) return;
            SettingsFile.DeviceManager.OpenMultiSetupDialog(ToGenericDevice(), ClickedDevice);
        }

        /// <summary>
        /// A device is skipped when one of the same runtime type and serial number is already
        /// present, even if it is a different object. Handlers run before base.Add, so they see the
        /// list without the new device.
        /// </summary>
        public new void Add(T t)
        {
            if (!Contains(t))
            {
                if (OnDeviceAddedToListEvent != null)
                    OnDeviceAddedToListEvent(t);
                base.Add(t);
            }
        }

        /// <summary>
        /// Keeps only items that are T and calls List&lt;T&gt;.AddRange directly, so neither the
        /// duplicate check nor the event in Add applies here.
        /// </summary>
        public void AddRange(IEnumerable<GenericDevice> collection)
        {
            ((List<T>)this).AddRange(collection.OfType<T>());
        }

        public void Merge(DeviceList<T> List)
        {
            // Adds each device from List whose UID is not already present; Add still applies its
            // type and serial number check on top of that.
            foreach (T g in List) if (FindDevices(g.UID).Count() == 0) Add(g);
        }

        public bool Contains(GenericDevice Device)
        {
            try
            {
                // Null entries in the list are skipped. A null Device makes this throw, and the
                // catch passes the exception on to the caller.
                return this.Cast<GenericDevice>().Where(device => device != null && device.GetType() == Device.GetType() && device.SerialNumber == Device.SerialNumber).Count()>0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public DeviceList<GenericDevice> ToGenericDevice()
        {
            return Get<GenericDevice>();
        }
        /// <summary>
        /// Copy the existing DeviceList, but convert it to type <typeparamref name="TType"/>.
        /// </summary>
        /// <typeparam name="TType">Device type to keep.</typeparam>
        public DeviceList<TType> Get<TType>() where TType : GenericDevice, ISerializable
        {
            // The copy is filled through DeviceList<TType>.Add, so it also drops same-type,
            // same-serial duplicates. Because the new list has no subscribers, no event fires.
            DeviceList<TType> devs = new DeviceList<TType>();
            foreach (T dev in this)
                if (dev is TType)
                    devs.Add((TType)(object)dev);
            return devs;
        }

        /// <summary>
        /// Filters lazily: each item is tested for TType only as the caller reaches it.
        /// </summary>
        public IEnumerator<TType> GetEnumerator<TType>()
        {
            foreach (T t in this)
                if (t is TType)
                    yield return (TType)(object)t;
        }

        //This can occur when we want to change to driver 0->1 for example... we want to remain secure
        public void Replace(T ExistingDevice, T DeviceInfo)
        {
            // Contains matches by type and serial number, while Remove uses the list's own
            // equality for the object passed in. The replacement then goes through Add and its
            // duplicate check.
            if (Contains(ExistingDevice))
            {
                Remove(ExistingDevice);
                Add(DeviceInfo);
            }
        }



        /// <summary>
        /// A missing UID makes the indexer throw, and that exception is turned into false here.
        /// </summary>
        public bool Contains(string UID)
        {
            try
            {
                T devInfo = this[UID];
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts from the first device's list, then for every device turns off Visible or Enabled
        /// on a capability already in that list when the device reports it off. For example, if
        /// device A has a capability enabled and device B has it disabled, the result shows it
        /// disabled. Capabilities that only later devices report are not added. Returns null for an
        /// empty list, and an error stops the merge and returns what was built so far.
        /// </summary>
        public DeviceCapabilityList WhatCanDevicesDo()
        {
            if (Count < 1) return null;
            var ret = this[0].WhatCanDeviceDo(true);
            try
            {
                foreach (GenericDevice device in this)
                {
                    var dev = device.WhatCanDeviceDo(true);
                    foreach (var devcap in dev)
                    {
                        if (ret.Contains(devcap.Capability))
                        {
                            if (!devcap.Visible && ret[devcap.Capability].Visible)
                                ret[devcap.Capability].Visible = false;

                            if (!devcap.Enabled && ret[devcap.Capability].Enabled)
                            {
                                ret[devcap.Capability].Enabled = false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in WhatCanDevicesDo: " + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Searches for the device by UID (string) by using .FindAll() with a lambda statement.
        /// </summary>
        /// <param name="UID">UID of the device</param>
        public T this[string UID]
        {
            get
            {
                // Throws when no device has the UID, because [0] on an empty array fails. When
                // several devices share the UID, the first is returned.
                return FindAll(delegate (T DeviceInfo) { return UID == DeviceInfo.UID; }).ToArray()[0];
            }
        }
    }
    /// <summary>
    /// Each name must exactly match a property on the searched device types, since reflection looks
    /// it up by this spelling.
    /// </summary>
    static class PropertyMatch
    {
        public static readonly string[] PropertyMatchStr = 
                    {"SerialNumber", "Address", 
                "NetworkID", "DeviceType",
                "UID"};
    }
}
