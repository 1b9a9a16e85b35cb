/*
 * Decodes replies from EC8xx loggers and wires up the command objects that talk to them. The
 * constructor builds one object per command, picking the Ver2 variant of status-2,
 * sensor-definition and calibration commands from the device's SupportsMivara flags. Initialize
 * must run before any command is sent: it runs the base setup and the version check, then hands
 * the transport delegate and the reading and timestamp callbacks to the commands. Each incoming
 * buffer enters through the public Analyze. That method reads the ack opcode at the device's start
 * byte and dispatches to the matching command's ParseAck, turning the outcome into an
 * AnalysisResultEnum.
 */
using System;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class OpCodeList : MicroLabAPI.OpCodes.OpCodeList
    {
        public override Boolean AutosetupSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Uses the device's own protocol; the protected overload lets a derived list pass a
        /// different protocol.
        /// </summary>
        public OpCodeList(MicroXDevice deviceInfo)
            : this(deviceInfo, deviceInfo.Protocol)
        {
        }

        protected OpCodeList(MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType)
            : base(deviceInfo, ProtocolType)
        {
            try
            {
                Setup = new Setup(deviceInfo);
                Status = new Status(deviceInfo);
                // Status2 and SetDefinedSensor switch to Ver2 on SupportsMivaraV1, while the
                // calibration pair switches on SupportsMivaraV2, so a device can mix old and new
                // variants.
                Status2 = deviceInfo.SupportsMivaraV1 ? new Status2Ver2(deviceInfo) : new Status2(deviceInfo);
                Run = new Run(deviceInfo);
                Stop = new Stop(deviceInfo);
                Download = new Download(deviceInfo);
                SetSN = new SetSN(deviceInfo);
                TimerRun = new TimerRun(deviceInfo);
                DataPacket = new DataPacket(deviceInfo);
                OnlineDataPacket = new OnlineDataPacket(deviceInfo);
                OnlineTimeStamp = new OnlineTimeStamp(deviceInfo);
                SetCalibration = deviceInfo.SupportsMivaraV2 ? new SetCalibrationVer2(deviceInfo) : new SetCalibration(deviceInfo);
                GetCalibration = deviceInfo.SupportsMivaraV2 ? new GetCalibrationVer2(deviceInfo) : new GetCalibration(deviceInfo);
                FirmwareUpload = new FirmwareUpload(deviceInfo);
                FirmwareUploadDone = new FirmwareUploadDone(deviceInfo);
                FirmwareSegmentUploaded = new FirmwareSegmentUploaded(deviceInfo);
                SetDefinedSensor = deviceInfo.SupportsMivaraV1 ? new SetDefinedSensorVer2(deviceInfo) : new SetDefinedSensor(deviceInfo);
                SetMemorySize = new SetMemorySize(deviceInfo);
                GetBoomerang = new GetBoomerang(deviceInfo);
                SetBoomerang = new SetBoomerang(deviceInfo);
                DefaultCalibration = new DefaultCalibration(deviceInfo);
                SetDFU = new SetDFU(deviceInfo);
                EraseEprom = new EraseEprom(deviceInfo);
                MicroAirCommands = new MicroAirCommands(deviceInfo);
                SnapshotDataPacket = new SnapshotDataPacket(deviceInfo);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public override void Initialize(SendDelegate Method, AddSensorReadingDelegate AddSensorReading, AddTimeStampDelegate AddTimeStamp)
        {
            // CheckVersionIntegrity runs before the Send assignments because on versions below 1.1
            // it replaces the boomerang and default-calibration objects. Assigning Send first
            // would leave those replacements without a transport.
            base.Initialize(Method, AddSensorReading, AddTimeStamp);
            CheckVersionIntegrity();
            Status2.Send = SetCalibration.Send = GetCalibration.Send = OnlineDataPacket.Send = SetCalibration.Send = GetCalibration.Send = TimerRun.Send = FirmwareUpload.Send
                = FirmwareUploadDone.Send = SetDefinedSensor.Send = SetMemorySize.Send = GetBoomerang.Send = SetBoomerang.Send = SetDFU.Send = EraseEprom.Send = DefaultCalibration.Send = MicroAirCommands.Send = Method;
            // Only these three parsers receive the caller's reading and timestamp callbacks.
            DataPacket.AddSensorReading = AddSensorReading;
            DataPacket.AddTimeStamp = AddTimeStamp;
            OnlineDataPacket.AddSensorReading = AddSensorReading;
            OnlineDataPacket.AddTimeStamp = AddTimeStamp;
            OnlineTimeStamp.AddSensorReading = AddSensorReading;
            OnlineTimeStamp.AddTimeStamp = AddTimeStamp;
        }

        protected override void CheckVersionIntegrity()
        {
            base.CheckVersionIntegrity();
            // Below version 1.1 the boomerang and default-calibration opcodes are rebuilt.
            if (Version < new Version(1, 1))
            {
                // The fresh instances drop any state the earlier objects held; Initialize then
                // gives them Method.
                GetBoomerang = new GetBoomerang(deviceInfo);
                SetBoomerang = new SetBoomerang(deviceInfo);
                DefaultCalibration = new DefaultCalibration(deviceInfo);
            }
        }
        /// <summary>
        /// The version-dependent opcodes and the MicroAir commands (whose answers set the device's
        /// state; a list loaded from a setup template holds the device it was saved with) are
        /// re-bound to the device before the base initialization runs.
        /// </summary>
        public override void     Initialize(MicroXDevice deviceInfo, SendDelegate Method, AddSensorReadingDelegate AddSensorReading, AddTimeStampDelegate AddTimeStamp)
        {
            
            // These objects are re-bound first so that base.Initialize and every later parse work
            // against the device passed here.
            Status2.Initialize(deviceInfo);
            SetCalibration.Initialize(deviceInfo);
            GetCalibration.Initialize(deviceInfo);
            OnlineDataPacket.Initialize(deviceInfo);
            MicroAirCommands.Initialize(deviceInfo);
            base.Initialize(deviceInfo, Method, AddSensorReading, AddTimeStamp);
        }

        /// <summary>
        /// Casting a byte to an enum does not fail for undefined values, so an unknown opcode
        /// passes through here and reaches the default branch of Analyze, which returns Error.
        /// </summary>
        protected override Enum ParseAckOpCode(byte[] data)
        {
            try
            {
				return (OpCodeAckEnum)data[deviceInfo.StartByte];
            }
            catch (Exception)
            {
                throw new Exception("Ack opcode " + data[OpCodes.StartByte] + " not found");
            }
        }

        /// <summary>
        /// Cases that only parse and break return None. Only the download, online, calibration,
        /// snapshot and default paths produce other results.
        /// </summary>
        protected AnalysisResultEnum Analyze(OpCodeAckEnum opCodeAckEnum, byte[] data, ref ErrorCodeEnum errorCode)
        {
            switch (opCodeAckEnum)
            {
                case OpCodeAckEnum.Status:
                    Status.ParseAck(ref data);
                    break;

                case OpCodeAckEnum.Status2:
                    Status2.ParseAck(ref data);
                    break;

                case OpCodeAckEnum.DefaultCalibration:
                    DefaultCalibration.ParseAck(ref data);
                    break;

                case OpCodeAckEnum.Calibration:
                    GetCalibration.ParseAck(ref data);
                    return AnalysisResultEnum.Calibration;

				// Data packets are handled only when the device is Ready; otherwise the case
				// breaks and None is returned. Any parse result not listed below also ends in
				// None.
				case OpCodeAckEnum.DataPacket:
					if (deviceInfo.Ready)
					{
						deviceInfo.Downloading = true;
						try
						{
							// A parse result of NextPacketAvailable asks the caller for the next
							// packet. EndOfPackets clears Downloading, which was set just above,
							// and reports that the download has finished.
							switch (DataPacket.ParseAck(data, ref deviceInfo.DownloadStartTime))
							{
								case Generic.DataPacket.Result.NextPacketAvailable:
									return AnalysisResultEnum.DownloadNextPacket;

								case Generic.DataPacket.Result.Error:
									return AnalysisResultEnum.Error;

								case Generic.DataPacket.Result.EndOfPackets:
									deviceInfo.Downloading = false;
									return AnalysisResultEnum.FinishedDownloading;
							}
						}
						catch (Exception e)
						{
							deviceInfo.Log(e.Message);
							string str=e.Message;
							// The error code is detected by the exception message starting with
							// the enum name, so WrongTimeDate is only reported if the thrower uses
							// that exact text.
							if (str.StartsWith(ErrorCodeEnum.WrongTimeDate.ToString()))
							{
								errorCode=ErrorCodeEnum.WrongTimeDate;
							}
							return AnalysisResultEnum.Error;
						}
					}
					break;
				// Timestamp replies reuse the DataPacket parser. When more packets remain, the
				// next request is issued here directly and the result stays None.
				case OpCodeAckEnum.TimeStamp:
					if (deviceInfo.Ready)
					{
						try
						{
							if (DataPacket.ParseAck(data, ref deviceInfo.DownloadStartTime) == Generic.DataPacket.Result.NextPacketAvailable)
							{
								Download.Next();
							}
						}
						catch (Exception e)
						{
							deviceInfo.Log(e.Message);
							return AnalysisResultEnum.Error;
						}
					}
					break;
                case OpCodeAckEnum.OnlineDataPacket:
                    if (deviceInfo.Ready)
                    {
                        try
                        {
                            OnlineDataPacket.ParseAck(data, ref deviceInfo.DownloadStartTime);
                            // Calibration mode takes priority, so a caller in calibration mode
                            // sees CalibrationMode and not OnlinePacketReceived.
                            if (deviceInfo.CalibrationMode)
                            {
                                return AnalysisResultEnum.CalibrationMode;
                            }
                            return AnalysisResultEnum.OnlinePacketReceived;
                        }
                        catch (Exception e)
                        {
                            deviceInfo.Log(e.Message);
                            return AnalysisResultEnum.Error;
                        }
                    }
                    break;
				case OpCodeAckEnum.OnlineTimeStamp:
					if (deviceInfo.Ready)
					{

						try
						{
                            OnlineTimeStamp.ParseAck(data, ref deviceInfo.DownloadStartTime);   
                            // An online timestamp from a device that is not running is treated as
                            // part of a download.
                            if (!deviceInfo.Running)
                            {
                                return AnalysisResultEnum.DownloadPacketReceived;
                            }
                            return AnalysisResultEnum.OnlinePacketReceived;
                        }
						catch (Exception e)
						{
							// Exceptions here are only logged and fall through to None, unlike the
							// other packet cases, which return Error.
							deviceInfo.Log(e.Message);
						}
					}
                    break;
                case OpCodeAckEnum.DownloadInfo:
                    if (deviceInfo.Ready)
                    {
                        Download.ParseAck(ref data);
                    }
                    // DownloadInfoReceived is returned even when the device is not Ready and
                    // nothing was parsed.
                    return AnalysisResultEnum.DownloadInfoReceived;
                case OpCodeAckEnum.OpCodeAck:
                    (deviceInfo as MicroLogDevice).OpCodeAckArrivedFor(data, new byte[] { data[2] });
                    break;

                case OpCodeAckEnum.FirmwareSegmentUploaded:
                    FirmwareSegmentUploaded.ParseAck(ref data);
                    break;

                case OpCodeAckEnum.GetBoomerang:
                    GetBoomerang.ParseAck(ref data);
                    // The device is notified only after the boomerang reply has been parsed into
                    // GetBoomerang.
                    deviceInfo.GetBoomerangFinish();
                    break;
				case OpCodeAckEnum.MicroAirCommands:
					MicroAirCommands.ParseAck(ref data);
					break;
				case OpCodeAckEnum.GetSnapshot:
				if (deviceInfo.Ready)
				{
					try
					{
						SnapshotDataPacket.ParseAck(ref data);
					}
					catch (Exception e1)
					{
						deviceInfo.Log(e1.Message);
						return AnalysisResultEnum.Error;
					}
				}
				break;
				case OpCodeAckEnum.MicroAirErrorMessage:
					var microAir = deviceInfo as MicroAir;
					// The flag ensures a Wi-Fi error is parsed and shown once per MicroAir device.
					// Devices of other types ignore this reply.
					if (microAir != null && !microAir.WifiErrorAlreadyDisplayed)
					{
						EC8xx.MicroAirCommands.ParseError(microAir.SerialNumber, ref data);
						microAir.WifiErrorAlreadyDisplayed = true;
					}
					break;
				default:
                    return AnalysisResultEnum.Error;
            }
            return AnalysisResultEnum.None;
        }

        protected override void SortOutIncomingDataStream(byte[] data)
        {
            throw new NotImplementedException();
        }
		public override AnalysisResultEnum Analyze(byte[] data, out ErrorCodeEnum errorCode)
        {
			// errorCode starts as None and is changed only by the data-packet error path.
			errorCode = ErrorCodeEnum.None;
            return Analyze((OpCodeAckEnum)ParseAckOpCode(data), data, ref errorCode);
        }
	}
}
