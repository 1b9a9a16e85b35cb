/*
 * Lists the BT06 command names as an enum and gives each command a 16-bit opcode as its own
 * integer constant. Alongside these are enums for device state and command results.
 * ByteToResultStatus turns a raw result byte into a ResultStatus by using the byte as an array
 * index.
 */
using System.Collections.Generic;

namespace MicroLabAPI.Devices
{
    public class BT06Opcodes
    {
        #region Supported commands and opcode master for BT06

        // List of the commands that are supported by device.
        // Changing order of this enum will break binary mapping.
        public enum BT06Commands
        {
            Run,
            Stop,
            GetSerialNumber,
            GetDownloadParams,
            SendDownloadNext,
            StartDownload,
            RequestTransmitDownload,
            StopDownload,
            ReadStorageInfo,
            SetStorageInfo,
            GetDownloadProtocolVersion,
            ReadDeviceInformation,
            SetBluetoothName,
            GetBluetoothName,
            ClearStorage,
            UpdateAllConfigurations,
            SetBrodacastParams,
            GetRecordingStatus,
            GetTemperatureAlarm,
            SetTemperatureAlarm,
            GetHumidityAlarm,
            SetHumidityAlarm,
            SetTime,
            GetTime,
            SendBoomerang,
            SendPDF0,
            SendPDF1,
            SendPDF2,
            SendPDF3,
            SendPDF4,
            SendPDF5,
            SendPDF6,
            SendPDF7,
            GetBoomerang,
            GetPDF,
            SetHumidityCalibration1,
            SetHumidityCalibration2,
            SetTemperatureCalibration1,
            SetTemperatureCalibration2,
            GetHumidityCalibration1,
            GetHumidityCalibration2,
            /// <summary>
            /// Members carry implicit values counting up from Run = 0, so this last member is 41;
            /// no opcode constant below uses this name.
            /// </summary>
            DefaultDontCare
        };

        /// <summary>
        /// Run, Stop and ClearStorage share the high byte 0x52 and differ only in the low byte (a0,
        /// a1, a3).
        /// </summary>
        public const int RunOpcode = 0x52a0;
        public const int StopOpcode = 0x52a1;
        public const int GetSerialNumberOpcode = 0x7241;
        /// <summary>
        /// The download-control opcodes run in sequence from 0x6c00 to 0x6c04
        /// (GetProtocolVersionOpcode is the last). SendNextDownloadOpcode shares the high byte at
        /// 0x6ca1.
        /// </summary>
        public const int GetDownloadparamsOpcode = 0x6c00;
        public const int StartDownloadOpcode = 0x6c01;
        public const int RequestTransmitDownloadOpcode = 0x6c02;
        public const int StopDownloadOpcode = 0x6c03;
        public const int ReadStorageInfoOpcode = 0x7202;
        public const int SetStorageInfoOpcode = 0x4302;
        public const int GetProtocolVersionOpcode = 0x6c04;
        public const int SendNextDownloadOpcode = 0x6ca1;
        public const int ReadDeviceInformationOpcode = 0x7242;
        public const int SetBluetoothNameOpcode = 0x4333;
        public const int GetBluetoothNameOpcode = 0x7233;
        public const int ClearStorageOpcode = 0x52a3;
        public const int UpdateAllConfigurationsOpcode = 0x43ff;
        public const int SetBrodacastParamsOpcode = 0x4335;
        public const int GetRecordingStatusOpcode = 0x4c01;

        /// <summary>
        /// Each get/set pair differs only in its high byte (0x72 for get, 0x43 for set) and keeps
        /// the same low byte. For example, the temperature alarm is 0x7220 and 0x4320.
        /// </summary>
        public const int GetTemperatureAlarmOpcode = 0x7220;
        public const int SetTemperatureAlarmOpcode = 0x4320;
        public const int GetHumidityAlarmOpcode = 0x7223;
        public const int SetHumidityAlarmOpcode = 0x4323;

        public const int SetTimeOpcode = 0x4351;
        public const int GetTimeOpcode = 0x7251;

        /// <summary>
        /// These constants pair with SendPDF0–SendPDF7 in the enum, and their opcodes are
        /// consecutive. Slot n is 0x4304 + n, so SetPDF7 = 0x4304 + 7 = 0x430b.
        /// </summary>
        public const int SetPDF0 = 0x4304;
        public const int SetPDF1 = 0x4305;
        public const int SetPDF2 = 0x4306;
        public const int SetPDF3 = 0x4307;
        public const int SetPDF4 = 0x4308;
        public const int SetPDF5 = 0x4309;
        public const int SetPDF6 = 0x430a;
        public const int SetPDF7 = 0x430b;

        /// <summary>
        /// Has the same low byte as SetPDF0 under the 0x72 get prefix.
        /// </summary>
        public const int GetPDF = 0x7204;

        public const int SetHumidityCalibration1Opcode = 0x4312;
        public const int SetHumidityCalibration2Opcode = 0x4313;
        public const int SetTemperatureCalibration1Opcode = 0x4314;
        public const int SetTemperatureCalibration2Opcode = 0x4315;

        public const int GetHumidityCalibration1Opcode = 0x7212;
        public const int GetHumidityCalibration2Opcode = 0x7213;

        /// <summary>
        /// Values are implicit, from Initializing = 0 to Delay = 6.
        /// </summary>
        public enum DeviceStatus
        {
            Initializing,
            Stop,
            USBStop,
            StorageFull,
            BluetoothStop,
            Recording,
            Delay
        };

        /// <summary>
        /// Reserved is pinned to 0, so the following members take 1 through 7 in order. That lets
        /// the raw result byte equal the member's value.
        /// </summary>
        public enum ResultStatus
        {
            //! Reserved value, never report.
            Reserved = 0,

            Successful,
            Failed,
            NotAllowed,
            LengthExceedsLimit,
            UnknownError,
            ParameterError,
            DownloadREstartNeeded,
        };

        /// <summary>
        /// Takes the status byte reported by the device and returns the matching member by position
        /// in a local array.
        /// </summary>
        public ResultStatus ByteToResultStatus(byte resultByte)
        {
            ResultStatus[] results = { ResultStatus.Reserved, ResultStatus.Successful, ResultStatus.Failed,
                ResultStatus.NotAllowed, ResultStatus.LengthExceedsLimit, ResultStatus.UnknownError,
                ResultStatus.ParameterError, ResultStatus.DownloadREstartNeeded};

            // The byte is used directly as the index. For example, 2 gives Failed and 7 gives
            // DownloadREstartNeeded. Any byte above 7 falls outside the eight-entry array and
            // throws IndexOutOfRangeException.
            return results[resultByte];
        }
        #endregion
    }
}
