using System;
using DataNetBase.Sensors;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.Generic
{
    /// <summary>
    /// Calibration of a logger's three inputs: gain and offset per input (version 1) or three
    /// float coefficients per input (version 2), and the factory-default handling.
    /// </summary>
    [Serializable]
    public abstract class Calibration : OpCode
    {
        /// <summary>
        /// Sent as one byte: read, write, save as factory default, restore factory default.
        /// </summary>
        public enum DefaultCalibrationMethodEnum : byte
        {
            Get,
            Set,
            Save,
            Restore,
        }

        protected ushort _InternalTemperatureGain;
        protected short _InternalTemperatureOffset;
        protected ushort _InternalHumidityGain;
        protected short _InternalHumidityOffset;
        protected ushort _ExternalSensorGain;
        protected short _ExternalSensorOffset;

        public CalibrationCoefficient Temperature = new CalibrationCoefficient();
        public CalibrationCoefficient Humidity = new CalibrationCoefficient();
        public CalibrationCoefficient External = new CalibrationCoefficient();

        public DefaultCalibrationMethodEnum Method { get; set; }

        public bool SaveMode
        {
            get { return Method == DefaultCalibrationMethodEnum.Save; }
        }

        public bool SetMode
        {
            get { return Method == DefaultCalibrationMethodEnum.Set; }
        }

        public ushort InternalTemperatureGain { get { return _InternalTemperatureGain; } set { _InternalTemperatureGain = value; } }
        public short InternalTemperatureOffset { get { return _InternalTemperatureOffset; } set { _InternalTemperatureOffset = value; } }
        public ushort InternalHumidityGain { get { return _InternalHumidityGain; } set { _InternalHumidityGain = value; } }
        public short InternalHumidityOffset { get { return _InternalHumidityOffset; } set { _InternalHumidityOffset = value; } }
        public ushort ExternalSensorGain { get { return _ExternalSensorGain; } set { _ExternalSensorGain = value; } }
        public short ExternalSensorOffset { get { return _ExternalSensorOffset; } set { _ExternalSensorOffset = value; } }

        public Calibration(MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType)
            : base(deviceInfo, ProtocolType)
        {
        }

        /// <summary>
        /// Equal when the gains, offsets and coefficients are: the calibration read back equals the
        /// one sent (MicroLogDevice.UpdateCalibration).
        /// </summary>
        public override bool Equals(object obj)
        {
            Calibration other = obj as Calibration;
            return other != null &&
                _InternalTemperatureGain == other._InternalTemperatureGain && _InternalTemperatureOffset == other._InternalTemperatureOffset &&
                _InternalHumidityGain == other._InternalHumidityGain && _InternalHumidityOffset == other._InternalHumidityOffset &&
                _ExternalSensorGain == other._ExternalSensorGain && _ExternalSensorOffset == other._ExternalSensorOffset &&
                Temperature.Equals(other.Temperature) && Humidity.Equals(other.Humidity) && External.Equals(other.External);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        protected virtual void PopulateGainOffset(ref int Index)
        {
            throw new NotSupportedException();
        }

        protected virtual void PopulateGainAux(ref int Index, ref ushort Gain)
        {
            throw new NotSupportedException();
        }

        protected virtual void PopulateOffsetAux(ref int Index, ref short Offset)
        {
            throw new NotSupportedException();
        }
    }
}
