// Stand-in for the communication part of the third-party wireless library: only the error codes
// that 026 compares with. The values follow the common layer (036, wclCommon.wclErrors).
namespace wclCommunication
{
  public static class wclCommunicationError
  {
    public const int WCL_E_SUCCESS = wclCommon.wclErrors.WCL_E_SUCCESS;
    // Base of this part's codes (0x1000 apart from the others, as the common layer lays them out).
    public const int WCL_E_COMMUNICATION_BASE = 0x00050000;
    // The requested radio or transport is not available on this computer.
    public const int WCL_E_TRANSPORT_NOT_AVAILABLE = WCL_E_COMMUNICATION_BASE + 0x01;
    // The object is not connected.
    public const int WCL_E_NOT_CONNECTED = WCL_E_COMMUNICATION_BASE + 0x02;
  }
}
