using System;

namespace DataNetAPI
{
	#region CoordinatorExtraInformation
	/// <summary>
	/// Class holding coordinator information
	/// </summary>
	[Serializable()]
	[System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public class CoordinatorExtraInformation : System.Runtime.Serialization.ISerializable
	{
		#region public fields

		#region Browsable Fields
		/// <summary>
		/// Holds _NetworkChannel Information.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public byte _NetworkChannel = 0;

		/// <summary>
		/// Holds _NetworkID Information.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public byte[] _NetworkID = new byte[2];

		/// <summary>
		/// Network Locked.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public bool _NetworkLockStatus = false;
		#endregion

		/// <summary>
		/// Network Channel
		/// </summary>
		public Byte NetworkChannel
		{
			get
			{
				return this._NetworkChannel;
			}
			set
			{
				this._NetworkChannel = value;
			}
		}

		/// <summary>
		/// Returns one string Info.
		/// </summary>
		public string NetworkString
		{
			get
			{
				// Format is channel.ID0.ID1 in decimal, e.g. channel 11 with ID bytes 1 and 200
				// gives "11.1.200"; unlike the receiver's network info there is no production-mode
				// hex suffix.
				return this.NetworkChannel.ToString() + "." + this._NetworkID[0].ToString() + "." + this._NetworkID[1].ToString();
			}
		}

		/// <summary>
		/// Network lock status.
		/// </summary>
		public bool NetworkLockStatus
		{
			get
			{
				return this._NetworkLockStatus;
			}
			set
			{
				// The timestamp moves only on a real lock or unlock transition.
				if (this._NetworkLockStatus != value)
				{
					this._NetworkLockStatus = value;
					this._TimeOfLockUnlockChange = DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Time of last lock/unlock change.
		/// </summary>
		public DateTime TimeOfLockUnlockChange
		{
			get
			{
				return this._TimeOfLockUnlockChange;
			}
		}

		/// <summary>
		/// Holds _TimeOfLockUnlockChange Information.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public DateTime _TimeOfLockUnlockChange = DateTime.MinValue;

		#endregion

		#region non-public fields

		#endregion

		#region construction
		/// <summary>
		/// Plain constructor (parameterless)
		/// </summary>
        public CoordinatorExtraInformation()
		{
			this._NetworkID[0] = 0;
            this._NetworkID[1] = 0;
		}

        #endregion

		#region non-public member functions
		/// <summary>
        /// Setting network parameters.
		/// </summary>
		/// <param name="NetworkChannel"></param>
		/// <param name="NetworkIDByte1"></param>
		/// <param name="NetworkIDByte2"></param>
		public bool SetNetworkParameters(Byte NetworkChannel, Byte NetworkIDByte1, Byte NetworkIDByte2, bool NetworkIsLocked)
		{
			// True only when channel or either ID byte differs; the lock status does not affect
			// the result.
			bool RetValue = (this.NetworkChannel != NetworkChannel) || (this._NetworkID[0] != NetworkIDByte1) || (this._NetworkID[1] != NetworkIDByte2);

			this.NetworkChannel = NetworkChannel;
			this._NetworkID[0] = NetworkIDByte1;
			this._NetworkID[1] = NetworkIDByte2;
			// Assigned through the property so a lock change records its time.
			this.NetworkLockStatus = NetworkIsLocked;

			return RetValue;
		}


		#endregion

		#region Serialization
		/// <summary>
		/// constructor for deserialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="ctxt"></param>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public CoordinatorExtraInformation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
		{
			try
			{
				this._NetworkChannel = (byte)info.GetValue("_NetworkChannel", typeof(byte));

				// The deserialized array replaces the default; NetworkString and
				// SetNetworkParameters index bytes 0 and 1 of it.
				this._NetworkID = (byte[])info.GetValue("_NetworkID", typeof(byte[]));

				this._NetworkLockStatus = (bool)info.GetValue("_NetworkLockStatus", typeof(bool));

				this._TimeOfLockUnlockChange = (DateTime)info.GetValue("_TimeOfLockUnlockChange", typeof(DateTime));
			}
			catch(Exception ex) 
			{
				DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.CoordinatorExtraInformation CoordinatorExtraInformation - " + ex.Message);
			}
		}

		/// <summary>
		/// Implements OnDeserialization for ISerializable to allow proper checking and updating of data.
		/// </summary>
		/// <param name="ctxt"></param>
		[System.Runtime.Serialization.OnDeserializedAttribute()]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public void OnDeserialization(System.Runtime.Serialization.StreamingContext ctxt)
		{		
		}

		/// <summary>
		/// Populates a System.Runtime.Serialization.SerializationInfo with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
		/// <param name="ctxt">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
		{
			// Key names must match the deserialization constructor; failures are only logged,
			// leaving a partial record.
			try
			{
				info.AddValue("_NetworkChannel", this._NetworkChannel, typeof(byte));

				info.AddValue("_NetworkID", this._NetworkID, typeof(byte[]));

				info.AddValue("_NetworkLockStatus", this._NetworkLockStatus, typeof(bool));

				info.AddValue("_TimeOfLockUnlockChange", this._TimeOfLockUnlockChange, typeof(DateTime));
			}
			catch(Exception ex) 
			{
				DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.CoordinatorExtraInformation GetObjectData - " + ex.Message);
			}
		}
		#endregion
	}
	#endregion
}
