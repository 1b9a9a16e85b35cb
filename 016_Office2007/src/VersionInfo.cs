// This file was automatically generated. DO NOT EDIT.

using System;

internal static class _XceedVersionInfoCommon
{
    internal const string Build = "23520";
    internal const string Revision = "1445";
    internal const string BuildRevision = ".23520.14450";
    internal const string PublicKey = "002400000480000094000000060200000024000052534131000400000100010071E9D3E8FB4B521B04EA8F76D94C5FE657793FF51E88DD9DD1AD6D056525454770A74B63478A1B63ED2AD979E65BEE25DE44BA686242CE430F0C7DF1475C18BEB5467555F740961A969E5E411CA4567C73B471F32815041356C9A106309D46EF9F232CB4BB0B0746475B5DB8CE1D4FCF17D99A80A0F7205DFD03D43B109583C2";
}

internal static class _XceedVersionInfo
{
    internal const string BaseVersion = "4.6";
    internal const string Version = "4.6" + _XceedVersionInfoCommon.BuildRevision;
    internal const string PublicKeyToken = "ba83ff368b7563c6";
    internal const string PublicKey = _XceedVersionInfoCommon.PublicKey;
}
