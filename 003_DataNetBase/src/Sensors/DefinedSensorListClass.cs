/*
 * Keeps the list of defined sensor types, matched through SameUserDefinedSensorType. Lookups
 * return the stored entry or its index. Additions go through one locked routine: when nothing
 * matches, it stores an object built by SystemSensorInformation.Create; when an entry matches, it
 * hands the caller a rebuilt copy of that entry. Entries whose first and second defined values are
 * equal are not added by GetDefinedSensorInfo, and CleanListFromZaksBug removes them.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using AuxiliaryLibrary;
using AuxiliaryLibrary.Tools;
using DataNetBase.Devices;
using DataNetBase.Settings;

namespace DataNetBase.Sensors
{
    [Serializable]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DefinedSensorListClass : SList<SystemSensorInformation>
    {
        /// <summary>
        /// Only AddSetDefinedSensor takes this lock, around its search-then-add.
        /// </summary>
        private Object AddLock = new Object();

        public DefinedSensorListClass() { }

        /// <summary>
        /// Despite the name, returns the matching entry itself, or null when none matches.
        /// </summary>
        public SystemSensorInformation FindUserDefinedSensorIndex(SensorInformation SensorInfo, Boolean CheckUnit)
        {
            var Index = FindIndex(CurrentSensorInfo => { return CurrentSensorInfo.SameUserDefinedSensorType(SensorInfo, CheckUnit); });
            return Index < 0 ? null : (this[Index]);
        }

        public Int32 FindUserDefinedSensorIndex(SystemSensorInformation SensorInfo)
        {
            return FindIndex(CurrentSensorInfo => CurrentSensorInfo.SameUserDefinedSensorType(SensorInfo));
        }

        public SystemSensorInformation GetDefinedSensorInfo(SensorInformation SensorInfo)
        {
            var temp = Find(CurrentSensorInfo => CurrentSensorInfo.SameUserDefinedSensorType(SensorInfo));

            // A missing type is appended only when its two defined values differ. Otherwise null
            // is returned and the list is unchanged.
            if (temp == null && SensorInfo.DefinedFirstValue != SensorInfo.DefinedSecondValue)
            {
                temp = SystemSensorInformation.Create(SensorInfo);
                Add(temp);
            }

            return temp;
        }

        /// <summary>
        /// Public form: always updates the caller's reference on a match and ignores units when
        /// matching.
        /// </summary>
        public void AddSetDefinedSensor(ref SystemSensorInformation DefinedSensorInfo, Boolean DefaultName)
        {
            AddSetDefinedSensor(ref DefinedSensorInfo, true, false, DefaultName);
        }
        private void AddSetDefinedSensor(ref SystemSensorInformation DefinedSensorInfo, Boolean SetSensor, Boolean CheckUnit, Boolean DefaultName)
        {
            Int32 Index = -1;

            lock (AddLock)
            {
                if (DefinedSensorInfo.UserDefinedSensor)
                {
                    // C# does not allow a ref parameter inside a lambda, so the reference is
                    // copied to a local first.
                    var TempSensorInfo = DefinedSensorInfo;
                    Index = FindIndex(SensorInfo => SensorInfo.SameUserDefinedSensorType(TempSensorInfo, CheckUnit));

                    if (Index < 0)
                    {
                        // Does not matter DefinedSensorInfo is ref or not here.
                        if(SetSensor && DefaultName)
                        {
                            // Tries the base name, then base(1), base(2) and so on, always
                            // building the suffix from the unchanged base. For example, if base
                            // and base(1) exist, the sensor gets base(2).
                            var tempName = DefinedSensorInfo.Name = SettingsFile.BaseSettings.GetString("MSG1562");
                            var num = 1;
                            while (FindIndex(SensorInfo => SensorInfo.Name == tempName) >= 0)
                                tempName = DefinedSensorInfo.Name + "(" + (num++) + ")";
                            DefinedSensorInfo.Name = tempName;
                        }
                            
                        // The list keeps a separate object built by Create, not the caller's
                        // instance.
                        Add(SystemSensorInformation.Create(DefinedSensorInfo));
                    }
                    else if (SetSensor)
                    {
                        var startValue = DefinedSensorInfo.StartValue;
                        var stepValue = DefinedSensorInfo.StepValue;
                        // The caller's variable now refers to a new object built from the stored
                        // entry, with the caller's start and step values restored.
                        DefinedSensorInfo = SystemSensorInformation.Create(this[Index]);
                        DefinedSensorInfo.StartValue = startValue;
                        DefinedSensorInfo.StepValue = stepValue;
                    }
                }
            }
        }

        public void AddDefinedSensor(SensorInformation SensorInfo)
        {
            var DefinedSensorInfo = SystemSensorInformation.Create(SensorInfo);
            // Matches with units and never renames or replaces the argument, so it only adds when
            // no entry matches.
            AddSetDefinedSensor(ref DefinedSensorInfo, false, true, true);
        }

        #region Sort by sensor name

        private static Int32 CompareBySensorName(SystemSensorInformation SensorInfo1, SystemSensorInformation SensorInfo2)
        {
            return SensorInfo1.SensorName.CompareTo(SensorInfo2.SensorName);
        }

        public void SortBySensorName()
        {
            Sort(CompareBySensorName);
        }

        #endregion Sort by sensor name

        public DefinedSensorListClass(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) { }

        public void CleanListFromZaksBug()
        {
            var i = 0;
            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // entry into position i.
            while (i < Count)
            {
                if (this[i].DefinedFirstValue == this[i].DefinedSecondValue)
                    RemoveAt(i);
                else
                    i++;
            }
        }
    }
}
