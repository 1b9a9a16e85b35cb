/*
 * Decodes a MicroAir snapshot packet, a receive-only message carrying the current readings. The
 * ParseAck overload that takes a ref byte array reads a timestamp, three 16-bit raw readings and a
 * battery byte. It converts each reading through the device's sensor information, stores the
 * results on the MicroAir device and logs them in one line. The other ParseAck overloads and
 * ParseData return EndOfPackets without storing readings, and PopulateReport throws because this
 * opcode sends nothing.
 */
using System;

using MicroLabAPI.Devices;
using MicroLabAPI.Definitions;
using MicroLabAPI.OpCodes;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.OpCodes.EC8xx;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.Settings;

using DataNetBase.Sensors;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class SnapshotDataPacket : Generic.DataPacket
    {
        public SnapshotDataPacket(MicroXDevice deviceInfo)
            : base(deviceInfo, deviceInfo.Protocol)
        {
        }

        protected override void InitializeOpCodeSend()
        {
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.MicroAirSnapshotOpcode;
        }

        public override bool ParseAck(ref byte[] SnapshotData)
        {
            //data: packetIndex	Timestamp	   Temperature	Humidity   External
            //Size: 1	          5	           2	        2	       2 
            Int32 index = 2;
            Time SnapshotTime = new Time();

            SnapshotTime.Parse(SnapshotData, ref index);
            // The year parsed from the packet is overwritten with the current year.
            SnapshotTime.Year = Time.Now.Year;
            String timeStamp = SnapshotTime.ToString();

            SensorData SnapshotTemp = new SensorData();
            SensorData HumiData = new SensorData();
            SensorData SnapshotExt = new SensorData();

            MicroAir microAir = (MicroAir)deviceInfo;
            microAir.SnapshotTime = SnapshotTime;
			
            SnapshotTemp.SensorType = SensorTypeEnum.Temperature;
            // Raw readings are big-endian: bytes 0x01 0x2C give 300.
            SnapshotTemp.SensorValue = (UInt16)(SnapshotData[index++] << 8);
            SnapshotTemp.SensorValue += SnapshotData[index++];
            // With VoltageIntoBatterySensor set, the raw count is kept as the real value instead
            // of being converted.
            if (SettingsFile.BaseSettings.VoltageIntoBatterySensor)
            {
                SnapshotTemp.CustomRealValue = SnapshotTemp.SensorValue;
            }
            else
            {
                SnapshotTemp.CustomRealValue = deviceInfo.SensorInfoList[0].
                                                     GetSensorValueFromDigitalValue((uint)SnapshotTemp.SensorValue, true, false);
            }
            microAir.SnapshotTemperature = SnapshotTemp.CustomRealValue;
            timeStamp += " Temperature: " + microAir.SnapshotTemperature;
            HumiData.SensorType = SensorTypeEnum.Humidity;
            HumiData.SensorValue = (UInt16)(SnapshotData[index++] << 8);
            HumiData.SensorValue += SnapshotData[index++];

            HumiData.CustomRealValue = deviceInfo.SensorInfoList[1].
                                                 GetSensorValueFromDigitalValue((uint)HumiData.SensorValue, true, false);

            // Devices without SupportsYuvalV2 replace the converted humidity with a value
            // compensated by the temperature just computed, so temperature must be decoded first.
            if (!deviceInfo.SupportsYuvalV2)
            {
                HumiData.CustomRealValue = deviceInfo.SensorInfoList[1].
                                                      GetCompensatedHumidityValueFromDigitalAndTemperature(HumiData.SensorValue, SnapshotTemp.CustomRealValue);
            }
            microAir.SnapshotHumidity = HumiData.CustomRealValue;
            timeStamp += " Humidity: " + microAir.SnapshotHumidity;
            if (deviceInfo.OpCodes.Status.DisplayDewPoint)
            {
                // Computes dew point from temperature T in °C and relative humidity RH as
                // 1/(1/(T+273) − ln(RH/100)/5420) − 273. For T = 25 and RH = 50 this gives
                // 1/(0.003356 + 0.000128) − 273, about 14.1. An RH of 0 gives −273.
                float dewPoint = (float)(1 / (1 / (double)((double)SnapshotTemp.CustomRealValue + 273) - Math.Log(HumiData.CustomRealValue / 100f) / 5420d) - 273);
                microAir.SnapshotDewpoint = dewPoint;
                timeStamp += " DewPoint: " + microAir.SnapshotDewpoint;
            }

            SnapshotExt.SensorType = SensorTypeEnum.External;
            SnapshotExt.SensorValue = (UInt16)(SnapshotData[index++] << 8);
            SnapshotExt.SensorValue += SnapshotData[index++];
            ExternalSensorTypeEnum SensorType = deviceInfo.OpCodes.Status.ExternalSensorType;
            try
            {
                if (deviceInfo.SensorInfoList[2].UserDefinedSensor)
                    SnapshotExt.CustomRealValue = deviceInfo.GetDefinedSensorValue(SnapshotExt.SensorValue);
                else
                    SnapshotExt.CustomRealValue = deviceInfo.SensorInfoList[2].
                                        GetSensorValueFromDigitalValue((uint)SnapshotExt.SensorValue, true, false);
                microAir.SnapshotExternal = SnapshotExt.CustomRealValue;
                timeStamp += " External: " + microAir.SnapshotExternal + " raw " + SnapshotExt.SensorValue.ToString();
            }
            catch
            {
                deviceInfo.Log("Error with sensor " + SnapshotExt.SensorType.ToString() +
                               " [Reading: " + SnapshotExt.SensorValue.ToString() + "]");
                SnapshotExt.CustomRealValue = 0;
            }

            // The battery byte is the last field read, so index is not advanced.
            byte snapshotBatteryLevel = SnapshotData[index];
            deviceInfo.BatteryLevel = snapshotBatteryLevel;
            timeStamp += " Battery:" + snapshotBatteryLevel;

            deviceInfo.Log("<SNAPSHOT PACKET>" + timeStamp);

            return true;
        }

        protected sealed override bool VerifyAck(ref int Index)
        {
            // Compares only the first opcode byte at Index, then advances Index by one.
            return OpCodeAck[0] == InReport[Index++];
        }

        public override Result ParseAck(byte[] data, ref DateTime FirstPacketDateTime)
        {
            // When the device isn't runnable while connected, the packet is dropped before any
            // base parsing.
            if (!deviceInfo.RunnableWhileConnected)
                return DataPacket.Result.EndOfPackets;

            base.ParseAck(ref data);

            Int32 Index = OpCodes.StartByte;

            // EndOfPackets is returned whether or not the opcode byte matches, and ParseData does
            // no decoding.
            if (VerifyAck(ref Index))
            {
                ParseData(ref Index, ref FirstPacketDateTime);
            }

            return DataPacket.Result.EndOfPackets;
        }

        protected override Result ParseData(ref Int32 Index, ref DateTime FirstPacketDateTime)
        {
            return DataPacket.Result.EndOfPackets;
        }

        protected override void PopulateReport()
        {
            //This action wil not be called
            throw new Exception("Illegal function call PopulateReport");
        }

        public override Result ParseAck(byte[] InReport)
        {
            deviceInfo.Log("<SNAPSHOT PACKET>");
            return Result.EndOfPackets;
        }
    }
}
