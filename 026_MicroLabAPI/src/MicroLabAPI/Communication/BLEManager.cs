/*
 * Drives one Bluetooth LE radio from the wclBluetooth stack for BT06 loggers. It opens the
 * manager, switches the radio on and runs an active-scan beacon watcher. The watcher sends each
 * manufacturer frame to every registered device whose address matches. Outgoing commands from all
 * devices go into one queue guarded by CommandQueueLock, and a timer drains that queue one command
 * per tick. Two device lists are kept: one is searched by the advertisement handler, and the other
 * is counted against MAX_ACTIVE_DEVICES to limit how many loggers are active at once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using wclBluetooth;

using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.Communication
{
    public class BLEManager
    {
        wclBluetooth.wclBluetoothManager wclManager;
        wclBluetooth.wclBluetoothRadio Radio;
        wclBluetooth.wclBluetoothLeBeaconWatcher wclBluetoothLeBeaconWatcher;
        
        /// <summary>
        /// Devices whose advertisement payloads are parsed; the manufacturer-frame handler picks
        /// entries by comparing btAddress with the sender address.
        /// </summary>
        List<BT06Device> advertismentDevices;
        /// <summary>
        /// Devices counted by VerifyActiveBluetoothDevices and CheckNumberActiveBluetoothDevices; a
        /// device may be in both lists, and each list skips duplicates through Contains.
        /// </summary>
        List<BT06Device> bluetoothDevices;
        /// <summary>
        /// Static but not const, so it can change at run time; both limit checks trigger when the
        /// active count reaches this value, not only when it exceeds it.
        /// </summary>
        public static int MAX_ACTIVE_DEVICES = 4;


        public static bool BLEBusy = false;

        /// <summary>
        /// One queued send: the target device and its own copy of the bytes, so a caller may reuse
        /// its buffer right after enqueueing.
        /// </summary>
        struct SendCommandAction
        {
            public BT06Device bt06Device;
            public byte[] data;
        };
        /// <summary>
        /// Shared by every device and guarded by CommandQueueLock, so commands leave in arrival
        /// order whatever their target.
        /// </summary>
        Queue<SendCommandAction> sendCommandsQueue;

        /// <summary>
        /// Created on the first enqueue; it ticks every SEND_COMMANDS_INTERVAL ms, and a tick with
        /// an empty queue does nothing.
        /// </summary>
        System.Threading.Timer sendCommandsTimer;
        protected object CommandQueueLock = new object();
        /// <summary>
        /// Milliseconds between dequeues, so each command waits one interval per command ahead of
        /// it: three queued at once leave at about 0, 1700 and 3400 ms.
        /// </summary>
        const int SEND_COMMANDS_INTERVAL = 1700;

        public static Queue<UInt32> SetupQueue = new Queue<UInt32>();

        public bool Closing = false; //when closing the app

        //constructor
        public BLEManager()
        {
            bluetoothDevices = new List<BT06Device>();

            //Open the manager - and the USE Stack
            wclManager = new wclBluetooth.wclBluetoothManager();
            wclManager.Open(true);
            
            //get the radio
            int result = wclManager.GetLeRadio(out Radio);
            // A non-zero result is only logged and construction continues; GetRadio queries the
            // radio again when it is next needed.
            if (result != 0)
            {
                MicroXDevice.WriteToLog("BLEManager error getting radio: " + result.ToString());
                MicroXDevice.WriteToLogFile("BLEManager error getting radio: " + result.ToString());
            }

            //create the beacon watcher
            advertismentDevices = new List<BT06Device>();
            // advertismentDevices is created just above because the watcher's handler walks that
            // list as soon as frames arrive.
            StartListeningForAdvert();

            //init commands queue
            sendCommandsQueue = new Queue<SendCommandAction>();
        }

        /// <summary>
        /// Returns the manager opened in the constructor, so callers share the same stack instance.
        /// </summary>
        public wclBluetooth.wclBluetoothManager GetManager()
        {
            return wclManager;
        }

        /// <summary>
        /// Only the manager is closed here, after Closing is set; the watcher and the send timer
        /// are left as they are.
        /// </summary>
        public void Close()
        {
            Log("BLEManager close #" + bluetoothDevices.Count.ToString());
            Closing = true;

            wclManager.Close();
        }

        /// <summary>
        /// Queries the LE radio on every call instead of reusing the Radio field. On success it
        /// turns the radio on and logs the HCI and LMP versions. On a non-zero result it only logs
        /// and returns whatever GetLeRadio wrote, which BLESupported tests for null.
        /// </summary>
        public wclBluetooth.wclBluetoothRadio GetRadio()
        {
            int result = wclManager.GetLeRadio(out Radio);
            if (result != 0)
            {
                MicroXDevice.WriteToLog("BLEManager error getting radio: " + result.ToString());
                MicroXDevice.WriteToLogFile("BLEManager error getting radio: " + result.ToString());
            }
            else
            {
                // TurnOn runs on each successful call, so BLESupported and StartListeningForAdvert
                // both switch the radio on as a side effect.
                Radio.TurnOn();

                byte major;
                UInt16 minor;
                Radio.GetHciVersion(out major, out minor);
                MicroXDevice.WriteToLog("BLEManager HCI version: " + major.ToString() + "." + minor.ToString());
                MicroXDevice.WriteToLogFile("BLEManager HCI version: " + major.ToString() + "." + minor.ToString());
                Radio.GetLmpVersion(out major, out minor);
                MicroXDevice.WriteToLog("BLEManager LMP version: " + major.ToString() + "." + minor.ToString());
                MicroXDevice.WriteToLogFile("BLEManager LMP version: " + major.ToString() + "." + minor.ToString());

            }
            return Radio;
        }

        /// <summary>
        /// Contains uses the device's equality, so registering the same logger twice leaves one
        /// entry.
        /// </summary>
        public void RegisterBluetoothDevice(BT06Device device)
        {
            if (bluetoothDevices.Contains(device) != true)
            {
                bluetoothDevices.Add(device);
            }
        }

        public void RegisterAdvertismentDevice(BT06Device device)
        {
            if (advertismentDevices.Contains(device) != true)
            {
                advertismentDevices.Add(device);
            }
        }

        /// <summary>
        /// Removes the device from both lists, so it stops receiving advertisements and stops
        /// counting toward the active limit.
        /// </summary>
        public void UnRegisterAdvertismentDevice(BT06Device device)
        {
            if (advertismentDevices.Contains(device) != false)
            {
                advertismentDevices.Remove(device);
            }
            if (bluetoothDevices.Contains(device) != false)
            {
                bluetoothDevices.Remove(device);
            }
        }

        public void StartListeningForAdvert()
        {
            // The null check builds and starts the watcher once; later calls do nothing, even when
            // the first Start returned an error.
            if (wclBluetoothLeBeaconWatcher == null)
            {
                wclBluetoothLeBeaconWatcher = new wclBluetooth.wclBluetoothLeBeaconWatcher();

                wclBluetoothLeBeaconWatcher.OnManufacturerRawFrame += new wclBluetooth.wclBluetoothLeManufacturerRawFrameEvent(wclBluetoothLeBeaconWatcher_OnManufacturerRawFrame);

                //Set scan interval and scanning mode.
                wclBluetoothLeBeaconWatcher.ScanInterval = (ushort)1500;
                // Active scanning requests scan responses in addition to the plain advertisements.
                wclBluetoothLeBeaconWatcher.ScanningMode = wclBluetooth.wclBluetoothLeScanningMode.smActive;

                //Start the Watcher
                int Error = wclBluetoothLeBeaconWatcher.Start(GetRadio());
                if (Error != 0)
                {
                    Log("BT06Device error starting beacon");
                }
            }
        }

        private void wclBluetoothLeBeaconWatcher_OnAdvertisementRawFrame(object Sender, long Address,
            long Timestamp, sbyte Rssi, byte DataType, byte[] Data)
        {
        }

        /// <summary>
        /// Formats the address as uppercase hex without zero padding beyond two digits, so
        /// 0x00A1B2C3D4E5 becomes "A1B2C3D4E5"; btAddress must be stored in that same form to
        /// match. Every matching device parses the payload, and CompanyId and Rssi play no part.
        /// </summary>
        private void wclBluetoothLeBeaconWatcher_OnManufacturerRawFrame(object Sender, long Address,
            long Timestamp, sbyte Rssi, ushort CompanyId, byte[] Data)
        {
            foreach (BT06Device device in this.advertismentDevices)
            {
                if (device.btAddress == Address.ToString("X2"))
                {
                    device.ParseAdvertisment(Data);
                }
            }
        }

        /// <summary>
        /// Copies sendData into a new queue entry under CommandQueueLock and creates the send timer
        /// on first use. If the lock is not obtained within 500 ms, the command is not queued.
        /// </summary>
        public void AddSendCommandAction(BT06Device device, byte[] sendData, BT06Opcodes.BT06Commands command)
        {
            TimeSpan swaitTime = TimeSpan.FromMilliseconds(500);
            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(CommandQueueLock, swaitTime, ref lockTaken);
                if (lockTaken)
                {
                    if (sendCommandsTimer == null)
                    {                        
                        // A due time of 0 runs the first tick at once; that tick waits on the lock
                        // held here, so it sees this entry.
                        sendCommandsTimer = new System.Threading.Timer(OnSendCommandsTimer, null, 0, SEND_COMMANDS_INTERVAL);
                    }

                    SendCommandAction action = new SendCommandAction();
                    action.bt06Device = device;
                    action.data = new byte[sendData.Length];
                    sendData.CopyTo(action.data, 0);

                    this.sendCommandsQueue.Enqueue(action);
                }
            }
            catch (System.Exception ex)
            {
                Log("AddSendCommandAction ERROR: " + ex.Message);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(CommandQueueLock);
                }
            }
        }
        /// <summary>
        /// Dequeues at most one action per tick and sends it while still holding the lock, so
        /// AddSendCommandAction may wait on a slow send. A tick that cannot take the lock within
        /// 500 ms skips its turn.
        /// </summary>
        private void OnSendCommandsTimer(Object stateInfo)
        {
            TimeSpan swaitTime = TimeSpan.FromMilliseconds(500);
            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(CommandQueueLock, swaitTime, ref lockTaken);
                if (lockTaken)
                {
                    if (sendCommandsQueue.Count > 0)
                    {
                        SendCommandAction action = sendCommandsQueue.Dequeue();
                        action.bt06Device.SendToLoggerFromQueue(action.data);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log("OnSendCommandsTimer ERROR: " + ex.Message);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(CommandQueueLock);
                }
            }
        }

        public void Log(string str)
        {
            MicroXDevice.WriteToLog("[BLEManager]: " + str);
            MicroXDevice.WriteToLogFile("[BLEManager]: " + str);
        }

        public bool BLESupported()
        {
            if(GetRadio() == null)
            {
                return false;
            }

            if(GetRadio().LeSupported == false)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// When the active count reaches MAX_ACTIVE_DEVICES, deactivates one logger to make room:
        /// the last offline one found, otherwise the first active one. Example: four active loggers
        /// with the second and fourth offline deactivates the fourth; with none offline, the first
        /// is deactivated.
        /// </summary>
        public void VerifyActiveBluetoothDevices()
        {
           
            //devices become active from BLEDiscovery (maybe should be from a device attach event)

            //count active devices
            int numActiveDevices = 0;
            BT06Device offlineDevice = null;
            BT06Device activeDevice = null;

            foreach (BT06Device devItem in bluetoothDevices)
            {
                try
                {
                    // A failed cast or any exception from a device skips only that entry.
                    MicroXDevice microXDevice = (MicroXDevice)devItem;
                    if (microXDevice.DeviceType == DeviceTypes.Enums.BT06)
                    {
                        BT06Device device = (BT06Device)microXDevice;
                        if (device.ActiveDevice)
                        {
                            numActiveDevices++;   //this also counts offline devices
                        
                            if(activeDevice == null)
                            {
                                activeDevice = device;
                            }
                                    
                            if (device.Offline)
                            {
                                // Overwritten on each match, so the last offline device in list
                                // order is chosen.
                                offlineDevice = device;
                            }
                        }
                    }

                }
                catch (System.Exception)
                {
                    continue;
                } //end try
            } //end foreach

            //remove offline device if there is at least one
            if (numActiveDevices >= BLEManager.MAX_ACTIVE_DEVICES)
            {
                if (offlineDevice != null)
                {
                    offlineDevice.DeactivateDevice();                  
                }
                else
                {
                    if (activeDevice != null)
                    {
                        activeDevice.DeactivateDevice();
                    }
                }
            }
        }

        /// <summary>
        /// Counts active BT06 loggers that have a DeviceIconBox. At MAX_ACTIVE_DEVICES or more it
        /// shows a modal message and returns false; true means another logger may be activated.
        /// With the limit of 4, three counted returns true and four returns false.
        /// </summary>
        public bool CheckNumberActiveBluetoothDevices()
        {
            //count devices
            int numActiveDevices = 0;
            BT06Device activeDevice = null;

            foreach (BT06Device devItem in bluetoothDevices)
            {
                try
                {
                    MicroXDevice microXDevice = (MicroXDevice)devItem;
                    if (microXDevice.DeviceType == DeviceTypes.Enums.BT06)
                    {
                        BT06Device device = (BT06Device)microXDevice;
                        if (device.ActiveDevice && device.DeviceIconBox != null)
                        {
                            numActiveDevices++;   //this also counts offline devices

                            if (activeDevice == null)
                            {
                                activeDevice = device;
                            }
                        }
                    }

                }
                catch (System.Exception)
                {
                    continue;
                } //end try
            } //end foreach

            //show error if too many active devices
            if (numActiveDevices >= BLEManager.MAX_ACTIVE_DEVICES)
            {
                // The text states the limit as four rather than building it from
                // MAX_ACTIVE_DEVICES, so it must be edited whenever that value changes.
                MessageBox.Show("DataSuite supports simultaneous connection of up to four BluLite loggers.\r\n\r\n"
                    + "To connect an additional BluLite, it is necessary to first deactivate one of the already active loggers.\r\n\r\n"
                    + "This can be accomplished by right-clicking on the logger you wish to disconnect and choosing \"Deactivate\" from the context menu.");
                return false;
            }

            return true;
        }
 

        public async Task<Boolean> VerifyDevice(int listIndex)
        {
            return false;
        }

        private void OnBeaconWatcherUuidFrame(object Sender, long Address,
            long Timestamp, sbyte Rssi, Guid Uuid)
        {
            MicroXDevice.WriteToLog("Found:" + Uuid.ToString() + " " + Address.ToString("X8").ToUpper());
            MicroXDevice.WriteToLogFile("Found:" + Uuid.ToString() + " " +
                Address.ToString("X8").ToUpper());

            if (Uuid == BT06Device.LoggerService)
            {
                MicroXDevice.WriteToLog("Found:" + Address.ToString());
            }
        }

    } //end BLE Manager
}
