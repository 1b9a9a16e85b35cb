/*
 * Rebuilds a report that arrives in several chunks and queues it as a DataOpCodePair once it is
 * complete. AddPendingCommand starts a report with its opcode, first bytes and expected size, and
 * Append adds later chunks. When the byte count equals the expected size exactly, the pair is
 * enqueued and the buffer is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MicroLabAPI.OpCodes
{
    public class DataQueueManager<T> : Queue<DataOpCodePair<T>>
    {
        List<byte> PendingData = new List<byte>();
        int ReportSize;
        T OpCode;
        
        public bool IsPending
        {
            get 
            {
                // For example, with ReportSize 64 and 32 bytes buffered the report is pending;
                // after a 32-byte Append the count is 64 and it is no longer pending.
                return ((PendingData.Count > 0) && (PendingData.Count != ReportSize));
            }
        }

        public void AddPendingCommand(T OpCode,byte[] data,int ReportSize)
        {
            // An unfinished earlier report is thrown away before the new one starts.
            if (IsPending)
            {
                Initialize();
            }
            this.OpCode = OpCode;
            PendingData.AddRange(data);
            this.ReportSize = ReportSize;
            if (PendingData.Count > 0 && !IsPending)
            {
                ShelvePendingCommand();
            }
        }

        void Initialize()
        {
            OpCode = default(T);
            PendingData.Clear();
            ReportSize = 0;
        }

        public void Append(byte[] data)
        {
            if (IsPending)
            {
                PendingData.AddRange(data);
                if (!IsPending)
                {
                    ShelvePendingCommand();
                }
            }
            else
            {
                // Append is only valid between AddPendingCommand and completion of that report.
                throw new Exception("There is no outstanding data array");
            }
        }

        private void ShelvePendingCommand()
        {
            Enqueue(new DataOpCodePair<T>(OpCode,PendingData.ToArray()));
            PendingData.Clear();
            ReportSize = 0;
        }
    }
}
