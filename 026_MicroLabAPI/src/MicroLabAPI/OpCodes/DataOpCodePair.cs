/*
 * Pairs an opcode with the raw bytes received for it, and can check those bytes against a trailing
 * additive checksum.
 */
namespace MicroLabAPI.OpCodes
{
    public class DataOpCodePair<T>
    {
        public bool Pending
        {
            get { return _Pending; }
            private set { _Pending = value; }
        }

        public T OpCode
        {
            get;
            set;
        }

        public byte[] data
        {
            get;
            set;
        }

        /// <summary>
        /// Every constructor overwrites this true default.
        /// </summary>
        bool _Pending = true;


        public DataOpCodePair(T OpCode, byte[] data)
        {
            this.OpCode = OpCode;
            this.data = data;
            Pending = false;
        }


        public DataOpCodePair(T OpCode, byte[] data, bool Pending)
        {
            this.OpCode  = OpCode;
            this.data    = data;
            this.Pending = Pending;
        }

        

        /// <summary>
        /// Passes when the last byte equals the sum of all earlier bytes modulo 256; for example
        /// {1, 2, 3, 6} passes. An empty array throws on the last-index read.
        /// </summary>
        public bool ValidCRC()
        {
            int CRCValue = 0;

            for (int i = 0; i < (data.Length - 1); i++)
            {
                CRCValue += data[i];
            }

            return ((CRCValue % 256)  == (data[data.Length - 1]));
        }
    }
}
