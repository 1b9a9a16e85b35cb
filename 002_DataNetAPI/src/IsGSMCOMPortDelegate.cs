using System.ComponentModel;

namespace DataNetAPI{
    /// <summary>	
    /// This delegate signs the methods that determine if a	
    /// name for a COM port corresponds to the name of a serial
    /// port being used to connect a GSM phone.
    /// </summary>
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public delegate bool IsGSMCOMPortDelegate(string NextPortName);
}
