/*
 * Splits raw ML1 bytes from a logger into acknowledgement packets and acts on each one. Initialize
 * must run first, because it creates the DataQueue and passes the reading and timestamp callbacks
 * to DataPacket. Analyze(data) takes the lock and calls SortOutIncomingDataStream. That method
 * uses ParseDataOpCode to cut the bytes into packets, queuing complete ones and holding truncated
 * ones as pending. Analyze() then dequeues packets one at a time and updates the device state and
 * the request timers. AddWakeUpToList puts an outgoing command at the head of the shared command
 * queue.
 */
using AuxiliaryLibrary.Tools;
using DataNetBase.Devices;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MicroLabAPI.OpCodes.ML1
{
    public class OpCodeList : MicroLabAPI.OpCodes.OpCodeList
    {
        public new WrongData WrongData;
        public new WrongCheckSum WrongCheckSum;
        /// <summary>
        /// Not serialized and only created in Initialize, so it is null until Initialize has run.
        /// </summary>
        [NonSerialized]
        protected new DataQueueManager<OpCodeAckEnum> DataQueue;

        public override bool AutosetupSupported { get { return false; } }
        /// <summary>
        /// Maps an ack kind to the opcode object whose InReportSize sets the packet length used
        /// when cutting the stream; kinds outside these four give null.
        /// </summary>
        public new OpCode this[OpCodeAckEnum OpCodeAck]
        {
            get
            {
                switch (OpCodeAck)
                {
                    case OpCodeAckEnum.Status: return Status;
                    case OpCodeAckEnum.DataPacket: return DataPacket;
                    case OpCodeAckEnum.ErrorWrongCheckSum: return WrongCheckSum;
                    case OpCodeAckEnum.ErrorWrongData: return WrongData;
                    default: return null;
                }
            }
        }

        public OpCodeList(MicroXDevice deviceInfo) : base(deviceInfo, ProtocolTypeEnum.ML1)
        {
            Setup = new Setup(deviceInfo);
            Status = new Status(deviceInfo);
            Run = new Run(deviceInfo);
            Stop = new Stop(deviceInfo);
            Download = new Download(deviceInfo);
            SetSN = new SetSN(deviceInfo);
            DataPacket = new DataPacket(deviceInfo);
            WrongData = new WrongData(deviceInfo);
            WrongCheckSum = new WrongCheckSum(deviceInfo);
        }

        /// <summary>
        /// A new DataQueue is made on each call, replacing anything queued or pending from before.
        /// </summary>
        public override void Initialize(SendDelegate Method, AddSensorReadingDelegate AddSensorReading, AddTimeStampDelegate AddTimeStamp)
        {
            DataQueue = new DataQueueManager<OpCodeAckEnum>();
            base.Initialize(Method, AddSensorReading, AddTimeStamp);
            DataPacket.AddSensorReading = AddSensorReading;
            DataPacket.AddTimeStamp = AddTimeStamp;
        }

        /// <summary>
        /// ML1 acks are found by ParseDataOpCode, so this path always throws.
        /// </summary>
        protected override System.Enum ParseAckOpCode(byte[] data) { throw new NotSupportedException(); }

        /// <summary>
        /// Cuts a byte stream into ack packets by recursion. Ack kinds are tried in enum order, and
        /// the first whose opcode bytes sit on a byte boundary splits the data into three parts:
        /// the bytes before it (parsed again), one packet of InReportSize bytes, and the bytes
        /// after it (parsed again). Example: 6 bytes with an opcode at byte 2 and InReportSize 3
        /// give hex indices 4 to 10, so bytes 0-1 and byte 5 are parsed again. With InReportSize 5,
        /// only 8 of the needed 10 hex characters remain, so the packet is marked pending.
        /// </summary>
        protected DataOpCodePair<OpCodeAckEnum>[] ParseDataOpCode(byte[] data)
        {
            try
            {
                List<DataOpCodePair<OpCodeAckEnum>> opCodePairs = new List<DataOpCodePair<OpCodeAckEnum>>();
                // An empty input, such as an empty prefix from a recursive call, yields no pairs
                // rather than an OpCodeNotFound pair.
                if(data.Length < 1) return opCodePairs.ToArray();
				string allDataStr = Transformation.ByteArrayToHexString(data);
				foreach (OpCodeAckEnum OpCodeKey in Enum.GetValues(typeof(OpCodeAckEnum)))
				{
					if(OpCodeKey == OpCodeAckEnum.None) continue;
                    string opCodeStr = Transformation.ByteArrayToHexString(OpCodes.Ack.GetOpCodeByteArray(OpCodeKey));
					if(opCodeStr.Length < 1) continue;
					// The search is on hex text, so a match starting at an odd character falls
					// between bytes and is skipped.
					int opCodeIndex = allDataStr.IndexOf(opCodeStr);
					while (opCodeIndex > 0 && opCodeIndex % 2 != 0) opCodeIndex = allDataStr.IndexOf(opCodeStr, opCodeIndex + 1);
					if (opCodeIndex != -1)
					{
						int opCodeLastIndex = opCodeIndex + (this[OpCodeKey].InReportSize * 2);
						byte[] tmp = Transformation.HexStringToByteArray(allDataStr.Substring(0, opCodeIndex));
						opCodePairs.AddRange(ParseDataOpCode(tmp));
						// Takes the full packet when enough characters remain, otherwise
						// everything left; the third constructor argument marks a packet shorter
						// than InReportSize as pending.
						int pendingSize = Math.Min(this[OpCodeKey].InReportSize * 2, allDataStr.Length - opCodeIndex);
						byte[] data2 = Transformation.HexStringToByteArray(allDataStr.Substring(opCodeIndex, pendingSize));
						opCodePairs.Add(new DataOpCodePair<OpCodeAckEnum>(OpCodeKey, data2, (pendingSize < (this[OpCodeKey].InReportSize * 2))));
						if (opCodeLastIndex >= allDataStr.Length) break;
						byte[] data3 = Transformation.HexStringToByteArray(allDataStr.Substring(opCodeLastIndex));
						opCodePairs.AddRange(ParseDataOpCode(data3));
						// Only the first matching kind splits this call; the recursive calls find
						// other kinds inside the pieces.
						break;
					}
				}
                // Non-empty data with no known opcode is returned whole as a single OpCodeNotFound
                // pair.
                if (opCodePairs.Count < 1) opCodePairs.Add(new DataOpCodePair<OpCodeAckEnum>(OpCodeAckEnum.OpCodeNotFound, data));
				return opCodePairs.ToArray();
            }
            catch (Exception ex)
            {
                // A failure at any recursion depth surfaces as a plain Exception whose message
                // shows the byte at StartByte.
                throw new Exception("Ack opcode " + data[OpCodes.StartByte] + " not found: " + ex.Message);
            }
        }

        public override AnalysisResultEnum Analyze(byte[] data, out ErrorCodeEnum errorCode)
        {
            errorCode = ErrorCodeEnum.None;
            AnalysisResultEnum result = AnalysisResultEnum.None;
            lock (AnalyzeLock)
            {
                // The lock keeps one stream parse and queue drain running at a time; the last
                // result other than None is returned.
                SortOutIncomingDataStream(data);
                while (DataQueue.Count > 0) { AnalysisResultEnum packetResult = Analyze(); if (packetResult != AnalysisResultEnum.None) result = packetResult; }
            }
            return result;
        }

        /// <summary>
        /// Does nothing if the command is already queued. Otherwise the queue is rebuilt with the
        /// new command first and the old entries after it in their order, so [Download, Stop] plus
        /// Run gives [Run, Download, Stop]. Returns Ok in every case.
        /// </summary>
        public APIResult AddWakeUpToList(GenericOpCodeEnum genericOpCode)
        {
            if (genericOpCode != GenericOpCodeEnum.DownloadNext) deviceInfo.Log("Adding command ML1[" + genericOpCode + "] to queue...");
            lock (InvokeOpCodeLock)
            {
                if (!OpCodeQueue.Contains(genericOpCode))
                {
                    GenericOpCodeEnum[] TmpOpCodeQueue = OpCodeQueue.ToArray();
                    OpCodeQueue.Clear();
                    OpCodeQueue.Enqueue(genericOpCode);
                    foreach (var op in TmpOpCodeQueue) OpCodeQueue.Enqueue(op);
                }
            }
            return APIResult.Ok;
        }

        /// <summary>
        /// Handles one queued packet; an empty queue, or a packet that fails its CRC check, gives
        /// None and the failed packet is dropped without logging.
        /// </summary>
        public AnalysisResultEnum Analyze()
        {
            if (DataQueue.Count < 1) return (AnalysisResultEnum.None);
			DataOpCodePair<OpCodeAckEnum> dataPair = DataQueue.Dequeue();
            if (!dataPair.ValidCRC()) return AnalysisResultEnum.None;
			OpCodeAckEnum OpCodeAckKey = dataPair.OpCode;
            byte[] dataArray = dataPair.data;
            deviceInfo.Log("Analyzing " + OpCodeAckKey);
            switch (OpCodeAckKey)
            {
                // A status reply ends the pending Run and Stop request timers and clears the
                // download state.
                case OpCodeAckEnum.Status:
                    deviceInfo.LastCommunicationTime = DateTime.Now;
                    if (OpCodeRequestTimers.Contains(GenericOpCodeEnum.Run)) EndInvokeOpCode(GenericOpCodeEnum.Run);
                    if (OpCodeRequestTimers.Contains(GenericOpCodeEnum.Stop)) EndInvokeOpCode(GenericOpCodeEnum.Stop);
                    deviceInfo.Downloading = false;
                    Status.ParseAck(ref dataArray);
                    break;
                case OpCodeAckEnum.DataPacket:
                    deviceInfo.LastCommunicationTime = DateTime.Now;
                    if(deviceInfo.IgnoreDownload)
					{
                        deviceInfo.Downloading = false;
                        break;
                    }
                    // Any data packet ends the Download and DownloadNext request timers, so they
                    // stop resending.
                    EndInvokeOpCode(GenericOpCodeEnum.Download);
                    EndInvokeOpCode(GenericOpCodeEnum.DownloadNext);
                    if (deviceInfo.Ready)
                    {
                        deviceInfo.Downloading = true;
                        DataPacket.ParseAck(dataArray, ref deviceInfo.DownloadStartTime);
                        // Percent of packets received, truncated to a byte: packet 25 of 200 gives
                        // 12.5, stored as 12.
                        deviceInfo.QueueProgress = (byte)((double)deviceInfo.CurrentDownloadPacketNumber * 100 / deviceInfo.NumberOfDownloadPackets);
                        if (deviceInfo.DeviceIconBox != null) deviceInfo.DeviceIconBox.UpdateQueueProgress(deviceInfo.QueueProgress, true);
                        if(deviceInfo.CurrentDownloadPacketNumber == deviceInfo.NumberOfDownloadPackets) 
                            deviceInfo.Downloading = false;
                    }
                    // Runs whether or not the device was Ready, so matching counters report
                    // FinishedDownloading even when the packet was not parsed.
                    if (deviceInfo.CurrentDownloadPacketNumber == deviceInfo.NumberOfDownloadPackets)
                    {
                        return AnalysisResultEnum.FinishedDownloading;
                    }
                    break;
                case OpCodeAckEnum.ErrorWrongCheckSum: MicroLiteIDevice.WriteToLog("Checksum failed"); break;
                case OpCodeAckEnum.ErrorWrongData: MicroLiteIDevice.WriteToLog("General error"); break;
                default: MicroLiteIDevice.WriteToLog("Unknown OpCode"); break;
            }
            return AnalysisResultEnum.None;
        }

        /// <summary>
        /// Complete packets go straight into the queue. A truncated packet is registered as pending
        /// with its expected size so the queue can collect the rest. Pairs of kind None are
        /// appended to a pending command if one exists.
        /// </summary>
        protected override void SortOutIncomingDataStream(byte[] data)
        {
            try
            {
                DataOpCodePair<OpCodeAckEnum>[] OpCodes = ParseDataOpCode(data);
                foreach (DataOpCodePair<OpCodeAckEnum> pair in OpCodes)
                {
                    if (pair.OpCode != OpCodeAckEnum.None)
                    {
                        if (pair.Pending) DataQueue.AddPendingCommand(pair.OpCode, pair.data, this[pair.OpCode].InReportSize);
                        else DataQueue.Enqueue(pair);
                    }
                    else
					{
						if (DataQueue.IsPending) DataQueue.Append(pair.data);
					}
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
