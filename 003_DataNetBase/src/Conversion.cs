/*
 * Copies data from one object to another of a different type by matching names. Each source
 * instance field not marked NonSerialized is paired with the target field or property whose name
 * scores highest on a word-overlap mark, converted to that member's type and written. From, Find
 * and ConvertFields all go through FindBestMatch, which scores with GetMatchMark and converts
 * lists and convertible values through ApplyFixes. A static name-translation table, shared
 * counters and the Errors and Warnings lists serve every call. Subscribers to ClassConversionEvent
 * get a chance to handle fields that From could not convert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DataNetBase.Devices;

namespace DataNetBase
{
    /// <summary>
    /// Conversion Class for supporting updates to Node Info
    /// </summary>
    [Serializable,System.ComponentModel.Browsable(false),System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Conversion
    {
        #region data
        private static readonly BindingFlags Bindings =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Keys are rewritten to their values inside source member names before scoring, and a
        /// source word that is itself a key also matches its value among the target's words.
        /// </summary>
        private static readonly Dictionary<string, string> Translations = new Dictionary<string, string>();
        /// <summary>
        /// Filled with 'A' to 'Z' by the static constructor; a ';' is inserted before each of these
        /// letters so names split into words at capitals.
        /// </summary>
        private static readonly char[] Separators = new char[26];
        private static readonly object FromLock = new object();
        private static readonly object FindLock = new object();
        private static int _TotalCount = 0;
        private static int _Successes = 0;
        /// <summary>
        /// A member is a candidate only with a mark above 0.7, and a field mark of 0.9 or more ends
        /// the search without looking at properties.
        /// </summary>
        private const float Threshold = 0.7f;
        private const float SafeThreshold = 0.9f;
        
        public static event ClassConversionDelegate ClassConversionEvent;
        public static List<string> Errors = new List<string>();
        public static List<string> Warnings = new List<string>();
        #endregion data

        #region properties

        /// <summary>
        /// Both counters are static and nothing here resets them, so they add up over all From and
        /// ConvertFields calls until a caller sets them. Find raises SuccessfulCount but not
        /// TotalCount.
        /// </summary>
        public static int TotalCount
        {
            get { return _TotalCount; }
            set { _TotalCount = value; }
        }
        public static int SuccessfulCount
        {
            get { return _Successes; }
            set { _Successes = value; }
        }
        #endregion properties

        #region constructors
        static Conversion()
        {
            FromLock = new Object();
            FindLock = new Object();

            Translations.Add("NodeComment", "Comment");
            Translations.Add("NodeAddress", "Address");
            Translations.Add("NodeInfoList", "DataNetDeviceInfoList");
            Translations.Add("Node", "Device");
            Translations.Add("TimeBetweenTransmissions", "NumberOfSamplesBetweenTransmissions");
            Translations.Add("Unit", "Device");
            Translations.Add("Type", "DeviceType");
            Translations.Add("RunNodeAfterNodeIsFound", "RunDeviceWhenFound");
            Translations.Add("SensorUnit", "SensorUnit");
            Translations.Add("SoundAlarmOnWarning", "IndicateAlarmOnPreAlarm");
            
            int i = 0;
            for (int c = 'A'; c <= 'Z'; )
                Separators[i++] = (char)c++;
        }

        public Conversion()
        {

        }
        #endregion
        
        #region methods
        public static void Subscribe(Delegate DelegateFunction)
        {
            // The given delegate must be a ClassConversionDelegate; any other type fails the cast
            // and comes back as a plain Exception carrying the message.
            lock (typeof(Conversion))
            {
                try
                {
                    ClassConversionEvent += new ClassConversionDelegate(((ClassConversionDelegate)DelegateFunction).Invoke);
                }
                catch (Exception e)
                {
                    throw new Exception("Error in Subscription: " + e.Message);
                }
            }
        }
        /// <summary>
        /// Builds a fresh target and fills it, returning it even if every field failed.
        /// </summary>
        public T From<T>(Object Source) where T : new()
        {
            T Target = new T();
            From<T>(Source, ref Target);
            return Target;
        }
        /// <summary>
        /// Failures are handled per field: a field that cannot be matched is logged and handed to
        /// subscribers while the loop moves on. An error outside the loop, such as a null Source,
        /// ends the whole call and is only logged.
        /// </summary>
        public void From<T>(Object Source, ref T Target) where T : new()
        {
            lock (FromLock)
            {
                try
                {
                    FieldInfo[] Fields = Source.GetType().GetFields(Bindings);
               
                    foreach (FieldInfo xField in Fields)
                        if (!xField.IsNotSerialized)
                            try
                            {
                                TotalCount++;
                                FindBestMatch<T>(xField, Source, ref Target);
                                SuccessfulCount++;
                            }
                            catch (Exception e)
                            {
                                // Each subscriber gets a chance to fill the field by hand. With no
                                // subscribers the event is null, so the handler loop
                                // is skipped and the next field is tried.
                                if (ClassConversionEvent != null)
                                foreach (ClassConversionDelegate del in ClassConversionEvent.GetInvocationList())
                                {
                                    // The target is boxed so a handler can replace it through ref,
                                    // and unboxing it back keeps that change even when T is a
                                    // struct.
                                    Object temp = Target;
                                    del.Invoke(xField, Source, ref temp, xField.DeclaringType, this);
                                    Target = (T)temp;
                                }
                                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR Conversion From1 - " + e.Message);

                            }
                }
                catch (Exception e)
                {
                    DataNetBase.Devices.GenericDevice.WriteToLog("ERROR Conversion From2 - " + e.Message);

                }
            }
        }

        /// <summary>
        /// Converts a single field outside From's loop. On failure it adds "name @ source" to
        /// Warnings and returns false instead of calling subscribers.
        /// </summary>
        public bool Find<T>(FieldInfo SrcField, Object Source, ref T Target)
        {
            lock (FindLock)
            {
                if (!SrcField.IsNotSerialized)
                    try
                    {
                        FindBestMatch<T>(SrcField, Source, ref Target);
                        SuccessfulCount++;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Warnings.Add(SrcField.Name + " @ " + Source.ToString());
                        DataNetBase.Devices.GenericDevice.WriteToLog("ERROR Conversion Find - " + e.Message);

                    }
                return false;
            }
        }

        /// <summary>
        /// Static version of From's loop without event handlers; each failed field is recorded as
        /// "name @ source" in Errors.
        /// </summary>
        public static void ConvertFields<T>(Object Source, ref T Target) where T : new()
        {
            lock (FindLock)
            {
                FieldInfo[] Fields = Source.GetType().GetFields(Bindings);

                foreach (FieldInfo xField in Fields)
                    if (!xField.IsNotSerialized)
                        try
                        {
                            TotalCount++;
                            FindBestMatch<T>(xField, Source, ref Target);
                            SuccessfulCount++;
                        }
                        catch (Exception e)
                        {
                            Errors.Add(xField.Name + " @ " + Source.ToString());
                            DataNetBase.Devices.GenericDevice.WriteToLog("ERROR Conversion ConvertFields - " + e.Message);

                        }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Translates the source name, drops underscores from the target only, splits both at
        /// capitals and returns 2 × matches / total words. For source "_PhoneNumber" and target
        /// "PhoneNumber" the words are [_, Phone, Number] and [Phone, Number], giving 2 × 2 / 5 =
        /// 0.8.
        /// </summary>
        private static float GetMatchMark(string SourceStr, string TargetStr)
        {
            int matchcount = 0;
            TargetStr = TargetStr.Replace("_", "");

            foreach (KeyValuePair<string, string> trans in Translations)
            {
                SourceStr = SourceStr.Replace(trans.Key, trans.Value);
            }

            foreach (char sep in Separators)
            {
                // A ';' before each capital breaks camel case into words, e.g. "StopWorkingTime"
                // becomes ";Stop;Working;Time".
                TargetStr = TargetStr.Replace(sep.ToString(), ";" + sep);
                SourceStr = SourceStr.Replace(sep.ToString(), ";" + sep);
            }

            string[] TargetArr = TargetStr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string[] SourceArr = SourceStr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string strings in SourceArr)
            {
                if ((TargetArr.Contains(strings)) ||
                    (Translations.ContainsKey(strings) && TargetArr.Contains(Translations[strings])))
                    matchcount++;
            }

            return 2.0f * matchcount / (TargetArr.Length + SourceArr.Length);
        }
        /// <summary>
        /// Scores every target field, then every target property unless a field reached 0.9,
        /// keeping the first member with the strictly highest mark above 0.7. The field wins only
        /// if its mark is strictly higher than the property's, so ties go to the property. For
        /// "_PhoneNumber", a target field "_PhoneNumber" and a property "PhoneNumber" both score
        /// 0.8, so the property is written.
        /// </summary>
        private static void FindBestMatch<T>(FieldInfo SrcField, object Source, ref T Target)
        {
            lock (typeof(Conversion))
            {
                FieldInfo TarField = null;
                PropertyInfo TarProp = null;
                float HighestFieldMark = 0;
                float HighestPropMark = 0;

                FieldInfo[] TarFields = Target.GetType().GetFields(Bindings);

                foreach (FieldInfo TarXField in TarFields)
                {
                    // Taking the max with the running best means a lower mark leaves the best
                    // unchanged and fails the strict comparison below.
                    float FieldMark = Math.Max(GetMatchMark(SrcField.Name, TarXField.Name), HighestFieldMark);

                    if (FieldMark > HighestFieldMark && FieldMark > Threshold)
                    {
                        TarField = TarXField;
                        HighestFieldMark = FieldMark;
                        if (HighestFieldMark >= SafeThreshold)
                            break;
                    }
                }
                if (HighestFieldMark < SafeThreshold)
                {
                    PropertyInfo[] TarProps = Target.GetType().GetProperties(Bindings);

                    foreach (PropertyInfo TarXProp in TarProps)
                    {
                        float PropMark = Math.Max(GetMatchMark(SrcField.Name, TarXProp.Name), HighestPropMark);

                        if (PropMark > HighestPropMark && PropMark > Threshold)
                        {
                            TarProp = TarXProp;
                            HighestPropMark = PropMark;
                        }
                    }
                }

                Object SrcValue = SrcField.GetValue(Source);
                Type TypeToUse = null;

                // A null source value is skipped without error and still counts as a success. If
                // there is no match at all (both marks 0), this throws so the caller can log it.
                if (SrcValue != null)
                    if (HighestFieldMark + HighestPropMark > 0)
                        try
                        {
                            if (TarField != null && HighestFieldMark > HighestPropMark)
                                TypeToUse = TarField.FieldType;
                            else if (TarProp != null)
                                TypeToUse = TarProp.PropertyType;

                            if (TypeToUse != null)
                            {
                                // Conversion happens before writing. If no fix applies, the
                                // original value is passed on and SetValue throws when the types
                                // are incompatible, which becomes the exception below carrying the
                                // best mark.
                                ApplyFixes(ref SrcValue, TypeToUse);

                                if (HighestFieldMark > HighestPropMark)
                                    TarField.SetValue(Target, SrcValue);
                                else
                                    TarProp.SetValue(Target, SrcValue, null);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.Write(e);
                            throw new Exception("Field or Property <" + "<" + SrcField.Name + ">> of type <<" +
                                SrcField.FieldType.ToString() + ">> doesn't match target <<" + Target.ToString() +
                                ">> after all.\nBest match mark: " + Math.Max(HighestFieldMark, HighestPropMark));
                        }
                    else
                        throw new Exception("No match found for Field <<" + SrcField.Name + ">> of type <<" +
                            SrcField.FieldType.ToString() + ">>");
            }
        }
        #endregion

        #region private class convertion methods

        private static bool IsPrimitive(object Source)
        {
            Type FinalType;

            if (Source is System.Reflection.FieldInfo)
                FinalType = ((FieldInfo)Source).FieldType;
            else if (Source is PropertyInfo)
                FinalType = ((PropertyInfo)Source).PropertyType;
            else
                FinalType = Source.GetType();

            // List<> is recognised only by the name List`1, and such a list counts as primitive
            // when its element type is a value type or string.
            return IsPrimitive(FinalType) || (FinalType.Name == typeof(List<>).Name && IsPrimitive(FinalType.GetGenericArguments()[0]));
        }

        private static bool IsPrimitive(Type type)
        {
            // Any value type counts, including enums and structs, and so does string.
            return (type.IsPrimitive || type.IsValueType || (type.Name == typeof(string).Name));
        }

        private static void ApplyFixes(ref object Source, Type DestinationType)
        {
            // Nothing is done when the runtime type already equals the destination type. Otherwise
            // a list rebuild is tried first, then Convert.ChangeType.
            if (Source.GetType() != DestinationType)
                if (!FixForSList(ref Source, DestinationType))
                    FixForType(ref Source, DestinationType);
        }

        private static bool FixForSList(ref object Source, Type DestinationType)
        {
            Type SourceType = Source.GetType();

            // Only lists whose elements are neither value types nor string are rebuilt. The
            // destination type must be generic, and its first type argument becomes the element
            // type.
            if (SourceType.Name == typeof(List<>).Name && !IsPrimitive(Source))
            {
                DestinationType = DestinationType.GetGenericArguments()[0];

                Type TargetListType = typeof(SList<>);
                Type TargetType = TargetListType.MakeGenericType(new Type[] { DestinationType });
                object TargetList = Activator.CreateInstance(TargetType);

                Type SourceListType = typeof(List<>);
                Type SourceType2 = SourceListType.MakeGenericType(new Type[] { Source.GetType().GetGenericArguments()[0] });
                object SourceList = Activator.CreateInstance(SourceType2);

                MethodInfo TargetListAdd = TargetType.GetMethod("Add");
                MethodInfo SourceListToArray = SourceType2.GetMethod("ToArray");
                MethodInfo TargetToDeviceList = null;

                // When the element type derives from GenericDevice, the finished list is passed
                // through SList's ToDeviceListOfType for that type.
                if (DestinationType.IsSubclassOf(typeof(GenericDevice)))
                {
                    TargetToDeviceList = TargetType.GetMethod("ToDeviceListOfType")
                                                   .MakeGenericMethod(new Type[] { DestinationType });
                }

                object SourceArray = SourceListToArray.Invoke(Source, new object[] { });

                foreach (object value in ((Array)SourceArray))
                {
                    try
                    {
                        // Each element goes through Convert.ChangeType. The first failure abandons
                        // the list and returns false, leaving Source untouched so FixForType is
                        // tried next.
                        TargetListAdd.Invoke(TargetList, new object[] { 
                            Convert.ChangeType(value, DestinationType)});
                    }
                    catch (Exception e)
                    {
                        Console.Write(e);
                        return false;
                    }
                }

                if (DestinationType.IsSubclassOf(typeof(GenericDevice)))
                {
                    Source = TargetToDeviceList.Invoke(TargetList, null);
                }
                else
                    Source = TargetList;

                return true;
            }
            
            return false;

        }

        /// <summary>
        /// Returns false rather than throwing when the cast fails, and replaces Source only on
        /// success.
        /// </summary>
        private static bool FixForType(ref object Source, Type DestinationType)
        {
            try
            {
                object Final = DynamicCast(Source, DestinationType);
                if (Final != null)
                {
                    Source = Final;
                    return true;
                }
                else
                    throw new Exception("DynamicCast to type " + DestinationType.Name + " failed");
            }
            catch (Exception)
            {
                return false;
            }

        }

        private static object DynamicCast(object Source, Type DestinationType)
        {
            try
            {
                // Any failure of Convert.ChangeType becomes null, which FixForType treats as a
                // failed cast.
                return Convert.ChangeType(Source, DestinationType);

            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool FixForStruct(ref object Source, Type DestinationType)
        {
            return FixForType(ref Source, DestinationType);
        }
        #endregion
    }
}
