namespace MicroLabAPI.Settings
{
    /// <summary>
    /// Wire protocol a logger speaks; it decides the report size (OpCode.ReportSize).
    /// </summary>
    public enum ProtocolTypeEnum
    {
        None,
        EC8xx,
        EC8xx_16Bit,
        ML1,
        MicroLiteIIClassic,
        MicroLiteIIExt,
        PicoLite,
        BT06,
        NA188800,
        NA188801,
        NA188802,
        NA188803,
    }
}
