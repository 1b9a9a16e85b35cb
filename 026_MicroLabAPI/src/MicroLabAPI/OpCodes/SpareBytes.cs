/*
 * Describes an inclusive range of byte positions in a report.
 */
using DataNetBase.OpCodes;
using System;
using System.Timers;
using MicroLabAPI.Devices;
using DataNetBase.Devices;

namespace MicroLabAPI.OpCodes
{
    [Serializable]
    internal class SpareBytes
    {
        int start;
        int end;

        /// <summary>
        /// Both ends count, so start 10 and end 13 give Size 4.
        /// </summary>
        public int Size
        {
            get
            {
                return end - start + 1;
            }
        }

        public SpareBytes(int start, int end)
        {
            this.start = start;
            this.end = end;
        }
    }    
}
