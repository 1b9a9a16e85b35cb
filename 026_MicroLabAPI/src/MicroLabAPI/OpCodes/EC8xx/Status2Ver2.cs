/*
 * Parses an EC8xx logger's Status2 acknowledgment into its serial number, its comment and, when a
 * user-defined sensor applies, that sensor's values, unit and name. ParseAckAux reads fields in
 * packet order, with each helper advancing the shared Index. Helpers skip the bytes of fields that
 * don't apply, so later fields stay aligned. When applicable and the device's identification stage
 * is known, the sensor is registered in the settings' defined sensor list. The serial number and
 * comment are then copied to the device status, and OnStatusArrived is raised.
 */
using System;

using MicroLabAPI.Devices;
using MicroLabAPI.Definitions;
using MicroLabAPI.OpCodes;
using MicroLabAPI.Definitions.EC8xx;
using MicroLabAPI.Settings;

using AuxiliaryLibrary.Tools;

using DataNetBase.Sensors;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class Status2Ver2 : Status2
    {
        private SpareBytes spare1 = new SpareBytes(42, 44);
        public Status2Ver2(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
        }

        protected override void InitializeOpCodeSend()
        {
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.Status2;
        }

        protected override void ParseAckAux(ref byte[] data, ref Int32 Index)
        {
            PopulateStringIn(ref Index, MicroLogDevice.SNLength, ref _SN);
            PopulateStringIn(ref Index, MicroLogDevice.CommentLength, ref _Comment);
            PopulateOriginalValues(ref Index);
            PopulateDefinedValues(ref Index);
            PopulateDefinedSensorUnit(ref Index);
            // Skips the spare bytes between the unit byte and the memory size, using spare1's
            // size.
            Index += spare1.Size;
            PopulateMemorySize(ref Index);
            PopulateDefinedSensorName(ref Index);
            PopulateDefinedSensorCustomUnitName(ref Index);
            // Registration requires both an applicable defined sensor and a device whose
            // identification stage is not Undefined.
            if (DefinedSensorApplicable && (deviceInfo.IdentificationStage != IdentificationStages.Undefined))
            {
                ExternalSensorInfo.CalculateGainOffset(true);
                
                SettingsFile.BaseSettings.DefinedSensorList.AddSetDefinedSensor(ref ExternalSensorInfo, false);
            }
            deviceInfo.OpCodes.Status.Comment = Comment;
            deviceInfo.OpCodes.Status.SN = SN;
            OnStatusArrived(this);
        }

        /// <summary>
        /// Creates a new ExternalSensorInfo on each parse, so it must run before the other
        /// defined-sensor helpers, which write into that object.
        /// </summary>
        private void PopulateOriginalValues(ref Int32 Index)
        {
            if (DefinedSensorApplicable == false)
            {
                //4 bytes for Sensor Original First Value - Defined by user
                //4 bytes for Sensor Original Second Value - Defined by user
                Index += 4 + 4;
                return;
            }

            // An external temperature sensor gets the external temperature template; any other
            // type gets the external humidity template.
            if (deviceInfo.OpCodes.Status.ExternalSensorType == ExternalSensorTypeEnum.ExternalTemperature)
                ExternalSensorInfo = (SystemSensorInformation)SystemSensorInformation.Create(
                                                        SystemSensorInformation.SystemSensorInfoList
                                                        [deviceInfo.ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum.ExternalTemperature)],
                                                        deviceInfo.AlarmDelayWorker_DoWork);
            else
                ExternalSensorInfo = (SystemSensorInformation)SystemSensorInformation.Create(
                                                        SystemSensorInformation.SystemSensorInfoList
                                                        [deviceInfo.ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum.ExternalHumidity)],
                                                        deviceInfo.AlarmDelayWorker_DoWork);
            ExternalSensorInfo.deviceInfo = deviceInfo;

            // Each float is 4 bytes, read in machine byte order.
            ExternalSensorInfo.DisplayedLoggerFirstValue = BitConverter.ToSingle(InReport, Index);
            Index += 4;
            ExternalSensorInfo.DisplayedLoggerSecondValue = BitConverter.ToSingle(InReport, Index);
            Index += 4;
            ExternalSensorInfo.UserDefinedSensor = deviceInfo.OpCodes.Status.UserDefined;
        }

        private void PopulateDefinedValues(ref Int32 Index)
        {
            //Size = 8

            if (DefinedSensorApplicable == false)
            {
                Index += 8;
                return;
            }

            ExternalSensorInfo.DisplayedUserDefinedFirstValue = BitConverter.ToSingle(InReport, Index);
            Index += 4;
            ExternalSensorInfo.DisplayedUserDefinedSecondValue = BitConverter.ToSingle(InReport, Index);
            Index += 4;
        }

        protected void PopulateDefinedSensorUnit(ref Int32 Index)
        {
            if (DefinedSensorApplicable == false)
            {
                //1 bytes from the packet
                Index++;
                return;
            }
            // Unit byte layout: bit 7 is the continuity flag, bits 4 to 6 the unit type and bits 0
            // to 3 the decimal places. For example, 0xA3 gives the flag set, unit 2 and 3 decimal
            // places.
            bool sensorContinuity = Convert.ToBoolean(InReport[Index] >> 7);
            ExternalSensorUnitEnum typeUnit = (ExternalSensorUnitEnum)((InReport[Index] & 112) >> 4);
            ExternalSensorInfo.NumberOfDecimalPlaces = (Byte)(InReport[Index++] & 15);
            // A custom unit gets its name from the three-character field that
            // PopulateDefinedSensorCustomUnitName reads later.
            if (typeUnit != ExternalSensorUnitEnum.Custom)
            {
                UnitType tempUnit = SensorDefinitions.GetDefaultUnit(typeUnit);
                if(tempUnit != null)
                    ExternalSensorInfo.SensorUnit = tempUnit.Name;
            }
        }

        protected void PopulateDefinedSensorName(ref Int32 Index)
        {
            // The name length matches the MAX_SENSOR_NAME that SetDefinedSensorVer2 uses when
            // writing it.
            if (DefinedSensorApplicable)
                PopulateStringIn(ref Index, SetDefinedSensorVer2.MAX_SENSOR_NAME, ref ExternalSensorInfo._SensorName);
        }

        protected void PopulateDefinedSensorCustomUnitName(ref Int32 Index)
        {
            if (DefinedSensorApplicable)
                PopulateStringIn(ref Index, 3, ref ExternalSensorInfo._SensorUnit);
        }
    }
}
