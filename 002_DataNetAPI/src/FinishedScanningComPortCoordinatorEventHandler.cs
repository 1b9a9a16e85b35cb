/*
 * Signature for handlers told whether a DataNet device was found on a scanned COM port.
 */
using System.ComponentModel;

namespace DataNetAPI{
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public delegate void FinishedScanningComPortCoordinatorEventHandler	(Coordinator CurrentCoordinator, bool DataNetDeviceFound, string SearchedPortName);
}
