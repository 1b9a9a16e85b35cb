/*
 * Decodes the device's second status reply once the base acknowledgment handling has run. It
 * reads, in order from InReport, the serial number, the comment, a 20-byte defined-sensor block, a
 * memory-size word and a 15-byte extra sensor block. The sensor blocks are decoded only when the
 * protocol is EC8xx, MicroLiteIIClassic or MicroLiteIIExt and the status marks the sensor as user
 * defined. Otherwise their bytes are skipped so later fields stay aligned. The sensor is then
 * registered in the settings, the serial number and comment are copied to the device's Status
 * command, and listeners are notified.
 */
using System;
using DataNetBase.Sensors;
using DataNetBase.Defintions;
using MicroLabAPI.Devices;
using MicroLabAPI.Definitions.EC8xx;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class Status2 : Setup
    {
        #region Constants

        /// <summary>
        /// Bytes in the defined-sensor block: a 4-byte start, a 4-byte step, two 2-byte values,
        /// then two 4-byte floats.
        /// </summary>
        protected const int DEFINED_SENSOR_INFO_SIZE = 20;

        #endregion

        public override MemorySizeInfo MemorySizeObject
        {
            get
            {
                // Firmware up to 0.53 takes the size from the Status command. Newer firmware uses
                // the size read here, and an Unknown value is stored back as MemorySize8000.
                if (deviceInfo.FirmwareVersion <= 0.53)
                    return (new MemorySizeInfo(deviceInfo.OpCodes.Status.MemorySize));
                else
                {
                    if (base.MemorySize == MemorySizeEnum.Unknown)
                        base.MemorySize = MemorySizeEnum.MemorySize8000;
                    return (new MemorySizeInfo(base.MemorySize));
                }
            }
        }

        /// <summary>
        /// These sensors contain a start, step and unit
        /// </summary>
        protected bool DefinedSensorApplicable
        {
            get
            {
                ProtocolTypeEnum protocol = deviceInfo.Protocol;
                return (((protocol == ProtocolTypeEnum.EC8xx) ||
                         (protocol == ProtocolTypeEnum.MicroLiteIIClassic) ||
                         (protocol == ProtocolTypeEnum.MicroLiteIIExt))
                         && deviceInfo.OpCodes.Status.UserDefined);
            }
        }

        public Status2(MicroXDevice deviceInfo) : base(deviceInfo) { }

        protected override void InitializeOpCodeSend()
        {
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.Status2;
        }

        public override bool ParseAck(ref byte[] data)
        {
            // The base result is returned whether or not the status fields are decoded. Decoding
            // happens only when VerifyAck accepts the packet from StartByte on.
            bool DataTransfer = base.ParseAck(ref data);

            int Index = OpCodes.StartByte;
            if (VerifyAck(ref Index))
                ParseAckAux(ref data, ref Index);

            return DataTransfer;
        }

        protected virtual void ParseAckAux(ref byte[] data, ref int Index)
        {
            PopulateStringIn(ref Index, MicroLogDevice.SNLength, ref _SN);
            PopulateStringIn(ref Index, MicroLogDevice.CommentLength, ref _Comment);

            PopulateDefinedSensor(ref Index);
            PopulateMemorySize(ref Index);
            PopulateDefinedSensorInfo(ref Index);

            // The sensor is added only once identification has started. The second argument is
            // false just for MicroLiteIIExt and true for the other two protocols.
            if (DefinedSensorApplicable && (deviceInfo.IdentificationStage != IdentificationStages.Undefined))
                Settings.SettingsFile.BaseSettings.DefinedSensorList.AddSetDefinedSensor(ref ExternalSensorInfo,
                    ((DefinedSensorApplicable) && (deviceInfo.Protocol == ProtocolTypeEnum.MicroLiteIIExt)) ? false : true);

            deviceInfo.OpCodes.Status.Comment = Comment;
            deviceInfo.OpCodes.Status.SN = SN;
            OnStatusArrived(this);
        }

        protected override void PopulateDefinedSensor(ref int Index)
        {
            if (!DefinedSensorApplicable)
            {
                Index += DEFINED_SENSOR_INFO_SIZE;
                return;
            }

            // A Pt sensor type gets the Pt system sensor template, and any other type gets the
            // standard one. Both are wired to the device's alarm-delay worker.
            if (deviceInfo.OpCodes.Status.ExternalSensorType == ExternalSensorTypeEnum.PtSensor)
                ExternalSensorInfo = (SystemSensorInformation)SensorInformation.Create(
                    SensorInformation.SystemSensorInfoList[
                    deviceInfo.ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum.PtSensor)],
                    new DataNetBase.Sensors.WorkerDelegate(deviceInfo.AlarmDelayWorker_DoWork));
            else
                ExternalSensorInfo = (SystemSensorInformation)SensorInformation.Create(
                    SensorInformation.SystemSensorInfoList[
                    deviceInfo.ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum.StandardSensor)],
                    new DataNetBase.Sensors.WorkerDelegate(deviceInfo.AlarmDelayWorker_DoWork));
            // Start is a big-endian sign-and-magnitude value. Bit 7 of the first byte is the sign
            // and the other 31 bits are the magnitude, so 80 00 01 2C gives -300.
            ExternalSensorInfo.StartValue = (((InReport[Index] & 0x7F) << 24) | (InReport[Index + 1] << 16) |
                (InReport[Index + 2] << 8) | InReport[Index + 3]);

            if ((InReport[Index] & 0x80) != 0)
                ExternalSensorInfo.StartValue *= -1;

            Index += 4;
            // The high nibble is the decimal-point position. The step uses the low three bits plus
            // three bytes, with bit 3 as its sign. With position 2, a start of -300 becomes -3.0
            // below.
            ExternalSensorInfo.DefinedSensorDecimalPointLocation = (byte)((InReport[Index] & 0xF0) / 0x10);
            ExternalSensorInfo.StepValue = (((InReport[Index] & 0x07) << 24) | (InReport[Index + 1] << 16) |
                (InReport[Index + 2] << 8) | InReport[Index + 3]);

            if ((InReport[Index] & 0x08) != 0)
                ExternalSensorInfo.StepValue *= -1;

            Index += 4;

            ExternalSensorInfo.StartValue = (float)(ExternalSensorInfo.StartValue /
                (Math.Pow(10,
                ExternalSensorInfo.DefinedSensorDecimalPointLocation)));
            ExternalSensorInfo.StepValue = (float)(ExternalSensorInfo.StepValue /
                (Math.Pow(10,
                ExternalSensorInfo.DefinedSensorDecimalPointLocation)));

            // Two big-endian 16-bit values, so bytes 01 F4 give 500.
            ExternalSensorInfo.DefinedFirstValue = (ushort)(InReport[Index] * 0x0100 + InReport[Index + 1]);
            Index += 2;
            ExternalSensorInfo.DefinedSecondValue = (ushort)(InReport[Index] * 0x0100 + InReport[Index + 1]);
            Index += 2;

            // BitConverter reads these floats in the host's byte order. They are assigned after
            // the start and step scaled above, and so replace them.
            ExternalSensorInfo.StartValue = BitConverter.ToSingle(InReport, Index);
            Index += 4;
            ExternalSensorInfo.StepValue = BitConverter.ToSingle(InReport, Index);
            Index += 4;

            ExternalSensorInfo.UserDefinedSensor = (deviceInfo.OpCodes.Status.UserDefined);
        }

        protected virtual void PopulateMemorySize(ref int Index)
        {
            try
            {
                // A big-endian word is cast to the enum with no range check. If the read throws,
                // the exception is swallowed, MemorySize keeps its value and Index does not move.
                MemorySize = (MemorySizeEnum)((InReport[Index] << 8) | InReport[Index + 1]);
                Index += 2;
            }
            catch (Exception)
            {
            }
        }

        protected virtual void PopulateDefinedSensorInfo(ref int Index)
        {
            // Older firmware or a non-applicable sensor skips all 15 bytes: two floats, one flags
            // byte and a 6-byte name.
            if ((!DefinedSensorApplicable) || (deviceInfo.OpCodes.Status.FirmwareVersion < 0.83))
            {
                Index += 15;
                return;
            }

            ExternalSensorInfo.DisplayedUserDefinedFirstValue = BitConverter.ToSingle(InReport, Index);
            Index += 4;
            ExternalSensorInfo.DisplayedUserDefinedSecondValue = BitConverter.ToSingle(InReport, Index);
            Index += 4;

            Convert.ToBoolean(InReport[Index] >> 7); //Custom sensor

            // Bits 6-4 hold the unit type and bits 3-0 the decimal places, so 0x23 gives unit 2
            // with 3 places. The post-increment moves Index onto the name.
            ExternalSensorUnitEnum unitType = (ExternalSensorUnitEnum)((InReport[Index] & 0x70) >> 4);
            ExternalSensorInfo.NumberOfDecimalPlaces = (byte)((int)(InReport[Index++] & 0x0F));

            // SensorUnit changes only for a non-reserved type that has a default unit; otherwise
            // it keeps its previous value.
            if (unitType != ExternalSensorUnitEnum.RESERVED)
            {
                MicroLabAPI.Definitions.EC8xx.UnitType unit;
                if ((unit = SensorDefinitions.GetDefaultUnit(unitType)) != null)
                {
                    ExternalSensorInfo.SensorUnit = unit.Name;
                }
            }

            PopulateStringIn(ref Index, 6, ref ExternalSensorInfo._SensorName);
        }

    }
}
