using System;

namespace DataNetBase.Sensors
{
    /// <summary>
    /// Sensor types. The first 33 members keep the order of SensorInformation.InitSystemSensorInfoList
    /// (index of SettingsFile.SensorSettingsArray), their values index the 32-entry calibration arrays
    /// and a DataNet wire nibble maps to FirstExternalSensor + nibble; the other names of the DataNet
    /// sensors share their values (internal ones go on the wire as themselves, the DaqLink names are
    /// their calibration columns). The MicroLog internal sensors share the values of the entries
    /// they are read like, and ExternalTC, the name their humidity is calibrated through, that of the
    /// humidity (its column, its slot in GenericLogger.GetDigitalOffsetValue and its digital offset).
    /// Temperature, what the DataNet setup checks a logger without the digital sensor against, is the
    /// analog PT100; InternalTemperature, what it checks one with it against and what BT06 takes its
    /// internal sensor (DigitalTemperatureSensor) as, is the digital sensor.
    /// The members after them are the names the device modules use for their own sensors.
    /// </summary>
    [Serializable]
    public enum SensorTypeEnum
    {
        None = -1,
        MiniDataNet1SensorOnly = 0, PTCTemperature = 0, AnalogSensorInternalTemperature = 0, Temperature = 0, Internal = 0,
        InternalDigitalTemperature = 1, DigitalInternalTemperature = 1, DigitalSensorInternalTemperature = 1, DigitalSensor = 1, DigitalTemperatureSystem = 1,
        InternalTemperature = 1, DigitalTemperatureSensor = 1,
        InternalHumidity = 2, DigitalInternalHumidity = 2, Humidity = 2, HumidityPercent = 2, ExternalTC = 2,
        FirstExternalSensor = 3, Voltage = 3, Voltage_0_10mV_and_0_5V = 3,
        Voltage0_50mV = 4, ThermoCouple = 4,
        Current4_20mA = 5, Current = 5, RTD = 5,
        TemperaturePT_100 = 6, PT1000 = 6,
        TCJ = 7, AI01 = 7,
        TCK = 8, AI02 = 8,
        TCT = 9, AI03 = 9,
        ExternalAlarmOutputNormallyOpen = 10,
        Pulse = 11,
        Frequency = 12,
        ExternalAlarmOutputNormallyClose = 13,
        ExternalNTC10K = 14,
        Contact = 15, ExternalDigital = 15,
        InternalNTC_EC8xx = 16,
        InternalNTC_MicroLiteII = 17,
        Voltage0_10V_EC8xx = 18,
        Voltage0_10V_EC8xx_16Bit = 19,
        Voltage0_10V_MicroLiteII = 20,
        ExternalNTC_EC8xx = 21,
        ExternalNTC_EC8xx_16Bit = 22,
        ExternalNTC_MicroLiteII = 23,
        DewPoint = 24,
        Current4_20mA_EC8xx = 25,
        Current4_20mA_EC8xx_16Bit = 26,
        Current4_20mA_MicroLiteII = 27,
        PicoLiteTemperature = 28,
        PicoLite2Temperature = 29,
        InternalNTC_MicroLiteI = 30,
        InternalMicroXHumidity = 31,
        InternalNTC_EC800_16Bit = 32,
        AnalogHumiditySystem,
        AnalogSensorSignedExternal,
        AnalogSensorSignedInternal,
        AnalogSensorUnsignedExternal,
        AnalogSensorUnsignedInternal,
        Barometer,
        Basic_Temperature,
        Basic_TemperatureRange,
        Battery,
        BatteryPercentage,
        BatteryVoltage,
        CO2Sensor,
        ContactClosure,
        Current_0_20mA,
        Current_4_20mA_Sensor,
        DTHT_TD,
        DTHT_TS,
        Dewpoint,
        Digital,
        DigitalInput,
        DigitalRelativeHumiditySystem,
        External,
        ExternalTemperature,
        ExternalTemperatureC,
        ExternalTemperatureCV2,
        ExternalTemperatureDigital,
        HumidityMini2Deep,
        InternalHumidityRH,
        InternalHumidityRHv2,
        InternalTemperaureC,
        Light,
        MaximumSensorType,
        NTC,
        NTCSystem,
        NTC_Sensor,
        NotDefined,
        PT100,
        Pressure,
        RelativeHumidity,
        Relay,
        STCNA,
        STC_INPUT_CURRENT,
        STC_INPUT_DC_VOLTAGE,
        STC_INPUT_THERMISTOR,
        STC_PT100,
        S_10,
        S_106,
        S_207,
        S_307,
        S_316,
        S_4_20,
        S_614,
        S_626,
        S_626_TEMP,
        S_764,
        S_766,
        S_BT06,
        S_NTC,
        S_Pt100,
        S_TC_TEMP,
        SecondaryHumidityDifference,
        SecondaryTemperatureDifference,
        Status,
        SystemDoorOpening,
        SystemNTC,
        SystemPressure,
        SystemRelativeHumidity,
        SystemTemperature,
        SystemVoltage,
        TempMini2Deep,
        TemperatureRange,
        ThermocoupleJ,
        ThermocoupleK,
        ThermocoupleT,
        Undefined,
        Unknown,
        Voltage0_10V,
        Voltage0_10V_Motion_Detector,
        Voltage_0_10V_Sensor,
        Voltage_DoorOpening,
        Voltage_Pulsed12,
        intVcc,
    }

    /// <summary>Position of a sensor in a device's sensor list (the number of its input).</summary>
    [Serializable]
    public enum SensorIndexEnum
    {
        // MicroLab loggers
        Temperature = 0, TEMPERATURE_SENSOR = 0, SENSOR_TI = 0, DigitalAnalog = 0,
        Humidity = 1, RelativeHumidity = 1, HUMIDITY_SENSOR = 1, SENSOR_IL = 1,
        DewPoint = 2, DEW_POINT_SENSOR = 2, SENSOR_TD = 2,
        External = 3, EXTERNAL_SENSOR = 3, SENSOR_AN = 3,
        Probe3 = 4,
        // DataNet loggers: internal pair, then one pair per external probe
        External1Temperature = 2, BarometricPressure = 2, External1Humidity = 3,
        External2Temperature = 4, External2Humidity = 5,
    }

    /// <summary>Alarm state of a sensor; the value is the alarm nibble a DataNet logger sends.</summary>
    [Serializable]
    public enum AlarmStatusEnum
    {
        None = 0, Normal = 0, AlarmOK = 0, Okk = 0,
        High = 1, HighAlarm = 1, AlarmHigh = 1, HighAlarmActive = 1,
        Low = 2, LowAlarm = 2, AlarmLow = 2, LowAlarmActive = 2,
    }

    /// <summary>Number of reference points of a calibration.</summary>
    [Serializable]
    public enum PointCountEnum
    {
        TWO_POINT = 2,
        THREE_POINT = 3,
    }

    /// <summary>Body of an alarm-delay worker thread.</summary>
    public delegate void WorkerDelegate(object parameters);
}
