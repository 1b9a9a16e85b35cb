using System;
using DataNetBase.Devices;
using MicroLabAPI.OpCodes;

namespace MicroLabAPI.Devices
{
    /// <summary>
    /// External sensor on a logger, as the low nibble of its status byte. The device families
    /// name the same kinds differently; those aliases share the code of their kind.
    /// </summary>
    public enum ExternalSensorTypeEnum : byte
    {
        None = 0,
        NONE_SELECTED = None,
        Current4_20mA = 1,
        Current = Current4_20mA,
        Current_4_20mA_Sensor = Current4_20mA,
        Voltage0_10V = 2,
        Voltage = Voltage0_10V,
        Voltage_0_10V_Sensor = Voltage0_10V,
        NTC = 3,
        NTC_Sensor = NTC,
        PT100 = 4,
        PtSensor = PT100,
        ExternalTemperature = 5,
        ExternalHumidity = 6,
        StandardSensor = 7,
    }

    /// <summary>
    /// How far a newly connected logger has been identified (status read, type known). A new device
    /// is marked NewDeviceFound and its first status is taken as Undefined: one stage.
    /// </summary>
    public enum IdentificationStages
    {
        Undefined,
        NewDeviceFound = Undefined,
        PerformDownload,
        Identified,
    }

    /// <summary>
    /// State of the production reference logger against which others are calibrated.
    /// </summary>
    public enum ReferenceDeviceState
    {
        NotConnected,
        Connected,
        Busy,
        Ready,
    }

    /// <summary>
    /// Marks a logger whose sensors can be calibrated from the calibration dialog.
    /// </summary>
    public interface ICalibration
    {
    }

    public delegate APIResult APICommandDelegate(OpCodeInvokerArgs args);
    public delegate object SetDeviceDelegate(string UID);
    public delegate Type GetDeviceTypeDelegate(uint VID, uint PID);
    public delegate void SortOutNewDeviceDelegate(MicroXDevice device);
    public delegate void SubscribeToEventDelegate(Delegate method, bool subscribe);
    public delegate void ApoptoseDelegate(MicroXDevice device);
    public delegate void StatusReceivedDelegate();
    public delegate void OnChangedReferenceDeviceStateDelegate(ReferenceDeviceState state);
    public delegate void BoolParameterDelegate(bool value);
    public delegate void OnDeviceCalibratedDelegate(GenericDevice device, bool succeeded);
    public delegate void OnStatusArrivedDelegate();
}
