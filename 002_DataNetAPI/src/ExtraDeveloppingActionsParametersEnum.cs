/*
 * Byte parameter values that name a special device action: reset, turn off, initialise the EM260,
 * calibrate the internal current source, or leave the network and turn off.
 */
namespace DataNetAPI
{
    using System.ComponentModel;

    /// <summary>
    /// Summary description for ExtraDeveloppingActionsParametersEnum.
    /// </summary>
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public enum ExtraDeveloppingActionsParametersEnum : byte
    {
        Reset                           =0,
        TurnOff							=1,
        InitEM260						=16,
        CalibrateInternalCurrentSource	=0x55,
        LeaveNetworkAndTurnOff			=0xAA
    }
}
