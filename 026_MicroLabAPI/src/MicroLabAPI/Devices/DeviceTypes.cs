using System;
using System.Collections.Generic;
namespace MicroLabAPI.Devices
{
using Devices;
public class DeviceTypes
{
public enum Enums : byte
{
EC500 = 1,
EC550 = 5,
EC800 = 16, // 8 Bit
EC800_16Bit = 17,
EC850 = 21, // BYTE - 8bit
EC850_16Bit = 22, //BYTE - 16Bit
MicroAir = 23,
MicroLite2_Temp = 0xA0,
MicroLite2_Temp_RH = 0xA2,
MicroLite2_NTC10k = 0xA5,
MicroLite2_PT100 = 0xA6,
MicroLite2_4to20mA = 0xA7,
MicroLite2_0to10V = 0xA8,
MicroLite2_External = 0xA9,
MicroLite2_Temp_External = 0xAA,
MicroLite2_RH_External = 0xAB,
MicroLite2_Temp_RH_External = 0xAC,
MicroLite1 = 0xB0,
PicoLite = 0xC0,
WiPER = 0xC1,
PicoLite2 = 0xC2,
BT06 = 0xC6,
};
public static readonly Dictionary<Enums, string> Names;
/// <summary>
/// Enum.GetValues returns members in ascending numeric order, and this array is paired with them by
/// position. There are 22 names for 22 members, so a new member needs its name inserted at its
/// numeric rank.
/// </summary>
private static readonly string[] pNames = {
"EC500", "EC550", "EC800", "EC800", "EC850", "EC850", "MicroAir",
"MicroLite II Temperature","MicroLite II Temperature/RH","MicroLite II NTC","MicroLite II PT100",
"MicroLite II Current 4-20mA", "MicroLite II Voltage 0-10V",
"MicroLite II External", "MicroLite II Temperature/External", "MicroLite II RH/External", "MicroLite II Temperature/RH/External",
"MicroLite I",
"PicoLite", "WiPER", "PicoLite II",
"BluLite",
} ;
public const byte BIT12 = 1;
public const byte BIT16 = 2;
public const string BIT16_STRING = "_16Bit";
static DeviceTypes()
{
Names = new Dictionary<Enums, string>();
int i = 0;
foreach(Enums d in Enum.GetValues(typeof(Enums))) {
// If pNames is shorter than the enum, this throws IndexOutOfRangeException during type
// initialization.
Names.Add(d, pNames[i++]);
}
}
/// <summary>
/// Appends "_16Bit" to the member name, so EC800 becomes "EC800_16Bit", which is 17. A model
/// without such a member makes Enum.Parse throw ArgumentException.
/// </summary>
public static Enums ConvertTo16Bit(Enums DeviceType)
{
String enum16Bit = Enum.GetName(typeof(Enums), DeviceType) + BIT16_STRING;
return (Enums)Enum.Parse(typeof(Enums), enum16Bit);
}
}
}
