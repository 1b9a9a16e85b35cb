/*
 * Holds the PicoLite2 opcode handlers and routes each incoming report to one of them. The
 * constructor replaces the inherited handlers with PicoLite2 versions and adds SetTimeDifference.
 * Initialize passes the delegates to the base and also gives SetTimeDifference the send method.
 * Analyze first looks for a wait-for-next-command signal, then reads the ack opcode. It handles
 * the PicoLite2-specific acks itself and leaves the rest to base.Analyze.
 */
#define CRC
using System;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.EC8xx;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.OpCodes.PicoLite;
using MicroLabAPI.OpCodes.PicoLite2;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    [Serializable]
    public class OpCodeList : PicoLite.OpCodeList
    {
        #region Members

        /// <summary>
        /// Created in the constructor, but it cannot send until Initialize assigns its Send
        /// delegate.
        /// </summary>
        public SetTimeDifference SetTimeDifference;

        #endregion

        #region Constructors

        public OpCodeList(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
            
            try
            {
                Status2 = new MicroLabAPI.OpCodes.PicoLite2.Status2(deviceInfo);
                Status = new Status(deviceInfo);

                Setup = new MicroLabAPI.OpCodes.PicoLite2.Setup(deviceInfo);
                FirmwareUploadDone = new MicroLabAPI.OpCodes.PicoLite.FirmwareUploadDone(deviceInfo);
                this.DataPacket = new MicroLabAPI.OpCodes.PicoLite2.DataPacket(deviceInfo);
                this.TimeStampPacket = new MicroLabAPI.OpCodes.PicoLite2.TimeStampPacket(deviceInfo);
                this.Download = new MicroLabAPI.OpCodes.PicoLite2.Download(deviceInfo);
                this.OnlineDataPacket = new MicroLabAPI.OpCodes.PicoLite2.OnlineDataPacket(deviceInfo);
                SetTimeDifference = new SetTimeDifference(deviceInfo);                
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        public override void Initialize(SendDelegate Method, AddSensorReadingDelegate AddSensorReading, AddTimeStampDelegate AddTimeStamp)
        {
            base.Initialize(Method, AddSensorReading, AddTimeStamp);
            
            // Without this, SetTimeDifference would have no send method.
            SetTimeDifference.Send = Method;
        }

        public override AnalysisResultEnum Analyze(byte[] data, out ErrorCodeEnum errorCode)
        {
            errorCode = ErrorCodeEnum.None;

            // Checked before the opcode is parsed. Byte 1 is StartByte, and this signal alone is
            // enough to request the next packet.
            if(data[1] == (byte)PicoLite2OpCodeAckEnum.DownloadPacketAndWaitForNextCommandSignal)
            {
                return AnalysisResultEnum.DownloadNextPacket;
            }

            OpCodeAckEnum opCodeAck = (OpCodeAckEnum)ParseAckOpCode(data);
            switch (opCodeAck)
            {
                case OpCodeAckEnum.Status2:
                    Status2.ParseAck(ref data);
                    return AnalysisResultEnum.None;

                case OpCodeAckEnum.SetTimeDifference:
                    SetTimeDifference.ParseAck(ref data);
                    return AnalysisResultEnum.None;

                case OpCodeAckEnum.GetDebugMode:
                    GetDebugMode.ParseAck(ref data);
                    return AnalysisResultEnum.None;

                case OpCodeAckEnum.DownloadTimeStampInfo:
                    DownloadTimeStamp.ParseAck(ref data);
                    return AnalysisResultEnum.TimeStampDownloadInfoReceived;

                case OpCodeAckEnum.FirmwareSegmentUploaded:
                    ((PicoLiteDevice)deviceInfo).SendFictiveFWUploadAck();
                    return base.Analyze(data, out errorCode);

                case OpCodeAckEnum.OnlineTimeStamp:
                    // Online timestamps are ignored until the device is Ready. Parse errors are
                    // logged and yield None.
                    if (deviceInfo.Ready)
                    {
                        try
                        {

                            OnlineTimeStamp.ParseAck(data, ref deviceInfo.DownloadStartTime);
                            // The same ack counts as an online packet while running and as a
                            // download packet otherwise.
                            return deviceInfo.Running ? AnalysisResultEnum.OnlinePacketReceived : AnalysisResultEnum.DownloadPacketReceived;
                        }
                        catch (Exception e)
                        {
                            deviceInfo.Log(e.Message);
                        }
                    }
                    return AnalysisResultEnum.None;

                case OpCodeAckEnum.OnlineDataPacket:
                    return Analyze(MicroLabAPI.OpCodes.EC8xx.OpCodeAckEnum.OnlineDataPacket, data, ref errorCode);

                case OpCodeAckEnum.TimeStampPacket:
                    try
                    {
                        // Downloading is true only while the packet is parsed; the finally block
                        // clears it on every outcome.
                        deviceInfo.Downloading = true;
                        // Any result other than NextPacketAvailable ends the timestamp download.
                        if (TimeStampPacket.ParseAck(data) == Generic.DataPacket.Result.NextPacketAvailable)
                            return AnalysisResultEnum.DownloadNextTimeStampPacket;
                        else
                            return AnalysisResultEnum.FinishedDownloadingTimeStamps;

                    }
                    catch (Exception e)
                    {
                        deviceInfo.Log(e.Message);
                        return AnalysisResultEnum.Error;
                    }
                    finally
                    {
                        deviceInfo.Downloading = false;
                    }

                case OpCodeAckEnum.TestHardware:
                    Test.ParseAck(ref data);
                    ((PicoLiteDevice)deviceInfo).HardwareTestComplete();
                    return AnalysisResultEnum.None;

                case OpCodeAckEnum.MicroAirCommand:
                    // Rewrites the opcode byte in place and breaks out of the switch, so
                    // base.Analyze dispatches the report under that opcode instead.
                    data[deviceInfo.StartByte] = 0x43;
                    break;
                    

            }
            return base.Analyze(data, out errorCode);
        }

        protected override void SortOutIncomingDataStream(byte[] data)
        {
            throw new NotImplementedException();
        }


        #region Transmit methods

        #endregion

        #region Receive methods

        #endregion
    }
}
