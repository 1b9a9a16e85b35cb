/*
 * Abstract opcode whose subclasses write a defined sensor's start, step, name, unit and value
 * fields, each step taking a shared position by reference, with ExternalSensorInfo holding the
 * sensor information.
 */
using DataNetBase.Sensors;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;
using System;


namespace MicroLabAPI.OpCodes.Generic
{
    [System.Serializable()]
    public abstract class SetDefinedSensor : OpCode
    {

        #region ByteArrayPopulation
        /// <summary>
        /// The ref index lets each step move the caller's position, so the next step continues from
        /// it.
        /// </summary>
        protected abstract void PopulateStartValue(ref int Index);

        protected abstract void PopulateStepValue(ref int Index);

        protected abstract void PopulateName(ref int Index);

        protected abstract void PopulateUnit(ref int Index);

        protected abstract void PopulateDisplayedValues(ref int Index);

        protected abstract void PopulatePCValues(ref int Index);

        protected abstract void PopulateDefinedValues(ref int Index);

        protected abstract void PopulateCustomUnitName(ref int index);
        #endregion

        public SystemSensorInformation ExternalSensorInfo { get; set; }

        #region Base
        public SetDefinedSensor(MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType)
        {
        }
        #endregion



    }
}
