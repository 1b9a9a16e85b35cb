/*
 * Builds the request that stores a user-defined sensor definition. PopulateReport first calls
 * CalculateGainOffset on ExternalSensorInfo. It then writes, in fixed order: the opcode; start and
 * step as scaled 32-bit integers with sign flags; the two defined raw values as big-endian 16-bit
 * numbers; start and step again as floats; the two displayed values as floats; a packed unit and
 * decimal-places byte; and a six-character name. There is no acknowledgement to parse, and no
 * custom unit name is written.
 */
using System;

using AuxiliaryLibrary.Tools;

using MicroLabAPI.Devices;
using MicroLabAPI.Definitions.EC8xx;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class SetDefinedSensor : Generic.SetDefinedSensor
    {
        #region CONST
        /// <summary>
        /// Width passed to PopulateStringOut for the sensor name field.
        /// </summary>
        public const int MAX_SENSOR_NAME = 6;
        public const int MAX_CUSTOM_UNIT_NAME = 3;

        #endregion
        #region Properties

        /// <summary>
        /// True only for the MicroLiteIIExt protocol when the device status reports a user-defined
        /// sensor.
        /// </summary>
        protected virtual bool ExtraInfoApplicable 
        {
            get 
            { 
                return deviceInfo.Protocol == Settings.ProtocolTypeEnum.MicroLiteIIExt 
                        && deviceInfo.OpCodes.Status.UserDefined; 
            }
        }
        #endregion

        public SetDefinedSensor(MicroXDevice deviceInfo)
            : base(deviceInfo, 
                Settings.ProtocolTypeEnum.EC8xx
                )
        {
        }

        #region Methods

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.SetDefinedSensor;
        }

        protected override void InitializeOpCodeAck()
        {

        }

        public override bool ParseAck(ref byte[] data)
        {
            throw new NotSupportedException();
        }

        private SpareBytes spare1 = new SpareBytes(14, 21);

        protected override void PopulateReport()
        {
            base.PopulateReport();
            int Index = OpCodes.StartByte;
            // Called on ExternalSensorInfo before any of its values are read for the report.
            ExternalSensorInfo.CalculateGainOffset(false);
            PopulateOpCodeSend(ref Index);
            // The order of these calls is the wire layout, so reordering them moves fields within
            // the request.
            PopulateStartValue(ref Index);
            PopulateStepValue(ref Index);
            PopulateDefinedValues(ref Index);
            PopulatePCValues(ref Index);
            PopulateDisplayedValues(ref Index);
            PopulateUnit(ref Index);
            PopulateName(ref Index);
        }

        protected override void PopulatePCValues(ref int Index)
        {
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.StartValue);
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.StepValue);
        }

        protected override void PopulateDefinedValues(ref int Index) 
        {
            // Each value goes out as two bytes, high byte first, so 1000 is written as 0x03 0xE8.
            OutReport[Index++] = (byte)(ExternalSensorInfo.DefinedFirstValue / 256);
            OutReport[Index++] = (byte)(ExternalSensorInfo.DefinedFirstValue % 256);
            OutReport[Index++] = (byte)(ExternalSensorInfo.DefinedSecondValue / 256);
            OutReport[Index++] = (byte)(ExternalSensorInfo.DefinedSecondValue % 256);

        }

        protected override void PopulateStartValue(ref int Index) 
        { 
                // The magnitude is scaled by 10 to the decimal-point location and rounded. Start
                // -12.34 with 2 places gives 1234, bytes 00 00 04 D2, and adding 128 to the top
                // byte for the sign makes 80 00 04 D2. The magnitude must stay below 2^31 so the
                // top bit stays free for the sign.
                Int64 tempValue = (Int64)(Math.Abs(ExternalSensorInfo.StartValue * Math.Pow(10,ExternalSensorInfo.DefinedSensorDecimalPointLocation)) + 0.5);
                byte AuxByte = (byte)((tempValue / (256 * 256 * 256)) % 256);        // Byte 1
                if (ExternalSensorInfo.StartValue < 0)
                  AuxByte += 128;                         // bit7 = 1, Start value is negative
                OutReport[Index++] = AuxByte;
                OutReport[Index++] = (byte)((tempValue / (256 * 256)) % 256);        // byte 2
                OutReport[Index++] = (byte)((tempValue / (256)) % 256);       // Byte 3
                OutReport[Index++] = (byte)((tempValue) % 256);          //  Byte 4
        }
        protected override void PopulateStepValue(ref int Index) 
        {
                // Uses the same scaling as the start value, but the top byte also holds the sign
                // in bit 3 and the decimal-point location from bit 4 up. Step 0.5 with 1 place
                // gives 5, top byte 0x10, so 10 00 00 05. The magnitude must stay below 2^27 so
                // its top-byte bits fit in bits 0 to 2.
                Int64 tempValue = (Int64)(Math.Abs(ExternalSensorInfo.StepValue * Math.Pow(10, ExternalSensorInfo.DefinedSensorDecimalPointLocation)) + 0.5);
                byte AuxByte = (byte)((tempValue / (256 * 256 * 256)) % 256);        // Byte 1
                if (ExternalSensorInfo.StepValue < 0)
                    AuxByte += 8;                         // bit3 = 1, Step value is negative
                AuxByte += (byte)(ExternalSensorInfo.DefinedSensorDecimalPointLocation << 4);
                OutReport[Index++] = AuxByte;
                OutReport[Index++] = (byte)((tempValue / (256 * 256)) % 256);        // byte 2
                OutReport[Index++] = (byte)((tempValue / (256)) % 256);       // Byte 3
                OutReport[Index++] = (byte)((tempValue) % 256);          //  Byte 4
        }
    
        protected override void PopulateDisplayedValues(ref int Index) 
        {
            // Float encoding and byte order are whatever Transformation.ConvertSingleToBytes
            // produces, the same as for the PC values.
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.DisplayedUserDefinedFirstValue);
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, ExternalSensorInfo.DisplayedUserDefinedSecondValue);
        }

        protected override void PopulateUnit(ref int Index) 
        {
            UnitType ut = SensorDefinitions.GetDefaultUnit(ExternalSensorInfo.SensorUnit);
            ExternalSensorUnitEnum sensorUnit = ExternalSensorUnitEnum.Custom;
            // if the unit is custom then ut is null
            if (ut != null)
                sensorUnit = ut.Type;
            // The unit type goes in the high nibble and the decimal places in the low one, so unit
            // 3 with 2 places gives 0x32; both must be below 16.
            OutReport[Index++] = (byte)(((byte)sensorUnit << 4) | ExternalSensorInfo.NumberOfDecimalPlaces);
        }

        protected override void PopulateName(ref int Index) 
        {
            // The name is written into a six-byte field; any padding or cutting of other lengths
            // is done by PopulateStringOut.
            PopulateStringOut(ref Index, (ExternalSensorInfo.SensorName), MAX_SENSOR_NAME);
        }

        protected override void PopulateCustomUnitName(ref int index)
        {
            // Writes nothing, and this class's PopulateReport does not call it.
            return;
        }
        #endregion
    }
}
