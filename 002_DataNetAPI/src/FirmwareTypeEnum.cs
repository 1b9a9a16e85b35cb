namespace DataNetAPI
{
    /// <summary>
    /// Summary description for FirmwareType.
    /// </summary>
    
    public enum FirmwareTypeEnum
    {
        DataNetRepeater=0x00,
        DataNetLogger=0x01,
        MiniDataNet =0x02,
        /// <summary>
        /// Has the same value as MiniDataNet; USBLogger and CoolTrak lie above it even so.
        /// </summary>
        DataNetFirmwareLastType=0x02,
        USBLogger=0x03,
        CoolTrak = 0x04
    }
}
