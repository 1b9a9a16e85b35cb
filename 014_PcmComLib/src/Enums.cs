/*
 * Declares two COM-visible enums with fixed GUIDs: one for USB connection state, one classifying
 * UI exception sources.
 */
using System;
using System.Runtime.InteropServices;

namespace PcmComLib
{
    [Guid("C167202C-8835-4536-B91B-F9F9B0C7A6E2")]
    [ComVisibleAttribute(true)]
    public enum USB_STATE
    {
        /// <summary>
        /// COM clients receive these numeric values, so renumbering breaks existing callers.
        /// </summary>
        Invalid = 0,
        Idle = 1,
        PluggedIn = 2,
        Connected = 3,
    };

    [Guid("A6F273E5-6C28-4853-B672-005C5E425D4A")]
    [ComVisibleAttribute(true)]
    public enum UI_EXCEPTION_TYPE
    {
        UXT_UNKNOWN = 0,
        UXT_ARCHIVE = 1,
        UXT_NETWORK = 2,
        UXT_FILE = 3,
        UXT_INTERNAL = 4
    };

}
