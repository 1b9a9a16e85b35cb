namespace DataNetAPI
{
    using System;
    
	#region ReceptionLevels Enum
	/// <summary>
	/// Enum for reception levels
	/// </summary>
    public enum ReceptionLevels : byte
    {
        /// <summary>
        /// A lower number means a stronger signal: 0 is the best level and 2 the weakest.
        /// </summary>
        High		= 0x00,
        Medium		= 0x01,
        Low			= 0x02
    }
	#endregion
}
