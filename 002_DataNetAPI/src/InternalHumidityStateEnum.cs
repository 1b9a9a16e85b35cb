/*
 * Byte states for internal humidity: off, on without sending data, or on and sending data.
 */
using System.ComponentModel;

namespace DataNetAPI
{
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public enum InternalHumidityStateEnum : byte
	{
		InternalHumidityOff				= 0x00,
		InternalHumidityOnDontSendData	= 0x10,
		InternalHumidityOnSendData		= 0x20
	}
}
