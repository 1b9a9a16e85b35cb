/*
 * Takes a device's firmware byte array, looked up by name in the settings' firmware wrapper, and
 * writes it into output reports. Each chunk is a two-byte big-endian address followed by 32 data
 * bytes. Data is copied from NextByteIndex, while the address comes from ByteIndex, so callers
 * must advance with ShiftIndex between packets. UpdateFirmware returns Error until firmware info
 * is loaded, NextPacketAvailable while bytes remain, and EndOfFile once the array is used up.
 */
using AuxiliaryLibrary;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Settings;
using System;

namespace MicroLabAPI.OpCodes.Generic
{
    /// <summary>
    /// Handles firmware files and builds packets from the segmented firmware file accordingly
    /// </summary>
    [Serializable]
    public class FirmwarePacket
    {
        /// <summary>
        /// Start of the chunk being sent. It lags NextByteIndex by one chunk until ShiftIndex
        /// copies it over.
        /// </summary>
        private int ByteIndex;
        private int NextByteIndex;
        private string FirmwareDeviceName;
        private const byte FirmwarePacketLength = 32;
        private long TotalSize;
        /// <summary>
        /// Address bytes of the last report written, which Firmware.AddressString formats.
        /// </summary>
        public byte[] Address = new byte[2];

        private DeviceFirmwareInformation DeviceFirmwareInfo;

        public int ProgressPercent
        {
            get
            {
                // Counts bytes already copied into reports, e.g. NextByteIndex 64 of a TotalSize
                // of 256 gives 25.
                return (int)((NextByteIndex * 100f) / TotalSize);
            }
        }

        public float FirmwareVersion
        {
            get
            {
                return DeviceFirmwareInfo.FirmwareVersion;
            }
        }

        /// <summary>
        /// Becomes true once ByteIndex reaches the end. UpdateFirmware calls ShiftIndex itself
        /// after the final chunk, so this holds after the last packet.
        /// </summary>
        public bool FinishedUploading { get { return ByteIndex >= TotalSize; } }
        public bool FirmwareWrapperInitialized
        {
            get
            {
                if (DeviceFirmwareInfo != null)
                {
                    return true;
                }
                else
                {
                    // Loads lazily. Initialize resets both indices, but it only runs here while
                    // nothing is loaded, so no upload progress is lost.
                    Initialize();
                    if (DeviceFirmwareInfo != null)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Constructor for the packet
        /// </summary>
        /// <param name="FirmwareDeviceName">Name of the device entry in the firmware list</param>
        public FirmwarePacket(string FirmwareDeviceName)
        {
            this.FirmwareDeviceName = FirmwareDeviceName;
            Initialize();
        }

        /// <summary>
        /// Resets parsing positions and counters
        /// </summary>
        private void Reset()
        {
            if (DeviceFirmwareInfo == null)
            {
                TotalSize = 0;
            }
            else
            {
                // TotalSize follows the loaded array, or is zero when nothing is loaded.
                TotalSize = DeviceFirmwareInfo.FirmwareByteArray.Length;
            }
            NextByteIndex = ByteIndex = 0;

            OpCode.InitializeArray(ref Address);
        }

        /// <summary>
        /// Initialize the packet from the firmware information held in the settings
        /// </summary>
        public bool Initialize()
        {
            // Without a firmware wrapper in the settings, nothing is loaded and DeviceFirmwareInfo
            // keeps its earlier value.
            if (SettingsFile.BaseSettings.FirmwareWrapper == null)
            {
                return false;
            }

            DeviceFirmwareInfo = SettingsFile.BaseSettings.FirmwareWrapper.DeviceFirmwareList[FirmwareDeviceName];
            
            // Every successful load restarts the upload from the first byte.
            Reset();
            return true;
        }

        /// <summary>
        /// Populates an output report and verifies if it is the last firmware packet
        /// </summary>
        /// <param name="OutReport">Output report to be sent</param>
        /// <param name="Index">Fill-in starting point</param>
        /// <returns>Whether more packets follow, the end of the firmware was reached or an error occurred</returns>
        public FirmwareStatus UpdateFirmware(ref byte[] OutReport, ref int Index)
        {
            if (!FirmwareWrapperInitialized)
            {
                return FirmwareStatus.Error;
            }

            byte[] FirmwareByteArray = DeviceFirmwareInfo.FirmwareByteArray;
            var FirmwareFirstMemoryAddress = DeviceFirmwareInfo.FirmwareFirstMemoryAddress;

            UInt16 PacketCounter = 0x0000;

            // Checked after initialization, so a finished upload returns EndOfFile without
            // touching the report.
            if (FinishedUploading)
            {
                return FirmwareStatus.EndOfFile;
            }

            // A failure while copying is logged, and the status check below still runs. For
            // example, a final chunk shorter than 32 bytes runs past the array, leaving
            // NextByteIndex past the array length, so EndOfFile results.
            try
            {
                // StartPosition is the first memory address plus ByteIndex, e.g. 0x1000 + 64 =
                // 0x1040.
                PopulateFirmwareData(ref OutReport, ref Index, (FirmwareFirstMemoryAddress + ByteIndex), FirmwareByteArray);
            }
            catch (Exception)
            {
                MicroXDevice.WriteToLog("Reached end of data");
            }

            PacketCounter++;

            // With 96 bytes, the chunk copied from 32 leaves NextByteIndex at 64 and returns
            // NextPacketAvailable. The chunk from 64 leaves it at 96 and returns EndOfFile.
            if (NextByteIndex < FirmwareByteArray.Length)
            {
                return FirmwareStatus.NextPacketAvailable;
            }
            else
            {
                // Moves ByteIndex to the end so that FinishedUploading turns true and later calls
                // return EndOfFile at once.
                ShiftIndex();
                return FirmwareStatus.EndOfFile;
            }
        }

        /// <summary>
        /// Without this between packets, the next report repeats the previous address while
        /// carrying the following data bytes.
        /// </summary>
        public void ShiftIndex()
        {
            ByteIndex = NextByteIndex;
        }

        private void PopulateFirmwareData(ref byte[] OutReport, ref int Index, int StartPosition, byte[] FirmwareByteArray)
        {
            PopulateAddress(ref OutReport, ref Index, StartPosition, FirmwareByteArray);
            PopulateData(ref OutReport, ref Index, FirmwareByteArray);
        }

        private void PopulateData(ref byte[] OutReport, ref int Index, byte[] FirmwareByteArray)
        {
            // Copies exactly FirmwarePacketLength bytes and advances both the report Index and
            // NextByteIndex by 32.
            for (int cnt = 0; cnt < FirmwarePacketLength; cnt++)
            {
                OutReport[Index++] = FirmwareByteArray[NextByteIndex++];
            }
        }

        private void PopulateAddress(ref byte[] OutReport, ref int Index, int StartPosition, byte[] FirmwareByteArray)
        {
            // High byte first, keeping only the low 16 bits of StartPosition. So 0x1040 writes
            // 0x10 then 0x40, and Index advances by 2.
            this.Address[0] = OutReport[Index++] = (byte)((StartPosition & 0xFF00) >> 8);
            this.Address[1] = OutReport[Index++] = (byte)(StartPosition & 0x00FF);
        }
    }
}
