/*
 * Keeps one command queue per device in DeviceCommandQueueList and decides, each time
 * GetNextCommandInfo is polled, which queued command goes out next, or why none can. The
 * coordinator's queue is inserted at the front and high-priority queues go right behind it.
 * Transport results come back through CommandWasSent, CommandWasReceived, FullAnswerWasReceived,
 * DownloadDataPacketWasReceived and DataFileWasLoaded, which find the device's queue and pass the
 * result to it. Three private fields link these calls: CommandQueueWaitForAck marks the queue
 * whose command is awaiting an ack, DownloadedOrUpdatedDataNetDeviceInfo marks the device in a
 * download or firmware transfer, and DontSendCommandsUntilTime holds back sending. Finished and
 * failed queues are removed during the scan, and the matching events are raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace DataNetAPI
{
    /// <summary>
    /// Both attributes hide the class from the designer's property browser and from editor member
    /// listings; they have no effect at run time.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class DeviceCommandQueueEntitiesList
    {
        /// <summary>
        /// Silence applied once the ack for a RefreshNetworkRoutingTables command arrives (see
        /// CommandWasSent), so that nothing is sent while the network rebuilds its routes.
        /// </summary>
        public static readonly TimeSpan SilentTimeAfterRefresh = new TimeSpan(0, 0, 15);
        /// <summary>
        /// Default length of the pause set by the parameterless PauseSendingCommands.
        /// </summary>
        public static readonly TimeSpan PauseTime = new TimeSpan(0, 0, 1);
        /// <summary>
        /// A second RefreshNetworkRoutingTables command is held back until more than this much time
        /// has passed since TimeOfRouteTablesRefresh.
        /// </summary>
        public static readonly TimeSpan MinimumTimeBetweenRefreshes = new TimeSpan(0, 0, 1);

        /// <summary>
        /// One queue per device, matched by reference on DataNetDeviceInfo. The list object is also
        /// the lock taken when commands are added and when a finished queue is retired in
        /// GetNextCommandInfo. Order matters: the scan visits queues front to back.
        /// </summary>
        public List<DeviceCommandQueue> DeviceCommandQueueList = new List<DeviceCommandQueue>();
        public List<DeviceCommandQueue> SimpleCommandsQueueList = new List<DeviceCommandQueue>();
        public List<DeviceCommandQueue> ComplicatedCommandsQueueList = new List<DeviceCommandQueue>();
        /// <summary>
        /// Queue whose command was last handed out for sending. While that queue still reports
        /// WaitingForACK, GetNextCommandInfo returns at once without scanning. It is cleared by the
        /// ack, by DataFileWasLoaded, or when the queue finishes, fails or is reset.
        /// </summary>
        DeviceCommandQueue CommandQueueWaitForAck;
        /// <summary>
        /// Device whose most recently handed-out command was a download, file upload or bootload
        /// opcode. It is cleared when that device's queue ends, when it sends any other opcode, or
        /// when its queue is removed through DeviceUpdatesEvent.
        /// </summary>
        DataNetDevice DownloadedOrUpdatedDataNetDeviceInfo;
        /// <summary>
        /// While this device is in NetworkManagement state, GetNextCommandInfo stops at the first
        /// queue that belongs to another device.
        /// </summary>
        public DataNetDevice CoordinatorDataNetDeviceInfo;
        /// <summary>
        /// Queues waiting to be sent are passed over until DateTime.Now reaches this time. The
        /// initial value lies in the past, so sending is allowed from the start.
        /// </summary>
        DateTime DontSendCommandsUntilTime = new DateTime(2000, 1, 1, 1, 1, 1);
        /// <summary>
        /// Guard against re-entering GetNextCommandInfo. A nested call returns without touching its
        /// ref arguments. Each return path after the flag is set clears it again, including the
        /// catch block.
        /// </summary>
        bool infunc;
        /// <summary>
        /// Source of message sequence numbers. GetNewMessageSequence keeps it in the range 0 to
        /// 239.
        /// </summary>
        byte MessageSequenceIndex;
        /// <summary>
        /// Time of the last acked routing-table refresh. Compared with MinimumTimeBetweenRefreshes
        /// before another refresh is let through.
        /// </summary>
        public DateTime TimeOfRouteTablesRefresh;
        /// <summary>
        /// While false, the second scan phase (download and update queues) is held back until
        /// StartTime plus one minute has passed. After that it is set to true for good.
        /// </summary>
        bool AllowHeavyDutyCommand = true;
        DateTime StartTime = DateTime.Now;



        /// <summary>
        /// Setting TimeOfRouteTablesRefresh to now means a refresh command queued in the first
        /// second after construction is held back until the minimum interval has passed.
        /// </summary>
        public DeviceCommandQueueEntitiesList()
        {
            TimeOfRouteTablesRefresh = DateTime.Now;
            DownloadedOrUpdatedDataNetDeviceInfo = null;
            infunc = false;
        }

        /// <summary>
        /// MinValue for TimeOfRouteTablesRefresh lets the next refresh command pass the
        /// minimum-interval check at once. With StartTime at MinValue, StartTime plus one minute is
        /// already in the past, so the heavy-duty gate opens on the first second-phase visit.
        /// </summary>
        public void InitFirstRefreshProcess()
        {
            TimeOfRouteTablesRefresh = DateTime.MinValue;
            AllowHeavyDutyCommand = false;
            StartTime = DateTime.MinValue;
        }

        /// <summary>
        /// This is an assignment, not a maximum: calling it during the 15-second silence after a
        /// refresh shortens the silence to one second from now.
        /// </summary>
        public void PauseSendingCommands()
        {
            DontSendCommandsUntilTime = DateTime.Now + PauseTime;

            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs(" =*= PauseSendingCommands until " + DontSendCommandsUntilTime.ToString() + "\n"));
        }

        /// <summary>
        /// Same as the overload above, but with a caller-chosen length. The new end time replaces
        /// any pause already running.
        /// </summary>
        public void PauseSendingCommands(TimeSpan PauseTimeSpan)
        {
            DontSendCommandsUntilTime = DateTime.Now + PauseTimeSpan;

            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs(" =*= PauseSendingCommands until " + DontSendCommandsUntilTime.ToString() + "\n"));
        }

        /// <summary>
        /// Creates the queue for a device and places it in the list. A coordinator goes to index 0.
        /// A high-priority queue goes at index 0, or at index 1 when a coordinator already holds
        /// index 0. Any other queue is appended. The queue's events are then wired to this object's
        /// handlers. The caller is expected to hold the list lock.
        /// </summary>
        public DeviceCommandQueue AddDeviceCommandQueue(DataNetDevice DataNetDeviceInfo, bool HighPriority)
        {
            DeviceCommandQueue NewDeviceCommandQueue = new DeviceCommandQueue(DataNetDeviceInfo);

            if (DataNetDeviceInfo != null && DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                DeviceCommandQueueList.Insert(0, NewDeviceCommandQueue);
            else if (HighPriority && DeviceCommandQueueList.Count > 0)
            {
                // Example: for the list [Coordinator, A], a high-priority B gives [Coordinator, B,
                // A]; for the list [A], it gives [B, A].
                if (DeviceCommandQueueList[0].DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                    DeviceCommandQueueList.Insert(1, NewDeviceCommandQueue);
                else
                    DeviceCommandQueueList.Insert(0, NewDeviceCommandQueue);
            }
            else
                DeviceCommandQueueList.Add(NewDeviceCommandQueue);

            // Queue messages are forwarded through DispalyInfoMessage, so they reach subscribers
            // only when debug printing is on.
            NewDeviceCommandQueue.InfoMessageEvent += new DeviceCommandQueue.InfoMessageEventHandler(DispalyInfoMessage);
            NewDeviceCommandQueue.UpdateQueueProgressEvent += new DeviceCommandQueue.UpdateQueueProgressEventHandler(NewDeviceCommandQueue_UpdateQueueProgressEvent);
            NewDeviceCommandQueue.DeviceOfflineEvent += new DeviceCommandQueue.DeviceOfflineEventHandler(NewDeviceCommandQueue_DeviceOfflineEvent);
            NewDeviceCommandQueue.DeviceUpdatesEvent += new DeviceCommandQueue.DeviceUpdatesEventHandler(NewDeviceCommandQueue_DeviceUpdatesEvent);

            // Only the coordinator's queue reports network-lock changes, so only that queue is
            // wired to the relay.
            if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                NewDeviceCommandQueue.NetworkLockChangedEvent += new DeviceCommandQueue.NetworkLockChangedEventHandler(NewDeviceCommandQueue_NetworkLockChangedEvent);

            return NewDeviceCommandQueue;
        }

        /// <summary>
        /// Passes the queue's network-lock change outward with the queue as sender.
        /// </summary>
        void NewDeviceCommandQueue_NetworkLockChangedEvent(object sender, EventArgs e)
        {
            NetworkLockChangedEvent(sender, e);
        }

        /// <summary>
        /// A queue that reports device updates is finished with: it is deleted and taken out of the
        /// list. If that device held the download marker, the marker is released first so other
        /// transfers can start.
        /// </summary>
        void NewDeviceCommandQueue_DeviceUpdatesEvent(object sender, DataNetDeviceEventArgs e)
        {
            // The cast further down needs a DeviceCommandQueue, so any other sender is ignored.
            if (sender == null || !(sender is DeviceCommandQueue))
                return;

            if (DownloadedOrUpdatedDataNetDeviceInfo == e.DataNetDeviceInfo)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages && InfoMessageEvent != null)
                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs(e.DataNetDeviceInfo.GetLogInfoStampStr() + " &&& NewDeviceCommandQueue_DeviceUpdatesEvent - (DownloadedOrUpdatedDataNetDeviceInfo = null)\n"));

                DownloadedOrUpdatedDataNetDeviceInfo = null;
            }
            DeviceCommandQueue DeviceCommandQueueInfo = (DeviceCommandQueue)sender;

            DeviceCommandQueueInfo.DeleteQueue();
            DeviceCommandQueueList.Remove(DeviceCommandQueueInfo);
        }

        /// <summary>
        /// Passes the device-offline report outward, keeping the queue as sender.
        /// </summary>
        void NewDeviceCommandQueue_DeviceOfflineEvent(object sender, DataNetDeviceEventArgs e)
        {
            DeviceOfflineEvent(sender, e);
        }

        /// <summary>
        /// Passes progress outward, but with this list, not the queue, as sender.
        /// </summary>
        void NewDeviceCommandQueue_UpdateQueueProgressEvent(object sender, DataNetDeviceEventArgs e)
        {
            UpdateQueueProgressEvent(this, e);
        }

        /// <summary>
        /// Filter for queue messages: they are dropped unless debug printing is on.
        /// </summary>
        public void DispalyInfoMessage(object sender, DataNetBase.InfoMessageEventArgs e)
        {
            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                InfoMessageEvent(sender, e);
        }

        /// <summary>
        /// Normal-priority form: existing queues keep their place, and a new queue is appended.
        /// </summary>
        public bool AddCommandToQueue(CommandParameters CommandP)
        {
            return AddCommandToQueue(CommandP, false);
        }

        public bool AddCommandToQueue(CommandParameters CommandP, bool HighPriority)
        {
            // Commands come from the window's thread too, while the send timer retires finished
            // queues under the same lock.
            lock (DeviceCommandQueueList)
            {
                return LockedAddCommandToQueue(CommandP, HighPriority);
            }
        }

        /// <summary>
        /// The caller must hold the lock on DeviceCommandQueueList.
        /// </summary>
        private bool LockedAddCommandToQueue(CommandParameters CommandP, bool HighPriority)
        {
            // Step records how far the method got, so that the error message in the catch block
            // shows where an exception occurred.
            byte Step = 0;
            DeviceCommandQueue CurrentDeviceCommandQueue = null;

            try
            {
                Step = 1;
                // A command without a target device cannot be matched to a queue, so it is refused
                // with false.
                if (CommandP.DataNetDeviceInfo == null)
                    return false;

                Step = 2;
                //search the queue of the device
                CurrentDeviceCommandQueue = DeviceCommandQueueList.Find(delegate(DeviceCommandQueue CurrentCommandQueue)
                {
                    return CurrentCommandQueue.DataNetDeviceInfo == CommandP.DataNetDeviceInfo;
                });

                Step = 3;
                // No queue yet for this device: one is created and placed according to
                // HighPriority.
                if (CurrentDeviceCommandQueue == null)
                {
                    Step = 4;
                    //add new queue
                    CurrentDeviceCommandQueue = AddDeviceCommandQueue(CommandP.DataNetDeviceInfo, HighPriority);
                    Step = 5;
                }
                else if (HighPriority)
                {
                    // An existing queue is moved forward in the same way a new high-priority queue
                    // is placed. Example: a high-priority command for B in [Coordinator, A, B]
                    // gives [Coordinator, B, A].
                    DeviceCommandQueueList.Remove(CurrentDeviceCommandQueue);

                    if (DeviceCommandQueueList.Count > 0)
                    {
                        if (DeviceCommandQueueList[0].DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                            DeviceCommandQueueList.Insert(1, CurrentDeviceCommandQueue);
                        else
                            DeviceCommandQueueList.Insert(0, CurrentDeviceCommandQueue);
                    }
                    else
                        DeviceCommandQueueList.Add(CurrentDeviceCommandQueue);
                }

                Step = 6;
                //add command to the queue
                CurrentDeviceCommandQueue.AddCommand(CommandP);

                Step = 7;
                // True tells the caller it may send straight away: this is the only queue and it
                // holds only this command. Example: on an empty list the first command returns
                // true, and a second command for the same device returns false because the count
                // is 2.
                if (DeviceCommandQueueList.Count == 1 && CurrentDeviceCommandQueue.GetCommandCount()==1)
                {
                    Step = 8;
                    return true;
                }
                else
                {
                    Step = 9;
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("AddCommandToQueue queued (not immediate send): queues=" + DeviceCommandQueueList.Count.ToString() + ", commands_in_current_queue=" + CurrentDeviceCommandQueue.GetCommandCount().ToString() + "\n"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("ERROR " + Step.ToString() + " AddCommandToQueue \n" + ex.Message + "\nStackTrace = " + ex.StackTrace));

                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    MessageBox.Show("ERROR AddCommandToQueue\n" + ex.Message + "\nStackTrace = " + ex.StackTrace, SettingsFile.BaseSettings.ProductName);
                return false;
            }
        }

        /// <summary>
        /// Handles the ack for a command that went out. The device's queue is advanced, and if it
        /// was the queue awaiting an ack, the marker is cleared. An acked routing-table refresh
        /// also starts the 15-second silence.
        /// </summary>
        public void CommandWasSent(CommandParameters CommandP)
        {
            byte Step = 0;
            try
            {
                if (CommandP == null || CommandP.DataNetDeviceInfo == null)
                    return;
                Step = 1;
                //search the queue of the device
                DeviceCommandQueue CurrentDeviceCommandQueue = DeviceCommandQueueList.Find(delegate(DeviceCommandQueue CurrentCommandQueue)
                {
                    return CurrentCommandQueue.DataNetDeviceInfo == CommandP.DataNetDeviceInfo;
                });

                Step = 2;
                // A queue still in WaitingToBeSent has nothing outstanding, so an ack for it is
                // ignored. The method returns before CommandQueueWaitForAck is touched.
                if (CurrentDeviceCommandQueue != null && CurrentDeviceCommandQueue.QueueStatus == CommandQueueStatusEnum.WaitingToBeSent)
                {
                    //This probably solvew a bug that the communication with the receiver getstuck and the sw continues to try after a few seconds the receiver sends ACK for all the retries and because there is no sequence it empties the queue. In the bug currently it cause the sw to skip all the rest of the queue including hello message after strike!

                    Step = 3;
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("!!! IMPORTANT EVENT !!! THIS PROBABLY SOLVES A BUG THAT THE COMMUNICATION WITH THE RECEIVER GET STUCK AND THE SW CONTINUES TO TRY AFTER A FEW SECONDS THE RECEIVER SENDS ACK FOR ALL THE RETRIES AND BECAUSE THERE IS NO SEQUENCE IT EMPTIES THE QUEUE. IN THE BUG CURRENTLY IT CAUSE THE SW TO SKIP ALL THE REST OF THE QUEUE INCLUDING HELLO MESSAGE AFTER STRIKE!\n"));
                    return;
                }
                Step = 4;
                // The queue itself decides what an ack means for its current command.
                if (CurrentDeviceCommandQueue != null)
                {
                    Step = 5;
                    CurrentDeviceCommandQueue.CommandWasSent();
                    Step = 6;
                }
                else
                {
                    Step = 7;
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("AckMSGFunc - CurrentDeviceCommandQueue == null qqqqqqqqqqq\n"));
                    Step = 8;
                }
                Step = 9;
                // When no queue matched and no queue awaits an ack, both sides are null, so this
                // branch still runs; a refresh ack then still starts the pause and stamps the
                // refresh time.
                if (CommandQueueWaitForAck == CurrentDeviceCommandQueue)
                {
                    Step = 10;
                    CommandQueueWaitForAck = null;
                    Step = 11;
                    // The silence and the timestamp are applied only for the refresh opcode and
                    // only when the acked queue was the one being waited on.
                    if (CommandP.CommandOpCode == OpCodeEnum.RefreshNetworkRoutingTables)
                    {
                        Step = 12;
                        PauseSendingCommands(SilentTimeAfterRefresh);
                        Step = 13;
                        TimeOfRouteTablesRefresh = DateTime.Now;
                        Step = 14;
                    }
                }
            }
            catch (Exception ex)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("ERROR " + Step.ToString() + "AddCommandToQueue \n" + ex.Message + "\n"));
            }
        }

        /// <summary>
        /// Passes a reply to the device's queue and returns what the queue returns. With no queue
        /// for the device, it returns null and leaves both ref arguments unchanged.
        /// </summary>
        public CommandParameters CommandWasReceived(DataNetDevice DataNetDeviceInfo, byte MessageSequence, bool Received, ref bool WaitForMoreComm, ref CommandExecutedEnum CommandExecuted)
        {
            DeviceCommandQueue CurrentDeviceCommandQueue = DeviceCommandQueueList.Find(delegate(DeviceCommandQueue CurrentCommandQueue)
            {
                return CurrentCommandQueue.DataNetDeviceInfo == DataNetDeviceInfo;
            });

            if (CurrentDeviceCommandQueue != null)
                return CurrentDeviceCommandQueue.CommandWasReceived(MessageSequence, Received, ref WaitForMoreComm, ref CommandExecuted);
            else
                return null;
        }

        /// <summary>
        /// Marks the current command of the device's queue as fully answered. Does nothing if the
        /// device has no queue.
        /// </summary>
        public void FullAnswerWasReceived(DataNetDevice DataNetDeviceInfo)
        {
            DeviceCommandQueue CurrentDeviceCommandQueue = DeviceCommandQueueList.Find(delegate(DeviceCommandQueue CurrentCommandQueue)
            {
                return CurrentCommandQueue.DataNetDeviceInfo == DataNetDeviceInfo;
            });

            if (CurrentDeviceCommandQueue != null)
                CurrentDeviceCommandQueue.FullAnswerWasReceived();
        }

        /// <summary>
        /// Variant for memory reads: the answer counts only if the queue's current command targets
        /// the same MemoryAddress. An answer for any other address is ignored.
        /// </summary>
        public void FullAnswerWasReceived(DataNetDevice DataNetDeviceInfo, int MemoryAddress)
        {
            DeviceCommandQueue CurrentDeviceCommandQueue = DeviceCommandQueueList.Find(delegate(DeviceCommandQueue CurrentCommandQueue)
            {
                return CurrentCommandQueue.DataNetDeviceInfo == DataNetDeviceInfo;
            });

            if (CurrentDeviceCommandQueue != null)
            {
                CommandParameters CurrentCommand = CurrentDeviceCommandQueue.GetCurrentCommand();
                if (CurrentCommand != null && CurrentCommand.MemoryAddress == MemoryAddress)
                    CurrentDeviceCommandQueue.FullAnswerWasReceived();
            }
        }

        /// <summary>
        /// Passes each download packet to the device's queue. LastPacket tells the queue whether
        /// the transfer is complete.
        /// </summary>
        public void DownloadDataPacketWasReceived(DataNetDevice DataNetDeviceInfo, bool LastPacket)
        {
            DeviceCommandQueue CurrentDeviceCommandQueue = DeviceCommandQueueList.Find(delegate(DeviceCommandQueue CurrentCommandQueue)
            {
                return CurrentCommandQueue.DataNetDeviceInfo == DataNetDeviceInfo;
            });

            if (CurrentDeviceCommandQueue != null)
                CurrentDeviceCommandQueue.DownloadDataPacketWasReceived(LastPacket);
        }

        /// <summary>
        /// Tells the device's queue that its data file was loaded and releases the ack wait if that
        /// queue held it. When no queue is found and no queue awaits an ack, the null-to-null match
        /// only re-assigns null.
        /// </summary>
        public void DataFileWasLoaded(DataNetDevice DataNetDeviceInfo)
        {
            DeviceCommandQueue CurrentDeviceCommandQueue = DeviceCommandQueueList.Find(delegate(DeviceCommandQueue CurrentCommandQueue)
            {
                return CurrentCommandQueue.DataNetDeviceInfo == DataNetDeviceInfo;
            });

            if (CurrentDeviceCommandQueue != null)
                CurrentDeviceCommandQueue.DataFileWasLoaded();

            if (CommandQueueWaitForAck == CurrentDeviceCommandQueue)
                CommandQueueWaitForAck = null;
        }

        /// <summary>
        /// Returns the current index and then advances it. Example: at 239 the call returns 239,
        /// the index becomes 240 and is set back to 0, so returned values stay within 0 to 239 and
        /// the byte never overflows.
        /// </summary>
        public byte GetNewMessageSequence()
        {
            byte OldMessageSequenceIndex = MessageSequenceIndex++;

            if (MessageSequenceIndex > 239)
                MessageSequenceIndex = 0;

            return OldMessageSequenceIndex;
        }

        /// <summary>
        /// Drops the ack wait and resets the ack state of every queue in the list, so the next scan
        /// treats all queues as free to send.
        /// </summary>
        public void ResetWaitingForAck()
        {
            CommandQueueWaitForAck = null;

            for (int i = 0; i < DeviceCommandQueueList.Count; i++)
                DeviceCommandQueueList[i].ResetAckState();
        }

        /// <summary>
        /// Gets a device's queue ready for production serial assignment. The ack wait is released
        /// if this queue held it, pending discovery status commands are dropped, and the queue is
        /// moved to the front behind the coordinator. Does nothing for a null device or a device
        /// without a queue.
        /// </summary>
        public void PrepareQueueForProductionSerialAssignment(DataNetDevice DataNetDeviceInfo)
        {
            if (DataNetDeviceInfo == null)
                return;

            DeviceCommandQueue CurrentDeviceCommandQueue = DeviceCommandQueueList.Find(delegate(DeviceCommandQueue CurrentCommandQueue)
            {
                return CurrentCommandQueue.DataNetDeviceInfo == DataNetDeviceInfo;
            });

            if (CurrentDeviceCommandQueue == null)
                return;

            if (CommandQueueWaitForAck == CurrentDeviceCommandQueue)
                CommandQueueWaitForAck = null;

            CurrentDeviceCommandQueue.ClearPendingDiscoveryStatusCommands();
            DeviceCommandQueueList.Remove(CurrentDeviceCommandQueue);

            if (DeviceCommandQueueList.Count > 0)
            {
                if (DeviceCommandQueueList[0].DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                    DeviceCommandQueueList.Insert(1, CurrentDeviceCommandQueue);
                else
                    DeviceCommandQueueList.Insert(0, CurrentDeviceCommandQueue);
            }
            else
                DeviceCommandQueueList.Add(CurrentDeviceCommandQueue);

            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs(DataNetDeviceInfo.GetLogInfoStampStr() + " PrepareQueueForProductionSerialAssignment\n"));
        }

        /// <summary>
        /// Predicate for FindAll: selects queues whose device is not the coordinator. A queue
        /// without a device is left out.
        /// </summary>
        private static bool FindQueuesThatAreNotCoordinator(DeviceCommandQueue CurrentDeviceCommandQueue)
        {
            if (CurrentDeviceCommandQueue.DataNetDeviceInfo == null)
                return false;
            else
                return CurrentDeviceCommandQueue.DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator;
        }

        /// <summary>
        /// Scans the queues and reports, through the ref arguments, either a command to send
        /// (SendCurrentCommand) or why nothing is sent. Phase 0 visits queues that are not waiting
        /// for a download or update; phase 1 visits only those that are. Finished or failed queues
        /// met on the way are removed, and the scan restarts from index 0.
        /// </summary>
        public void GetNextCommandInfo(ref CommandParameters CommandP, ref CommandQueueListStateEnum QueueState)
        {
            int Step = 0;

            try
            {
                if (infunc)
                    return;

                infunc = true;

                // Default answer if the scan ends without sending. Queues met later in the scan
                // may override it.
                QueueState = CommandQueueListStateEnum.NoMoreCommands;
                CommandQueueStatusEnum CommandState;
                DeviceCommandQueue CurrentDeviceCommandQueue;
                DataNetDevice CurrentDevice;

                if (DeviceCommandQueueList.Count == 0)
                {
                    infunc = false;
                    return;
                }

                // The scan always starts at index 0. If the waited-on queue is still
                // WaitingForACK, the method returns at once. If it is missing (FindIndex gives -1)
                // or past that state, j is set to 0.
                int j = 0;
                if (CommandQueueWaitForAck != null)
                {
                    j = DeviceCommandQueueList.FindIndex(delegate(DeviceCommandQueue DeviceCommandQueue)
                    {
                        return DeviceCommandQueue == CommandQueueWaitForAck;
                    });
                    if (j >= 0 && j < DeviceCommandQueueList.Count)
                    {
                        CommandState = DeviceCommandQueueList[j].GetCommandQueueStatus();
                        if (CommandState == CommandQueueStatusEnum.WaitingForACK)
                        {
                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs(DeviceCommandQueueList[j].DataNetDeviceInfo.GetLogInfoStampStr() + " --- WaitingForCoordinatorAck\n"));
                            QueueState = CommandQueueListStateEnum.WaitingForACK;
                            infunc = false;
                            return;
                        }
                        else
                            j = 0;
                    }
                }

                if (j < 0)
                    j = 0;

                // AllQueuesCount is not reset between phases, so the phase 1 limit check also
                // counts the queues visited in phase 0. DownloadQueuesCount counts phase 1 queues
                // only.
                int AllQueuesCount = 0;
                int DownloadQueuesCount = 0;
                CommandP = null;

                // Phase 0 runs first, so ordinary commands are handled before downloads and
                // firmware transfers.
                for (int Phase = 0; Phase < 2; Phase++)
                {
                    
                    bool NormalPhase = Phase==0;

                    while (j < DeviceCommandQueueList.Count)
                    {
                        CurrentDeviceCommandQueue = DeviceCommandQueueList[j];
                        CurrentDevice = CurrentDeviceCommandQueue.DataNetDeviceInfo;

                        // While the coordinator is in network management, the scan stops at the
                        // first queue of any other device, so only queues in front of it, normally
                        // the coordinator's own, get a turn.
                        if (CoordinatorDataNetDeviceInfo != null &&
                            CoordinatorDataNetDeviceInfo.DeviceState == DataNetBase.Devices.DeviceStateEnum.NetworkManagement &&
                            CoordinatorDataNetDeviceInfo != CurrentDevice)
                        {
                            infunc = false;
                            return;
                        }
                        

                        // A device that has left the network has its queue cancelled. The status
                        // is read right afterwards, so the switch below handles the cancelled
                        // queue in the same pass.
                        if (CurrentDevice.LeftNetwork)
                        {
                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("GetNextCommandInfo - LeftNetwork\n"));
                            CurrentDeviceCommandQueue.CancelQueue();
                            CurrentDevice.UpdateIconState();
                        }

                        CommandState = CurrentDeviceCommandQueue.GetCommandQueueStatus();

                        if (NormalPhase)
                        {
                            // Once MaximumCommandsToHandle queues have been counted, the method
                            // returns and the remaining queues wait for the next poll.
                            if (AllQueuesCount >= SettingsFile.DataNetAPISettings.MaximumCommandsToHandle)
                            {
                                infunc = false;
                                return;
                            }
                            // Download and update queues are skipped in phase 0 and are not
                            // counted.
                            if (CurrentDeviceCommandQueue.WaitsForDownloadOrUpdated())
                            {
                                j++;
                                continue;
                            }
                            // A queue waiting for a routing-table refresh is skipped but still
                            // counts toward the limit.
                            if (CurrentDeviceCommandQueue.CheckIfWaitForRouteTable())
                            {
                                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("$$$$$$$ WaitForRouteTable (" + CurrentDeviceCommandQueue.DataNetDeviceInfo.GetLogInfoStampStr() + ")\n"));

                                j++;
                                AllQueuesCount++;
                                continue;
                            }

                            CommandState = CurrentDeviceCommandQueue.GetCommandQueueStatus();
                            AllQueuesCount++;
                        }
                        else
                        {
                            if (AllQueuesCount >= SettingsFile.DataNetAPISettings.MaximumCommandsToHandle || DownloadQueuesCount >= SettingsFile.DataNetAPISettings.MaximumDownloadFirmwareCommandsToHandle)
                            {
                                infunc = false;
                                return;
                            }

                            // Gate for phase 1: while StartTime plus one minute is still ahead of
                            // now, the method returns with no download or update work. Once the
                            // minute has passed, the gate stays open.
                            if (!AllowHeavyDutyCommand)
                            {
                                if (StartTime + new TimeSpan(0, 1, 0) > DateTime.Now)
                                {
                                    infunc = false;
                                    return;
                                }

                                AllowHeavyDutyCommand = true;
                            }

                            // Phase 1 handles only the queues that phase 0 skipped.
                            if (!CurrentDeviceCommandQueue.WaitsForDownloadOrUpdated())
                            {
                                j++;
                                continue;
                            }

                            if (CurrentDeviceCommandQueue.CheckIfWaitForRouteTable())
                            {
                                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("$$$$$$$ WaitForRouteTable (" + CurrentDeviceCommandQueue.DataNetDeviceInfo.GetLogInfoStampStr() + ")\n"));

                                j++;
                                DownloadQueuesCount++;
                                continue;
                            }

                            CommandState = CurrentDeviceCommandQueue.GetCommandQueueStatus();
                            DownloadQueuesCount++;
                        }

                        // The current command is loaded before the switch so that the failure
                        // cases can look at its opcode.
                        CommandP = CurrentDeviceCommandQueue.GetCurrentCommand();

                        switch (CommandState)
                        {
                            // A missing ack removes the queue through FailedToSend and also
                            // reports the coordinator as offline, since the coordinator carries
                            // every message.
                            case CommandQueueStatusEnum.AckWasNotReceived:
                                FailedToSend(CurrentDevice, ref CurrentDeviceCommandQueue, ref j);
                                if (CoordinatorDataNetDeviceInfo != null)
                                    DeviceOfflineEvent(CoordinatorDataNetDeviceInfo, new DataNetDeviceEventArgs(CoordinatorDataNetDeviceInfo));
                                break;
                            // A failed repeater transmission-level test is shown to the user with
                            // the device serial number before the queue is dropped.
                            case CommandQueueStatusEnum.QueueFailedToBeSent:
                                if (CommandP != null && CommandP.CommandOpCode == OpCodeEnum.RequestRepeaterTransmissionLevelTest)
                                    MessageBox.Show("Serial Number: " + CurrentDeviceCommandQueue.DataNetDeviceInfo.SerialNumber.ToString() + "\n" + "Transmission Test FAILED\n");
                                FailedToSend(CurrentDevice, ref CurrentDeviceCommandQueue, ref j);
                                break;
                            // Every command in the queue is done. The download and ack markers are
                            // released, the progress shows 100, and the queue is retired.
                            case CommandQueueStatusEnum.QueueWasSent:
                                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " +++ QueueWasSent\n"));

                                if (DownloadedOrUpdatedDataNetDeviceInfo == CurrentDevice)
                                {
                                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                        InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " &&& QueueWasSent - (DownloadedOrUpdatedDataNetDeviceInfo = null)\n"));
                                    DownloadedOrUpdatedDataNetDeviceInfo = null;
                                }

                                if (CommandQueueWaitForAck == CurrentDeviceCommandQueue)
                                    CommandQueueWaitForAck = null;

                                if (CurrentDevice != null && CurrentDevice.DeviceIconBox != null)
                                    CurrentDevice.DeviceIconBox.UpdateQueueProgress(100);

                                // Reset runs only when this is the last queue in the list, before
                                // the queue is deleted.
                                if (DeviceCommandQueueList.Count == 1)
                                    CurrentDeviceCommandQueue.Reset();

                                // A command added since the status was read (also to a new,
                                // still empty queue) reopens the queue instead.
                                lock (DeviceCommandQueueList)
                                {
                                    // Checked under the lock that AddCommandToQueue takes, so a
                                    // command added after the status was read is not deleted along
                                    // with the queue. The queue is reopened, the scan restarts at
                                    // index 0, and QueueWasSentEvent is not raised.
                                    if (CurrentDeviceCommandQueue.CurrentCommandIndex < CurrentDeviceCommandQueue.GetCommandCount())
                                    {
                                        CurrentDeviceCommandQueue.QueueStatus = CommandQueueStatusEnum.WaitingToBeSent;
                                        j = 0;
                                        break;
                                    }
                                    CurrentDeviceCommandQueue.DeleteQueue();
                                    DeviceCommandQueueList.Remove(CurrentDeviceCommandQueue);
                                }

                                // Removing an entry shifts the indexes, so the scan starts again
                                // from the front.
                                j = 0;
                                QueueWasSentEvent(this, new DataNetDeviceEventArgs(CurrentDevice));
                                break;

                            case CommandQueueStatusEnum.WaitingToBeSent:
                                // While a pause is running, the queue is only stepped over. Its
                                // command stays queued for a later poll.
                                if (DontSendCommandsUntilTime <= DateTime.Now)
                                {
                                    // GetNextCommand picks the command to send. A null result
                                    // means the queue has nothing ready.
                                    CommandP = CurrentDeviceCommandQueue.GetNextCommand();
                                    if (CommandP != null)
                                    {
                                        if (CommandP.CommandOpCode == OpCodeEnum.RefreshNetworkRoutingTables)
                                        {
                                            // A refresh is let through only if more than a second
                                            // has passed since the last one, and then every
                                            // non-coordinator queue is told to wait for the new
                                            // routing table. Example: last refresh at 10:00:00.5
                                            // and now 10:00:01.2 gives 10:00:01.5 < 10:00:01.2,
                                            // which is false, so the refresh is held back.
                                            if (TimeOfRouteTablesRefresh + MinimumTimeBetweenRefreshes < DateTime.Now)

                                                foreach (DeviceCommandQueue RefreshDeviceCommandQueue in DeviceCommandQueueList.FindAll(FindQueuesThatAreNotCoordinator))
                                                    RefreshDeviceCommandQueue.SetWaitForRouteTable();

                                            else
                                            {
                                                // A held-back refresh has its ack state reset and is
                                                // stepped over. The break leaves the switch, not the
                                                // scan.
                                                CurrentDeviceCommandQueue.ResetAckState();
                                                j = j + 1;
                                                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("^@^@^@^@^@^ RefreshNetworkRoutingTables AGAIN\n"));
                                                break;
                                            }

                                        }

                                        if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                            InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " +++ WaitingToBeSent (" + CommandP.CommandOpCode.ToString() + ")\n"));

                                        // These opcodes start a data download, a file upload or a
                                        // bootload. The device is marked so that the transfer can
                                        // be followed until its queue ends.
                                        if (CommandP.CommandOpCode == OpCodeEnum.DownloadUnsentData ||
                                            CommandP.CommandOpCode == OpCodeEnum.FileUploadPacket ||
                                            CommandP.CommandOpCode == OpCodeEnum.DirectFileUploadPacket ||
                                            CommandP.CommandOpCode == OpCodeEnum.StartBootloadProcess ||
                                            CommandP.CommandOpCode == OpCodeEnum.DirectStartBootloadProcess || 
                                            CommandP.CommandOpCode == OpCodeEnum.StartStackBootloadProcess ||
                                            CommandP.CommandOpCode == OpCodeEnum.DirectStartStackBootloadProcess)
                                        {
                                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " &&&&&& WaitingToBeSent - (DownloadedOrUpdatedDataNetDeviceInfo = DataNetDeviceInfo)\n"));

                                            DownloadedOrUpdatedDataNetDeviceInfo = CurrentDevice;
                                        }
                                        else if (CurrentDevice == DownloadedOrUpdatedDataNetDeviceInfo)
                                        {
                                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " &&& SendCurrentCommand - (DownloadedOrUpdatedDataNetDeviceInfo = null)\n"));

                                            DownloadedOrUpdatedDataNetDeviceInfo = null;
                                        }

                                        // The ack wait is set before returning, so the next poll
                                        // returns WaitingForACK until the ack arrives or the state
                                        // changes.
                                        CommandQueueWaitForAck = CurrentDeviceCommandQueue;
                                        // The sequence number is taken at hand-out time, not at
                                        // queue time, so numbers follow the real sending order.
                                        CommandP.MessageSequence = GetNewMessageSequence();   // add the messages sequence just before sending because it may wait for a while some messages

                                        QueueState = CommandQueueListStateEnum.SendCurrentCommand;
                                        infunc = false;
                                        return;
                                    }
                                    else
                                    {
                                        // A waiting queue with no command ready releases the
                                        // download mark if it holds it, then the scan moves on.
                                        if (DownloadedOrUpdatedDataNetDeviceInfo == CurrentDevice)
                                        {
                                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " &&& WaitingToBeSent - (DownloadedOrUpdatedDataNetDeviceInfo = null)\n"));

                                            DownloadedOrUpdatedDataNetDeviceInfo = null;
                                        }
                                    }
                                }
                                // Reached both while a pause is running and when no command was
                                // ready.
                                j++;
                                break;

                            // A queue waiting for an ack ends the scan, so later queues get no
                            // turn until the ack arrives.
                            case CommandQueueStatusEnum.WaitingForACK:
                                CommandP = CurrentDeviceCommandQueue.GetCurrentCommand();
                                if (CommandP != null)
                                {
                                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                        InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " +++ WaitingForCoordinatorAck (" + CommandP.CommandOpCode.ToString() + ")\n"));
                                }
                                QueueState = CommandQueueListStateEnum.WaitingForACK;
                                j++;
                                infunc = false;
                                return;

                            // While a data file is loading, the current command is handed out
                            // again as SendCurrentCommand, without a new sequence number, and the
                            // ack wait is released. If there is no current command, the answer
                            // stays WaitingForACK and the scan goes on.
                            case CommandQueueStatusEnum.WaitingForLoadDataFile:
                                CommandP = CurrentDeviceCommandQueue.GetCurrentCommand();
                                QueueState = CommandQueueListStateEnum.WaitingForACK;
                                if (CommandP != null)
                                {
                                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                        InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " +++ WaitingForLoadDataFile (" + CommandP.CommandOpCode.ToString() + ")\n"));

                                    QueueState = CommandQueueListStateEnum.SendCurrentCommand;
                                    if (CommandQueueWaitForAck == CurrentDeviceCommandQueue)
                                        CommandQueueWaitForAck = null;

                                    infunc = false;
                                    return;
                                }
                                j++;
                                break;

                            // Sets the answer but keeps scanning, so a later queue can still hand
                            // out a command or change the answer.
                            case CommandQueueStatusEnum.WaitingForReceivedMessage:
                                CommandP = CurrentDeviceCommandQueue.GetCurrentCommand();
                                if (CommandP != null)
                                {
                                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                        InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " +++ WaitingForReceivedMessage (" + CommandP.CommandOpCode.ToString() + ")\n"));
                                }
                                QueueState = CommandQueueListStateEnum.WaitingForReceivedMessage;
                                j++;
                                break;

                            // Like WaitingForReceivedMessage: the answer is set and the scan
                            // continues.
                            case CommandQueueStatusEnum.WaitingForFullAnswer:
                                CommandP = CurrentDeviceCommandQueue.GetCurrentCommand();
                                if (CommandP != null)
                                {
                                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                        InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " +++ WaitingForFullAnswer (" + CommandP.CommandOpCode.ToString() + ")\n"));
                                }
                                QueueState = CommandQueueListStateEnum.WaitingForFullAnswer;
                                j++;
                                break;

                            // Retries are used up: the queue is dropped. The download and ack
                            // marks are released, the device is reported offline unless it already
                            // is, its icon is refreshed, and the queue is deleted and removed. The
                            // scan then restarts from index 0.
                            case CommandQueueStatusEnum.NoMoreRetries:
                                CommandP = null;
                                j++;
                                Step = 1;
                                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + CurrentDevice.GetLogInfoStampStr() + " &&& NoMoreRetries - (DownloadedOrUpdatedDataNetDeviceInfo = null)\n"));
                                Step = 2;
                                if (DownloadedOrUpdatedDataNetDeviceInfo == CurrentDevice)
                                    DownloadedOrUpdatedDataNetDeviceInfo = null;
                                Step = 3;
                                if (CommandQueueWaitForAck == CurrentDeviceCommandQueue)
                                    CommandQueueWaitForAck = null;
                                Step = 4;
                                if (DeviceCommandQueueList.Count == 1)
                                    CurrentDeviceCommandQueue.Reset();
                                Step = 5;
                                // The offline report is raised only on the change from online, so
                                // a device that is already offline is not reported twice.
                                if (!CurrentDeviceCommandQueue.DataNetDeviceInfo.Offline)
                                {
                                    Step = 6;
                                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                        InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("OFFLINE!!! NoMoreRetries - " + CurrentDevice.GetLogInfoStampStr() + " - " + CurrentDevice.LastCommunicationTime.ToString(SettingsFile.BaseSettings.DateTimeFormat) + "\n"));
                                    Step = 7;
                                    Step = 8;
                                    DeviceOfflineEvent(CurrentDeviceCommandQueue.DataNetDeviceInfo, new DataNetDeviceEventArgs(CurrentDeviceCommandQueue.DataNetDeviceInfo));
                                    Step = 9;
                                    Step = 10;
                                }
                                Step = 11;
                                CurrentDeviceCommandQueue.DataNetDeviceInfo.UpdateIconState();
                                Step = 12;
                                Step = 13;
                                CurrentDeviceCommandQueue.DeleteQueue();
                                Step = 14;
                                DeviceCommandQueueList.Remove(CurrentDeviceCommandQueue);
                                Step = 15;
                                j = 0;

                                Step = 16;
                                if (QueueState == CommandQueueListStateEnum.NoMoreCommands)
                                    QueueState = CommandQueueListStateEnum.NoMoreCommands;

                                Step = 17;
                                // A device whose download had started (DownloadStartTime set) is
                                // passed on so its downloaded data can be checked for alarms.
                                if (CurrentDevice.DownloadStartTime != DateTime.MinValue)
                                    CheckDownloadedDataForAlarmEvent(this, new DataNetDeviceEventArgs(CurrentDevice));

                                Step = 18;
                                break;
                            default:
                                j++;
                                break;
                        }
                    }
                    // Each phase scans the list from the start.
                    j = 0;
                }
                infunc = false;
            }
            catch (Exception ex)
            {
                // The flag is cleared so later polls can run. The ref arguments may hold values
                // from the part of the scan that ran before the exception.
                infunc = false;
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("ERROR GetNextCommandInfo " + Step.ToString() + "\r\n" + ex.Message + "\r\n"));
            }
        }

        /// <summary>
        /// Shared end for failed queues. The download and ack marks are released and the queue is
        /// deleted and removed. The caller's scan index is set back to 0 because the list has
        /// shrunk. The device is marked FailedToUpdateFirmware unless it is in maintenance or
        /// production serial mode, then reported offline if it is not already, its icon is
        /// refreshed, and its download data is checked for alarms if a download had started.
        /// </summary>
        private void FailedToSend(DataNetDevice DataNetDeviceInfo, ref DeviceCommandQueue CurrentDeviceCommandQueue, ref int DeviceCommandQueueIndex)
        {

            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
            {
                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + DataNetDeviceInfo.GetLogInfoStampStr() + " QueueFailedToBeSent\n"));
                InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs(DataNetDeviceInfo.GetLogInfoStampStr() + " +++ QueueFailedToBeSent\n"));
            }

            if (DownloadedOrUpdatedDataNetDeviceInfo == DataNetDeviceInfo)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages && InfoMessageEvent != null)
                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("+ " + DataNetDeviceInfo.GetLogInfoStampStr() + " &&& QueueFailedToBeSent - (DownloadedOrUpdatedDataNetDeviceInfo = null)\n"));

                DownloadedOrUpdatedDataNetDeviceInfo = null;
            }

            if (CommandQueueWaitForAck == CurrentDeviceCommandQueue)
                CommandQueueWaitForAck = null;

            // Reset runs only when this is the last queue, and before DeleteQueue.
            if (DeviceCommandQueueList.Count == 1)
                CurrentDeviceCommandQueue.Reset();

            CurrentDeviceCommandQueue.DeleteQueue();
            DeviceCommandQueueList.Remove(CurrentDeviceCommandQueue);

            // The caller's while loop starts again at index 0 with the shortened list.
            DeviceCommandQueueIndex = 0;

            // Maintenance and production serial modes keep their state. Any other state becomes
            // FailedToUpdateFirmware, whatever the opcode that failed.
            if (DataNetDeviceInfo.DeviceState != DataNetBase.Devices.DeviceStateEnum.InMaintenanceMode &&
                DataNetDeviceInfo.DeviceState != DataNetBase.Devices.DeviceStateEnum.ProductionSerialMode)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - GetNextCommandInfo - FailedToUpdateFirmware"));

                DataNetDeviceInfo.DeviceState = DataNetBase.Devices.DeviceStateEnum.FailedToUpdateFirmware;
            }

            if (!DataNetDeviceInfo.Offline)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    InfoMessageEvent(this, new DataNetBase.InfoMessageEventArgs("OFFLINE!!! QueueFailedToBeSent - " + DataNetDeviceInfo.GetLogInfoStampStr() + " - " + DataNetDeviceInfo.LastCommunicationTime.ToString(SettingsFile.BaseSettings.DateTimeFormat) + "\n"));
                DeviceOfflineEvent(DataNetDeviceInfo, new DataNetDeviceEventArgs(DataNetDeviceInfo));
            }
            DataNetDeviceInfo.UpdateIconState();

            // Partly downloaded data is still checked for alarms when the queue fails.
            if (DataNetDeviceInfo.DownloadStartTime != DateTime.MinValue)
                CheckDownloadedDataForAlarmEvent(this, new DataNetDeviceEventArgs(DataNetDeviceInfo));
        }

        /// <summary>
        /// Debug text from this list and, through DispalyInfoMessage, from each device queue.
        /// </summary>
        public delegate void InfoMessageEventHandler(object sender, DataNetBase.InfoMessageEventArgs e);
        public event InfoMessageEventHandler InfoMessageEvent;


        /// <summary>
        /// Raised after a finished queue has been removed, with the device as payload.
        /// </summary>
        public delegate void QueueWasSentEventHandler(object sender, DataNetDeviceEventArgs e);
        public event QueueWasSentEventHandler QueueWasSentEvent;

        /// <summary>
        /// Progress from any device queue, relayed with this list as sender.
        /// </summary>
        public delegate void UpdateQueueProgressEventHandler(object sender, DataNetDeviceEventArgs e);
        public event UpdateQueueProgressEventHandler UpdateQueueProgressEvent;

        /// <summary>
        /// Raised with the device as sender when a queue fails or runs out of retries, with the
        /// coordinator as sender when an ack is missing, and with the queue as sender when relayed
        /// from a device queue.
        /// </summary>
        public delegate void DeviceOfflineEventHandler(object sender, DataNetDeviceEventArgs e);
        public event DeviceOfflineEventHandler DeviceOfflineEvent;

        /// <summary>
        /// Relayed only from the coordinator's queue.
        /// </summary>
        public delegate void NetworkLockChangedEventHandler(object sender, EventArgs e);
        public event NetworkLockChangedEventHandler NetworkLockChangedEvent;

        /// <summary>
        /// Raised when a failed or exhausted queue belongs to a device whose download had started.
        /// </summary>
        public delegate void CheckDownloadedDataForAlarmEventHandler(object sender, DataNetDeviceEventArgs e);
        public event CheckDownloadedDataForAlarmEventHandler CheckDownloadedDataForAlarmEvent;
    }
}
