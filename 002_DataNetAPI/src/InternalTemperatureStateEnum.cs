/*
 * Byte states for internal temperature, which use bits 0x01 and 0x02 and so stay apart from the
 * humidity states' 0x10 and 0x20.
 */
namespace DataNetAPI
{
    using System.ComponentModel;

    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public enum InternalTemperatureStateEnum : byte
	{
		InternalTemperatureOff				= 0x00,
		InternalTemperatureOnDontSendData	= 0x01,
		InternalTemperatureOnSendData		= 0x02
	}
}
