/*
 * Stores a sensor type and the number of decimal places for its values, either given directly or
 * taken from a sensor's format string, with manual serialization.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using DataNetBase.Devices;
using DataNetBase.Settings;
using DataNetBase.Network;
using System.Text.RegularExpressions;

namespace DataNetBase.Sensors
{
    [Serializable]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SensorSettings : ISerializable, IDeserializationCallback
    {
        public SensorTypeEnum SensorType { get; set; }
        public Byte DecimalPlaces = 2;

        public SensorSettings()
        {
        }

        public SensorSettings(SensorInformation sensor)
        {
            SensorType = sensor.SensorType;
            // The first run of digits in the format string becomes the count; for example, F3
            // gives 3. A string with no digits makes Convert.ToByte get an empty string and throw,
            // and a value above 255 overflows.
            DecimalPlaces = Convert.ToByte(Regex.Match(sensor.FormatString, @"\d+").Value);
        }

        public SensorSettings(byte decimalPlaces, SensorTypeEnum sensorType)
        {
            DecimalPlaces = decimalPlaces;
            SensorType = sensorType;
        }

        public SensorSettings(SerializationInfo info, StreamingContext ctxt)
        {
            // DecimalPlaces is required and any read error propagates. A missing or unreadable
            // SensorType falls back to None.
            DecimalPlaces = (Byte)info.GetValue("DecimalPlaces", typeof(Byte));
            try
            {
                SensorType = (SensorTypeEnum)info.GetValue("SensorType", typeof(SensorTypeEnum));
            }
            catch
            {
                SensorType = SensorTypeEnum.None;
            }
        }

        public void OnDeserialization(Object sender)
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("DecimalPlaces", DecimalPlaces, typeof(Byte));
                info.AddValue("SensorType", SensorType, typeof(SensorTypeEnum));
            }
            catch (Exception exc)
            {
                GenericDevice.WriteToLog("ERROR SensorSettings GetObjectData\n" + exc.Message);
            }
        }
    }
}
