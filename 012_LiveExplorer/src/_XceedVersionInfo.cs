/*
 * Version constants for the assembly, with PublicKey taken from the shared _XceedVersionInfoCommon
 * constant.
 */
using System;

internal static class _XceedVersionInfo
{
  public const string BaseVersion = "4.6";
  public const string Version = "4.6.23520.14450";
  public const string PublicKeyToken = "ba83ff368b7563c6";
  public const string PublicKey = _XceedVersionInfoCommon.PublicKey;
}
