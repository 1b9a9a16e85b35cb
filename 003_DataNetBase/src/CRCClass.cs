/*
 * Computes a 16-bit CRC over byte ranges with a 256-entry lookup table, starting from 0. The table
 * is built from the reflected polynomial 0xA001 the first time it is needed. CRC16AddByte folds in
 * one byte, CalculateCRC16 runs it over a range, and CRC16TestPass checks a message whose last two
 * bytes carry its CRC.
 */
using System;

namespace DataNetBase
{
    public class CRCClass
    {
        private const ushort POLYNOMIAL_CRC16 = 0xA001;
        static ushort[] CRC16Table = new ushort[256];
        static bool CRC16TableIsInitialized = false;
        /// <summary>
        /// Entry i is the remainder of byte i alone: each of eight steps shifts right and XORs in
        /// the polynomial when the low bits differ.
        /// </summary>
        static void CRC16TableInitialize()
        {
            ushort Value;
            ushort Temp;
            for (int i = 0; i < 256; ++i)
            {
                Value = 0;
                Temp = (ushort)i;
                for (byte j = 0; j < 8; ++j)
                {
                    if (((Value ^ Temp) & 0x0001) != 0)
                    {
                        Value = System.Convert.ToUInt16((Value >> 1) ^ POLYNOMIAL_CRC16);
                    }
                    else
                    {
                        Value = System.Convert.ToUInt16(Value >> 1);
                    }
                    Temp = System.Convert.ToUInt16(Temp >> 1);
                }
                CRC16Table[i] = Value;
            }

            CRC16TableIsInitialized = true;
        }

        public static ushort CRC16AddByte(ushort CRCBefore, byte ByteToAdd)
        {

            if (!CRC16TableIsInitialized) CRC16TableInitialize();

            // & binds before ^, so this is CRCBefore ^ ByteToAdd. Its low byte picks the table
            // entry, which is XORed with the old CRC's high byte shifted down.
            ushort temp = System.Convert.ToUInt16(CRCBefore ^ 0x00FF & ByteToAdd);
            CRCBefore = System.Convert.ToUInt16(CRCBefore >> 8 ^ CRC16Table[temp & 0x00FF]);
            return CRCBefore;
        }
        public static ushort CalculateCRC16(byte[] Message, int Length)
        {
            return CalculateCRC16(Message, 0, Length);
        }
        public static ushort CalculateCRC16(byte[] Message, int StartIndex, int Length)
        {
            ushort Result = 0x0000;
            // An out-of-range request returns 0, the same value as the CRC of an empty range.
            if (StartIndex + Length > Message.Length)
                return 0;

            for (int i = StartIndex; i < StartIndex + Length; ++i)
                Result = CRC16AddByte(Result, Message[i]);
            return Result;
        }

        public static bool CRC16TestPass(byte[] Message)
        {
            if (Message.Length < 3)
                return false;

            ushort CalculatedCRC = CalculateCRC16(Message, Message.Length - 2);
            // The stored CRC is read high byte first.
            return CalculatedCRC == (ushort) (Message[Message.Length - 2] * 256 + Message[Message.Length - 1]);

        }
        
    }
}
