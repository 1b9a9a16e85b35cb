// Stand-in for the base types of the third-party wireless library's common layer that 036
// (wclCommon) derives from or names; compiled into 036's assembly. Only what the callers use.
namespace wclCommon
{
  /// <summary>
  /// Base class of every category message.
  /// </summary>
  public abstract class wclMessage
  {
    public wclMessage(byte Id, wclMessageCategory Category)
    {
    }
  }

  /// <summary>
  /// AC power state reported in <see cref="wclPowerStatus"/>.
  /// </summary>
  public enum wclACLineStatus
  {
    lsOffline,
    lsOnline,
    lsUnknown
  }

  /// <summary>
  /// Battery charge state reported in <see cref="wclPowerStatus"/>.
  /// </summary>
  public enum wclBatteryChargeStatus
  {
    bsHigh,
    bsLow,
    bsCritical,
    bsCharging,
    bsNoBattery,
    bsUnknown
  }
}
