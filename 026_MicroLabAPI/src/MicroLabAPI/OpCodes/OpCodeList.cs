/*
 * Manages one device's command objects and sends their opcodes one at a time. Callers queue an
 * opcode with InvokeOpCode(GenericOpCodeEnum). A BackgroundWorker started in Initialize takes one
 * opcode off the queue, hands it to the device's InvokeOpCodeAux, and then holds further dispatch
 * until AckReceivedProceedWithQueue is set again. OnOpCodeAcknowledged sets that flag back. The
 * delegate-based InvokeOpCode overloads attach it to both the acknowledge and the failure lists of
 * a per-opcode request timer, so the queue moves on whether a command succeeds or fails. For a
 * sleeping MicroAir device, the worker first drives the wake-up steps.
 */
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.OpCodes;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MicroLabAPI.OpCodes
{
    [Serializable]
    public abstract class OpCodeList : GenericOpCodeList,IDisposable
    {
        protected MicroLabAPI.Devices.MicroXDevice deviceInfo;
        protected string _UID;

        protected Version Version = new Version(1, 1);

        public MicroLabAPI.OpCodes.Generic.Setup Setup;
        public MicroLabAPI.OpCodes.Generic.Setup Status;
        public MicroLabAPI.OpCodes.Generic.Setup Status2;
        public MicroLabAPI.OpCodes.Generic.Run Run;
        public MicroLabAPI.OpCodes.Generic.Stop Stop;
        public MicroLabAPI.OpCodes.Generic.Download Download;
        public MicroLabAPI.OpCodes.Generic.Download DownloadTimeStamp;
        public MicroLabAPI.OpCodes.Generic.SetSN SetSN;
        public MicroLabAPI.OpCodes.Generic.TimerRun TimerRun;
        public MicroLabAPI.OpCodes.Generic.Calibration SetCalibration;
        public MicroLabAPI.OpCodes.Generic.Calibration GetCalibration;
        public MicroLabAPI.OpCodes.Generic.DataPacket DataPacket;
        public MicroLabAPI.OpCodes.Generic.DataPacket TimeStampPacket;
        public MicroLabAPI.OpCodes.Generic.DataPacket OnlineDataPacket;
        public MicroLabAPI.OpCodes.Generic.DataPacket OnlineTimeStamp;
        public MicroLabAPI.OpCodes.Generic.Firmware FirmwareUpload;
        public MicroLabAPI.OpCodes.Generic.Firmware FirmwareSegmentUploaded;
        public MicroLabAPI.OpCodes.Generic.FirmwareUploadDone FirmwareUploadDone;
        public MicroLabAPI.OpCodes.Generic.SetDefinedSensor SetDefinedSensor;
        public OpCode SetMemorySize;
        public OpCode Reset;
        public MicroLabAPI.OpCodes.Generic.DebugMode SetDebugMode;
        public MicroLabAPI.OpCodes.Generic.DebugMode GetDebugMode;
        public MicroLabAPI.OpCodes.Generic.Calibration DefaultCalibration;
        public MicroLabAPI.OpCodes.Generic.Boomerang GetBoomerang;
        public MicroLabAPI.OpCodes.Generic.Boomerang SetBoomerang;
        public MicroLabAPI.OpCodes.Generic.Test Test;
        public MicroLabAPI.OpCodes.Generic.MarkTimeStamp MarkTimeStamp;
        public MicroLabAPI.OpCodes.Generic.SetDFU SetDFU;
        public MicroLabAPI.OpCodes.Generic.EraseEprom EraseEprom;

        public OpCode MicroAirCommands;
        public OpCode SnapshotDataPacket;


        /// <summary>
        /// Initialize(SendDelegate, ...) creates these, along with AnalyzeLock. The queue and
        /// timers are null until then, so QueueSize, QueueIsBusy and InvokeOpCode need that call
        /// first.
        /// </summary>
        [NonSerialized]
        public Queue<GenericOpCodeEnum> OpCodeQueue;
        [NonSerialized]
        protected BackgroundWorker OpCodeQueueProcessor;
        [NonSerialized]
        protected OpCodeRequestTimerList OpCodeRequestTimers;

        /// <summary>
        /// Guards OpCodeQueue and the acknowledge flag between callers, the worker and the
        /// acknowledge callbacks.
        /// </summary>
        protected object InvokeOpCodeLock = new object();

        [NonSerialized]
        protected object AnalyzeLock;

        /// <summary>
        /// Defined true in child-classes OPCodeLists that are part of the Microlab1 protocol.  Child-class setting is overridden by the EnableAutosetup property in an Opcode object.
        /// </summary>
        public abstract bool AutosetupSupported { get; }


        protected abstract System.Enum ParseAckOpCode(byte[] data);

        public abstract AnalysisResultEnum Analyze(byte[] data, out ErrorCodeEnum errorCode);        
        protected abstract void SortOutIncomingDataStream(byte[] data);

         public string Name { get; set; }

        public GenericOpCodeEnum PreWakeUpCommand
        {
            get;
            protected set;
        }

        public bool JustWokeUp
        {
            get;
            protected set;
        }

        protected virtual bool AckReceivedProceedWithQueue{get;set;}

        public string UID
        {
            get{return _UID;}
            set { _UID = value; }
        }

        protected bool Disposed { get; set; }

        /// <summary>
        /// True only when work is waiting and the previous opcode has been acknowledged; the worker
        /// dispatches only in this state.
        /// </summary>
        public bool QueueIsBusy
        {
            get
            {
                return ((OpCodeQueue.Count > 0) && (AckReceivedProceedWithQueue));
            }
        }

        /// <summary>
        /// Only stores the device and builds the ID; errors are shown in a message box instead of
        /// being thrown. The command objects are not created here.
        /// </summary>
        public OpCodeList(MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType)
        {
            try
            {
                this.deviceInfo = deviceInfo;
                UpdateID();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Expects the derived class to have assigned Setup, Status, Run, Stop, Download, SetSN and
        /// DataPacket; a null one throws here.
        /// </summary>
        public void Initialize(MicroXDevice deviceInfo)
        {
            this.deviceInfo = deviceInfo;

            UpdateID();

            Setup.Initialize(deviceInfo);
            Status.Initialize(deviceInfo);            
            Run.Initialize(deviceInfo);
            Stop.Initialize(deviceInfo);
            Download.Initialize(deviceInfo);
            SetSN.Initialize(deviceInfo);
            DataPacket.Initialize(deviceInfo);
        }

        public virtual void Initialize(MicroXDevice deviceInfo, SendDelegate Method, AddSensorReadingDelegate AddSensorReading, AddTimeStampDelegate AddTimeStamp)
        {
            Initialize(deviceInfo);

            Initialize(Method, AddSensorReading, AddTimeStamp);
        }

        public void ResetAckReceived()
        {
            AckReceivedProceedWithQueue = true;
        }

        /// <summary>
        /// The order of steps matters. The queue, timers and lock exist before the worker starts,
        /// and the flag starts true so the first queued opcode can be sent. Only the seven core
        /// commands get Send here. Exceptions are logged and not rethrown, so the caller gets no
        /// sign of failure.
        /// </summary>
        public virtual void Initialize(SendDelegate Method, AddSensorReadingDelegate AddSensorReading, AddTimeStampDelegate AddTimeStamp)
        {
            try
            {
                OpCodeQueue                                 = new Queue<GenericOpCodeEnum>();
                OpCodeRequestTimers                         = new OpCodeRequestTimerList();
                AnalyzeLock                                 = new object();
                UID                                         = deviceInfo.UID; 
                
                AckReceivedProceedWithQueue = true;
                OpCodeQueueProcessor                        = new BackgroundWorker();                
                OpCodeQueueProcessor.DoWork                 += new DoWorkEventHandler(OpCodeQueueProcessor_DoWork);                
                OpCodeQueueProcessor.WorkerSupportsCancellation = true;
                OpCodeQueueProcessor.RunWorkerAsync();
                                

                if (OpCodeQueueProcessor.IsBusy)
                {
                    deviceInfo.Log("OpCodeQueueProcessor is running");
                }

                PreWakeUpCommand                            = GenericOpCodeEnum.None;

                Setup.Send                                  = Method;
                Status.Send                                 = Method;                
                Run.Send                                    = Method;
                Stop.Send                                   = Method;
                Download.Send                               = Method;
                SetSN.Send                                  = Method;                          
                DataPacket.Send                             = Method;

                UpdateID();
            }
            catch (Exception ex)
            {
                deviceInfo.Log(ex.Message);            
            }

        }

        public void UpdateID()
        {
            base.ID = new DataNetBase.Production.SetupFileID(deviceInfo.FullFirmwareVersion,deviceInfo.DeviceTypeName);
        }

        private void OpCodeQueueProcessor_DoWork(object sender, DoWorkEventArgs e)
        {
            bool DeviceIsMicroAir = false;

            // The loop ends when the device goes offline or Dispose sets Disposed.
            while (!deviceInfo.Offline && !Disposed)
            {
                try
                {
                    if (deviceInfo is MicroAir)
                    {
                        // DeviceIsMicroAir holds the sleeping state, not the device type.
                        MicroAir ma = deviceInfo as MicroAir;

                        DeviceIsMicroAir = ma.MicroAirIsSleeping;

                        // When a MicroAir is asleep with work waiting, the worker asks for a
                        // wake-up once, keeps driving it while waiting, and calls Wokeup once the
                        // device no longer reports sleeping. While the device sleeps, the loop
                        // restarts below, so nothing is dequeued.
                        if (((QueueSize() > 0) & DeviceIsMicroAir) && (!ma.WaitingForWakeup) && (!ma.Offline))
                        {
                            ma.WaitWakeup();
                        }

                        if (((QueueSize() > 0) & DeviceIsMicroAir) && ma.WaitingForWakeup)
                        {
                            ma.DoWaitingWakeup();
                        }

                        if (ma.WaitingForWakeup && (!DeviceIsMicroAir))
                        {
                            ma.Wokeup();
                        }

                        if (DeviceIsMicroAir)
                        {
                            continue;
                        }
                    }

                    // This check comes after the MicroAir branch, so a sleeping MicroAir only
                    // leaves the loop through Offline or Disposed.
                    if (OpCodeQueueProcessor.CancellationPending)
                    {
                        break;
                    }

                    if (QueueIsBusy)
                    {
                        lock (InvokeOpCodeLock)
                        {
                            GenericOpCodeEnum opCode;

                            // Dequeues under the same lock that InvokeOpCode uses to enqueue.
                            opCode = OpCodeQueue.Dequeue();
                            if (opCode != GenericOpCodeEnum.DownloadNext)
                            {
                                deviceInfo.Log("Proceeding with next opcode in queue(" + OpCodeQueue.Count.ToString() + "): " + opCode.ToString());
                                MicroLabAPI.Devices.MicroXDevice.WriteToLogFile("Proceeding with next opcode in queue(" + OpCodeQueue.Count.ToString() + "): " + opCode.ToString());
                            }
                            ProcessOpCode(opCode);

					        // The firmware acknowledge flag is cleared before InvokeOpCodeAux
					        // sends the upload, so it only shows acknowledgements that arrive
					        // after this point.
					        if (opCode == GenericOpCodeEnum.FirmwareUpload)
						    {
							    deviceInfo.FirmwareUploadAckReceived = false;
						    }

							// A failed dispatch is not retried here; with debug messages on, a
							// message box reports it.
							if (deviceInfo.InvokeOpCodeAux(opCode) == APIResult.Failed)
						    {
							    if (MicroLabAPI.Settings.SettingsFile.BaseSettings.PrintDEBUGMessages)
							    {
								    MessageBox.Show(MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1315"));
							    }
						    }
                            

                            // Blocks the next dispatch until OnOpCodeAcknowledged runs. That
                            // method takes the same lock, so an acknowledgement raised on another
                            // thread during dispatch is applied after this reset rather than
                            // overwritten by it.
                            AckReceivedProceedWithQueue = false;
                        }
                    }
                    else
                    {
                        // Polls every 5 ms while nothing is queued or the last opcode is still
                        // unacknowledged.
                        Thread.Sleep(5);
                    }
                }
                catch (Exception ex)
                {
                    deviceInfo.Log(ex.Message);
                }
            }
        }

        /// <summary>
        /// Records the last opcode that is not a wake-up, and detects repeated wake-ups. The first
        /// WakeUp sets JustWokeUp, and a second one before any acknowledgement of another opcode
        /// clears the flag shuts the device down. For example, WakeUp then WakeUp shuts down, while
        /// WakeUp, an acknowledged Status, then WakeUp does not.
        /// </summary>
        private void ProcessOpCode(GenericOpCodeEnum opcode)
        {
            //Do not add wakeup to the PreWakeUpCommand
            if (opcode != GenericOpCodeEnum.WakeUp)
            {
                PreWakeUpCommand = opcode;
            }
            else 
            { 
                if (!JustWokeUp)
                {
                    JustWokeUp = true;
                }
                else
                {
                    deviceInfo.ShutDownDevice();
                }
            }
        }

        /// <summary>
        /// Always returns Success. A Download already waiting in the queue is not added twice;
        /// every other opcode is queued, repeats included.
        /// </summary>
        public APIResult InvokeOpCode(GenericOpCodeEnum genericOpCode)
        {
            if (genericOpCode != GenericOpCodeEnum.DownloadNext)
            {
                deviceInfo.Log("Adding command [" + genericOpCode.ToString() + "] to queue...");
            }
            lock (InvokeOpCodeLock)
            {
                if ((genericOpCode != GenericOpCodeEnum.Download) || (!OpCodeQueue.Contains(genericOpCode)))
                {
                    OpCodeQueue.Enqueue(genericOpCode);
                }
            }

            return APIResult.Success;
        }

        public APIResult OnOpCodeAcknowledged(OpCodeInvokerArgs args)
        {
            lock(InvokeOpCodeLock)
            {
                AckReceivedProceedWithQueue = true;
            }

            return APIResult.Success;
        }

        public APIResult InitializeJustWokeUp(OpCodeInvokerArgs args)
        {
            JustWokeUp = false;

            return APIResult.Success;
        }

        public APIResult InvokeOpCode(GenericOpCodeEnum GenericOpCode, Delegate Method, Delegate OnAcknowledged)
        {
            return InvokeOpCode(GenericOpCode, Method, OnAcknowledged, (Delegate[])null);
        }

        public APIResult InvokeOpCode(GenericOpCodeEnum GenericOpCode, Delegate Method, Delegate OnAcknowledged, Delegate[] OnFailed)
        {
            return InvokeOpCode(GenericOpCode, Method, new Delegate[] { OnAcknowledged }, OnFailed, true);
        }

        /// <summary>
        /// Takes the retry count from deviceInfo.DefaultOpCodeRetries.
        /// </summary>
        public APIResult InvokeOpCode(GenericOpCodeEnum GenericOpCode, Delegate Method, Delegate[] OnAcknowledged, Delegate[] OnFailed, bool SingleAcknowledgeMethod)
        {                     
            return InvokeOpCode(GenericOpCode, Method, OnAcknowledged, OnFailed, deviceInfo.DefaultOpCodeRetries);
        }

        /// <summary>
        /// Builds the timer's callback lists. Acknowledgement runs the caller's delegates, then
        /// OnOpCodeAcknowledged, then InitializeJustWokeUp for anything but WakeUp. Failure runs
        /// the caller's delegates plus OnOpCodeAcknowledged, so the queue resumes either way.
        /// </summary>
        public APIResult InvokeOpCode(GenericOpCodeEnum GenericOpCode, Delegate Method, Delegate[] OnAcknowledged, Delegate[] OnFailed, int Retries)
        {            
            try
            {
				List<Delegate> tAcknowledged = new List<Delegate>();
                if (OnAcknowledged != null)
                {
                    tAcknowledged.AddRange(OnAcknowledged);
                }
                tAcknowledged.Add(new MicroLabAPI.Devices.APICommandDelegate(OnOpCodeAcknowledged));

                if (GenericOpCode != GenericOpCodeEnum.WakeUp)
                {
                    tAcknowledged.Add(new MicroLabAPI.Devices.APICommandDelegate(InitializeJustWokeUp));
                }

				List<Delegate> tFailed = new List<Delegate>();
                if (OnFailed != null)
                {
                    tFailed.AddRange(OnFailed);
                }
                tFailed.Add(new MicroLabAPI.Devices.APICommandDelegate(OnOpCodeAcknowledged));

                // Only one timer runs per opcode. If one is already running, no new request is
                // made, and for anything but FirmwareUpload the caller's acknowledge delegates run
                // at once through RunAcknowledge.
                if (!OpCodeRequestTimers.Contains(GenericOpCode))
                {
                    OpCodeRequestTimer timer = new OpCodeRequestTimer(deviceInfo, GenericOpCode, Method, tAcknowledged.ToArray(), tFailed.ToArray(), Retries);

                    OpCodeRequestTimers.Add(timer);
                    timer.Start();
                }
                else
                {
                    if (GenericOpCode != GenericOpCodeEnum.FirmwareUpload)
				    {
					    OpCodeRequestTimer.RunAcknowledge(deviceInfo, OnAcknowledged);
				    }
                }

                return APIResult.Success;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as Failed.
                deviceInfo.Log(ex.Message);    
                return APIResult.Failed;        
            }
        }

        public APIResult InvokeOpCode(GenericOpCodeEnum GenericOpCode, Delegate Method)
        {
            return InvokeOpCode(GenericOpCode, Method, (Delegate)null);
        }

		/// <summary>
		/// Closes the running timer for the opcode, if there is one, and reports whether one
		/// existed; it does not remove the timer from the list.
		/// </summary>
		public bool EndInvokeOpCode(GenericOpCodeEnum GenericOpCode)
		{
            if (OpCodeRequestTimers.Contains(GenericOpCode))
            {
                OpCodeRequestTimers[GenericOpCode].Close();
                return true;
            }

            return false;
		}

        public void RemoveOpCodeRequestTimer(GenericOpCodeEnum GenericOpCode)
        {
            OpCodeRequestTimers.Remove(GenericOpCode);
        }

        public int QueueSize()
        {
            return OpCodeQueue.Count;
        }

        /// <summary>
        /// New instances start at 1.1 from the field initializer; this only sets 1.0 when Version
        /// is null.
        /// </summary>
        protected virtual void CheckVersionIntegrity()
        {
            if (Version == null)
            {
                Version = new Version(1, 0);
            }
        }

        /// <summary>
        /// Initialize must have run, since the worker is created there. Disposed also ends the
        /// worker loop, which checks it on every pass, including the sleeping-MicroAir path that
        /// skips the cancellation check.
        /// </summary>
        public void Dispose()
        {
            OpCodeQueueProcessor.CancelAsync();
            OpCodeQueueProcessor.Dispose();
            Disposed = true;
        }
    }
}
