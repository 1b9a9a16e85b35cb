namespace MicroLabAPI.Definitions
{
    /// <summary>
    /// Codes of the error/information packet a Wi-Fi logger sends about its connection.
    /// </summary>
    public static class MicroAirErrorDefinition
    {
        public const int ERROR_IS_CONNECTED = 0;
        public const int ERROR_SERVER_RESTARTED = 1;
        public const int ERROR_MESSAGE = 3;
    }
}
