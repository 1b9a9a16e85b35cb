/*
 * Represents one device of a wireless logger network on the PC side: data loggers, repeaters,
 * receivers and USB-attached units, told apart by DeviceType. Most actions, such as run, stop,
 * download, calibrate, setup and firmware update, first check that a Coordinator is attached and
 * then hand the device to it. A result of Success therefore means the coordinator accepted the
 * request, not that the device has carried it out. Status values such as Reception, Offline,
 * StatusRun, ConnectedThroughUSB and the sensor samples drive three things: the capability list in
 * WhatCanDeviceDo, the tooltip and report texts, and the icon drawn through UpdateIconState and
 * UpdateImage. Calibration helpers work out gain and offset from reference points and return
 * edited copies of CalibrationParametersArray. Persistence goes through ISerializable:
 * GetObjectData and the serialization constructor share key names, and an OnDeserialized hook
 * resets runtime state and relinks the last known receiver by serial number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using AuxiliaryLibrary;
using CFR;
using DataNetAPI.Properties;
using DataNetBase;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Settings;
using SysInfo;
using DataNetBase.DeviceIconBox;
using DataNetBase.Sensors;
using MicroLabAPI;
using LoggerStateResources = DataNetBase.LoggerStateResources;

namespace DataNetAPI
{
	/// <summary>
	/// Summary description for DataNetDevice.
	/// </summary>
	[Serializable]
	public class DataNetDevice : GenericLogger, ISerializable
	{
        #region Defines
        public const byte COMMENT_SIZE = 22;
        #endregion

		/// <summary>
		/// Browsable(false) keeps a member out of property grids, and EditorBrowsable Never hides
		/// it from IntelliSense; most members of this class carry both. The fields below are public
		/// and are also wrapped by properties, so code may read or write either form and both see
		/// the same value.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool ResetCompleted;
		/// <summary>
		/// Every API call in this class goes through this object. While it is null, most of those
		/// calls return APIResult.Failure without acting, and ShowOnSensorView hides every device
		/// that is not a USB910 or USB920.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Coordinator MyCoordinator = null;
		/// <summary>
		/// In production mode this text is put at the top of the data tooltip, followed by a
		/// separator line, whenever it is not empty.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string ExtraToolTipInfoString = "";
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte AlarmIndex;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte[] DataLoggerStatus = null;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte[] RouteTable = null;
		/// <summary>
		/// Only read by the production-mode offline tooltip, which prints the parent's NetworkID in
		/// four hex digits, or "none" while this is null.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DataNetDevice ParentDataNetDeviceInfo = null;
		/// <summary>
		/// Listed by GetChildListString. OnDeserialization replaces a null list with an empty one.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public List<ushort> _ChildrenNetworkIDList = new List<ushort>();
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public ushort _NetworkID;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DeviceTypeEnum _DeviceType;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte _SetupSignature;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte _ReceptionQuality;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte _NumberOfSamplesBetweenTransmissions;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte _InternalSensorsStatus;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte _LoggerMode;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte _LoggerMode2;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte _NumberOfChildrenThatWereFound;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool _LeftNetworkIdentification;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _LoggerRouterMode;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool _IsSubstituteReceiver;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _ShowPath;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _RunDeviceAfterDeviceIsFound;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool _ConnectedThroughUSB;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _DigitalInternalTemperatureExists;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool _CalibrationRunMode;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _InternalTemperatureNTCTypeOnCalibrationRunMode;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _OutputStatusClosed;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool _MoveDataBeforeDownload;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool _WaitForDeviceFoundMessage;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _DownloadAllDataUponDiscovery;
		/// <summary>
		/// MinValue means the device has not been heard from. The Offline setter relies on this to
		/// decide whether a state change is worth an event.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DateTime _LastCommunicationTime = System.DateTime.MinValue;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DateTime _LastSetupTime = System.DateTime.MinValue;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime _OfflineTime;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime _RunTime;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DateTime _LastTimeAskedChildrenForDeviceFound;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public ReceptionLevels _ReceptionLevel;
		/// <summary>
		/// May be null. Every reader in this class checks for that and treats a missing queue as
		/// "nothing scheduled".
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DeviceCommandQueue _CommandQueue = null;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public int _NumberOfRetries;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public uint _LastKnownReceiversSerialNumber;
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DataNetReceiverDevice _CurrentDataNetReceiverDevice;

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override MemorySizeInfo MemorySize { get; protected set; }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string QueueProgressString
		{
			// Returns the queue's own status text, or an empty string while no queue is attached.
			get
			{
				if (CommandQueue != null)
				{
					CommandParameters c = CommandQueue.GetCurrentCommand();
					return CommandQueue.GetQueueStatusString();
				}

				return (string.Empty);
			}
		}

		/// <summary>
		/// Always true for this class, so the IsDataNet tests in WhatCanDeviceDo(bool) and
		/// ExtraDataExporterInfo hold for every instance.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool IsDataNet
		{
			get { return (true); }
		}

		/// <summary>
		/// In this class only GetObjectData takes this lock.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private object DataNetDeviceLock = new object();

        public ReceptionLevels ReceptionLevel
        {
            get
            {
                return (_ReceptionLevel);
            }
            set
            {
                _ReceptionLevel = value;
            }
        }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public UInt16 NetworkID
		{
			get
			{
                return (_NetworkID);
			}
			set
			{
				_NetworkID = value;
			}
		}

		/// <summary>
		/// Reception and ReceptionQuality share one backing field, _ReceptionQuality. Writing
		/// through Reception also moves ReceptionLevel, using different thresholds for rising and
		/// falling, so a value near a boundary does not flip the level back and forth on every
		/// update.
		/// </summary>
		public Byte Reception
		{
			get
			{
                return(ReceptionQuality);
			}
			set
			{
                ReceptionQuality = value;
                // From High: 23 or less drops to Low, 24 to 56 drops to Medium, and anything above
                // 56 keeps High.
                if (ReceptionLevel == ReceptionLevels.High)
                {
                    if (ReceptionQuality <= 23)
                    {
                        ReceptionLevel = ReceptionLevels.Low;
                    }
                    else if (ReceptionQuality <= 56)
                    {
                        ReceptionLevel = ReceptionLevels.Medium;
                    }
                }
                else if(ReceptionLevel == ReceptionLevels.Medium)
                {
                    // From Medium: 23 or less drops to Low, above 76 rises to High, and 24 to 76
                    // stays Medium.
                    if (ReceptionQuality <= 23)
                    {
                        ReceptionLevel = ReceptionLevels.Low;
                    }
                    else if (ReceptionQuality > 76)
                    {
                        ReceptionLevel = ReceptionLevels.High;
                    }
                }
                else
                {
                    // Low, or any other level, rises to High above 76 and to Medium above 43. So a
                    // quality of 50 lifts Low to Medium, leaves Medium as it is, and brings High
                    // down to Medium.
                    if (ReceptionQuality > 76)
                    {
                        ReceptionLevel = ReceptionLevels.High;
                    }
                    else if (ReceptionQuality > 43)
                    {
                        ReceptionLevel = ReceptionLevels.Medium;
                    }
                }
			}
		}

		/// <summary>
		/// Setting the type also decides DigitalInternalTemperatureExists: true for DNL920,
		/// DNL920PA, USB920 and DNL810, and false for every other type. Code that stores the flag
		/// separately must do so after setting the type, as the serialization constructor does.
		/// </summary>
		public DeviceTypeEnum DeviceType
		{
			get
			{
				return (_DeviceType);
			}
			set
			{
				_DeviceType = value;

				if ((_DeviceType == DeviceTypeEnum.ZigBeeRouter) || (_DeviceType == DeviceTypeEnum.DNR800))
				{
					DigitalInternalTemperatureExists = false;
				}
                else if ((_DeviceType == DeviceTypeEnum.DNL910) || (_DeviceType == DeviceTypeEnum.DNL910PA))
                {
					DigitalInternalTemperatureExists = false;
                }
                else if ((_DeviceType == DeviceTypeEnum.DNL920) || (_DeviceType == DeviceTypeEnum.DNL920PA))
                {
					DigitalInternalTemperatureExists = true;
				}
                else if (_DeviceType == DeviceTypeEnum.USB910)
                {
					DigitalInternalTemperatureExists = false;
				}
                else if (_DeviceType == DeviceTypeEnum.USB920)
                {
					DigitalInternalTemperatureExists = true;
				}
                else if (_DeviceType == DeviceTypeEnum.DNL810)
                {
					DigitalInternalTemperatureExists = true;
				}
                else if (_DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                {
					DigitalInternalTemperatureExists = false;
				}
				else
				{
					DigitalInternalTemperatureExists = false;
				}
			}
		}

		public override bool SupportsMultipleSetupInfos { get { return true; } }

		/// <summary>
		/// Only a real change touches the icon: it is hidden when the device leaves and shown again
		/// when it returns. DeviceIconBox may be null, in which case only the flag changes.
		/// </summary>
		public override bool LeftNetwork
		{
			get
			{
				return (LeftNetworkIdentification);
			}
			set
			{
				if (LeftNetworkIdentification != value)
				{
					if (DeviceIconBox != null)
					{
						DeviceIconBox.Show(!value);
					}
				}
				LeftNetworkIdentification = value;
			}
		}

		public override bool Offline
		{
			get
			{
				return (base.Offline);
			}

			set
			{
				// An event is added only on a real change, and only if the device has communicated
				// before or the last event was Offline. So a device that has never been heard from
				// and goes offline adds no event.
				if (base.Offline != value)
				{
					base.Offline = value;
					if ((LastCommunicationTime != DateTime.MinValue) || ((EventList.Count > 0) && ((EventList[EventList.Count - 1].EventType == EventTypeEnum.Offline))))
					{
						EventList.Add(new EventInformation((value == false) ? EventTypeEnum.Online : EventTypeEnum.Offline));
					}
				}

				// This runs on every assignment, changed or not. Going offline stores a fixed
				// early date instead of MinValue, so the next return online passes the check above
				// and is logged; it also stamps OfflineTime and clears the USB flag. Going online
				// records the current time.
				if (value)
				{
					LastCommunicationTime = new DateTime(2000, 1, 1);
					OfflineTime = System.DateTime.Now;
                    ConnectedThroughUSB = false;
				}
				else
				{
					LastCommunicationTime = (System.DateTime.Now);
				}
			}
		}

		public bool LoggerRouterMode
		{
			get
			{
				return (_LoggerRouterMode);
			}
			set
			{
				_LoggerRouterMode = value;
			}
		}

		public bool IsSubstituteReceiver
		{
			get
			{
                return (_IsSubstituteReceiver);
			}
			set
			{
				_IsSubstituteReceiver = value;
			}
		}

		/// <summary>
		/// True for DNR800, DNL810, DNL808 and DNL804. This changes the battery texts, the signal
		/// test label and the extra output-flags entry in the capability list.
		/// </summary>
		public bool IsMiniDataNet
		{
			get
			{
				return (DeviceType == DeviceTypeEnum.DNR800 || DeviceType == DeviceTypeEnum.DNL810 || DeviceType == DeviceTypeEnum.DNL808 || DeviceType == DeviceTypeEnum.DNL804);
			}
		}

		/// <summary>
		/// Same test as IsCoordinatorOrSubstituteReceiver, which goes by device type and not by the
		/// IsSubstituteReceiver flag.
		/// </summary>
		public bool IsReceiver
		{
            get
            {
                return (IsCoordinatorOrSubstituteReceiver());
			}
		}

		/// <summary>
		/// Only the two dedicated repeater types count. A DNL910 or DNL920 in router mode is
		/// covered by IsLoggerRepeater instead.
		/// </summary>
		public bool IsRepeater
		{
			get
			{
				return (DeviceType == DeviceTypeEnum.ZigBeeRouter || DeviceType == DeviceTypeEnum.DNR800);
			}
		}

		public bool IsDaqLink
		{
			get
			{
				return ((DeviceType == DeviceTypeEnum.USB910) || (DeviceType == DeviceTypeEnum.USB920));
			}
		}

		/// <summary>
		/// Cleared by the Offline setter. It switches the capability list, the tooltip network
		/// lines and the icon's antenna and background between their USB and wireless forms.
		/// </summary>
		public bool ConnectedThroughUSB
		{
			get
			{
				return (this._ConnectedThroughUSB);
			}
			set
			{
				if (this._ConnectedThroughUSB != value)
				{
					this._ConnectedThroughUSB = value;
				}
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool ConnectedThroughGSM
		{
			get
			{
                return (GSMSupported && (MyCoordinator != null) && (MyCoordinator.ConnectedThroughGSM));
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool CalibrationRunMode
		{
			get
			{
				return (_CalibrationRunMode);
			}
			set
			{
				_CalibrationRunMode = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool DigitalInternalTemperatureExists
		{
			get
			{
				return (_DigitalInternalTemperatureExists);
			}
			set
			{
				_DigitalInternalTemperatureExists = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool InternalTemperatureNTCTypeOnCalibrationRunMode
		{
			get
			{
				return (_InternalTemperatureNTCTypeOnCalibrationRunMode);
			}
			set
			{
				_InternalTemperatureNTCTypeOnCalibrationRunMode = value;
			}
		}

		public bool OutputStatusClosed
		{
			get
			{
				return (_OutputStatusClosed);
			}
			set
			{
				_OutputStatusClosed = value;
			}
		}

		public Byte NumberOfSamplesBetweenTransmissions
		{
			get
			{
				return (_NumberOfSamplesBetweenTransmissions);
			}

			set
			{
				_NumberOfSamplesBetweenTransmissions = (value);
			}
		}

		/// <summary>
		/// Reads 100 when there is no queue. A write without a queue is dropped.
		/// </summary>
		public byte QueueProgress
		{
			get 
			{
				if (CommandQueue != null)
				{
					return (CommandQueue.QueueProgress);
				}
				return (100);
		}
			set
			{
				if( _CommandQueue != null )
				{
					_CommandQueue.QueueProgress = value;
				}
			}
		}

		/// <summary>
		/// These are the same four types for which the DeviceType setter turns on
		/// DigitalInternalTemperatureExists.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool InternalHumidityExists
		{
			get
			{
                return (DeviceType == DeviceTypeEnum.DNL920 ||
                        DeviceType == DeviceTypeEnum.DNL920PA ||
                        DeviceType == DeviceTypeEnum.USB920 ||
                        DeviceType == DeviceTypeEnum.DNL810);
			}
		}
		
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool RunDeviceAfterDeviceIsFound
		{
			get
			{
				return (_RunDeviceAfterDeviceIsFound);
			}
			set
			{
				_RunDeviceAfterDeviceIsFound = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool CanGenerateReport()
		{
			return (true);
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool ShowPath
		{
			get
			{
				return (_ShowPath);
			}
			set
			{
				_ShowPath = value;
			}
		}

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte SetupSignature
        {
            get
            {
                return (_SetupSignature);
            }
            set
            {
                _SetupSignature = value;
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte ReceptionQuality
        {
            get
            {
                return (_ReceptionQuality);
            }
            set
            {
                _ReceptionQuality = value;
            }
        }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte InternalSensorsStatus
		{
			get
			{
				return (_InternalSensorsStatus);
			}
			set
			{
				_InternalSensorsStatus = value;
			}
		}

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte AlarmIndexProperty
        {
            get
            {
                return (AlarmIndex);
            }
            set
            {
                AlarmIndex = value;
            }
        }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte LoggerMode
		{
			get
			{
				return (_LoggerMode);
			}
			set
			{
				_LoggerMode = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte LoggerMode2
		{
			get
			{
				return (_LoggerMode2);
			}
			set
			{
				_LoggerMode2 = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte NumberOfChildrenThatWereFound
		{
			get
			{
				return (_NumberOfChildrenThatWereFound);
			}
			set
			{
				_NumberOfChildrenThatWereFound = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool LeftNetworkIdentification
		{
			get
			{
				return (_LeftNetworkIdentification);
			}
			set
			{
				_LeftNetworkIdentification = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool MoveDataBeforeDownload
		{
			get
			{
				return (_MoveDataBeforeDownload);
			}
			set
			{
				_MoveDataBeforeDownload = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool WaitForDeviceFoundMessage
		{
			get
			{
				return (_WaitForDeviceFoundMessage);
			}
			set
			{
				_WaitForDeviceFoundMessage = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool DownloadAllDataUponDiscovery
		{
			get
			{
				return (_DownloadAllDataUponDiscovery);
			}
			set
			{
				_DownloadAllDataUponDiscovery = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public System.DateTime LastCommunicationTime
		{
			get
			{
				return (this._LastCommunicationTime);
			}
			set
			{
				this._LastCommunicationTime = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public System.DateTime OfflineTime
		{
			get
			{
				return (_OfflineTime);
			}
			set
			{
				_OfflineTime = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public System.DateTime RunTime
		{
			get
			{
				return (_RunTime);
			}
			set
			{
				_RunTime = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public System.DateTime LastTimeAskedChildrenForDeviceFound
		{
			get
			{
				return (_LastTimeAskedChildrenForDeviceFound);
			}
			set
			{
				_LastTimeAskedChildrenForDeviceFound = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DeviceCommandQueue CommandQueue
		{
			get
			{
				return (this._CommandQueue);
			}
			set
			{
				this._CommandQueue = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public List<UInt16> ChildrenNetworkIDList
		{
			get
			{
				return (_ChildrenNetworkIDList);
			}
			set
			{
				_ChildrenNetworkIDList = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public int NumberOfRetries
		{
			get
			{
				return (_NumberOfRetries);
			}
			set
			{
				_NumberOfRetries = value;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string[] FirmwareUpdateCenterStringCollection
		{
			get
			{
				//0 = Check if logger can be updated
				//1 = Device type name
				//2 = Serial number
				//3 = Current version
				//4 = Stack version
				if (DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
				{
					// A logger or repeater with serial number 0 gives null instead of a row.
					if (this.SerialNumber == 0)
					{
						return (null);
					}

					string[] a = new string[] { "false", Comment, SerialNumber.ToString(), FirmawareVersionString, StackVersionString };
					return (a);
				}

				// The receiver row uses a fixed localized name in place of the comment and leaves
				// the serial empty. Like the other row, its first entry is always "false".
				string[] b = new string[] { "false", SettingsFile.BaseSettings.GetString("MSG935"), "", FirmawareVersionString, StackVersionString };
				return (b);
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool ZigBeeCoordinator
		{
			get
			{
                return (DeviceType == DeviceTypeEnum.ZigBeeCoordinator);
			}
		}

        /// <summary>
        /// GSM support follows only from AssemblyVersion being equal to 7. The setter discards its
        /// value, so the flag cannot be forced from outside.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override bool GSMSupported
        {
			get
			{
				return (AssemblyVersion == 7);
			}
			
			set
            {

			}
		}

		/// <summary>
		/// The serial is padded with zeros to eight digits, so 1234 becomes "00001234". Longer
		/// numbers are left as they are.
		/// </summary>
		public override string SerialNumberString
		{
			get
			{
				return (SerialNumber.ToString().PadLeft(8, '0'));
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public System.DateTime LastSetupTime
		{
			get
			{
				return (this._LastSetupTime);
			}
			set
			{
				this._LastSetupTime = value;
			}
        }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public UInt32 LastKnownReceiversSerialNumber
        {
            get
            {
                return (_LastKnownReceiversSerialNumber);
            }
            set
            {
				_LastKnownReceiversSerialNumber = value;
            }
        }

		/// <summary>
		/// Setting a receiver also stores its serial number, so the link can be restored later by
		/// UpdateLastKnowReceiver or after deserialization. Setting null keeps the stored serial.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DataNetReceiverDevice CurrentDataNetReceiverDevice
        {
            get
            {
                return (_CurrentDataNetReceiverDevice);
            }
            set
            {
                this._CurrentDataNetReceiverDevice = value;
                if (value != null)
                {
                    this.LastKnownReceiversSerialNumber = this._CurrentDataNetReceiverDevice.SerialNumber;
                }
            }
        }
		/// <summary>
		/// Sources in order: a receiver object of its own that supports network names, then the
		/// current receiver if it supports them, then an empty string.
		/// </summary>
		public string NetworkNameString
		{
			get
			{
				// Any exception while reading the receiver gives an empty string instead of
				// reaching the caller.
				try
				{
					if ((this.DeviceType == DeviceTypeEnum.ZigBeeCoordinator) && (this is DataNetReceiverDevice) && ((DataNetReceiverDevice)this).SupportsNetworkName)
					{
						return (((DataNetReceiverDevice)this).NetworkName);
					}
					else if ((this.CurrentDataNetReceiverDevice != null) && (this.CurrentDataNetReceiverDevice.SupportsNetworkName))
					{
						return (this.CurrentDataNetReceiverDevice.NetworkName);
					}
					else
					{
						return ("");
					}
				}
				catch(Exception)
				{
					return("");
				}
			}
		}

		/// <summary>
		/// Label text followed by the network name, or by the MSG397 placeholder text when
		/// NetworkNameString is empty.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string NetworkNameFullString
        {
            get
            {
                if (NetworkNameString == "")
                {
                    return (SettingsFile.BaseSettings.GetString("MSG1615") + SettingsFile.BaseSettings.GetString("MSG397"));
                }
                else
                {
                    return (SettingsFile.BaseSettings.GetString("MSG1615") + NetworkNameString);
                }
            }
        }

		/// <summary>
		/// Unlike NetworkNameString, the network ID does not depend on name support. A receiver
		/// with no DataNetNetworkInfo throws inside the try, which then returns an empty string.
		/// </summary>
		public string NetworkIDString
		{
			get
			{
				try
				{
					if ((this.DeviceType == DeviceTypeEnum.ZigBeeCoordinator) && (this is DataNetReceiverDevice))
					{
						return (((DataNetReceiverDevice)this).DataNetNetworkInfo.NetworkString);
					}
					else if (this.CurrentDataNetReceiverDevice != null)
					{
						return (this.CurrentDataNetReceiverDevice.DataNetNetworkInfo.NetworkString);
					}
					else
					{
						return ("");
					}
				}
				catch (Exception)
				{
					return ("");
				}
			}
		}

		/// <summary>
		/// Label, one space, then the network ID, or the MSG397 placeholder when NetworkIDString is
		/// empty.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string NetworkIDFullString
        {
			get
			{
				try
				{
					if (NetworkIDString == "")
					{
						return (SettingsFile.BaseSettings.GetString("MSG477") + " " + SettingsFile.BaseSettings.GetString("MSG397"));
					}
					else
					{
						return (SettingsFile.BaseSettings.GetString("MSG477") + " " + NetworkIDString);
					}
				}
				catch (Exception)
				{
					return ("");
				}
			}
        }

		/// <summary>
		/// Intervals are carried as a time of day on a fixed day, so only hours, minutes and
		/// seconds count. GSM devices allow 10 seconds at least, and all others 1 second.
		/// </summary>
		public DateTime MinimumInterval
		{
			get
			{
                if (GSMSupported)
				{
					return (new DateTime(2007, 1, 1, 0, 0, 10));
				}
				else
				{
					return (new DateTime(2007, 1, 1, 0, 0, 1));
				}
			}
		}

		/// <summary>
		/// The upper bound, 18 hours, in the same time-of-day form.
		/// </summary>
		public DateTime MaximumInterval
		{
			get
			{
				return (new DateTime(2007, 1, 1, 18, 0, 0));
			}
		}

		/// <summary>
		/// Passes 101 on to the int constructor, so the device starts with no coordinator attached.
		/// </summary>
		public DataNetDevice() : this(101)
		{
		}

		/// <summary>
		/// The int goes through byte before the enum cast, so only its low byte selects the type.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DataNetDevice(int DeviceType)
			: this((DeviceTypeEnum)((byte)DeviceType), null)
		{
		}

		/// <summary>
		/// Order matters here. The type is set first so that DigitalInternalTemperatureExists is
		/// known, and the calibration flags are cleared, before SetInternalTemperatureType picks
		/// the kind of sensor 0. The base constructor must already have created at least two
		/// SensorInfoList entries.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DataNetDevice(DeviceTypeEnum DeviceType, Coordinator MyCoordinator)
			: base()
		{
			this.MyCoordinator = MyCoordinator;

			this.DeviceType = DeviceType;
			Address = 0;
			NetworkID = 0;
			// This goes through the Reception setter. A High or Medium ReceptionLevel becomes Low
			// here; any other level stays.
			Reception = 0;
			NumberOfSamplesBetweenTransmissions = 0;
			OutputStatusClosed = false;
			CalibrationRunMode = false;
			InternalTemperatureNTCTypeOnCalibrationRunMode = false;

			SetInternalTemperatureType();
			SetInternalHumidityType();
			MoveDataBeforeDownload = false;
			LoggerRouterMode = false;
		}

		/// <summary>
		/// StackVersion with two decimals, a dot, then the build number: 1.5 with build 3 gives
		/// "1.50.3". The separator inside "f2" follows the current culture.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string StackVersionString
		{
			get
			{
				return (StackVersion.ToString("f2") + "." + StackVersionBuild.ToString());
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string FirmwareDeviceName
		{
			get
            {
                // Index into FirmwareDeviceNames: 0 for receiver/repeater, 1 for DNL9xx loggers, 3
                // for USB loggers with or without GSM (the DaqLink firmware), 2 for everything else.
                if ((DeviceType == DeviceTypeEnum.ZigBeeCoordinator) || (DeviceType == DeviceTypeEnum.ZigBeeRouter))
				{
					return(SettingsFile.FirmwareDeviceNames[0]);
				}
                else if ((DeviceType == DeviceTypeEnum.DNL910) || (DeviceType == DeviceTypeEnum.DNL920) ||
                    (DeviceType == DeviceTypeEnum.DNL910PA) || (DeviceType == DeviceTypeEnum.DNL920PA))
                {
					return (SettingsFile.FirmwareDeviceNames[1]);
				}
                else if ((DeviceType == DeviceTypeEnum.USB910) || (DeviceType == DeviceTypeEnum.USB920))
                {
                    if (this.GSMSupported)
                    {
						return (SettingsFile.FirmwareDeviceNames[3]);
					}
					else
                    {
						return (SettingsFile.FirmwareDeviceNames[3]);
					}
				}
                else
                {
					return (SettingsFile.FirmwareDeviceNames[2]);
				}
			}
		}

		/// <summary>
		/// Reapplies the kinds of sensors 0 and 1. None of the setters for DeviceType,
		/// CalibrationRunMode or the NTC flag calls this, so it must be called after changing them.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void SetInternalSensorsTypes()
		{
			SetInternalTemperatureType();
			SetInternalHumidityType();
		}

		/// <summary>
		/// Always labels sensor 1 as humidity, 0 to 100 percent, whatever the device type.
		/// SensorInfoList needs at least two entries.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void SetInternalHumidityType()
		{
			SensorInfoList[1].SensorType = SensorTypeEnum.Humidity;
			SensorInfoList[1].SensorName = "RH";
			SensorInfoList[1].SensorUnit = "%";
			SensorInfoList[1].SensorMinimum = 0.0f;
			SensorInfoList[1].SensorMaximum = 100.0f;
		}

		/// <summary>
		/// Both branches set the same -20 to 80 range and the same unit text; only the sensor type
		/// and its name differ.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void SetInternalTemperatureType()
		{
			// The condition reduces to: DigitalInternalTemperatureExists and (not
			// CalibrationRunMode, or not InternalTemperatureNTCTypeOnCalibrationRunMode).
			if ((!CalibrationRunMode && DigitalInternalTemperatureExists) || (CalibrationRunMode && DigitalInternalTemperatureExists && !InternalTemperatureNTCTypeOnCalibrationRunMode))
			{
				SensorInfoList[0].SensorType = SensorTypeEnum.DigitalSensor;
				SensorInfoList[0].SensorName = SettingsFile.BaseSettings.GetString("Digital Temperature");
				SensorInfoList[0].SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
				SensorInfoList[0].SensorMinimum = -20.0f;
				SensorInfoList[0].SensorMaximum = 80.0f;
			}
			else
			{
				SensorInfoList[0].SensorType = SensorTypeEnum.Internal;
				SensorInfoList[0].SensorName = SettingsFile.BaseSettings.GetString("Temperature");
				SensorInfoList[0].SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
				SensorInfoList[0].SensorMinimum = -20.0f;
				SensorInfoList[0].SensorMaximum = 80.0f;
			}
		}

		/// <summary>
		/// Infrastructure test used across this class: receivers of both kinds plus both repeater
		/// types. Logger-repeaters are not included; IsDataLogger is the negation of this test.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsRepeaterOrCoordinator()
		{
			return ((DeviceType == DeviceTypeEnum.ZigBeeCoordinator) ||
                (DeviceType == DeviceTypeEnum.SubstituteReceiver) ||
			        (DeviceType == DeviceTypeEnum.ZigBeeRouter) ||
			        (DeviceType == DeviceTypeEnum.DNR800));
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsCoordinatorOrSubstituteReceiver()
		{
			return ((DeviceType == DeviceTypeEnum.ZigBeeCoordinator) || (DeviceType == DeviceTypeEnum.SubstituteReceiver));
		}

		/// <summary>
		/// Adds DNL910, DNL920 and their PA forms while LoggerRouterMode is set to the plain
		/// repeater types.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsRepeaterOrLoggerRepeater()
		{
			return ((DeviceType == DeviceTypeEnum.ZigBeeRouter) ||
			        (DeviceType == DeviceTypeEnum.DNR800) ||
			        (LoggerRouterMode && ((DeviceType == DeviceTypeEnum.DNL910) ||
                                          (DeviceType == DeviceTypeEnum.DNL920) ||
                                          (DeviceType == DeviceTypeEnum.DNL910PA) ||
                                          (DeviceType == DeviceTypeEnum.DNL920PA))));
		}

		/// <summary>
		/// Only the four DNL910 and DNL920 types can be logger-repeaters, and only while
		/// LoggerRouterMode is set.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsLoggerRepeater()
		{
			return (LoggerRouterMode && ((DeviceType == DeviceTypeEnum.DNL910) ||
                                         (DeviceType == DeviceTypeEnum.DNL920) ||
                                         (DeviceType == DeviceTypeEnum.DNL910PA) ||
                                         (DeviceType == DeviceTypeEnum.DNL920PA)));
		}

		/// <summary>
		/// Reads the network of the receiver currently connected to the coordinator, not
		/// CurrentDataNetReceiverDevice. "0.0.0" is both the starting value and a possible reported
		/// value, and either way it selects the MSG544 line instead of an address line.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string GetNetworkString()
		{
			string NetworkIdString = "0.0.0";

			if( MyCoordinator != null )
			{
				DataNetReceiverDevice ConnectedDataNetReceiverDevice = ((DataNetReceiverDevice)MyCoordinator.ConnectedDataNetReceiver);
                if (ConnectedDataNetReceiverDevice != null)
                {
					if( ConnectedDataNetReceiverDevice.DataNetNetworkInfo != null )
					{
						NetworkIdString = ConnectedDataNetReceiverDevice.DataNetNetworkInfo.NetworkString;
					}
				}  
			}

			if (NetworkIdString == "0.0.0")
			{
				return (SettingsFile.BaseSettings.GetString("MSG544") + "\r\n");
			}

			return (SettingsFile.BaseSettings.GetString("MSG545") + NetworkIdString + "\r\n");
		}

		/// <summary>
		/// USB910 and USB920 show no reception. A value of 250 gets its own text with no line
		/// break. Otherwise a value of 67 gives the label, a space, "67%" and CRLF.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string GetReceptionQualityString()
		{
			if ((DeviceType == DeviceTypeEnum.USB910) || (DeviceType == DeviceTypeEnum.USB920))
			{
				return ("");
			}

			if (Reception == 250)
			{
				return (SettingsFile.BaseSettings.GetString("MSG819"));
			}

			return (SettingsFile.BaseSettings.GetString("MSG540") + SettingsFile.BaseSettings.SPACE + Reception.ToString() + "%" + "\r\n");
		}

		/// <summary>
		/// Two children, 0x1A2B and 0x0003, give "2 Children: 0x1A2B,0x0003," plus CRLF. A trailing
		/// comma is always left after the last ID.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string GetChildListString()
		{
			string ResultString = ChildrenNetworkIDList.Count.ToString() + " Children: ";

			foreach (UInt16 _NetworkID in ChildrenNetworkIDList)
			{
				ResultString += "0x" + _NetworkID.ToString("X4") + ",";
			}

			return (ResultString + "\r\n");
		}

        /// <summary>
        /// Takes NumberOfSamplesBetweenTransmissions as seconds and splits it into hours, minutes
        /// and seconds of a fixed day. A value of 90 gives 0:01:30, and the byte maximum of 255
        /// gives 0:04:15.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DateTime GetTransmissionIntervalAsDateTime()
		{
			int TimeInSeconds = NumberOfSamplesBetweenTransmissions;
			return (new DateTime(2007, 1, 1, TimeInSeconds / 3600, (TimeInSeconds % 3600) / 60, TimeInSeconds % 60));
        }

		/// <summary>
		/// Integer-divides 32768 by the packet size and triples the result, adds 31104 divided by
		/// the packet size, then multiplies by the samples per packet. For two sensors and one
		/// sample per packet: rows = 8, and (4096 × 3 + 3888) × 1 = 16176. Rows are at least 4 for
		/// non-negative inputs, so the divisions never hit zero.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public static int CalculateMaximumNumberOfSamples(int NumberOfActiveSensors, int NumberOfSamplesInEachTransmission)
		{
			//Size of one transmission packet: 2 bytes per sensor sample plus 4 bytes of sample info.
			int NumberOfRows = (NumberOfActiveSensors * 2 * NumberOfSamplesInEachTransmission) + 4;

			return ((((32768 / NumberOfRows) * 3) + (31104 / NumberOfRows)) * NumberOfSamplesInEachTransmission);
        }

		/// <summary>
		/// Uses the same sample count as CalculateMaximumNumberOfSamples, times the interval, and
		/// splits the result into days, hours, minutes and seconds. For two sensors, one sample per
		/// packet and 60 s: 16176 × 60 = 970560 s, which is 11 days, 5 hours and 36 minutes.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public static TimeSpan CalculateRecordingTime(int NumberOfActiveSensors, int NumberOfSamplesInEachTransmission, int TimeBetweenSamplesInSeconds)
		{
			//Size of one transmission packet: 2 bytes per sensor sample plus 4 bytes of sample info.
			int NumberOfRows = (NumberOfActiveSensors * 2 * NumberOfSamplesInEachTransmission) + 4;

			int NumberOfSamples = (((32768 / NumberOfRows) * 3) + (31104 / NumberOfRows)) * NumberOfSamplesInEachTransmission;

			// The product is computed in long so that large counts times long intervals do not
			// overflow int.
			long RecordingTimeInSeconds = (long)TimeBetweenSamplesInSeconds * NumberOfSamples;
			long FullDays = RecordingTimeInSeconds / (1 * 60 * 60 * 24);
			long Remainder = RecordingTimeInSeconds % (1 * 60 * 60 * 24);
			long FullHours = Remainder / (1 * 60 * 60);
			Remainder = Remainder % (1 * 60 * 60);
			long FullMinutes = Remainder / (1 * 60);
			long FullSeconds = Remainder % (1 * 60);

			return (new TimeSpan((int)FullDays, (int)FullHours, (int)FullMinutes, (int)FullSeconds));
		}

		/// <summary>
		/// USB910 and USB920 devices always appear. Any other device appears only while it has a
		/// coordinator.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool ShowOnSensorView()
		{
			return ((DeviceType == DeviceTypeEnum.USB910) || (DeviceType == DeviceTypeEnum.USB920) || (MyCoordinator != null));
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool ShowOnReports()
		{
			// Every type except ZigBeeCoordinator appears in reports, including SubstituteReceiver
			// as a type.
			return (!(DeviceType == DeviceTypeEnum.ZigBeeCoordinator));
		}

		/// <summary>
		/// Acts only for GSM devices that have a coordinator with a serial port object. Otherwise
		/// nothing happens.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void ClearCommunicationCounters()
		{
			if (GSMSupported && (MyCoordinator != null) && (MyCoordinator.SerialPortM != null))
			{
				MyCoordinator.SerialPortM.ClearCommunicationCounters();
			}
		}

		/// <summary>
		/// Builds the capability list from connection state, device kind, production and support
		/// modes, firmware version and what the command queue holds. Offline devices, or devices
		/// without a status, get a short list. Online devices split into USB-attached DNL910 and
		/// DNL920 loggers on one side and everything else on the other, where data loggers,
		/// receivers, repeaters and wireless devices each add their own entries.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override DeviceCapabilityList WhatCanDeviceDo()
		{
			DeviceCapabilityList ResultInformation = new DeviceCapabilityList();

			try
			{
				bool TempBoolean = false;

				// True for an online data logger that has a serial number, or for any online data
				// logger in production mode. Because it requires !Offline, in the first branch
				// below it can only hold when ReceivedStatus is false.
				bool IsCloudOrSupportEnabled = (!Offline)
					&& (!IsRepeaterOrCoordinator())
					&& (SettingsFile.BaseSettings.ProductionMode || SerialNumber != 0);

				// Without a received status, or while offline, only the map for receivers, the
				// calibration page that needs no device, and possibly Eclipse are offered.
				if ((Offline) || (!ReceivedStatus))
				{
					if ((DeviceType == DeviceTypeEnum.ZigBeeCoordinator) ||
					    (DeviceType == DeviceTypeEnum.SubstituteReceiver))
					{
					    ResultInformation.Add(DeviceCapabilitiesEnum.DeviceMap, true, true);
					}

					ResultInformation.Add(DeviceCapabilitiesEnum.ShowCalibrationSetupPageWithoutDevice);

					if (IsCloudOrSupportEnabled)
					{
						ResultInformation.Add(DeviceCapabilitiesEnum.Eclipse, true, true, SettingsFile.BaseSettings.GetString("MSG032"));
					}
				}
				else
				{
					// GSM devices get production setup in production mode and the receiver clock
					// update whenever they are not linked through GSM.
					if (GSMSupported)
                    {
                        if (SettingsFile.BaseSettings.ProductionMode)
                        {
                            ResultInformation.Add(DeviceCapabilitiesEnum.GSMProductionSetup, true, true);
                        }
                        if(!ConnectedThroughGSM)
                        {
                            ResultInformation.Add(DeviceCapabilitiesEnum.GSMUpdateReceiversClock, true, true); // only allow clock update if connected to receiver, not cradle
                        }
                    }

                    // Receivers and repeaters also get Eclipse in production mode, when not on
                    // USB, or when the device is a USB910 or USB920.
                    if (IsCloudOrSupportEnabled || 
					   (IsRepeaterOrCoordinator() &&
					    (SettingsFile.BaseSettings.ProductionMode ||
					     !ConnectedThroughUSB ||
					     IsDaqLink)))
					{
						ResultInformation.Add(DeviceCapabilitiesEnum.Eclipse, true, true, SettingsFile.BaseSettings.GetString("MSG032"));
					}

					// Download and CancelDownload get opposite values of one test: whether
					// firmware update commands are waiting in the queue. A missing queue counts as
					// none waiting.
					TempBoolean = CommandQueue != null && CommandQueue.ContainFirmwareUpdateCommands();
					ResultInformation.Add(DeviceCapabilitiesEnum.Download, true, TempBoolean);
					ResultInformation.Add(DeviceCapabilitiesEnum.CancelDownload, true, !TempBoolean);

					// Raw data is offered in production mode to every device that is neither a
					// USB910/920 nor a receiver.
					if (SettingsFile.BaseSettings.ProductionMode && !IsDaqLink && !IsCoordinatorOrSubstituteReceiver())
					{
						ResultInformation.Add(DeviceCapabilitiesEnum.ShowRawData);
					}

					// Offered in production mode to wireless devices that are not receivers. Both
					// flags are true only for DNL910PA, DNL920PA and ZigBeeRouter.
					if (SettingsFile.BaseSettings.ProductionMode && !ConnectedThroughUSB && DeviceType != DeviceTypeEnum.ZigBeeCoordinator && DeviceType != DeviceTypeEnum.SubstituteReceiver)
					{
						ResultInformation.Add(DeviceCapabilitiesEnum.ShowRouteTable, (SettingsFile.BaseSettings.ProductionMode) && (DeviceType == DeviceTypeEnum.DNL910PA || DeviceType == DeviceTypeEnum.DNL920PA || DeviceType == DeviceTypeEnum.ZigBeeRouter), (DeviceType == DeviceTypeEnum.DNL910PA || DeviceType == DeviceTypeEnum.DNL920PA || DeviceType == DeviceTypeEnum.ZigBeeRouter));
					}

					// A DNL910 or DNL920 logger on USB gets a reduced list: run, the new-readings
					// download pair, and alarm and GSM setup. The last two need firmware 2.00 or
					// later.
					if (ConnectedThroughUSB &&
					    ((DeviceType == DeviceTypeEnum.DNL910) || (DeviceType == DeviceTypeEnum.DNL920) ||
					     (DeviceType == DeviceTypeEnum.DNL910PA) || (DeviceType == DeviceTypeEnum.DNL920PA)))
					{
						ResultInformation.Add(DeviceCapabilitiesEnum.DeviceRun);
						// DownloadNewReadings and its cancel entry get opposite values of
						// DownloadIsScheduled, with no queue counting as not scheduled.
						TempBoolean = CommandQueue != null && CommandQueue.DownloadIsScheduled();
						ResultInformation.Add(DeviceCapabilitiesEnum.DownloadNewReadings, true, TempBoolean);
						ResultInformation.Add(DeviceCapabilitiesEnum.CancelDownloadNewReadings, true, !TempBoolean);
							
						//Device Alarm Setup is available for USB devices if device in USB mode.
						ResultInformation.Add(DeviceCapabilitiesEnum.AlarmSetup, (SettingsFile.BaseSettings.ProductionMode || SettingsFile.BaseSettings.SupportMode), (FirmwareVersion >= 2.00f), SettingsFile.BaseSettings.GetString("MSG969"));

						//GSM Setup is available for USB devices if device in USB mode.
						ResultInformation.Add(DeviceCapabilitiesEnum.GSMSetup, (!GSMSupported), (FirmwareVersion >= 2.00f), SettingsFile.BaseSettings.GetString("MSG970"));
					}
					else
					{
						// Only data loggers get run, stop, reset and calibration entries.
						// Receivers and repeaters skip this block.
						if (!IsRepeaterOrCoordinator())
						{
						    if (SettingsFile.BaseSettings.ProductionMode)
						    {
						        ResultInformation.Add(DeviceCapabilitiesEnum.ShowSerialNumberSetupPage, SettingsFile.BaseSettings.ProductionMode, SettingsFile.BaseSettings.ProductionMode);
						    }

							ResultInformation.Add(DeviceCapabilitiesEnum.DeviceRun);

							// Start needs a known device that is not running, no run command
							// already queued, and a LegalSetup, meaning at least one sensor that
							// exists and is active.
							TempBoolean = !UnknownDevice && !StatusRun && (CommandQueue == null || (CommandQueue != null && (!CommandQueue.ContainRunCommand()))) && LegalSetup();
							ResultInformation.Add(DeviceCapabilitiesEnum.StartLogger, true, TempBoolean);

							// Stop needs a known, running device with no stop command already
							// queued.
							TempBoolean = !UnknownDevice && StatusRun && (CommandQueue == null || (CommandQueue != null && (!CommandQueue.ContainStopCommand())));
							ResultInformation.Add(DeviceCapabilitiesEnum.StopLogger, true, TempBoolean);

							// Only DNL910 and DNL920, not the PA forms, get the repeater toggle,
							// and only with firmware above 1.34. Its label text depends on the
							// current LoggerRouterMode.
							if ((DeviceType == DeviceTypeEnum.DNL910) || (DeviceType == DeviceTypeEnum.DNL920))
							{
								if (LoggerRouterMode)
								{
									ResultInformation.Add(DeviceCapabilitiesEnum.ToggleLoggerRepeater, true, (FirmwareVersion > 1.34f), SettingsFile.BaseSettings.GetString("MSG650"));
								}
								else
								{
									ResultInformation.Add(DeviceCapabilitiesEnum.ToggleLoggerRepeater, true, (FirmwareVersion > 1.34f), SettingsFile.BaseSettings.GetString("MSG040"));
								}
							}

                            ResultInformation.Add(DeviceCapabilitiesEnum.ResetAlarm, true, this.AlarmStatus);

							// Reset and all calibration entries are enabled only while the logger
							// is stopped and no run command is queued. The digital sensor mode
							// entry also depends on production mode.
							TempBoolean = !StatusRun && (CommandQueue == null || (CommandQueue != null && (!CommandQueue.ContainRunCommand())));
							ResultInformation.Add(DeviceCapabilitiesEnum.Reset, true, TempBoolean);
							ResultInformation.Add(DeviceCapabilitiesEnum.CalibrationScreen, true, TempBoolean);
							ResultInformation.Add(DeviceCapabilitiesEnum.CalibrationDefaults, true, TempBoolean);
							ResultInformation.Add(DeviceCapabilitiesEnum.CalibrationSetupPage, true, TempBoolean);
							ResultInformation.Add(DeviceCapabilitiesEnum.SaveCalibrationAsFactoryDefault, true, TempBoolean);
							ResultInformation.Add(DeviceCapabilitiesEnum.SetDigitalInternalTemperatureSensorMode, SettingsFile.BaseSettings.ProductionMode, TempBoolean);

							TempBoolean = CommandQueue != null && CommandQueue.DownloadIsScheduled();
							ResultInformation.Add(DeviceCapabilitiesEnum.DownloadNewReadings, true, TempBoolean);
							ResultInformation.Add(DeviceCapabilitiesEnum.CancelDownloadNewReadings, true, !TempBoolean);
						}

						// The network ID and name change is offered to ZigBeeCoordinator devices
						// without the IsSubstituteReceiver flag.
						if (DeviceType == DeviceTypeEnum.ZigBeeCoordinator && !IsSubstituteReceiver)
						{
							ResultInformation.Add(DeviceCapabilitiesEnum.ChangeNetworkIDName);
						}

						if (IsMiniDataNet)
						{
							ResultInformation.Add(DeviceCapabilitiesEnum.ShowMiniDataNetOutputFlags);
						}

						// Path display, signal test and transmission level test only make sense
						// over the wireless link, so USB-connected devices skip them. The signal
						// test label differs for mini devices.
						if (!ConnectedThroughUSB)
						{
							ResultInformation.Add(DeviceCapabilitiesEnum.ToggleShowPath, true, true, ShowPath);

							if (IsMiniDataNet)
							{
								ResultInformation.Add(DeviceCapabilitiesEnum.SignalTest, true, true, SettingsFile.BaseSettings.GetString("MSG649"));
							}
							else
							{
								ResultInformation.Add(DeviceCapabilitiesEnum.SignalTest, true, true, SettingsFile.BaseSettings.GetString("MSG022"));
							}

							ResultInformation.Add(DeviceCapabilitiesEnum.TransmissionLevelTest);
						}

						//Device Alarm Setup is available for wireless devices.
						ResultInformation.Add(DeviceCapabilitiesEnum.AlarmSetup, (SettingsFile.BaseSettings.ProductionMode || SettingsFile.BaseSettings.SupportMode) && !ConnectedThroughUSB, (FirmwareVersion >= 2.00f));

						// A receiver on USB gets the maintenance log, log directory, call, map,
						// PAN broadcast and network ID entries. Setting the network ID needs
						// firmware 2.37 or later, and the latitude and longitude pair is added
						// only in production mode.
						if (ConnectedThroughUSB && (DeviceType == DeviceTypeEnum.ZigBeeCoordinator || DeviceType == DeviceTypeEnum.SubstituteReceiver))
						{ 
							ResultInformation.Add(DeviceCapabilitiesEnum.DownloadMaintenanceLog, true, true);
							ResultInformation.Add(DeviceCapabilitiesEnum.OpenLogDirectory, true, true);
							ResultInformation.Add(DeviceCapabilitiesEnum.CallReceiver, true, true);
							ResultInformation.Add(DeviceCapabilitiesEnum.DeviceMap, true, true);
							ResultInformation.Add(DeviceCapabilitiesEnum.BroadcastPanIdForCoolHublets, SettingsFile.BaseSettings.ProductionMode, SettingsFile.BaseSettings.ProductionMode);
							ResultInformation.Add(DeviceCapabilitiesEnum.SetNetworkId, true, (FirmwareVersion >= 2.37f));

							if (SettingsFile.BaseSettings.ProductionMode)
							{
								ResultInformation.Add(DeviceCapabilitiesEnum.SetReceiverLatitudeLongitude, true, true);
								ResultInformation.Add(DeviceCapabilitiesEnum.GetReceiverLatitudeLongitude, true, true);
							}
						}
					    else
                        {
							// Every other device gets GSM setup with firmware 2.00 or later, and a
							// debug level entry when debug messages are on.
							ResultInformation.Add(DeviceCapabilitiesEnum.GSMSetup, !GSMSupported, (FirmwareVersion >= 2.00f), SettingsFile.BaseSettings.GetString("MSG970"));

                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
						    {
							    ResultInformation.Add(DeviceCapabilitiesEnum.ShowDebugLevel, (!ConnectedThroughUSB), SettingsFile.BaseSettings.PrintDEBUGMessages);
						    }
					    }

						// A ZigBeeRouter on USB with firmware 2.37 or later can print and clear
						// its recovery log.
						if (ConnectedThroughUSB && DeviceType == DeviceTypeEnum.ZigBeeRouter)
						{
							ResultInformation.Add(DeviceCapabilitiesEnum.PrintRecoveryLogFile, true, (FirmwareVersion >= 2.37f));
							ResultInformation.Add(DeviceCapabilitiesEnum.ClearRecoveryLogFile, true, (FirmwareVersion >= 2.37f));
						}
					}
				}
			}
			catch(Exception ex)
			{
			    // Any exception is logged, and the entries added before it are still returned.
			    WriteToLog("Error WhatCanDeviceDo " + ex.Message + "\n" + ex.StackTrace);
			}

			return (ResultInformation);
		}

		/// <summary>
		/// For an action applied to several devices at once, Start is enabled for any known online
		/// device, while Stop and Eclipse are always enabled, whatever the single-device checks
		/// decided.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override DeviceCapabilityList WhatCanDeviceDo(bool multiDevice)
        {
			DeviceCapabilityList result = WhatCanDeviceDo();
			if (multiDevice)
			{
				if (result.Contains(DeviceCapabilitiesEnum.StartLogger))
				{
					result[DeviceCapabilitiesEnum.StartLogger].Enabled = IsDataNet && !UnknownDevice && !Offline;
				}

				if (result.Contains(DeviceCapabilitiesEnum.StopLogger))
				{
					result[DeviceCapabilitiesEnum.StopLogger].Enabled = true;
				}

				if (result.Contains(DeviceCapabilitiesEnum.Eclipse))
				{
					result[DeviceCapabilitiesEnum.Eclipse].Enabled = true;
				}

            }
			return result;
		}

		/// <summary>
		/// The icon box is a square of IconBoxSize on each side.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override Size GetDeviceBoxSize()
		{
			return (new Size(IconBoxSize, IconBoxSize));
		}

		/// <summary>
		/// Without a coordinator this fails, and a ZigBeeCoordinator cannot beep. Otherwise a beep
		/// command is queued and Success is returned straight away.
		/// </summary>
		public override APIResult CallDevice()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			if (DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
			{
				return (APIResult.NotPossible);
			}

			MyCoordinator.AddCommandToQueue(MyCoordinator.CreateDataNetBeepCommand(this));
			return (APIResult.Success);
		}

		/// <summary>
		/// Same rules as CallDevice: false without a coordinator or for a ZigBeeCoordinator.
		/// Otherwise a debug command is queued and true is returned straight away.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool DebugCommand(byte DebugOpCodeByte, string DebugCommandParametersString)
		{
			if (MyCoordinator == null)
			{
				return (false);
			}

			if (DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
			{
				return (false);
			}

			MyCoordinator.AddCommandToQueue(MyCoordinator.CreateDebugCommand(this, DebugOpCodeByte, DebugCommandParametersString));
			return (true);
		}

		/// <summary>
		/// Returns a full copy of the calibration list in which the entries of one sensor type are
		/// set back to a factor of FactorMultiplier and a zero of 0. CalculateGainOffset divides
		/// the factor by FactorMultiplier, so this means a gain of 1.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public List<CalibrationParameters> CreateResetedCalibrationParameters(SensorTypeEnum SensorType, byte InputNumber, bool AllInputs)
		{
			//figure out, create, and fill in the new cal values array
			List<CalibrationParameters> NewCalibrationParameters = new List<CalibrationParameters>();

			// The edits go to copies from GetCopy, so CalibrationParametersArray itself is left as
			// it is and the caller decides what to do with the result.
			for (int k = 0; k < CalibrationParametersArray.Count; k++)
			{
				NewCalibrationParameters.Add(CalibrationParametersArray[k].GetCopy());
			}

			switch (SensorType)
			{
				case SensorTypeEnum.Current_0_20mA: //optoloop

					// The current input keeps its values at index 0 of the arrays, not at the
					// sensor-type index.
					NewCalibrationParameters[0].FactorArray[(int)0] = CalibrationParameters.FactorMultiplier;
					NewCalibrationParameters[0].ZeroArray[(int)0] = 0;

				break;



				case SensorTypeEnum.Internal: //internal

					// Internal, digital and humidity sensors live in entry 0 of the list, indexed
					// by sensor type.
					NewCalibrationParameters[0].FactorArray[(int)SensorType] = CalibrationParameters.FactorMultiplier;
					NewCalibrationParameters[0].ZeroArray[(int)SensorType] = 0;

				break;



				case SensorTypeEnum.DigitalSensor: //DigitalSensor

					NewCalibrationParameters[0].FactorArray[(int)SensorType] = CalibrationParameters.FactorMultiplier;
					NewCalibrationParameters[0].ZeroArray[(int)SensorType] = 0;

				break;



				case SensorTypeEnum.Humidity: //Humidity

					NewCalibrationParameters[0].FactorArray[(int)SensorType] = CalibrationParameters.FactorMultiplier;
					NewCalibrationParameters[0].ZeroArray[(int)SensorType] = 0;

				break;



				case SensorTypeEnum.ThermoCouple: //TC

					// With AllInputs, entries 0 to 3 are reset in full, so the list must hold at
					// least four entries. For a single input only the zero is cleared and the
					// factor stays, and InputNumber must be a valid list index.
					if (AllInputs)
					{
						for (int k = 0; k < 4; k++)
						{
							NewCalibrationParameters[k].FactorArray[(int)SensorType] = CalibrationParameters.FactorMultiplier;
							NewCalibrationParameters[k].ZeroArray[(int)SensorType] = 0;
						}
					}
					else
					{
						NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] = 0;
					}

				break;



				case SensorTypeEnum.RTD: //RTD

					if (AllInputs)
					{
						for (int k = 0; k < 4; k++)
						{
							NewCalibrationParameters[k].FactorArray[(int)SensorType] = CalibrationParameters.FactorMultiplier;
							NewCalibrationParameters[k].ZeroArray[(int)SensorType] = 0;
						}
					}
					else
					{
						NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] = 0;
					}

				break;



				case SensorTypeEnum.Voltage_0_10mV_and_0_5V: //Voltage

                    // A DNL804 keeps its voltage calibration at index 0 of entry 0 and ignores
                    // AllInputs and InputNumber.
                    if (DeviceType == DeviceTypeEnum.DNL804)
					{
						NewCalibrationParameters[0].FactorArray[(int)0] = CalibrationParameters.FactorMultiplier;
						NewCalibrationParameters[0].ZeroArray[(int)0] = 0;
					}
					else if (AllInputs)
					{
						for (int k = 0; k < 4; k++)
						{
							NewCalibrationParameters[k].FactorArray[(int)SensorType] = CalibrationParameters.FactorMultiplier;
							NewCalibrationParameters[k].ZeroArray[(int)SensorType] = 0;
						}
					}
					else
					{
						NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] = 0;
					}

				break;



				case SensorTypeEnum.PT1000: //PT1000

					if (AllInputs)
					{
						for (int k = 0; k < 4; k++)
						{
							NewCalibrationParameters[k].FactorArray[(int)SensorType] = CalibrationParameters.FactorMultiplier;
							NewCalibrationParameters[k].ZeroArray[(int)SensorType] = 0;
						}
					}
					else
					{
						// PT1000 resets both factor and zero, even for a single input.
						NewCalibrationParameters[InputNumber].FactorArray[(int)SensorType] = CalibrationParameters.FactorMultiplier;
						NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] = 0;
					}

				break;



				case SensorTypeEnum.AI01:

					// For AI01, AI02 and AI03 only the zero is cleared, for one input or for all
					// four.
					if (AllInputs)
					{
						for (int k = 0; k < 4; k++)
						{
							NewCalibrationParameters[k].ZeroArray[(int)SensorType] = 0;
						}
					}
					else
					{
						NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] = 0;
					}

				break;



				case SensorTypeEnum.AI02:

					if (AllInputs)
					{
						for (int k = 0; k < 4; k++)
						{
							NewCalibrationParameters[k].ZeroArray[(int)SensorType] = 0;
						}
					}
					else
					{
						NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] = 0;
					}

				break;



				case SensorTypeEnum.AI03:

					if (AllInputs)
					{
						for (int k = 0; k < 4; k++)
						{
							NewCalibrationParameters[k].ZeroArray[(int)SensorType] = 0;
						}
					}
					else
					{
						NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] = 0;
					}

				break;
			}

			// Sensor types not listed come back as an unchanged copy.
			return (NewCalibrationParameters);
		}

		/// <summary>
		/// Returns the last sample of the sensor at InputIndex, but only if that slot exists, is
		/// active, has the asked type and holds at least one sample. In every other case it returns
		/// 0.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private float GetLastSampleValue(SensorTypeEnum SensorType, byte InputIndex)
		{
			if ((SensorInfoList != null) && (SensorInfoList.Count > InputIndex) &&
				(SensorInfoList[InputIndex].ActiveSensor) && (SensorInfoList[InputIndex].SensorType == SensorType) &&
				(SensorInfoList[InputIndex].SampleValueArray != null) && (SensorInfoList[InputIndex].SampleValueArray.Count > 0))
			{
				return (SensorInfoList[InputIndex].GetLastSample());
			}

			return (0);
		}

		/// <summary>
		/// Converts the wanted offset into a digital step count at the given sample value, then
		/// subtracts it from the zero of one sensor type on entries 0 to 3 or on the selected input
		/// only.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private void UpdateTCCalibrationParameters(SensorTypeEnum SensorType, bool AllInputs, byte InputNumber, float LastSample, float NewOffset, List<CalibrationParameters> NewCalibrationParameters)
		{
			SystemSensorInformation sensorInformation = SensorInformation.GetSystemSensorInfo(SensorType);
			short ValueToChangeOffsetBy = sensorInformation.GetDigitalOffsetValue(NewOffset, LastSample);

			if (AllInputs)
			{
				for (int k = 0; k < 4; k++)
				{
					NewCalibrationParameters[k].ZeroArray[(int)SensorType] -= ValueToChangeOffsetBy;
				}
			}
			else
			{
				NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] -= ValueToChangeOffsetBy;
			}
		}

		/// <summary>
		/// Works out the straight line that maps measured values onto reference values. On success
		/// NewGain is its slope and NewOffset its value at zero. On failure the outputs stay at
		/// gain 1 and offset 0, and false is returned.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool CalculateGainOffset(SensorTypeEnum SensorType, double Ref1, double Ref2, double Measured1, double Measured2, out float NewGain, out float NewOffset)
		{
			// These defaults are what the caller sees whenever false is returned.
			NewGain = 1;
			NewOffset = 0;

			if (SensorType == SensorTypeEnum.Humidity)
			{
				float PreviousGain = (float)CalibrationParametersArray[0].FactorArray[(int)SensorTypeEnum.Humidity] / (float)CalibrationParameters.FactorMultiplier;
				short PreviousOffset = (short)CalibrationParametersArray[0].ZeroArray[(int)SensorType];

				// A humidity two-point calibration is only accepted while the stored humidity
				// calibration is at its default: factor equal to FactorMultiplier and zero equal
				// to 0.
				if ((CalibrationParametersArray[0].FactorArray[(int)SensorTypeEnum.Humidity] != CalibrationParameters.FactorMultiplier) ||
					(CalibrationParametersArray[0].ZeroArray[(int)SensorType] != 0))
				{
					return (false);
				}

				if ((Measured2 - Measured1) == 0)
				{
					return (false);
				}

				// Example: references 10 and 90, measured 12 and 88. Gain = 80 / 76 ≈ 1.0526, and
				// offset = 90 − 88 × 1.0526 ≈ −2.63.
				NewGain = (float)((Ref2 - Ref1)/(Measured2 - Measured1));
				NewOffset = (float)(Ref2 - (Measured2 * NewGain));
			}
			else
			{
				// For PT1000, internal and current inputs, all four points are first converted to
				// digital values, so gain and offset come out in digital units.
				if ((SensorType == SensorTypeEnum.PT1000) || (SensorType == SensorTypeEnum.Internal) || (SensorType == SensorTypeEnum.Current_0_20mA))
				{
					SensorInformation sensorInformation = SensorInformation.GetSystemSensorInfo(SensorType);

					Ref1 = sensorInformation.GetDigitalValueFromSensorValue((float)Ref1, true, true);
					Ref2 = sensorInformation.GetDigitalValueFromSensorValue((float)Ref2, true, true);
					Measured1 = sensorInformation.GetDigitalValueFromSensorValue((float)Measured1, true, true);
					Measured2 = sensorInformation.GetDigitalValueFromSensorValue((float)Measured2, true, true);
				}
				
				if ((Measured1 - Measured2) == 0)
				{
					return (false);
				}

				// Uses point 1 where the humidity branch uses point 2; both describe the same line
				// through the two points.
				NewGain = (float)((Ref1 - Ref2) / (Measured1 - Measured2));
				NewOffset = (float)(Ref1 - (NewGain * Measured1));
			}

			return (true);
		}

		/// <summary>
		/// Returns a copy of the calibration list with a new gain and/or offset applied to one
		/// sensor type. One-point calibration shifts the stored zero by the converted offset.
		/// Two-point calibration multiplies the stored factor by NewGain and replaces the zero. The
		/// device's own list is not changed.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public List<CalibrationParameters> CreateNewCalibrationParameters(SensorTypeEnum SensorType,
			bool AllInputs, byte InputNumber, bool OnePointsCalibration, float NewGain, float NewOffset, bool ApplyToAllTC)
		{
			ushort ValueToChangeGain;
			short ValueToChangeOffset;

			SystemSensorInformation sensorInformation = SensorInformation.GetSystemSensorInfo(SensorType);

			//figure out, create, and fill in the new cal values array
			List<CalibrationParameters> NewCalibrationParameters = new List<CalibrationParameters>();
			
			for (int i = 0; i < CalibrationParametersArray.Count; i++)
			{
				NewCalibrationParameters.Add(CalibrationParametersArray[i].GetCopy());
			}

			// With AllInputs, input 0 is the one read for the stored factor and the last sample.
			if (AllInputs)
			{
				InputNumber = 0;
			}

			switch (SensorType)
			{
				case SensorTypeEnum.Current_0_20mA: //optoloop

					if (OnePointsCalibration)
					{
						// One point: the offset is converted by GetDigitalOffsetValue and
						// subtracted from the zero at index 0.
						ValueToChangeOffset = this.GetDigitalOffsetValue(SensorType, InputNumber, NewOffset);
						NewCalibrationParameters[0].ZeroArray[(int)0] -= ValueToChangeOffset;
					}
					else
					{
						// The new factor is round(NewGain × old factor), because FactorMultiplier
						// cancels out. With an old factor of 1000 and a gain of 1.05, the factor
						// becomes 1050.
						NewGain = NewGain * NewCalibrationParameters[0].FactorArray[(int)0] * (1 / (float)CalibrationParameters.FactorMultiplier);
						ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier + 0.5);
						NewCalibrationParameters[0].FactorArray[(int)0] = ValueToChangeGain;
						// Casting to short truncates toward zero, so an offset of 12.7 is stored
						// as 12 and −12.7 as −12.
						NewCalibrationParameters[0].ZeroArray[(int)0] = (short)NewOffset;
					}

				break;



				case SensorTypeEnum.Internal: //internal

					if (OnePointsCalibration)
					{
						ValueToChangeOffset = this.GetDigitalOffsetValue(SensorType, InputNumber, NewOffset);
						// For the internal sensor the converted offset is added to the zero; the
						// current, humidity, thermocouple and other branches subtract it.
						NewCalibrationParameters[0].ZeroArray[(int)SensorType] += ValueToChangeOffset;
					}
					else
					{
						NewGain = NewGain * NewCalibrationParameters[0].FactorArray[(int)SensorType] * (1 / (float)CalibrationParameters.FactorMultiplier);
						ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier + 0.5);
						NewCalibrationParameters[0].FactorArray[(int)SensorType] = ValueToChangeGain;
						NewCalibrationParameters[0].ZeroArray[(int)SensorType] = (short)NewOffset;
					}

				break;



				case SensorTypeEnum.DigitalSensor: //DigitalSensor
				{			
					// The digital sensor always gets a one-point shift, whatever
					// OnePointsCalibration says. The offset's size is converted and its sign put
					// back afterwards, so the conversion only sees non-negative values; the same
					// pattern repeats below.
					ValueToChangeOffset = (short)sensorInformation.GetDigitalValueFromSensorValue(Math.Abs(NewOffset), false, true);

					if (NewOffset < 0)
					{
						ValueToChangeOffset *= (-1);
					}

					NewCalibrationParameters[0].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
				}
				break;



				case SensorTypeEnum.Humidity: //Humidity
					// One point: the converted offset is subtracted from the humidity zero in
					// entry 0.
					if (OnePointsCalibration)
					{
						ValueToChangeOffset = this.GetDigitalOffsetValue(SensorType, InputNumber, NewOffset);
						NewCalibrationParameters[0].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
					}
					else
					{
						if (NewOffset < 0)
						{
							ValueToChangeOffset = (short)(NewOffset - 0.5);
						}
						else
						{
							ValueToChangeOffset = (short)(NewOffset + 0.5);
						}

						// Unlike the other types, the gain here is not multiplied by the stored
						// factor. CalculateGainOffset only yields a humidity gain while that
						// factor equals FactorMultiplier, and in that case both approaches give
						// the same result.
						if (NewGain < 0)
						{
							ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier - 0.5);
						}
						else
						{
							ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier + 0.5);
						}

						NewCalibrationParameters[0].FactorArray[(int)SensorType] = ValueToChangeGain;

						// The zero is shifted by the offset converted through
						// GetDigitalOffsetValue.
						ValueToChangeOffset = this.GetDigitalOffsetValue(SensorType, InputNumber, NewOffset);
						NewCalibrationParameters[0].ZeroArray[(int)SensorType] += ValueToChangeOffset;
					}

				break;



				case SensorTypeEnum.ThermoCouple: //TC

					if (OnePointsCalibration)
					{
						// One point: the signed digital offset is subtracted from the thermocouple
						// zero of all four entries or of the selected input.
						ValueToChangeOffset = (short)sensorInformation.GetDigitalValueFromSensorValue(Math.Abs(NewOffset), false, true);

						if (NewOffset < 0)
						{
							ValueToChangeOffset *= (-1);
						}

						if (AllInputs)
						{
							for (int i = 0; i < 4; i++)
							{
								NewCalibrationParameters[i].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
							}
						}
						else
						{
							NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
						}
					}
					else
					{
						// Two points: the factor of input 0 is scaled and the result written to
						// all four entries, whatever AllInputs says.
						NewGain = NewGain * NewCalibrationParameters[0].FactorArray[(int)SensorType] * (1 / (float)CalibrationParameters.FactorMultiplier);
						ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier + 0.5);
						NewCalibrationParameters[0].FactorArray[(int)SensorType] =
						NewCalibrationParameters[1].FactorArray[(int)SensorType] =
						NewCalibrationParameters[2].FactorArray[(int)SensorType] =
						NewCalibrationParameters[3].FactorArray[(int)SensorType] = ValueToChangeGain;

						for (int i = 0; i < 4; i++)
						{
							// Each zero becomes the digital value of offset divided by the scaled
							// gain, with its sign put back.
							NewCalibrationParameters[i].ZeroArray[(int)SensorType] = (short)sensorInformation.GetDigitalValueFromSensorValue(Math.Abs(NewOffset / NewGain), false, true);

							if ((NewOffset / NewGain) < 0)
							{
								NewCalibrationParameters[i].ZeroArray[(int)SensorType] *= (-1);
							}
						}
					}

				break;

				case SensorTypeEnum.RTD: //RTD

					if (OnePointsCalibration)
					{
						ValueToChangeOffset = (short)sensorInformation.GetDigitalValueFromSensorValue(Math.Abs(NewOffset), false, true);

						if (NewOffset < 0)
						{
							ValueToChangeOffset *= (-1);
						}

						if (AllInputs)
						{
							for (int i = 0; i < 4; i++)
							{
								NewCalibrationParameters[i].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
							}
						}
						else
						{
							NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
						}
					}
					else
					{
						NewGain = NewGain * NewCalibrationParameters[0].FactorArray[(int)SensorType] * (1 / (float)CalibrationParameters.FactorMultiplier);
						ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier + 0.5);

						for (int i = 0; i < 4; i++)
						{
							// RTD two points also copy the new factor and zero into the AI01, AI02
							// and AI03 slots of each of the four entries.
							NewCalibrationParameters[i].FactorArray[(int)SensorType] = ValueToChangeGain;
							NewCalibrationParameters[i].FactorArray[(int)SensorTypeEnum.AI01] = ValueToChangeGain;
							NewCalibrationParameters[i].FactorArray[(int)SensorTypeEnum.AI02] = ValueToChangeGain;
							NewCalibrationParameters[i].FactorArray[(int)SensorTypeEnum.AI03] = ValueToChangeGain;

							NewCalibrationParameters[i].ZeroArray[(int)SensorType] = (short)sensorInformation.GetDigitalValueFromSensorValue(Math.Abs(NewOffset / NewGain), false, true);

							if ((NewOffset / NewGain) < 0)
							{
								NewCalibrationParameters[i].ZeroArray[(int)SensorType] *= (-1);
							}

							NewCalibrationParameters[i].ZeroArray[(int)SensorTypeEnum.AI01] = NewCalibrationParameters[i].ZeroArray[(int)SensorType];
							NewCalibrationParameters[i].ZeroArray[(int)SensorTypeEnum.AI02] = NewCalibrationParameters[i].ZeroArray[(int)SensorType];
							NewCalibrationParameters[i].ZeroArray[(int)SensorTypeEnum.AI03] = NewCalibrationParameters[i].ZeroArray[(int)SensorType];
						}
					}

				break;
				case SensorTypeEnum.Voltage_0_10mV_and_0_5V: //Voltage

					if (OnePointsCalibration)
					{
						ValueToChangeOffset = (short)sensorInformation.GetDigitalValueFromSensorValue(Math.Abs(NewOffset), false, true);

						// A DNL804 stores its voltage calibration at index 0 of entry 0. Other
						// devices treat voltage like thermocouples: one point per input or all
						// four, and two points on all four.
						if (DeviceType == DeviceTypeEnum.DNL804)
						{
							if (NewOffset < 0)
							{
								ValueToChangeOffset *= (-1);
							}

							NewCalibrationParameters[0].ZeroArray[(int)0] -= ValueToChangeOffset;
						}
						else
						{
							if (NewOffset < 0)
							{
								ValueToChangeOffset *= (-1);
							}

							if (AllInputs)
							{
								for (int i = 0; i < 4; i++)
								{
									NewCalibrationParameters[i].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
								}
							}
							else
							{
								NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
							}
						}
					}
					else
					{
						if (DeviceType == DeviceTypeEnum.DNL804)
						{
							NewGain = NewGain * NewCalibrationParameters[0].FactorArray[(int)0] * (1 / (float)CalibrationParameters.FactorMultiplier);
							ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier + 0.5);
							NewCalibrationParameters[0].FactorArray[(int)0] = ValueToChangeGain;

							NewCalibrationParameters[0].ZeroArray[(int)0] = (short)sensorInformation.GetDigitalValueFromSensorValue(Math.Abs(NewOffset / NewGain), false, true);

							if ((NewOffset / NewGain) < 0)
							{
								NewCalibrationParameters[0].ZeroArray[(int)0] *= (-1);
							}
						}
						else
						{
							NewGain = NewGain * NewCalibrationParameters[0].FactorArray[(int)SensorType] * (1 / (float)CalibrationParameters.FactorMultiplier);
							ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier + 0.5);
							NewCalibrationParameters[0].FactorArray[(int)SensorType] =
							NewCalibrationParameters[1].FactorArray[(int)SensorType] =
							NewCalibrationParameters[2].FactorArray[(int)SensorType] =
							NewCalibrationParameters[3].FactorArray[(int)SensorType] = ValueToChangeGain;

							for (int i = 0; i < 4; i++)
							{
								NewCalibrationParameters[i].ZeroArray[(int)SensorType] = (short)sensorInformation.GetDigitalValueFromSensorValue(Math.Abs(NewOffset / NewGain), false, true);

								if ((NewOffset / NewGain) < 0)
								{
									NewCalibrationParameters[i].ZeroArray[(int)SensorType] *= (-1);
								}
							}
						}
					}

				break;



				case SensorTypeEnum.PT1000: //PT1000

					// One point: the offset goes through GetDigitalOffsetValue for the selected
					// input, then is subtracted from one or all four entries.
					if (OnePointsCalibration)
					{
						ValueToChangeOffset = this.GetDigitalOffsetValue(SensorType, InputNumber, NewOffset);

						if (AllInputs)
						{
							for (int i = 0; i < 4; i++)
							{
								NewCalibrationParameters[i].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
							}
						}
						else
						{
							NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] -= ValueToChangeOffset;
						}
					}
					else
					{
						// Two points: the factor is scaled from input 0 when AllInputs is set,
						// otherwise from the selected input. The zero is the truncated NewOffset.
						if (AllInputs)
						{
							NewGain = NewGain * NewCalibrationParameters[0].FactorArray[(int)SensorType] * (1 / (float)CalibrationParameters.FactorMultiplier);
							ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier + 0.5);

							for (int i = 0; i < 4; i++)
							{
								NewCalibrationParameters[i].FactorArray[(int)SensorType] = ValueToChangeGain;
								NewCalibrationParameters[i].ZeroArray[(int)SensorType] = (short)NewOffset;
							}
						}
						else
						{
							NewGain = NewGain * NewCalibrationParameters[InputNumber].FactorArray[(int)SensorType] * (1 / (float)CalibrationParameters.FactorMultiplier);
							ValueToChangeGain = (ushort)(NewGain * CalibrationParameters.FactorMultiplier + 0.5);
							NewCalibrationParameters[InputNumber].FactorArray[(int)SensorType] = ValueToChangeGain;
							NewCalibrationParameters[InputNumber].ZeroArray[(int)SensorType] = (short)NewOffset;
						}
					}

				break;

				case SensorTypeEnum.AI01:
					{
						// The last sample of the selected input feeds the offset conversion. With
						// ApplyToAllTC the same sample is used to shift AI02 and AI03 as well.
						float LastSampleCompTempValue = GetLastSampleValue(SensorType, InputNumber);
                        UpdateTCCalibrationParameters(SensorTypeEnum.AI01, AllInputs, InputNumber, LastSampleCompTempValue, NewOffset, NewCalibrationParameters);

						if (ApplyToAllTC)
						{
							UpdateTCCalibrationParameters(SensorTypeEnum.AI02, AllInputs, InputNumber, LastSampleCompTempValue, NewOffset, NewCalibrationParameters);
							UpdateTCCalibrationParameters(SensorTypeEnum.AI03, AllInputs, InputNumber, LastSampleCompTempValue, NewOffset, NewCalibrationParameters);
						}
					}

				break;



				case SensorTypeEnum.AI02:
					{
						// Same as AI01, with AI02 as the main type.
						float LastSampleTCValue = GetLastSampleValue(SensorType, InputNumber);
						UpdateTCCalibrationParameters(SensorTypeEnum.AI02, AllInputs, InputNumber, LastSampleTCValue, NewOffset, NewCalibrationParameters);

						if (ApplyToAllTC)
						{
							UpdateTCCalibrationParameters(SensorTypeEnum.AI01, AllInputs, InputNumber, LastSampleTCValue, NewOffset, NewCalibrationParameters);
							UpdateTCCalibrationParameters(SensorTypeEnum.AI03, AllInputs, InputNumber, LastSampleTCValue, NewOffset, NewCalibrationParameters);
						}
					}

				break;



				case SensorTypeEnum.AI03:
					{
						// Same as AI01, with AI03 as the main type.
						float LastSampleTC2Value = GetLastSampleValue(SensorType, InputNumber);
						UpdateTCCalibrationParameters(SensorTypeEnum.AI03, AllInputs, InputNumber, LastSampleTC2Value, NewOffset, NewCalibrationParameters);

						if (ApplyToAllTC)
						{
							UpdateTCCalibrationParameters(SensorTypeEnum.AI01, AllInputs, InputNumber, LastSampleTC2Value, NewOffset, NewCalibrationParameters);
							UpdateTCCalibrationParameters(SensorTypeEnum.AI02, AllInputs, InputNumber, LastSampleTC2Value, NewOffset, NewCalibrationParameters);
						}
					}

				break;
			}

			return (NewCalibrationParameters);
		}

		/// <summary>
		/// Looks the receiver up again by the stored serial. A null result passes through the cast,
		/// and the setter then keeps the stored serial.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void UpdateLastKnowReceiver()
		{
            CurrentDataNetReceiverDevice = (DataNetReceiverDevice)SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(LastKnownReceiversSerialNumber);
		}

		/// <summary>
		/// Turns the time of day into seconds, so 0:01:30 gives 90. The date part is ignored.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte MinimumSamplesInOneTransmission(DateTime IntervalTime)
		{
            return (MinimumSamplesInOneTransmission((ushort)(IntervalTime.Second + IntervalTime.Minute * 60 + IntervalTime.Hour * 3600)));
		}

		/// <summary>
		/// GSM devices need enough samples per transmission to cover 30 seconds, rounded up: a 7 s
		/// interval gives ceil(30 / 7) = 5, and 60 s gives 1. Other devices always need 1.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte MinimumSamplesInOneTransmission(UInt16 Interval)
		{
            if (GSMSupported)
			{
				return ((byte)Math.Ceiling(30.0 / Interval));
			}
			else
			{
				return (1);
			}
		}

		/// <summary>
		/// Divides the configured per-packet limit by the number of active sensors. With no active
		/// sensors the result is 1. A limit of 40 with 3 sensors gives 13.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public byte MaximumSamplesInOneTransmission(byte NumberOfActiveSensors)
		{
			byte Result = 1;
			if(NumberOfActiveSensors > 0)
			{
				Result = (byte)(SettingsFile.DataNetAPISettings.MaximumNumberOfSamplesInDataPacket / NumberOfActiveSensors);
			}
			return (Result);
		}

		/// <summary>
		/// For example "Device Name: Freezer ; &lt;network name line&gt; ; &lt;network ID
		/// line&gt;". USB910 and USB920 devices stop after the name.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string DeviceNameInformationStringForDB
		{
			get
			{
				string Result = "Device Name: " + this.Comment;
        	
				if (!IsDaqLink)
				{
					Result = Result + " ; " + this.NetworkNameFullString + " ; " + this.NetworkIDFullString;
				}

				return (Result);
			}
		}

		/// <summary>
		/// Any exception from the base save is swallowed and only logged when debug messages are
		/// on, so callers never see a failure.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void SaveDataFile()
		{
			try
			{
				base.SaveDataFile();
			}
			catch(Exception ex)
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					WriteToLog("ERROR DataNetDevice SaveDataFile\n" + ex.Message + "\n");
				}
			}
        }

		/// <summary>
		/// Returns two rows of NumberOfColumns cells, with only the first two cells of each filled.
		/// Row 0 holds a label and the network name or placeholder; row 1 holds a label and the
		/// network ID, which may be empty. Returns null for USB910/920 devices or for fewer than
		/// two columns.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override object[][] ExtraDataExporterInfo(int NumberOfColumns)
		{
			object[][] ReturnValue = null;

			if (IsDataNet && !IsDaqLink && NumberOfColumns > 1)
			{
				ReturnValue = new object[2][];
				ReturnValue[0] = new object[NumberOfColumns];
				ReturnValue[1] = new object[NumberOfColumns];

				ReturnValue[0][0] = SettingsFile.BaseSettings.GetString("MSG1616");
				if (NetworkNameString != "")
				{
					ReturnValue[0][1] = NetworkNameString;
				}
				else
				{
					ReturnValue[0][1] = SettingsFile.BaseSettings.GetString("MSG397");
				}

				ReturnValue[1][0] = SettingsFile.BaseSettings.GetString("MSG1946");
				ReturnValue[1][1] = this.NetworkIDString;
			}

			return (ReturnValue);
		}

		/// <summary>
		/// True only while a queue exists and reports a download in progress.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool IsDownloading()
		{
			return (this.CommandQueue != null && this.CommandQueue.CurrentlyDownloading());
		}

		/// <summary>
		/// Slots 0 and 1 are the ones SetInternalSensorsTypes fills. From slot 2 up, the sensors of
		/// the DNL910/920 and USB910/920 families count as external; on other types none do.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool IsExternalSensor(int SensorIndex)
		{
			if (SensorIndex >= 2)
			{
				if (DeviceType == DeviceTypeEnum.DNL910 || DeviceType == DeviceTypeEnum.DNL920 ||
				    DeviceType == DeviceTypeEnum.DNL910PA || DeviceType == DeviceTypeEnum.DNL920PA ||
				    DeviceType == DeviceTypeEnum.USB910 || DeviceType == DeviceTypeEnum.USB920)
				{
					return (true);
				}
			}
			return (false);
		}

		/// <summary>
		/// Checks no more slots than GetMaximumNumberOfSensors allows, capped by the list length.
		/// Receivers and repeaters get 0 there and so never have a legal setup. One sensor that
		/// exists and is active is enough.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool LegalSetup()
		{
			int MaximumIndex = GetMaximumNumberOfSensors();
			if (MaximumIndex > SensorInfoList.Count)
			{
				MaximumIndex = SensorInfoList.Count;
			}

			for (int i = 0; i < MaximumIndex; i++)
			{
				SensorInformation sensorInformation = SensorInfoList[i];
				if (sensorInformation.SensorExists && sensorInformation.ActiveSensor)
				{
					return (true);
				}
			}
			return (false);
		}

     	/// <summary>
     	/// Name label and comment, seven spaces, then the serial label and number.
     	/// </summary>
     	[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string GetCommentSerialNumberString()
        {
            return (SettingsFile.BaseSettings.GetString("MSG103") + Comment + "       " + SettingsFile.BaseSettings.GetString("MSG529") + SerialNumber.ToString());
        }

		/// <summary>
		/// Six for the DNL910/920 and USB910/920 families and for any type not listed, including
		/// SubstituteReceiver. Two for DNL810, three for DNL801 to DNL809, and none for
		/// ZigBeeCoordinator, ZigBeeRouter and DNR800.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override byte GetMaximumNumberOfSensors()
		{
			switch (this.DeviceType)
			{
				case DeviceTypeEnum.ZigBeeRouter:
					return (0);

				case DeviceTypeEnum.DNR800:
					return (0);

                case DeviceTypeEnum.DNL910:
                    return (6);

                case DeviceTypeEnum.DNL920:
                    return (6);

                case DeviceTypeEnum.DNL910PA:
                    return (6);

                case DeviceTypeEnum.DNL920PA:
                    return (6);

                case DeviceTypeEnum.USB910:
					return (6);

                case DeviceTypeEnum.USB920:
					return (6);

                case DeviceTypeEnum.DNL810:
					return (2);

                case DeviceTypeEnum.DNL809:
					return (3);

                case DeviceTypeEnum.DNL808:
					return (3);

                case DeviceTypeEnum.DNL807:
					return (3);

                case DeviceTypeEnum.DNL806:
					return (3);

                case DeviceTypeEnum.DNL805:
					return (3);

                case DeviceTypeEnum.DNL804:
					return (3);

                case DeviceTypeEnum.DNL803:
					return (3);

                case DeviceTypeEnum.DNL802:
					return (3);

                case DeviceTypeEnum.DNL801:
					return (3);

				case DeviceTypeEnum.ZigBeeCoordinator:
					return (0);

				default:
					return (6);
			}
		}
		
		/// <summary>
		/// Uses NumberOfSamplesBetweenTransmissions as samples per packet and TimeBetweenSamples as
		/// the interval, in the static formula.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override TimeSpan CalculateRecordingTime()
        {
			return (DataNetDevice.CalculateRecordingTime(GetNumberOfActiveSensors(), this.NumberOfSamplesBetweenTransmissions, this.TimeBetweenSamples));
		}

        /// <summary>
        /// Calls MyCoordinator directly, so a coordinator must be attached.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool LoadCalibration(CalibrationParameterList CalibrationParametersArray)
		{
			return (MyCoordinator.CalibrateLogger(this, CalibrationParametersArray));
		}

		/// <summary>
		/// The firmware version is shown only for devices still in the network;
		/// ShowLeftNetworkInReport is the opposite test.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool ShowFirmwareVersionInReport()
		{
			return (!LeftNetwork);
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool ShowBatteryLevelInReport()
		{
			return (false);
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool IsDataLogger
		{
			get
			{
				return (!IsRepeaterOrCoordinator());
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool ShowLeftNetworkInReport()
		{
			return (LeftNetwork);
		}

		/// <summary>
		/// Every type except ZigBeeCoordinator and USB910/920 can raise battery alarms; USB910/920
		/// devices cannot raise connectivity alarms either.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool BatteryAlarmCapable()
		{
			return !((DeviceType == DeviceTypeEnum.ZigBeeCoordinator) || IsDaqLink);
		}

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override bool ConnectivityAlarmCapable()
        {
            return !IsDaqLink;
        }

        /// <summary>
        /// With Check, firmware older than 1.25 cannot cancel, and the user must confirm with Yes.
        /// Without Check, the request goes straight to the coordinator.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override APIResult CancelDownload(bool Check)
		{
			if (Check)
			{
				if (this.FirmwareVersion < 1.25f)
				{
					return (APIResult.NotPossible);
				}
				else if (MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG1279"), SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo) == DialogResult.No)
				{
					return (APIResult.NotPossible);
				}
			}

			return (AuxCancelDownload());
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		protected override APIResult AuxCancelDownload()
		{
			return (MyCoordinator.CancelDownload(this));
		}

		/// <summary>
		/// Allowed only in production mode, and then needs an attached coordinator.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool SaveCalibrationInformationAsFactoryDefault()
		{
			if (!SettingsFile.BaseSettings.ProductionMode)
			{
				return (false);
			}

			return (MyCoordinator.SaveCalibrationInformationAsFactoryDefault(this));
		}

		/// <summary>
		/// Only another DataNetDevice may be appended; anything else throws. Type, address,
		/// transmission setting and router mode are copied from the other logger before the base
		/// merges the data, and the DeviceType assignment also recomputes
		/// DigitalInternalTemperatureExists.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void AppendLogger(ref GenericLogger LoggerInfo, DateTime StartTime, DateTime EndTime, bool TransferSensorListAsIs)
		{
			if (!(LoggerInfo is DataNetDevice))
			{
				throw new Exception("Cannot append device data. Device type mismatch.");
			}

			if (LoggerInfo == null)
			{
				return;
			}

			var dataNetLogger = (DataNetDevice)LoggerInfo;

			DeviceType = dataNetLogger.DeviceType;
			Address = dataNetLogger.Address;
			NumberOfSamplesBetweenTransmissions = dataNetLogger.NumberOfSamplesBetweenTransmissions;
			LoggerRouterMode = dataNetLogger.LoggerRouterMode;
			base.AppendLogger(ref LoggerInfo, StartTime, EndTime, TransferSensorListAsIs);
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool Save(DateTime FileDate, string ErrorString, bool DataFile)
		{
			return (base.Save<DataNetDevice>(FileDate, ErrorString, DataFile));
		}

		/// <summary>
		/// The loaded copy gets this instance's receiver reference, which also sets its
		/// LastKnownReceiversSerialNumber when the reference is not null.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override GenericLogger LoadDataFromTo(DateTime StartDateTime, DateTime EndDateTime)
		{
		   var result = base.LoadDataFromTo<DataNetDevice>(StartDateTime, EndDateTime);

		   if (result != null)
            {
              result.CurrentDataNetReceiverDevice = CurrentDataNetReceiverDevice;
            }

		   return (result);
		}

        public override string DeviceTypeName
        {
            get
            {
				return (this.GetDeviceTypeName());
            }
        }

		/// <summary>
		/// Nothing to open for this device class.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void OpenCalibrationDialog()
		{
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override List<string> CreateDeviceInfoExcelReportStrings(DateTime StartDateTime, string ListSeparator)
		{
            List<string> ResultInformation = base.CreateDeviceInfoExcelReportStrings(StartDateTime, ListSeparator);

            // USB910 and USB920 reports are left as the base made them. Network columns are added
            // only when the base returns at least a header line and a data line.
            if (!IsDaqLink)
			{
				if ((ResultInformation != null) && (ResultInformation.Count > 1))
				{
					string TempNetworkName = NetworkNameString;
					if (TempNetworkName == "")
					{
						TempNetworkName = SettingsFile.BaseSettings.GetString("MSG397");
					}

					string TempNetworkID = NetworkIDString;
					if (TempNetworkID == "")
					{
						TempNetworkID = SettingsFile.BaseSettings.GetString("MSG397");
					}

					// Builds the header line as "name header; ID header; " followed by the
					// original header; the data line below gets name and ID in front of the existing
					// values.
					ResultInformation[0] = SettingsFile.BaseSettings.GetString("MSG1946") + ListSeparator + ResultInformation[0];
					ResultInformation[0] = SettingsFile.BaseSettings.GetString("MSG1616") + ListSeparator + ResultInformation[0];

					ResultInformation[1] = TempNetworkName + ListSeparator + TempNetworkID + ListSeparator + ResultInformation[1];
				}
			}

			return (ResultInformation);
		}

		/// <summary>
		/// For devices other than USB910/920, the network name line and then the network ID line
		/// are placed before the base lines. A null base result becomes a list holding just these
		/// two lines.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override List<string> CreateDeviceInfoPDFReportStrings(DateTime StartDateTime, string ListSeparator)
		{
			List<string> ResultInformation = base.CreateDeviceInfoPDFReportStrings(StartDateTime, ListSeparator);

			if (!IsDaqLink)
			{
                if (ResultInformation == null)
                {
                    ResultInformation = new List<string>();
                }
                ResultInformation.Insert(0, NetworkIDFullString + "\n");
				ResultInformation.Insert(0, NetworkNameFullString + "\n");
			}

			return (ResultInformation);
		}

        /// <summary>
        /// For a comment "Freezer", serial 1234 and NetworkID 161, the stamp is " Freezer - 1234 -
        /// 0x00A1 ".
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string GetLogInfoStampStr()
		{
			return (" " + this.Comment + " - " + this.SerialNumber + " - " + "0x" + this.NetworkID.ToString("X4") + " ");
		}

        /// <summary>
        /// Product name, the alarm text when asked for, then name, serial and time lines, each
        /// ending in a space and \n. The time uses the configured DateTimeFormat.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string CreateMessageHeader(DateTime MessageTime, bool ShowAlarmString)
		{
			string MessageLines = SettingsFile.BaseSettings.ProductName + " ";

			if (ShowAlarmString)
			{
				MessageLines += SettingsFile.BaseSettings.GetString("MSG265");
			}

			MessageLines += "\n";
			MessageLines = MessageLines + SettingsFile.BaseSettings.GetString("MSG103") + " " + this.Comment + " " + "\n";
			MessageLines = MessageLines + SettingsFile.BaseSettings.GetString("MSG529") + " " + this.SerialNumber + " " + "\n";
            MessageLines = MessageLines + MessageTime.ToString(SettingsFile.BaseSettings.DateTimeFormat) + " " + "\n";

			return (MessageLines);
		}

		/// <summary>
		/// Stack version details appear only in production mode and only for types other than
		/// USB910/920. StackVersion is printed with its default format here, not the two decimals
		/// of StackVersionString.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override String GetFullVersionString()
		{
            if (SettingsFile.BaseSettings.ProductionMode)
			{
                if ((this.DeviceType == DeviceTypeEnum.USB910) || (this.DeviceType == DeviceTypeEnum.USB920))
				{
					return (SettingsFile.BaseSettings.GetString("MSG541") + SettingsFile.BaseSettings.SPACE + this.GetVersionString() + "\r\n");
				}
				else
				{
					return (SettingsFile.BaseSettings.GetString("MSG541") + SettingsFile.BaseSettings.SPACE + this.GetVersionString() + SettingsFile.BaseSettings.GetString("MSG542") + this.StackVersion.ToString() + "." + this.StackVersionBuild + ")" + "\r\n");
				}
			}
			else
			{
				return (SettingsFile.BaseSettings.GetString("MSG541") + SettingsFile.BaseSettings.SPACE + this.GetVersionString() + "\r\n");
			}
		}

        /// <summary>
        /// DNR800 has a fixed text. Levels above 200 and exactly 200 get their own texts before any
        /// number is shown. Mini devices show one of two texts split at 10: 11 gives MSG1286 and 10
        /// gives MSG362. Others show the number with a percent sign.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override String GetBatteryString()
		{
			if (DeviceType == DeviceTypeEnum.DNR800)
			{
				return (SettingsFile.BaseSettings.GetString("MSG536") + "\r\n");
			}
            else if (BatteryLevel > decimal.ToByte(200))
			{
				return (SettingsFile.BaseSettings.GetString("MSG537") + "\r\n");
			}
            else if (BatteryLevel == decimal.ToByte(200))
			{
				return (SettingsFile.BaseSettings.GetString("MSG538") + "\r\n");
			}
            else if (this.IsMiniDataNet)
            {
                if (BatteryLevel > 10)
                {
                    return (SettingsFile.BaseSettings.GetString("MSG539") + " " + SettingsFile.BaseSettings.GetString("MSG1286") + "\r\n");
                }
                else
                {
                    return (SettingsFile.BaseSettings.GetString("MSG539") + " " + SettingsFile.BaseSettings.GetString("MSG362") + "\r\n");
                }
            }
			else
			{
				return (SettingsFile.BaseSettings.GetString("MSG539") + " " + BatteryLevel.ToString() + "%" + "\r\n");
			}
		}

		/// <summary>
		/// Without a received status the placeholder is used. Here 200 and above share the DNR800
		/// text, unlike GetBatteryString, which tells "above 200" and "exactly 200" apart. No line
		/// break is added.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override String GetBatteryStringForReport()
		{
            if (!ReceivedStatus)
			{
				return (SettingsFile.BaseSettings.GetString("MSG397"));
			}
			else if (DeviceType == DeviceTypeEnum.DNR800)
			{
				return (SettingsFile.BaseSettings.GetString("MSG536"));
			}
            else if (BatteryLevel >= decimal.ToByte(200))
			{
				return (SettingsFile.BaseSettings.GetString("MSG536"));
			}
            else if (this.IsMiniDataNet)
            {
                if (BatteryLevel > 10)
                {
                    return (SettingsFile.BaseSettings.GetString("MSG1286"));
                }
                else
                {
                    return (SettingsFile.BaseSettings.GetString("MSG362"));
                }
            }
            else
			{
				return (BatteryLevel.ToString() + "%");
			}
		}

		/// <summary>
		/// Maps each type to a localized name; a ZigBeeCoordinator with the IsSubstituteReceiver
		/// flag uses its own text. In router mode DNL910 and DNL920 get an extra suffix, but the PA
		/// forms never do. A GSM USB910 uses a fixed English name, and unlisted types,
		/// SubstituteReceiver included, use MSG975.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override String GetDeviceTypeName()
		{
			string DeviceTypeString;
			
			if (DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
			{
                if (this.IsSubstituteReceiver)
                {
					DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG820");
                }
                else
                {
					DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG399");
                }
			}
            else if (DeviceType == DeviceTypeEnum.ZigBeeRouter)
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG535");
			}
			else if (DeviceType == DeviceTypeEnum.DNR800)
            {
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG534");
			}
            else if (DeviceType == DeviceTypeEnum.DNL910)
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG821");
                if (this.LoggerRouterMode)
                {
                    DeviceTypeString += "  " + SettingsFile.BaseSettings.GetString("MSG822");
                }
            }
            else if (DeviceType == DeviceTypeEnum.DNL920)
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG823");
                if (this.LoggerRouterMode)
                {
                    DeviceTypeString += " " + SettingsFile.BaseSettings.GetString("MSG822");
                }
            }
            else if (DeviceType == DeviceTypeEnum.DNL910PA)
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG824");
			}
			else if (DeviceType == DeviceTypeEnum.DNL920PA)
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG825");
			}
			else if (DeviceType == DeviceTypeEnum.USB910)
			{
                if (this.GSMSupported)
                {
                    DeviceTypeString = "Logger CT1000";
                }
                else
                {
				    DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG826");
                }
			}
			else if (DeviceType == DeviceTypeEnum.USB920)
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG827");
			}
			else if (DeviceType == DeviceTypeEnum.DNL810)
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG828");
			}
			else if (DeviceType == DeviceTypeEnum.DNL808)
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG829");
			}
            else if (DeviceType == DeviceTypeEnum.DNL804)
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG830");
			}
			else
			{
				DeviceTypeString = SettingsFile.BaseSettings.GetString("MSG975");
			}

			return (DeviceTypeString);
		}

		/// <summary>
		/// Network name and ID lines come first for wireless devices, and for receivers even on
		/// USB; the base text follows.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string CreateDeviceInfoStringForSensorViewToolTip(SensorInformation SensorInfo)
		{
			string ResultInformation = "";

			if (!ConnectedThroughUSB || (DeviceType == DeviceTypeEnum.ZigBeeCoordinator))
			{
				ResultInformation += NetworkNameFullString + "\r\n";
				ResultInformation += NetworkIDFullString + "\r\n";
			}

			ResultInformation += base.CreateDeviceInfoStringForSensorViewToolTip(SensorInfo);

			return (ResultInformation);
		}

		/// <summary>
		/// Builds the multi-line status text for the device tooltip or calibration view. Production
		/// extras and network lines come first, then the type name and a type-specific part:
		/// receiver, repeater or logger. For a logger that is running, the part ends with the
		/// newest samples of all sensors that share the latest sample time.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override string CreateStringInfoWithData(bool ForCalibration)
		{
			string ResultInformation = "";

            if (SettingsFile.BaseSettings.ProductionMode)
			{
				if (ExtraToolTipInfoString != "")
				{
					ResultInformation += ExtraToolTipInfoString + "-------------\r\n";
				}
			}

            // Retry and battery debug lines appear only in production mode, never for USB910/920
            // devices or for calibration.
            if (!ForCalibration && SettingsFile.BaseSettings.ProductionMode && !IsDaqLink)
			{
				if (DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
				{
					// A ZigBeeCoordinator shows the sum of the retries of every other device in
					// the device list, and keeps that sum in its own NumberOfRetries.
					NumberOfRetries = 0;

					foreach (DataNetDevice DataNetDeviceInfo in SettingsFile.DataNetAPISettings.DataNetDeviceInfoList)
					{
						if (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
						{
							NumberOfRetries += DataNetDeviceInfo.NumberOfRetries;
						}
					}
				}

				ResultInformation += "DEBUG NumberOfRetries: " + NumberOfRetries.ToString() + "\r\n";
				ResultInformation += "DEBUG Battery: " + BatteryLevel.ToString() + "%\r\n";
			}

            if (SettingsFile.BaseSettings.ProductionMode && GSMSupported && (MyCoordinator != null) && (MyCoordinator.SerialPortM != null))
			{
				ResultInformation = ResultInformation + MyCoordinator.SerialPortM.GetCommunicationStatusString();
			}

			// Same rule as the sensor-view tooltip. In production mode the node ID follows in hex
			// with no padding.
			if (!ConnectedThroughUSB || (DeviceType == DeviceTypeEnum.ZigBeeCoordinator))
			{
				ResultInformation = ResultInformation + NetworkNameFullString + "\r\n";
				ResultInformation = ResultInformation + NetworkIDFullString + "\r\n";
                if (SettingsFile.BaseSettings.ProductionMode)
				{
                    ResultInformation += "Node ID: " + NetworkID.ToString("X") + Environment.NewLine;
				}
			}

			ResultInformation += GetDeviceTypeName() + "\r\n";

			// Receivers show serial, then either the offline text or the version, then the queue
			// status. In production mode the coordinator's queue count is added, and any error
			// reading it is ignored.
			if (DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
			{
				ResultInformation = ResultInformation + GetSerialNumberFullString();
				
        		if (Offline)
	        	{
		            ResultInformation = ResultInformation + SettingsFile.BaseSettings.GetString("MSG406") + "\r\n";
	    		}
    			else
	    		{
					ResultInformation = ResultInformation + GetFullVersionString();
				}

				bool TempBoolean = true;

                if (CommandQueue != null)
                {
                    ResultInformation += CommandQueue.GetQueueStatusString(ref TempBoolean);
                }

				if (MyCoordinator != null)
				{
					try
					{
                        if (SettingsFile.BaseSettings.ProductionMode)
						{
							string TempString = "DeviceQueue Size: " + MyCoordinator.MyDeviceCommandQueueEntitiesList.DeviceCommandQueueList.Count.ToString();
							ResultInformation = ResultInformation + TempString;
						}
					}
					catch
					{
					}
				}
			}
			else if (DeviceType == DeviceTypeEnum.ZigBeeRouter || DeviceType == DeviceTypeEnum.DNR800)
			{
                // Repeaters list their children in production mode, then serial and comment. When
                // online they also show battery, reception and version, followed by the queue
                // status.
                if (SettingsFile.BaseSettings.ProductionMode)
				{
					ResultInformation = ResultInformation + GetChildListString();
				}

				ResultInformation = ResultInformation + GetSerialNumberFullString();

				ResultInformation = ResultInformation + Comment + "\r\n";

				if (Offline)
				{
					ResultInformation = ResultInformation + SettingsFile.BaseSettings.GetString("MSG406") + "\r\n";
				}
				else
				{
					ResultInformation = ResultInformation + GetBatteryString();
					ResultInformation = ResultInformation + GetReceptionQualityString();
					ResultInformation = ResultInformation + GetFullVersionString();
				}

				bool TempBoolean = true;
                if (CommandQueue != null)
                {
                    ResultInformation += CommandQueue.GetQueueStatusString(ref TempBoolean);
                }
			}
			else
			{
                // Data loggers list children only in production mode while in router mode.
                if (SettingsFile.BaseSettings.ProductionMode)
				{
					if (LoggerRouterMode)
					{
						ResultInformation = ResultInformation + GetChildListString();
					}
				}

				ResultInformation = ResultInformation + GetSerialNumberFullString();

				ResultInformation = ResultInformation + Comment + "\r\n";

				// An offline logger stops after the offline text. In production mode the parent's
				// node ID, or "none", is added first.
				if (Offline)
				{
					ResultInformation = ResultInformation + SettingsFile.BaseSettings.GetString("MSG406") + "\r\n";
				
                    if (SettingsFile.BaseSettings.ProductionMode)
					{
						if (ParentDataNetDeviceInfo == null)
						{
							ResultInformation = ResultInformation + "Parent: none\r\n";
						}
						else
						{
							ResultInformation = ResultInformation + "Parent: " + this.ParentDataNetDeviceInfo.NetworkID.ToString("X4") + "\r\n";
						}
					}

					return (ResultInformation);
				}

				// Battery, reception and version lines are left out in the calibration view.
				if (!ForCalibration)
				{
					ResultInformation = ResultInformation + GetBatteryString();
					ResultInformation = ResultInformation + GetReceptionQualityString();
					ResultInformation = ResultInformation + GetFullVersionString();
				}

				bool TempBoolean = true;
				if (CommandQueue != null)
				{
					ResultInformation = ResultInformation + CommandQueue.GetQueueStatusString(ref TempBoolean);
				}

				// Samples are shown only for a running logger, and only while the queue status
				// call has left TempBoolean true.
				if (!StatusRun || !TempBoolean)
				{
					return (ResultInformation);
				}

			    // Finds the newest last-sample time among the slots that GetMaximumNumberOfSensors
			    // allows.
			    DateTime CurrentTime = DateTime.MinValue;
				
				short MaximumNumberOfSensors = GetMaximumNumberOfSensors();
				int TestIndex = Math.Min(MaximumNumberOfSensors, this.SensorInfoList.Count);
				
				for (int i = 0; i < TestIndex; i ++)
				{
					SensorInformation sensorInformation = this.SensorInfoList[i];
					
					if (sensorInformation != null)
					{
						if (sensorInformation.SampleTimeArray != null && sensorInformation.SampleTimeArray.Count > 0 &&
							(sensorInformation.SampleTimeArray[sensorInformation.SampleTimeArray.Count - 1] > CurrentTime))
						{
							CurrentTime = sensorInformation.SampleTimeArray[sensorInformation.SampleTimeArray.Count - 1];
						}
					}
				}

				// If no sensor has any sample, CurrentTime stays MinValue and the sample block is
				// skipped.
				if (CurrentTime > DateTime.MinValue)
				{
					string SensorsInformation = "";

					for (int i = 0; i < TestIndex; i++)
					{
						SensorInformation sensorInformation = this.SensorInfoList[i];

					    if (sensorInformation != null && sensorInformation.SampleTimeArray != null && sensorInformation.SampleTimeArray.Count > 0 &&
					        sensorInformation.SampleTimeArray[sensorInformation.SampleTimeArray.Count - 1] == CurrentTime)
					    {
                            // On the six-sensor families, slots from 2 up get an external-input
                            // label numbered from 1: slot 2 is shown as 1 and slot 3 as 2.
                            if (i >= 2)
                            {
                                if (DeviceType == DeviceTypeEnum.DNL910 || DeviceType == DeviceTypeEnum.DNL920 ||
							        DeviceType == DeviceTypeEnum.DNL910PA || DeviceType == DeviceTypeEnum.DNL920PA ||
							        DeviceType == DeviceTypeEnum.USB910 || DeviceType == DeviceTypeEnum.USB920)
                                {
									SensorsInformation = SensorsInformation + SettingsFile.BaseSettings.GetString("MSG510") + " " + (i - 1).ToString() + " - ";
                                }
                            }

				    		SensorsInformation = SensorsInformation + sensorInformation.SensorName + ": ";

						    // Temperatures are converted to Fahrenheit when Celsius mode is off. A
						    // digital input below 0.5 shows MSG427, otherwise MSG072. Other
						    // sensors show the value and their unit.
						    if (sensorInformation.IsTemperatureSensor() && !SettingsFile.BaseSettings.CelsiusMode)
						    {
							    SensorsInformation = SensorsInformation + 
                                    TemperatureConverter.CelsiusToFahrenheit(sensorInformation.SampleValueArray[sensorInformation.SampleValueArray.Count - 1]).
                                    ToString(sensorInformation.FormatString) + SettingsFile.BaseSettings.GetString("MSG114");
                            }
                            else if (sensorInformation.SensorType == SensorTypeEnum.DigitalInput)
                            {
                                if (sensorInformation.SampleValueArray[sensorInformation.SampleValueArray.Count - 1] < 0.5)
                                {
                                    SensorsInformation += SettingsFile.BaseSettings.GetString("MSG427");
                                }
                                else
                                {
                                    SensorsInformation += SettingsFile.BaseSettings.GetString("MSG072");
                                }
                            }
						    else
						    {
							    SensorsInformation = SensorsInformation + sensorInformation.SampleValueArray[sensorInformation.SampleValueArray.Count - 1].ToString(sensorInformation.FormatString) + sensorInformation.SensorUnit;
						    }

						    // Every listed sensor also carries the alarm string for its last
						    // value.
						    SensorsInformation = SensorsInformation + " " + sensorInformation.GetAlarmString(sensorInformation.SampleValueArray[sensorInformation.SampleValueArray.Count - 1]);

						    SensorsInformation = SensorsInformation + "\r\n";
					    }
					}

					// The sample-time header is written only when at least one sensor line was
					// produced.
					if (SensorsInformation != "")
					{
						ResultInformation = ResultInformation + 
                            SettingsFile.BaseSettings.GetString("MSG531") + SettingsFile.BaseSettings.SPACE + 
                            CurrentTime.ToString(SettingsFile.BaseSettings.DateTimeFormat) + "\r\n";
						
                        ResultInformation += SensorsInformation;
					}

                    if (SettingsFile.BaseSettings.ProductionMode)
					{
						ResultInformation += "\r\n******* DEBUG ********\r\n";

						// Reads SensorInfoList entries 0 to 5 directly, so the list must hold at
						// least six entries whenever this debug block runs.
						for (int i = 0; i < 6; i++)
						{
							SensorInformation sensorInformation = this.SensorInfoList[i];

							if (sensorInformation.ActiveSensor)
							{
								ResultInformation += sensorInformation.SensorName + SettingsFile.BaseSettings.GetString("MSG530") + sensorInformation.AlarmStatus.ToString() + "\r\n";
							}
						}
					}
				}
			}

			return (ResultInformation);
		}

		/// <summary>
		/// 0 gives L0, 1–19 L1, 20–39 L2, 40–59 L3, 60–79 L4, and 80–100 L5, so a reception of 35
		/// shows L2. 250 and 251 map to the USB connected and disconnected states, or their GSM
		/// forms on GSM devices. 101–249 and 252–255 give NoImage.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DeviceBox.AntennaStatesEnum GetAntennaState(byte AntennaLevel)
		{
			if (AntennaLevel == 0)
			{
				return (DeviceBox.AntennaStatesEnum.L0);
			}
			else if (AntennaLevel < 20)
			{
				return (DeviceBox.AntennaStatesEnum.L1);
			}
			else if (AntennaLevel < 40)
			{
				return (DeviceBox.AntennaStatesEnum.L2);
			}
			else if (AntennaLevel < 60)
			{
				return (DeviceBox.AntennaStatesEnum.L3);
			}
			else if (AntennaLevel < 80)
			{
				return (DeviceBox.AntennaStatesEnum.L4);
			}
			else if (AntennaLevel <= 100)
			{
				return (DeviceBox.AntennaStatesEnum.L5);
			}
			else if (AntennaLevel == 250)
			{
                if (this.GSMSupported)
                {
					return (DeviceBox.AntennaStatesEnum.GSMUSBConnected);
                }
                else
                {
					return (DeviceBox.AntennaStatesEnum.Usb);
				}
			}
			else if (AntennaLevel == 251)
			{
                if (this.GSMSupported)
                {
					return (DeviceBox.AntennaStatesEnum.GSMUSBDiconnected);
                }
                else
                {
					return (DeviceBox.AntennaStatesEnum.Disconnect);
				}
			}
			else
			{
				return (DeviceBox.AntennaStatesEnum.NoImage);
			}
		}

		/// <summary>
		/// Only records the antenna state in the icon box. No redraw is asked for here unless the
		/// box does one itself when ForceUpdateImage is set.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void UpdateAntennaState(byte AntennaLevel, bool ForceUpdateImage)
		{
			DeviceBox.AntennaStatesEnum AntennaState = GetAntennaState(AntennaLevel);

			if (DeviceIconBox != null)
			{
				DeviceIconBox.UpdateAntennaState(AntennaState, ForceUpdateImage);
			}
		}

        /// <summary>
        /// With DoOnlyIfLogger, receivers, repeaters and logger-repeaters are refused. Otherwise
        /// the coordinator is called directly, so one must be attached.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override APIResult Reset(bool DoOnlyIfLogger)
        {
			if ((IsRepeaterOrCoordinator() || IsLoggerRepeater()) && DoOnlyIfLogger)
			{
				return (APIResult.NotPossible);
			}

			return (MyCoordinator.ResetDevice(this));
		}

        /// <summary>
        /// Like Reset, but only repeaters and logger-repeaters are refused, so a receiver can still
        /// be turned off with DoOnlyIfLogger set.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override APIResult TurnOff(bool DoOnlyIfLogger)
        {
			if ((this.IsRepeater || IsLoggerRepeater()) && DoOnlyIfLogger)
			{
				return (APIResult.NotPossible);
			}

			return (MyCoordinator.TurnOffDevice(this));
		}

        /// <summary>
        /// Sets the device up for a firmware update from the packaged firmware. It returns false
        /// when the user declines or no firmware is available. Running receivers and repeaters are
        /// stopped first and left waiting for the stop. All other devices are handed to the
        /// coordinator straight away.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool UploadFirmware(bool SilentMode)
		{
            // Step records how far the method got, so the debug message in the catch can tell
            // where it failed.
            var Step = 0;
			try
			{
                Step = 1;
				var fw = SettingsFile.BaseSettings.FirmwareWrapper;
                Step = 2;

                if (fw != null)
				{
                    Step = 3;
                    string deviceFirmwareName = FirmwareDeviceName;
                    Step = 4;

                    // When the packaged firmware is older than the device's, the user is asked to
                    // confirm, even in silent mode; production mode skips the question. A refusal
                    // clears UpdateDevice and returns false.
                    if (fw.DeviceFirmwareList[deviceFirmwareName].FirmwareVersion < FirmwareVersion && !SettingsFile.BaseSettings.ProductionMode)
                    {
                        Step = 5;
                        if (MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG589") + " " + fw.DeviceFirmwareList[deviceFirmwareName].FirmwareVersion.ToString(), SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo) != DialogResult.Yes)
                        {
                            Step = 6;
                            UpdateDevice = DeviceUpdateEnum.NONE;
                            Step = 7;
                            return (false);
                        }
                        Step = 8;
                    }

                    Step = 9;
                    // For an equal or newer version the question is skipped in silent mode and in
                    // production mode. Only an explicit No cancels.
                    if (!SilentMode && fw.DeviceFirmwareList[deviceFirmwareName].FirmwareVersion >= FirmwareVersion && !SettingsFile.BaseSettings.ProductionMode)
					{
                        Step = 10;
                        if (MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG590") + " " + fw.DeviceFirmwareList[deviceFirmwareName].FirmwareVersion.ToString("f2") + " ?", SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo) == DialogResult.No)
						{
                            Step = 11;
							UpdateDevice = DeviceUpdateEnum.NONE;
                            Step = 12;
							return (false);
						}
                        Step = 13;
					}

                    Step = 14;

                    TargetVersion = fw.DeviceFirmwareList[deviceFirmwareName].FirmwareVersion;
                    Step = 15;

                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    {
                        WriteToLog("<><><><><><><><><> TargetVersion = " + TargetVersion.ToString() + " - UploadFirmwareToLogger");
                    }

                    Step = 16;
                    UpdateDevice = DeviceUpdateEnum.UPDATE_SOFTWARE;
                    Step = 17;

                    // A running receiver or repeater is first stopped, without downloading unsent
                    // data, and asked for its status. RunDeviceAfterDeviceIsFound is then set, and
                    // the upload itself is not started in this branch.
                    if (IsRepeaterOrCoordinator() && StatusRun)
                    {
                        Step = 18;
                        MyCoordinator.StopLogger(this, false);
                        Step = 19;
                        MyCoordinator.RequestStatus(this);
                        Step = 20;

                        if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        {
                            WriteToLog("<><> " + GetLogInfoStampStr() + " - RunDeviceAfterDeviceIsFound = true - 7\n");
                        }

                        Step = 21;
                        RunDeviceAfterDeviceIsFound = true;
                        Step = 22;

                        if (CommandQueue != null)
                        {
                            Step = 23;
                            CommandParameters cp = CommandQueue.GetCurrentCommand();
                            Step = 24;
                            // When the command in progress is an unsent-data download, the method
                            // returns at once with DeviceState set to WaitingForStop.
                            if (cp != null && cp.CommandOpCode == OpCodeEnum.DownloadUnsentData)
                            {
                                Step = 25;
                                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                {
                                    WriteToLog("<><> " + GetLogInfoStampStr() + " - UploadFirmwareToLogger - DownloadUnsentDataBeforeFirmwareUpdate");
                                }

                                Step = 26;
                                DeviceState = DeviceStateEnum.WaitingForStop;
                                Step = 27;
                                return (true);
                            }
                            Step = 28;
                        }

                        Step = 29;
                        // A device already in UpdatingFirmware keeps that state. Both paths return
                        // true even though no upload has been queued yet.
                        if (DeviceState != DeviceStateEnum.UpdatingFirmware)
                        {
                            Step = 30;
                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                            {
                                WriteToLog("<><> " + GetLogInfoStampStr() + " - UploadFirmwareToLogger - StopLogger");
                            }

                            Step = 31;
                            DeviceState = DeviceStateEnum.WaitingForStop;
                            Step = 32;
                        }
                        return (true);
					}
					else
					{
                        Step = 33;
	                    // Data loggers, and receivers or repeaters that are not running, go
	                    // straight to the coordinator.
	                    MyCoordinator.UpdateFirmware(this);
                        Step = 34;
						return (true);
					}
				}
				else
				{
                    // Without a firmware wrapper there is nothing to upload. The user is told
                    // unless in silent mode.
                    Step = 35;
					if (!SilentMode)
					{
						System.Windows.Forms.MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG398"), SettingsFile.BaseSettings.ProductName);
					}

                    Step = 36;
					return (false);
				}
			}
            catch (Exception ex)
            {
                // The message shows the last Step set. For example, 4 means the failure came after
                // reading FirmwareDeviceName, in the firmware list lookup or the comparison.
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR " + Step.ToString() + " in UploadFirmware\n" + ex.Message + "\n");
                }
                return (false);
            }
		}

		/// <summary>
		/// Asks the user first. Only Yes hands the device to the coordinator, so a coordinator must
		/// be attached then.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override APIResult RequestLeave()
		{
			if (MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG594"), SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				return (MyCoordinator.LeaveNetwork(this));
			}
			else
			{
				return (APIResult.NotPossible);
			}
		}

		/// <summary>
		/// After a crash, data loggers are flagged to download all their data when next discovered.
		/// ZigBeeCoordinator, ZigBeeRouter and DNR800 are left alone.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void HandleSoftwareCrash()
		{
			if (DeviceType != DeviceTypeEnum.ZigBeeCoordinator && DeviceType != DeviceTypeEnum.ZigBeeRouter && DeviceType != DeviceTypeEnum.DNR800)
			{
				DownloadAllDataUponDiscovery = true;
			}
		}

		/// <summary>
		/// Double-clicking a logger raises the Download menu event when a handler is attached.
		/// ZigBeeCoordinator, ZigBeeRouter and DNR800 ignore the double click.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void DeviceIconDoubleClick()
		{
            if (DeviceManagerClient.DeviceMenuEvent != null)
            {
                if(DeviceType != DeviceTypeEnum.ZigBeeCoordinator && DeviceType != DeviceTypeEnum.ZigBeeRouter && DeviceType != DeviceTypeEnum.DNR800)
                {
					DeviceManagerClient.DeviceMenuEvent(this, new DeviceMenuEventArgs(this, MenuCommandEnum.Download));
                }
            }
		}

		/// <summary>
		/// Offline always blocks setup, and production mode then allows it. Otherwise a
		/// ZigBeeCoordinator may be set up at once, while other devices need a received status
		/// first.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool IsSetupEnabled()
		{
			if (Offline)
			{
				return (false);
			}
			else if (SettingsFile.BaseSettings.ProductionMode)
			{
				return (true);
			}
			else if (DeviceType != DeviceTypeEnum.ZigBeeCoordinator && !ReceivedStatus)
			{
				return (false);
			}

			return (true);
		}

		/// <summary>
		/// GSM devices, receivers, offline devices and devices that left the network are never
		/// selectable. The rest follow the base rule.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool IsSelectable()
        {
			if (GSMSupported || IsCoordinatorOrSubstituteReceiver() || Offline || LeftNetwork)
			{
				return (false);
			}
			return(base.IsSelectable());
        }

		/// <summary>
		/// ZigBeeCoordinator devices always take part; other devices only when they are known and
		/// still in the network.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool IsAlarmNotificationEnabled()
		{
			return (DeviceType != DeviceTypeEnum.ZigBeeCoordinator && !UnknownDevice && !LeftNetwork) || DeviceType == DeviceTypeEnum.ZigBeeCoordinator;
		}

        /// <summary>
        /// Receivers show a fixed localized name, others their comment, followed by the serial in
        /// parentheses, e.g. "Freezer (1234)".
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override string GetAlarmNotificationTreeNodeName()
        {
            if (DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
            {
                return (SettingsFile.BaseSettings.GetString("MSG935") + " (" + SerialNumber.ToString() + ")");
            }
            else
            {
                return (Comment + " (" + SerialNumber.ToString() + ")");
            }
        }

		/// <summary>
		/// ZigBeeCoordinator, ZigBeeRouter and DNR800 report that they cannot save data. Every
		/// other type, SubstituteReceiver included, reports that it can.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool CanDeviceSaveData()
		{
			return (DeviceType != DeviceTypeEnum.ZigBeeCoordinator && DeviceType != DeviceTypeEnum.ZigBeeRouter && DeviceType != DeviceTypeEnum.DNR800);
		}

		/// <summary>
		/// Enabling sets TargetVersion only when the packaged firmware is newer, and marks the
		/// update as not manual. Disabling withdraws only a pending automatic upgrade, by setting
		/// TargetVersion to 1.0. An update started through AddOrCancelUpdateFirmware has
		/// ManualFirmwareUpdate set and survives. A missing wrapper or firmware name ends in the
		/// catch and is logged.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetFirmwareAutoUpdateMode(bool EnableAutoUpdate)
		{
			try
			{
                if (EnableAutoUpdate)
                {
                    string deviceFirmwareName = FirmwareDeviceName;
					if (SettingsFile.BaseSettings.FirmwareWrapper.DeviceFirmwareList[deviceFirmwareName].FirmwareVersion > FirmwareVersion)
					{
						TargetVersion = SettingsFile.BaseSettings.FirmwareWrapper.DeviceFirmwareList[deviceFirmwareName].FirmwareVersion;
						ManualFirmwareUpdate = false;
					}
				}
				else
				{
					if ((TargetVersion > FirmwareVersion) && (!ManualFirmwareUpdate))
					{
						TargetVersion = 1.0f;
					}
				}
			}
			catch(Exception ex)
			{
               WriteToLog("ERROR DataNetAPI.DataNetDevice NetworkDiscoveryTimerProcess - " + ex.Message);
			}
		}

		/// <summary>
		/// Turns the background, battery and antenna states held by the icon box into images and
		/// hands them to the box in one call.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void UpdateImage()
		{
			// The shared resource lock makes image building run one call at a time. A null
			// DeviceIconBox, or any other error, ends in the empty catch, and UpdateStateImage is
			// not called.
			lock (LoggerStatesResourceLock)
			{
				try
				{
					Image LoggerStateImage = null;
					Image BatteryStateImage = null;
					Image AntennaStateImage = null;
					Image BackgroundStateImage = null;
					bool SkipBatteryAndAntennaState = false;

					// Several states share one image. NoImage and the two battery-related
					// background states leave the background null.
					switch (DeviceIconBox.BackgroundState)
					{
						case DeviceBox.BackgroundStatesEnum.OfflineCoordinator:
							DeviceIconBox.QueueProgress = 0;
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.Datanet_logger_dis;
							break;

						case DeviceBox.BackgroundStatesEnum.OfflineLogger:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.Datanet_logger_dis;
							break;

						case DeviceBox.BackgroundStatesEnum.OfflineRepeater:
							DeviceIconBox.QueueProgress = 0;
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.Datanet_logger_dis;
							break;

						case DeviceBox.BackgroundStatesEnum.UnknownOfflineCoordinator:
							DeviceIconBox.QueueProgress = 0;
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.DataNet_receiver_map_dis;
							break;

						case DeviceBox.BackgroundStatesEnum.UnknownOfflineRepeater:
							DeviceIconBox.QueueProgress = 0;
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.DataNet_receiver_map_dis;
							break;

						// An online, known receiver shows its background alone, with no battery or
						// antenna overlay.
						case DeviceBox.BackgroundStatesEnum.OnlineCoordinator:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.DataNet_receiver_map;
							SkipBatteryAndAntennaState = true;
							break;

						case DeviceBox.BackgroundStatesEnum.UnknownOnlineCoordinator:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.DataNet_receiver_map;
							break;

						case DeviceBox.BackgroundStatesEnum.OnlineNotRunningTethered:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.DataNet_repeater_map_new;
							break;

						case DeviceBox.BackgroundStatesEnum.OnlineNotRunningUnknown:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.Datanet_logger_dis;
							break;

						case DeviceBox.BackgroundStatesEnum.OnlineNotRunning:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.DataNet_repeater_map_new;
							break;

						case DeviceBox.BackgroundStatesEnum.OnlineRunning:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.DataNet_repeater_map_new;
							break;

						case DeviceBox.BackgroundStatesEnum.OnlineRepeater:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.DataNet_repeater_map_new;
							break;

						case DeviceBox.BackgroundStatesEnum.OnlineUndefinedDevice:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.Datanet_logger_dis;
							break;

						case DeviceBox.BackgroundStatesEnum.NoImage:
						case DeviceBox.BackgroundStatesEnum.OnlineNotRunningBatteryEmpty:
						case DeviceBox.BackgroundStatesEnum.OnlineNotRunningBatteryHalfFull:
							break;

						default:
							BackgroundStateImage = LoggerStateResources.LoggerStatesResource.Datanet_logger_dis;
							break;
					}

					// Battery and antenna images are chosen only when the background did not ask
					// to skip them. Charging, Disconnect and SessionNotOpened leave their images
					// null.
					if (!SkipBatteryAndAntennaState)
					{
						switch (DeviceIconBox.BatteryState)
						{
							case DeviceBox.BatteryStatesEnum.BatteryUnknown:
								BatteryStateImage = LoggerStateResources.LoggerStatesResource.status_battery_empty_map;
								break;

							case DeviceBox.BatteryStatesEnum.BatteryEmpty:
								BatteryStateImage = LoggerStateResources.LoggerStatesResource.status_battery_empty_map;
								break;

							case DeviceBox.BatteryStatesEnum.BatteryHalfFull:
							case DeviceBox.BatteryStatesEnum.BatteryFull:
								BatteryStateImage = LoggerStateResources.LoggerStatesResource.status_battry_1_map;
								break;

							case DeviceBox.BatteryStatesEnum.Connected_To_Chamber:
								BatteryStateImage = LoggerStateResources.LoggerStatesResource.status_map_AC;
								break;

							case DeviceBox.BatteryStatesEnum.NoImage:
								BatteryStateImage = LoggerStateResources.LoggerStatesResource.status_map_Setup;
								break;

							case DeviceBox.BatteryStatesEnum.Charging:

								break;
						}

						switch (DeviceIconBox.AntennaState)
						{
							case DeviceBox.AntennaStatesEnum.L0:
								AntennaStateImage = LoggerStateResources.LoggerStatesResource.DataNet___Disconnect;
								break;

							case DeviceBox.AntennaStatesEnum.L1:
								AntennaStateImage = LoggerStateResources.LoggerStatesResource.DataNet___Antenna1;
								break;

							case DeviceBox.AntennaStatesEnum.L2:
								AntennaStateImage = LoggerStateResources.LoggerStatesResource.DataNet___Antena_2;
								break;

							case DeviceBox.AntennaStatesEnum.L3:
								AntennaStateImage = LoggerStateResources.LoggerStatesResource.DataNet___Antena_3;
								break;

							case DeviceBox.AntennaStatesEnum.L4:
								AntennaStateImage = LoggerStateResources.LoggerStatesResource.Datanet___Antena_4;
								break;

							case DeviceBox.AntennaStatesEnum.L5:
								AntennaStateImage = LoggerStateResources.LoggerStatesResource.DataNEt___Antena_5;
								break;

							case DeviceBox.AntennaStatesEnum.Usb:
								AntennaStateImage = LoggerStateResources.LoggerStatesResource.USB__DataNet;
								break;

							case DeviceBox.AntennaStatesEnum.GSMUSBConnected:
								AntennaStateImage = LoggerStateResources.LoggerStatesResource.CoolTrack_Antenna;
								break;

							case DeviceBox.AntennaStatesEnum.GSMUSBDiconnected:
								AntennaStateImage = LoggerStateResources.LoggerStatesResource.CoolTrack_Antenna_dis;
								break;

							case DeviceBox.AntennaStatesEnum.NoImage:
								AntennaStateImage = null;
								break;

							case DeviceBox.AntennaStatesEnum.Disconnect:
							case DeviceBox.AntennaStatesEnum.SessionNotOpened:
								break;
						}
					}

					// LoggerStateImage is always passed as null. Images left unset above are
					// passed as null too.
					DeviceIconBox.UpdateStateImage(this, LoggerStateImage, BatteryStateImage, AntennaStateImage, BackgroundStateImage);

				}
				catch (Exception)
				{
					
				}
			}
		}

		/// <summary>
		/// Picks the icon background from the kind of device and its state, shows the antenna
		/// from the last reception level and redraws the icon. The battery overlay is kept by the
		/// icon box from the battery messages.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void UpdateIconState()
		{
			// Nothing to update without an icon box.
			if (DeviceIconBox == null)
			{
				return;
			}
			// Receivers are checked first, so an offline receiver gets a receiver background
			// rather than OfflineLogger. UnknownDevice picks the "Unknown" variant.
			if (IsCoordinatorOrSubstituteReceiver())
			{
				if (Offline)
					DeviceIconBox.BackgroundState = UnknownDevice ? DeviceBox.BackgroundStatesEnum.UnknownOfflineCoordinator : DeviceBox.BackgroundStatesEnum.OfflineCoordinator;
				else
					DeviceIconBox.BackgroundState = UnknownDevice ? DeviceBox.BackgroundStatesEnum.UnknownOnlineCoordinator : DeviceBox.BackgroundStatesEnum.OnlineCoordinator;
			}
			else if (IsRepeater)
			{
				// An online repeater shows OnlineRepeater whether it is known or not. For loggers,
				// leaving the network counts as offline.
				if (Offline)
					DeviceIconBox.BackgroundState = UnknownDevice ? DeviceBox.BackgroundStatesEnum.UnknownOfflineRepeater : DeviceBox.BackgroundStatesEnum.OfflineRepeater;
				else
					DeviceIconBox.BackgroundState = DeviceBox.BackgroundStatesEnum.OnlineRepeater;
			}
			else if (Offline || LeftNetwork)
				DeviceIconBox.BackgroundState = DeviceBox.BackgroundStatesEnum.OfflineLogger;
			else if (UnknownDevice)
				DeviceIconBox.BackgroundState = DeviceBox.BackgroundStatesEnum.OnlineNotRunningUnknown;
			else if (StatusRun)
				DeviceIconBox.BackgroundState = DeviceBox.BackgroundStatesEnum.OnlineRunning;
			else if (ConnectedThroughUSB)
				DeviceIconBox.BackgroundState = DeviceBox.BackgroundStatesEnum.OnlineNotRunningTethered;
			else
				DeviceIconBox.BackgroundState = DeviceBox.BackgroundStatesEnum.OnlineNotRunning;
			// 250/251 are the USB connected/disconnected levels of GetAntennaState.
			byte AntennaLevel = ConnectedThroughUSB ? (byte)(Offline ? 251 : 250) : (Offline ? (byte)0 : Reception);
			DeviceIconBox.UpdateAntennaState(GetAntennaState(AntennaLevel), false);
			// UpdateImage reads the background and antenna states set just above, so it must run
			// last.
			UpdateImage();
		}

		/// <summary>
		/// The firmware version as major.minor with three decimals, e.g. 2.369 gives 2.369.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override Version FullFirmwareVersion
		{
			get
			{
				// Invariant culture keeps the dot as separator, so Version can parse the text even
				// where the current culture uses a comma.
				return new Version(FirmwareVersion.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// True while the logger has no serial number yet (0) or still carries an erased, non BCD
		/// value above 99999999.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsMissingOrDefaultSerialNumber
		{
			get
			{
				return (SerialNumber == 0 || SerialNumber > 99999999);
			}
		}

		/// <summary>
		/// A download from the logger goes to the coordinator as a full download.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override APIResult Download()
		{
			return (DownloadAll());
		}

		/// <summary>
		/// DataNet loggers get their sensor information from the status messages, so there is
		/// nothing to fill in here; they have no setup wizard and no configuration file either.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void PopulateSensorInfo()
		{
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void StartInitialSetupWizard()
		{
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void SaveDeviceConfiguration()
		{
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void LoadDeviceConfiguration()
		{
		}

		/// <summary>
		/// Devices that left the network have no loadable icon box. The setter ignores its value.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool IsDeviceIconBoxLoadable
		{
			get
			{
				return (!LeftNetwork);
			}

			set
			{
			}
		}

		/// <summary>
		/// Removing only marks the device as having left the network, which hides its icon through
		/// the LeftNetwork setter. Nothing is sent to the device.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override APIResult Remove()
		{
            LeftNetwork = true;
			return (APIResult.Success);
		}

		/// <summary>
		/// Shows the setup form and, after OK, applies its first command. A receiver gets a new
		/// network name, and a serial too in production mode. Any other device may be stopped, may
		/// get a serial and GSM contacts, and is then set up through Setup. Exceptions are logged
		/// through the coordinator and shown only when debug messages are on.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void OpenSetupDialog()
		{
			try
			{
                var setupForm = new SetupForm(this, null);
                setupForm.ShowDialog();

                if (setupForm.DialogResult == DialogResult.OK)
                {
                    // In CFR mode a reason must be given. Cancelling the reason form drops all
                    // changes from the dialog, and a given reason is stored with the device name
                    // string.
                    if (SettingsFile.BaseSettings.CFRMode)
                    {
                        var rf = new ReasonForm();
                        if (rf.ShowDialog() == DialogResult.Cancel)
                        {
                            return;
                        }
                        else
                        {
                            SettingsFile.CFRDB.AddActionToDataBase(DataBaseActions.ActionLoggerSetup, rf.GetReason(),
                                SerialNumber, "", DeviceNameInformationStringForDB);
                        }
                    }

                    // Only the receiver class itself in ZigBeeCoordinator mode takes this path.
                    // Everything else, including SubstituteReceiver types, goes through Setup
                    // below.
                    if ((this is DataNetReceiverDevice) && (DeviceType == DeviceTypeEnum.ZigBeeCoordinator))
                    {
                        if (SettingsFile.BaseSettings.ProductionMode)
                        {
                            ((DataNetReceiverDevice)this).SetReceiverNetworkNameSerialNumber(setupForm.CommandList[0].Comment,
                                setupForm.CommandList[0].SerialNumber);
                        }
                        else
                        {
                            ((DataNetReceiverDevice)this).SetReceiverNetworkName(setupForm.CommandList[0].Comment);
                        }
                    }
                    else
                    {
                        // Captured before anything is sent, so it reflects the device as it was
                        // when the dialog closed. It is true for a production-mode data logger
                        // whose serial is 0 or above 99999999.
                        var productionChange = SettingsFile.BaseSettings.ProductionMode && !IsRepeaterOrCoordinator() && IsMissingOrDefaultSerialNumber;
                        var newSerial = setupForm.CommandList[0].SerialNumber;
                        var newCommand = setupForm.GetSetupCommandParameters(this);

                        // A running logger is stopped first, with unsent data downloaded, when bit
                        // 0 of the chosen DataLoggerMode is set.
                        if (StatusRun)
                        {
                            if ((setupForm.CommandList[0].DataLoggerMode & 0x01) == 0x01)
                            {
                                Stop(true);
                            }
                        }

                        if (productionChange)
                        {
                            if (MyCoordinator != null)
                            {
                                // The coordinator prepares its queue before the serial is
                                // assigned. The coordinator's SetSerialNumber gets true as a third
                                // argument.
                                MyCoordinator.PrepareQueueForProductionSerialAssignment(this);
                            }

                            // A serial of 0 from the dialog is not written on this path.
                            if (newSerial != 0)
                            {
                                if (MyCoordinator != null)
                                {
                                    MyCoordinator.SetSerialNumber(this, newSerial, true);
                                }
                                else
                                {
                                    SetSerialNumber(newSerial);
                                }
                            }

                            if (GSMSupported)
                            {
                                SetGSMContactInformation(setupForm.GSMContactInfoList);
                            }

                            // Setup returns Failure without a coordinator. Any result other than
                            // Success runs the validator only to get its message text for the log,
                            // and for a message box in production mode.
                            var reason = Setup(newCommand);

                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                            {
                                WriteToLog("<><> " + GetLogInfoStampStr() + " - OpenSetupDialog - Setup(ProductionMode) returned " + reason + "\n");
                            }

                            if (reason != APIResult.Success)
                            {
                                string msg = "";
                                newCommand.IsSetupCommandParametersValid(ref msg);
                                WriteToLog("<><> " + GetLogInfoStampStr() + " - OpenSetupDialog - Setup failed in ProductionMode. " + msg + "\n");

                                if (SettingsFile.BaseSettings.ProductionMode)
                                {
                                    MessageBox.Show("Setup could not be sent: " + msg, SettingsFile.BaseSettings.ProductName);
                                }
                            }
                        }
                        else
                        {
                            //the logger does not know this serial number, we need to write it here.
                            if (SettingsFile.BaseSettings.ProductionMode)
                            {
                                // Outside the production-change path, production mode still writes
                                // the dialog's serial, whatever its value, including 0.
                                SetSerialNumber(setupForm.CommandList[0].SerialNumber);
                            }

                            if (GSMSupported)
                            {
                                SetGSMContactInformation(setupForm.GSMContactInfoList);
                            }

                            var reason = Setup(newCommand);

                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                            {
                                WriteToLog("<><> " + GetLogInfoStampStr() + " - OpenSetupDialog - Setup returned " + reason + "\n");
                            }

                            if (reason != APIResult.Success)
                            {
                                string msg = "";
                                newCommand.IsSetupCommandParametersValid(ref msg);
                                WriteToLog("<><> " + GetLogInfoStampStr() + " - OpenSetupDialog - Setup failed. " + msg + "\n");

                                if (SettingsFile.BaseSettings.ProductionMode)
                                {
                                    MessageBox.Show("Setup could not be sent: " + msg, SettingsFile.BaseSettings.ProductName);
                                }
                            }
                        }
                    }
                }

                setupForm = null;
			}
			catch(Exception ex)
			{
                if (MyCoordinator != null)
                {
                    MyCoordinator.WriteToLog("ERROR OpenDataNetSetupDialog - " + ex.Message + "\n");
                }
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR OpenDataNetSetupDialog - " + ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override GenericDeviceSetupInformation CreateSetupInformationInstance()
		{
			return(new DataNetDeviceSetupInformation(this));
		}

		/// <summary>
		/// A null or empty list counts as one network, and any USB910/920 device makes the answer
		/// false. The rest compare their receiver with the first entry's through !=, so devices
		/// that have no current receiver all match each other.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public static bool AllLoggersAreFromTheSameNetwork(DeviceList<DataNetDevice> DataNetDeviceInfoList)
		{
			if (DataNetDeviceInfoList == null)
			{
				return (true);
			}

			for (int i = 0; i < DataNetDeviceInfoList.Count; i++)
			{
                if (DataNetDeviceInfoList[i].IsDaqLink)
				{
					return (false);
				}

				if (DataNetDeviceInfoList[i].CurrentDataNetReceiverDevice != DataNetDeviceInfoList[0].CurrentDataNetReceiverDevice)
				{
					return (false);		//the devices are connected to different receivers
				}
			}

			return (true);
		}

		/// <summary>
		/// Two DataNet devices are the same kind when they agree on both the USB910/920 test and
		/// GSM support, whatever their exact DeviceType.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool IsSameType(GenericDevice other)
		{
            if (!(other is DataNetDevice))
			{
				return (false);
			}

            return ((IsDaqLink == ((DataNetDevice)other).IsDaqLink) && (GSMSupported == ((DataNetDevice)other).GSMSupported));
		}

		#region ISerializable Members

		#region Constructor

		/// <summary>
		/// Reads the entries in the same order, under the same keys, as GetObjectData writes them.
		/// Field initializers have already run, so anything not read keeps its initial value.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public DataNetDevice(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
		{
			try
			{
				Address = (ulong)info.GetValue("Address", (typeof(UInt64)));
				NetworkID = (UInt16)info.GetValue("NetworkID", (typeof(UInt16)));
				// This goes through the Reception setter, so ReceptionLevel briefly follows the
				// level logic until the stored level is read below. OnDeserialization then
				// overrides it.
				Reception = (byte)info.GetValue("Reception", (typeof(byte)));
				// The DeviceType setter recomputes DigitalInternalTemperatureExists. The stored
				// flag read further down replaces that value.
				DeviceType = ((DeviceTypeEnum)info.GetValue("DeviceType", (typeof(DeviceTypeEnum))));
				SetupSignature = ((byte)info.GetValue("SetupSignature", (typeof(byte))));
				StackVersionBuild = (byte)info.GetValue("StackVersionBuild", (typeof(byte)));
				// Reception and ReceptionQuality share one field, so this stored value is the one
				// that remains.
				ReceptionQuality = (byte)info.GetValue("ReceptionQuality", (typeof(byte)));
				NumberOfSamplesToAverage = (byte)info.GetValue("NumberOfSamplesToAverage", (typeof(byte)));
				NumberOfSamplesBetweenTransmissions = (byte)info.GetValue("NumberOfSamplesBetweenTransmissions", (typeof(byte)));
				InternalSensorsStatus = (byte)info.GetValue("InternalSensorsStatus", (typeof(byte)));
				LoggerMode = (byte)info.GetValue("LoggerMode", (typeof(byte)));
				LoggerMode2 = (byte)info.GetValue("LoggerMode2", (typeof(byte)));
				LoggerRouterMode = (bool)info.GetValue("LoggerRouterMode", (typeof(bool)));
				IsSubstituteReceiver = (bool)info.GetValue("IsSubstituteReceiver", (typeof(bool)));
				RunDeviceAfterDeviceIsFound = (bool)info.GetValue("RunDeviceAfterDeviceIsFound", (typeof(bool)));
				DigitalInternalTemperatureExists = (bool)info.GetValue("DigitalInternalTemperatureExists", (typeof(bool)));
				CalibrationRunMode = (bool)info.GetValue("CalibrationRunMode", (typeof(bool)));
				InternalTemperatureNTCTypeOnCalibrationRunMode = (bool)info.GetValue("InternalTemperatureNTCTypeOnCalibrationRunMode", (typeof(bool)));
				OutputStatusClosed = (bool)info.GetValue("OutputStatusClosed", (typeof(bool)));
				DownloadAllDataUponDiscovery = (bool)info.GetValue("DownloadAllDataUponDiscovery", (typeof(bool)));
				ReceptionLevel = ((ReceptionLevels)info.GetValue("ReceptionLevel", (typeof(ReceptionLevels))));
				RunTime = (DateTime)info.GetValue("RunTime", (typeof(DateTime)));

                // These two entries are read in their own try, so streams without them still load
                // and the fields keep their defaults.
                try
                {
				    LastKnownReceiversSerialNumber = (UInt32)info.GetValue("LastKnownReceiversSerialNumber", (typeof(UInt32)));
                    LastSetupTime = ((DateTime)info.GetValue("LastSetupTime", (typeof(DateTime))));
				}
				catch (Exception)
				{
				}
			}
			catch(Exception ex)
			{
                // A missing key or a wrong type stops the remaining reads and leaves those members
                // at their initial values.
                WriteToLog("ERROR DataNetAPI.DataNetDevice Deserialization constructor DataNetDevice - " + ex.Message);
			}
		}

		/// <summary>
		/// This function must have the [OnDeserialized] attribute.
		/// </summary>
		/// <param name="ctxt"></param>

		[OnDeserialized]
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserialization(StreamingContext ctxt)
		{
			// Runs after the serialization constructor and resets values that are not stored: the
			// child list, the time children were last asked, the move flag, the last communication
			// time and the reception level. Any exception is swallowed, and the steps after it are
			// skipped.
			try
			{
				if (ChildrenNetworkIDList == null)
				{
					ChildrenNetworkIDList = new List<UInt16>();
				}

				LastTimeAskedChildrenForDeviceFound = DateTime.MinValue;
				MoveDataBeforeDownload = false;
                // MinValue means "never heard from", so the first Offline change after loading
                // adds no event unless the last stored event was Offline.
                LastCommunicationTime = DateTime.MinValue;
                // The level read by the constructor is replaced by High, so the next Reception
                // write applies the thresholds for a High level.
                ReceptionLevel = ReceptionLevels.High;
				// Relinks the receiver by the stored serial. If FindDevice returns null, the
				// setter keeps LastKnownReceiversSerialNumber.
				CurrentDataNetReceiverDevice = (DataNetReceiverDevice)SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(LastKnownReceiversSerialNumber);
			}
			catch (Exception)
			{
				
			}
		}

		/// <summary>
		/// Keys and types here must match the serialization constructor.
		/// LastKnownReceiversSerialNumber and LastSetupTime are read there in their own try, so
		/// streams without them still load. Errors are logged, and the entries added before the
		/// error stay in info.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			// The lock stops two serializations of this device from running at once. Other members
			// do not take it.
			lock (DataNetDeviceLock)
			{
				try
				{
					base.GetObjectData(info, ctxt);

					info.AddValue("Address", Address, typeof(UInt64));
					info.AddValue("NetworkID", NetworkID, typeof(UInt16));
					info.AddValue("Reception", Reception, typeof(byte));
					info.AddValue("DeviceType", DeviceType, typeof(DeviceTypeEnum));
					info.AddValue("SetupSignature", SetupSignature, typeof(byte));
					info.AddValue("StackVersionBuild", StackVersionBuild, typeof(byte));
					info.AddValue("ReceptionQuality", ReceptionQuality, typeof(byte));
					info.AddValue("NumberOfSamplesToAverage", NumberOfSamplesToAverage, typeof(byte));
					info.AddValue("NumberOfSamplesBetweenTransmissions", NumberOfSamplesBetweenTransmissions, typeof(byte));
					info.AddValue("InternalSensorsStatus", InternalSensorsStatus, typeof(byte));
					info.AddValue("LoggerMode", LoggerMode, typeof(byte));
					info.AddValue("LoggerMode2", LoggerMode2, typeof(byte));
					info.AddValue("LoggerRouterMode", LoggerRouterMode, typeof(bool));
					info.AddValue("IsSubstituteReceiver", IsSubstituteReceiver, typeof(bool));
					info.AddValue("RunDeviceAfterDeviceIsFound", RunDeviceAfterDeviceIsFound, typeof(bool));
					info.AddValue("DigitalInternalTemperatureExists", DigitalInternalTemperatureExists, typeof(bool));
					info.AddValue("CalibrationRunMode", CalibrationRunMode, typeof(bool));
					info.AddValue("InternalTemperatureNTCTypeOnCalibrationRunMode", InternalTemperatureNTCTypeOnCalibrationRunMode, typeof(bool));
					info.AddValue("OutputStatusClosed", OutputStatusClosed, typeof(bool));
					info.AddValue("DownloadAllDataUponDiscovery", DownloadAllDataUponDiscovery, typeof(bool));
					info.AddValue("ReceptionLevel", ReceptionLevel, typeof(ReceptionLevels));
					info.AddValue("RunTime", RunTime, typeof(DateTime));

				    info.AddValue("LastKnownReceiversSerialNumber", LastKnownReceiversSerialNumber, typeof(UInt32));
                    info.AddValue("LastSetupTime", LastSetupTime, typeof(DateTime));
				}
				catch(Exception ex)
				{
					WriteToLog("ERROR DataNetAPI.DataNetDevice GetObjectData - " + ex.Message);
				}
			}
		}
		#endregion
		#endregion

		#region API Functions

        /// <summary>
		/// This function starts the operation of the logger.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>
        
		public override APIResult Run() //start logger
		{
			// Like the other API functions below, this returns APIResult.Failure when no
			// coordinator is attached and otherwise returns whatever the coordinator reports.
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.RunLogger(this));
		}

        /// <summary>
		/// This function stops the logger.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>
        
		public override APIResult Stop(bool DownloadUnsentData)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.StopLogger(this, DownloadUnsentData));
		}

		/// <summary>
		/// This function sets the logger to DFU.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult SetDFU()
		{
            // Not supported by this class. NotImplemented is returned without contacting the
            // coordinator.
            return (APIResult.NotImplemented);
        }

        /// <summary>
		/// This function erases the flash memory of the logger.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult EraseEprom() //erase flash
		{
            // Not supported by this class. NotImplemented is returned without contacting the
            // coordinator.
            return (APIResult.NotImplemented);
        }

		/// <summary>
		/// This function downloads the data from the external flash to the computer.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult DownloadAll()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			// Download() also ends up here, so both requests reach the coordinator as a full
			// download.
			return (MyCoordinator.DownloadAll(this));
		}

	    /// <summary>
		/// This function downloads unsent data from the logger's external flash to the computer.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>
		public APIResult DownloadUnsentData()
		{
            if (MyCoordinator == null)
            {
				return (APIResult.Failure);
			}

            return (MyCoordinator.DownloadUnsentData(this));
		}

		/// <summary>
		/// This function cancels the already downloaded data.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult CancelDownload()
		{
			if (MyCoordinator == null)
			{
    			return (APIResult.Failure);
			}

			// This form never asks the user and skips the firmware version check that
			// CancelDownload(true) applies.
			return (CancelDownload(false));
		}

		/// <summary>
		/// This function resets the logger.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult Reset()
		{
			// Resets any device type, receivers and repeaters included, because DoOnlyIfLogger is
			// false.
			return (Reset(false));

        }
        /// <summary>
		/// This function resets the logger alarm.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult ResetAlarm()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.ResetAlarm(this));
		}

		/// <summary>
		/// This function calibrates the sensor's offset.
		/// </summary>
		/// <param name="SensorType"></param>
		/// <param name="AllInputs"></param>
		/// <param name="InputNumber"></param>
		/// <param name="NewOffset"></param>
		/// <param name="ApplyToAllTC"></param>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public APIResult CalibrateSensorOffset(SensorTypeEnum SensorType, bool AllInputs, byte InputNumber, float NewOffset, bool ApplyToAllTC)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			// NewOffset is in sensor units. The coordinator is what applies it.
			return (MyCoordinator.CalibrateSensorOffset(this, SensorType, AllInputs, InputNumber, NewOffset, ApplyToAllTC));
		}

		/// <summary>
		/// This function calibrates the sensor at two points.
		/// </summary>
		/// <param name="SensorType"></param>
		/// <param name="AllInputs"></param>
		/// <param name="SensorIndex"></param>
		/// <param name="Ref1"></param>
		/// <param name="Ref2"></param>
		/// <param name="Measured1"></param>
		/// <param name="Measured2"></param>
		/// <param name="ApplyToAllTC"></param>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public APIResult CalibrateSensor2Points(SensorTypeEnum SensorType, bool AllInputs, SensorIndexEnum SensorIndex, double Ref1, double Ref2, double Measured1, double Measured2, bool ApplyToAllTC)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			// SensorIndex is passed as a byte input number.
			return (MyCoordinator.CalibrateSensor2Points(this, SensorType, AllInputs, (byte)SensorIndex, Ref1, Ref2, Measured1, Measured2, ApplyToAllTC));
		}

		/// <summary>
		/// This function resets the logger's calibration.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult ResetCalibration()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.ResetCalibration(this));
		}

		/// <summary>
		/// This function resets the logger's calibration.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public APIResult ResetCalibration(SensorTypeEnum SensorType, SensorIndexEnum SensorIndex, bool AllInputs)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			// SensorIndex is passed as a byte input number, as in CalibrateSensor2Points.
			return(MyCoordinator.ResetCalibration(this, SensorType, (byte)SensorIndex, AllInputs));
		}

		/// <summary>
		/// This function turns off the logger.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult TurnOff()
		{
			// Turns off any device type, because DoOnlyIfLogger is false.
			return (TurnOff(false));
		}

		/// <summary>
		/// This function enables or disables the repeater option on the logger
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public APIResult ToggleLoggerRepeaterMode()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.ToggleLoggerRepeaterMode(this));
		}

		/// <summary>
		/// This function changes the device to a repeater or a logger.
		/// </summary>
		/// <param name="NewDeviceType"></param>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public APIResult ChangeDNR900Mode(DeviceTypeEnum NewDeviceType)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}
			
			// The coordinator receives the wanted DeviceType and handles the change.
			return (MyCoordinator.ChangeDNR900Mode(this, NewDeviceType));
		}

		/// <summary>
		/// Signal Test for this logger and all repeaters along the route to collector.
		/// </summary>
		/// <returns></returns>

		public APIResult SignalTest()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}
			
			// Starts a signal test through the coordinator.
			return (MyCoordinator.SignalTest(this));
		}

	    /// <summary>
		/// This function resets the factory default calibration data.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult RestoreFactoryDefaultCalibrationData()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.RestoreFactoryDefaultCalibrationInformation(this));
		}

		/// <summary>
		/// This function tells the device to leave the network, and starts the leaving process if the acknowledgement is received.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public APIResult LeaveNetwork()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.LeaveNetwork(this));
		}

		/// <summary>
		/// This function tells the device to leave the network and turn off, and starts the leaving process if the acknowledgement is received.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>
		public APIResult LeaveNetworkAndTurnOff()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.LeaveNetworkAndTurnOff(this));
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public APIResult SetSerialNumber(uint NewSerialNumber)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.SetSerialNumber(this, NewSerialNumber));
		}

		/// <summary>
		/// The current setup entry point. SetupLogger and SetupSensor below are kept only as
		/// compile-time errors.
		/// </summary>
		public APIResult Setup(SetupCommandParameters SetupCommand)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.SetupLoggerAndSensors(this, SetupCommand));
		}

		/// <summary>
		/// Marked obsolete with error set to true, so any call site fails to compile.
		/// </summary>
		[Obsolete("use Setup", true)]
		public APIResult SetupLogger(CommandParameters SetupCommand)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.SetupLogger(this, SetupCommand));
		}

		/// <summary>
		/// Marked obsolete with error set to true, so any call site fails to compile.
		/// </summary>
		[Obsolete("use Setup", true)]
		public APIResult SetupSensor(CommandParameters SensorSetupCommand)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.SetupSensor(this, SensorSetupCommand));
		}

        /// <summary>
		/// This function cancels the firmware update on the logger.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult CancelFirmwareUpdate()
		{
			// Without a queue there is nothing to cancel. Otherwise scheduled firmware commands
			// are dropped and the update flags and target cleared, as the cancel path of
			// AddOrCancelUpdateFirmware does.
			if (CommandQueue == null)
			{
    			return (APIResult.NotPossible);
			}

			CommandQueue.RemoveScheduledFirmwareUpdateCommands();
			UpdateDevice = DeviceUpdateEnum.NONE;
			TargetVersion = 0;

			return (APIResult.Success);
		}

		/// <summary>
		/// This function Updates the firmware on the logger.
		/// </summary>
		/// <returns>The function returns true if the operation was successful, false otherwise.</returns>

		public override APIResult UpdateFirmware()
		{
			if (MyCoordinator == null)
			{
    			return (APIResult.Failure);
			}

			// Runs UploadFirmware in silent mode, so the user is asked only about a downgrade.
			// true becomes Success and false NotPossible.
			if (UploadFirmware(true))
			{
				return (APIResult.Success);
			}
			else
			{
    			return (APIResult.NotPossible);
			}
		}

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public APIResult RequestStatus()
        {
            if (MyCoordinator == null)
            {
                return (APIResult.Failure);
            }

            return (MyCoordinator.RequestStatus(this));
        }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public APIResult RequestDNSAddressPort()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.RequestDNSAddressPort(this));
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public APIResult SetDNSAddressPort(uint PortNumber, string DNSString, string APNString)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.SetDNSAddressPort(this, PortNumber, DNSString, APNString));
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public APIResult SetGSMContactInformation(List<ContactInformation> ContactInfoList)
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.SetGSMContactInformation(this, ContactInfoList));
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public APIResult UpdateReceiversClock()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.UpdateReceiversClock(this));
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public APIResult DownloadMaintenanceLog()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.DownloadMaintenanceLog(this));
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public APIResult RepeaterTransmissionLevelTest()
		{
			if (MyCoordinator == null)
			{
				return (APIResult.Failure);
			}

			return (MyCoordinator.RepeaterTransmissionLevelTest(this));
		}

		/// <summary>
		/// Adding runs UploadFirmware in silent mode and then marks the update manual, so
		/// SetFirmwareAutoUpdateMode(false) leaves it alone. Cancelling needs a queue; without one
		/// the call always adds. Always returns true, whatever UploadFirmware returned.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool AddOrCancelUpdateFirmware(bool AddUpdate)
		{
			if (CommandQueue != null)
			{
				if (AddUpdate)
				{
					UploadFirmware(true);  // Upload Firmware the flags are set to indicate a firmware update
					ManualFirmwareUpdate = true;
				}
				else
				{
					CommandQueue.RemoveScheduledFirmwareUpdateCommands();
					UpdateDevice = DeviceUpdateEnum.NONE;
					TargetVersion = 0.0f;
				}
			}
			else
			{
				UploadFirmware(true);  // Update Firmware the flags are set to indicate a firmware update
				ManualFirmwareUpdate = true;
			}

			return (true);
		}

		#endregion

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override int TreeViewImageIndex
        {
			get
			{
				// GSM devices use the key of a newly built CoolTrakTreeViewImageKey; all others
				// use index 1.
				if (GSMSupported)
				{
					return (CoolTrakTreeViewImageKey.Key);
                }
                return (1); 
			}
		}

		/// <summary>
		/// Expression-bodied, so every read builds a new ImageKey and a new bitmap from the icon
		/// resource.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public static ImageKey CoolTrakTreeViewImageKey => new ImageKey(16, (Image)Resources.CoolTrakIcon16px.ToBitmap());

		/// <summary>
		/// Both Log overloads discard their input. This class writes its own messages through
		/// WriteToLog.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override void Log(string str)
        {
        }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override void Log(Exception e)
        {
        }

		private delegate void UpdateIconCallback();
    }
}
