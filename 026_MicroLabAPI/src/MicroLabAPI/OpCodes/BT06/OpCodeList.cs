/*
 * Gives a device that speaks the ML1 protocol its set of command objects: mostly ML1 ones, plus
 * the EC8xx boomerang pair. It also turns off the parts of the shared command list that it does
 * not use. Initialize must run before data packets are parsed, because it hands the reading and
 * time-stamp callbacks to the data-packet command. Incoming data is not analysed here: both
 * Analyze methods report no result and the stream sorter does nothing. Commands can be pushed to
 * the front of the shared queue so they run before those already waiting.
 */
using System;
using DataNetBase.Devices;
using MicroLabAPI.OpCodes.EC8xx;
using MicroLabAPI.Communication;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.BT06
{
    public class OpCodeList : MicroLabAPI.OpCodes.OpCodeList
    {
        public OpCodeList(MicroXDevice deviceInfo) : base(deviceInfo, ProtocolTypeEnum.ML1)
        {
            Setup = new MicroLabAPI.OpCodes.ML1.Setup(deviceInfo);
            Status = new OpCodes.ML1.Status(deviceInfo);
            Run = new OpCodes.ML1.Run(deviceInfo);
            Stop = new OpCodes.ML1.Stop(deviceInfo);
            Download = new OpCodes.ML1.Download(deviceInfo);
            SetSN = new OpCodes.ML1.SetSN(deviceInfo);
            DataPacket = new OpCodes.ML1.DataPacket(deviceInfo);

            GetBoomerang = new OpCodes.EC8xx.GetBoomerang(deviceInfo);
            // SetBoomerang is given a SetBoomerang instance.
            SetBoomerang = new OpCodes.EC8xx.SetBoomerang(deviceInfo);
        }

        public override bool AutosetupSupported
        {
            get
            {
                return (false);
            }
        }

        public override void Initialize(SendDelegate Method, AddSensorReadingDelegate AddSensorReading, AddTimeStampDelegate AddTimeStamp)
        {
            base.Initialize(Method, AddSensorReading, AddTimeStamp);
            // The data-packet command gets the same callbacks the base class received, so each
            // decoded reading and time stamp reaches the caller.
            DataPacket.AddSensorReading = AddSensorReading;
            DataPacket.AddTimeStamp = AddTimeStamp;
        }

        protected override Enum ParseAckOpCode(byte[] data)
        { throw new NotSupportedException(); }

        public override AnalysisResultEnum Analyze(byte[] data, out ErrorCodeEnum errorCode)
        {
            errorCode = ErrorCodeEnum.None;
            return AnalysisResultEnum.None;
        }

        public APIResult AddWakeUpToList(GenericOpCodeEnum genericOpCode)
        {
            if (genericOpCode != GenericOpCodeEnum.DownloadNext)
                deviceInfo.Log("Adding command BT[" + genericOpCode.ToString() + "] to queue...");

            // Holding InvokeOpCodeLock makes the drain and rebuild below one step for any other
            // code that takes the same lock.
            lock (InvokeOpCodeLock)
            {
                // A command already in the queue stays where it is, and the call still returns
                // Success. Otherwise the queue is rebuilt with the new command first, so [A, B]
                // plus C gives [C, A, B].
                if (!OpCodeQueue.Contains(genericOpCode))
                {
                    GenericOpCodeEnum[] opCodeArray = OpCodeQueue.ToArray();
                    OpCodeQueue.Clear();
                    OpCodeQueue.Enqueue(genericOpCode);
                    foreach (GenericOpCodeEnum gocEnum in opCodeArray)
                        OpCodeQueue.Enqueue(gocEnum);
                }
            }

            return APIResult.Success;
        }

        /// <summary>
        /// Analyzes the data coming from the device
        /// </summary>
        /// <returns>A code indicating the result of the analysis</returns>
        public AnalysisResultEnum Analyze()
        {
            return AnalysisResultEnum.None;
        }

        protected override void SortOutIncomingDataStream(byte[] data)
        { }
    }
}
