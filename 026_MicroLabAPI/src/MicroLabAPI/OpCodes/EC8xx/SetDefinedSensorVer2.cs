/*
 * Builds the report that writes a user-defined external sensor to the logger. PopulateReport calls
 * ExternalSensorInfo.CalculateGainOffset before writing anything. After the send opcode it writes
 * the start value, the step value, the two logger values, the two user-defined display values, one
 * packed unit byte, a name of up to MAX_SENSOR_NAME characters and a three-character custom unit.
 * Status2Ver2 decodes the unit byte, name length and unit length the same way.
 */
using System;
using MicroLabAPI.Devices;
using MicroLabAPI.Definitions.EC8xx;
using AuxiliaryLibrary.Tools;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class SetDefinedSensorVer2 : SetDefinedSensor
    {
        /// <summary>
        /// Extra information applies only when the device status marks the sensor as user defined.
        /// </summary>
        protected override Boolean ExtraInfoApplicable
        {
            get
            {
                return deviceInfo.OpCodes.Status.UserDefined;
            }
        }
        /// <summary>
        /// Status2Ver2 also uses this as the length of the name field it reads, so writer and
        /// reader agree.
        /// </summary>
        public const int MAX_SENSOR_NAME = 10;
        private SpareBytes spare1 = new SpareBytes(14, 21);
        public SetDefinedSensorVer2(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();

            Int32 Index = OpCodes.StartByte;

            ExternalSensorInfo.CalculateGainOffset(true);
            PopulateOpCodeSend(ref Index);
            PopulateOffset(ref Index);
            PopulateGain(ref Index);
            PopulateDefinedValues(ref Index);
            PopulateDisplayedValues(ref Index);
            PopulateUnit(ref Index);
            PopulateName(ref Index);
            PopulateCustomUnitName(ref Index);
        }

        protected override void PopulateDefinedValues(ref Int32 Index)
        {
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.DisplayedLoggerFirstValue);
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.DisplayedLoggerSecondValue);
        }

        protected virtual void PopulateOffset(ref Int32 Index)
        {
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.StartValue);
        }

        protected virtual void PopulateGain(ref Int32 Index)
        {
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.StepValue);
        }

        protected override void PopulateDisplayedValues(ref Int32 Index)
        {
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.DisplayedUserDefinedFirstValue);
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.DisplayedUserDefinedSecondValue);
        }

        protected override void PopulateUnit(ref Int32 Index)
        {
            UnitType typeUnit = SensorDefinitions.GetDefaultUnit(ExternalSensorInfo.SensorUnit);
            ExternalSensorUnitEnum universalUnitType = ExternalSensorUnitEnum.Custom;
            if (typeUnit != null)
                universalUnitType = typeUnit.Type;
            // The high nibble holds the unit type and the low nibble the decimal places: unit type
            // 2 with 1 decimal place gives 0x21. Decimal places above 15 would spill into the unit
            // bits. Status2Ver2 reads bits 4 to 6 as the unit and bit 7 as a separate flag.
            OutReport[Index++] = (Byte)(((Byte)(universalUnitType) << 4) | ExternalSensorInfo.NumberOfDecimalPlaces);
        }

        protected override void PopulateName(ref int Index)
        {
            PopulateStringOut(ref Index, ExternalSensorInfo.SensorName, MAX_SENSOR_NAME);
        }

        protected override void PopulateCustomUnitName(ref int index)
        {
            PopulateStringOut(ref index, ExternalSensorInfo.SensorUnit, 3);
        }
    }
}
