namespace DataNetAPI
{
    using System.ComponentModel;

    /// <summary>
    /// Summary description for SerialModeEnum.
    /// </summary>
    [Browsable (false),
    EditorBrowsable (EditorBrowsableState.Never)]
    public enum SerialModeEnum : byte
    {
        /// <summary>
		/// Serial Mode is Coordinator
		/// </summary>
		Coordinator				= 0x00,
		/// <summary>
		/// Serial Mode is Logger
		/// </summary>
		Logger						= 0x01
    }
}
