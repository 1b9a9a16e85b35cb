/*
 * Identifies device models by a one-byte type code, and several alias names share one value.
 */
namespace DataNetAPI
{
	/// <summary>
	/// Summary description for DeviceTypeEnum.
	/// </summary>
	
	public enum DeviceTypeEnum : byte
	{	
		ZigBeeRouter	= 0,
		DNL910	= 1,
		DNL920 = 2,
		DNL910PA = 3,
		DNL920PA = 4,
		USB910 = 11,
		USB920 = 12,
		DNR800						= 100,
		DNL801	= 101,
		DNL802						= 102,
		DNL803	= 103,
		DNL804	= 104,
		DNL805	= 105,
		DNL806						= 106,
		DNL807	= 107,
		DNL808	= 108,
		DNL809	= 109,
		DNL810	= 110,
		CoolTrak					= 211,
		SubstituteReceiver			= 240,
		ZigBeeCoordinator = 255,
		/// <summary>
		/// ZigBee and DeviceNone equal ZigBeeRouter's 0, and Coordinator equals 255, so a type byte
		/// of 0 maps to three names.
		/// </summary>
		ZigBee = ZigBeeRouter,
		DeviceNone = ZigBeeRouter,
		Coordinator = ZigBeeCoordinator,
		TT910 = 5,
		THI910 = 6,
		EventLogger910 = 7,
		DNL920C = 8,
		L900 = 9,
		DNR900 = 241,
		Unknown = 254
	}
}
