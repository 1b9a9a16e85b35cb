/*
 * Abstract base for op codes that decode logged sensor records from a device's reply. Subclasses
 * implement ParseAck and ParseData to walk the reply, and call ParseDataAux for each record.
 * ParseDataAux reads big-endian 16-bit values from InReport at an Index passed by reference,
 * converts them through the device's sensor info, and hands each reading (plus a timestamp when
 * asked) to the AddSensorReading and AddTimeStamp delegates. CurrentTime and ExpectedPacketTime
 * carry time state between packets: SetCurrentTime seeds the first and InitializeData clears the
 * second.
 */
using System;

using MicroLabAPI.Settings;
using DataNetBase.Sensors;
using DataNetBase.Devices;
using MicroLabAPI.Devices;
using static MicroLabAPI.Devices.DeviceTypes;

namespace MicroLabAPI.OpCodes.Generic
{
    [Serializable]
    public abstract class DataPacket : OpCode
    {
        public enum Result
        {
            EndOfPackets = 0,    // The packet that was just handled is the last packet
            NextPacketAvailable, // The packet that was just handled has more packets to come
            Error,               // End with error
        }

        public enum TimeStampStateEnum
        {
            NoTimeStamp,
            IncludeTimeStamp,
            TimeStampAlone,
            None = NoTimeStamp,
            TimeInTime = IncludeTimeStamp,
        }

		/// <summary>
		/// Callbacks that receive every decoded reading and annotated timestamp. Both must be
		/// assigned before ParseDataAux handles a record with an active sensor, because they are
		/// invoked without a null check.
		/// </summary>
		public AddSensorReadingDelegate AddSensorReading;
		public AddTimeStampDelegate AddTimeStamp;
        
        /// <summary>
        /// Lower bound for record times. ParseDataAux throws "Corrupt Setup" for any stamp earlier
        /// than 1 January 2000, before it consumes any bytes.
        /// </summary>
        private static readonly DateTime PrimordialTimeStamp = new DateTime(2000, 1, 1);

        protected static readonly int TimeStampSegmentSize = 10;

        /// <summary>
        /// When set, ParseDataAux skips the two external-sensor bytes instead of converting them.
        /// </summary>
        protected bool IgnoreMode
        {
            get;
            set;
        }

        public uint CurrentAddress
        {
            get;
            set;
        }

        public uint ExpectedNumberOfPackets
        {
            get;
            set;
        }

        protected Time CurrentTime;
        protected Time ExpectedPacketTime;

        protected byte OpCodeAckTimeStamp;

        public DataPacket(MicroLabAPI.Devices.MicroXDevice deviceInfo, Settings.ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType) { }
        /// <summary>
        /// Each ParseAck overload returns whether the packet was the last, more packets follow, or
        /// an error occurred. One overload also takes FirstPacketDateTime by reference.
        /// </summary>
        public abstract DataPacket.Result ParseAck(byte[] InReport, ref DateTime FirstPacketDateTime);
        public abstract DataPacket.Result ParseAck(byte[] InReport);
        /// <summary>
        /// Takes the read position by reference, matching ParseDataAux, which advances Index by two
        /// for each sensor value it reads or skips.
        /// </summary>
        protected abstract DataPacket.Result ParseData(ref int Index, ref DateTime FirstPacketDateTime);

