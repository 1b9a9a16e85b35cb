// Stand-in for the communication part of the third-party wireless library: only the error code
// that 026 compares with. The value follows the common layer (036, wclCommon.wclErrors).
namespace wclCommunication
{
  public static class wclCommunicationError
  {
    public const int WCL_E_SUCCESS = wclCommon.wclErrors.WCL_E_SUCCESS;
  }
}