        /// <summary>
        /// Decodes one record in fixed order: temperature, humidity, derived dew point, then
        /// external. Each stored value takes two bytes, high byte first, so bytes 0x01 0x2C give
        /// raw 300, which the matching SensorInfoList entry converts to a real value. StampTime is
        /// attached to every reading in the record.
        /// </summary>
        protected virtual void ParseDataAux(ref int Index, Time StampTime, TimeStampStateEnum TimeStampState)
        {
            float? temperature = null as float?;
            float? humidity = null as float?;
            float? external = null as float?;

            if(StampTime.ToDateTime() < PrimordialTimeStamp)
            {
                throw new Exception("Corrupt Setup");
            }

            try
            {
                DateTime TimeStamp = StampTime.ToDateTime();
                SensorData data1 = new SensorData(), data2 = new SensorData(), data3 = new SensorData();

                // Sixteen-bit mode needs firmware 3.0 or later and one of three device types, and
                // it is forced off while downloading. It only decides whether an inactive internal
                // sensor still occupies two bytes in the record.
                bool in16BitMode = deviceInfo.FirmwareVersion >= 3.0f && (deviceInfo.DeviceType == MicroLabAPI.Devices.DeviceTypes.Enums.EC800_16Bit || deviceInfo.DeviceType == MicroLabAPI.Devices.DeviceTypes.Enums.EC850_16Bit || deviceInfo.DeviceType == MicroLabAPI.Devices.DeviceTypes.Enums.MicroAir);

                if (deviceInfo.Downloading)
                {
                    in16BitMode = false;
                }

                // Each sensor block runs only while Index + 2 is below the report length. With a
                // 10-byte report, Index 7 passes and Index 8 does not. A skipped block leaves
                // Index unchanged.
                if ((Index + 2) < InReport.Length)
                {
                    if (deviceInfo.OpCodes.Status.InternalTemperatureSensorActive)
                    {
                        data1.SensorType = SensorTypeEnum.Temperature;
                        data1.SensorValue = (ushort)(InReport[Index++] << 8);
                        data1.SensorValue += (InReport[Index++]);
                        // The sensor entry is linked to this device on first use if it has no
                        // device yet.
                        if (deviceInfo.SensorInfoList[(int)(SensorIndexEnum.Temperature)].deviceInfo == null)
                        {
                            deviceInfo.SensorInfoList[(int)(SensorIndexEnum.Temperature)].deviceInfo = deviceInfo;
                        }

						// With VoltageIntoBatterySensor set, the raw digital value is kept
						// unconverted as the temperature reading.
						if (SettingsFile.BaseSettings.VoltageIntoBatterySensor)
						{
                            data1.CustomRealValue = data1.SensorValue;
                        }
                        else
                        {
                            data1.CustomRealValue = deviceInfo.SensorInfoList[(int)(SensorIndexEnum.Temperature)].GetSensorValueFromDigitalValue(data1.SensorValue);
                        }
                        temperature = data1.CustomRealValue;
                        AddSensorReading(SensorIndexEnum.Temperature, data1.CustomRealValue, StampTime.ToDateTime());

                        // A timestamp is added for IncludeTimeStamp and TimeStampAlone and their
                        // aliases; only NoTimeStamp suppresses it.
                        if (TimeStampState != TimeStampStateEnum.NoTimeStamp)
                        {
                            AddTimeStamp(SensorIndexEnum.Temperature, new DataNetBase.Defintions.AnnotatedTimeStamp(StampTime.ToDateTime(), data1.CustomRealValue));
                        }
                    }
                    else
                    {
                        // In 16-bit mode an inactive sensor still has a slot in the record, so
                        // Index must move past it to keep the following values aligned.
                        if (in16BitMode)
                        {
                            // Discard 0xFF
                            Index += 2;
                        }
                    }
                }

                if ((Index + 2) < InReport.Length)
                {
                    if (deviceInfo.OpCodes.Status.InternalHumiditySensorActive)
                    {
                        data2.SensorType = SensorTypeEnum.RelativeHumidity;
                        data2.SensorValue = (ushort)(InReport[Index++] << 8);
                        data2.SensorValue += (InReport[Index++]);
                        if (deviceInfo.SensorInfoList[(int)(SensorIndexEnum.RelativeHumidity)].deviceInfo == null)
                        {
                            deviceInfo.SensorInfoList[(int)(SensorIndexEnum.RelativeHumidity)].deviceInfo = deviceInfo;
                        }
						data2.CustomRealValue = deviceInfo.SensorInfoList[(int)(SensorIndexEnum.RelativeHumidity)].GetSensorValueFromDigitalValue(data2.SensorValue);

                        // Without SupportsMivaraV2, the plain conversion is replaced by a value
                        // compensated with the temperature from data1.
                        if (!deviceInfo.SupportsMivaraV2)
                        {
                            data2.CustomRealValue = deviceInfo.SensorInfoList[(int)SensorIndexEnum.RelativeHumidity].GetCompensatedHumidityValueFromDigitalAndTemperature(data2.SensorValue, data1.CustomRealValue);
                        }
                        humidity = data2.CustomRealValue;
                        AddSensorReading(SensorIndexEnum.RelativeHumidity, data2.CustomRealValue, StampTime.ToDateTime());

                        if (TimeStampState != TimeStampStateEnum.NoTimeStamp)
                        {
                            AddTimeStamp(SensorIndexEnum.RelativeHumidity, new DataNetBase.Defintions.AnnotatedTimeStamp(StampTime.ToDateTime(), data2.CustomRealValue));
                        }
                    }
                    else
                    {
                        if (in16BitMode)
                        {
                            // Discard 0xFF
                            Index += 2;
                        }
                    }
                }

                if (deviceInfo.OpCodes.Status.DisplayDewPoint)
                {
                    // Dew point is 1 / (1 / (T + 273) − ln(RH / 100) / 5420) − 273, using the
                    // values held in data1 and data2. For T = 20 and RH = 50 this gives about 9.4,
                    // and for RH = 100 it gives back T. It is computed whenever DisplayDewPoint is
                    // set, whether or not the guarded blocks above ran.
                    float dewPoint = (float)((1.0 / ((1.0 / (data1.CustomRealValue + 273.0)) - ((System.Math.Log((double)(data2.CustomRealValue / 100.0f))) / 5420.0))) - 273.0);
                    AddSensorReading(SensorIndexEnum.DewPoint, dewPoint, StampTime.ToDateTime());
                    if (TimeStampState != TimeStampStateEnum.NoTimeStamp)
                    {
                        AddTimeStamp(SensorIndexEnum.DewPoint, new DataNetBase.Defintions.AnnotatedTimeStamp(StampTime.ToDateTime(), dewPoint));
                    }
                }

                if ((Index + 2) < InReport.Length)
                {
                    // Unlike the internal sensors, an inactive external sensor consumes no bytes
                    // in either mode.
                    if (deviceInfo.OpCodes.Status.ExternalSensorActive)
                    {
                        if (IgnoreMode)
                        {
                            Index += 2;
                        }
                        else
                        {
                            data3.SensorType = SensorTypeEnum.External;
                            data3.SensorValue = (ushort)(InReport[Index++] << 8);
                            data3.SensorValue += (InReport[Index++]);
                            if (deviceInfo.SensorInfoList[(int)(SensorIndexEnum.External)].deviceInfo == null)
                            {
                                deviceInfo.SensorInfoList[(int)(SensorIndexEnum.External)].deviceInfo = deviceInfo;
                            }
                            try
                            {
								// User-defined external sensors are converted by the device rather
								// than by the sensor entry. Any conversion exception is logged
								// with the raw reading, and the value falls back to 0.
								if(!deviceInfo.SensorInfoList[(int)SensorIndexEnum.External].UserDefinedSensor)
								{
									data3.CustomRealValue = deviceInfo.SensorInfoList[(int)(SensorIndexEnum.External)].GetSensorValueFromDigitalValue(data3.SensorValue);
								}
								else
								{
									data3.CustomRealValue = deviceInfo.GetDefinedSensorValue(data3.SensorValue);
								}
                            }
                            catch
                            {
                                deviceInfo.Log("Error with sensor " + data3.SensorType.ToString() + " [Reading: " + data3.SensorValue.ToString() + "]");
                                data3.CustomRealValue = 0.0f;
                            }
                            external = data3.CustomRealValue;
                            AddSensorReading(SensorIndexEnum.External, data3.CustomRealValue, StampTime.ToDateTime());

                            if (TimeStampState != TimeStampStateEnum.NoTimeStamp)
                            {
                                AddTimeStamp(SensorIndexEnum.External, new DataNetBase.Defintions.AnnotatedTimeStamp(StampTime.ToDateTime(), data3.CustomRealValue));
                            }
                        }
                    }
                }

				// Logs one line per record. A sensor with no reading shows " - ", except the
				// external value, which shows 0xFF whenever IgnoreMode is set.
				deviceInfo.Log("[" + TimeStampState.ToString() + "] Packet time: " + StampTime.ToString() + "\tTemperature: " + (temperature == null ? " - " : temperature.Value.ToString()) + "\tHumidity: " + (humidity == null ? " - " : humidity.Value.ToString()) + "\tExternal: " + (external == null ? (IgnoreMode ? "0xFF" : " - ") : external.Value.ToString()));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reset hook for subclasses; the base only clears ExpectedPacketTime.
        /// </summary>
        public virtual void InitializeData()
        {
            ExpectedPacketTime = null;
            return;
        }

        /// <summary>
        /// Stores the result of time.Clone() rather than the caller's instance; a null time throws.
        /// </summary>
        public void SetCurrentTime(Time time)
        {
            CurrentTime = time.Clone() as Time;
        }
    }
}
