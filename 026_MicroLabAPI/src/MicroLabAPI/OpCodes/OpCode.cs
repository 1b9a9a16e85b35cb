/*
 * Base class for one device command. It builds an outgoing byte report, sends it through the Send
 * delegate and holds the incoming reply. The constructor sizes InReport and OutReport from the
 * protocol, then calls the two abstract initializers that fill the four-byte send and acknowledge
 * codes. A subclass's PopulateReport writes OutReport with the Populate helpers, which all advance
 * a shared Index, and finishes with SignCheckSum; Run then sends the result. Replies come in
 * through ParseAck or SetReport and are read back with VerifyAck and PopulateStringIn.
 */
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.OpCodes;
using DataNetBase.Production;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.Settings;
using System;
using System.Linq;
using System.Text;


namespace MicroLabAPI.OpCodes
{
	public delegate void SendDelegate(byte[] report);

	[Serializable]
	public abstract class OpCode 
	{
        protected static readonly int OpCodeSize = 4;
        protected MicroXDevice deviceInfo;
        

        public SendDelegate Send;

        protected readonly ProtocolTypeEnum ProtocolType;

        byte _Length;
        /// <summary>
        /// Both code buffers are fixed at four bytes, and the InitializeOpCode helpers copy into
        /// them, so a longer source array throws.
        /// </summary>
        byte[] _OpCode = new byte[4];
        byte[] _OpCodeAck = new byte[4];

        /// <summary>
        /// A value of zero or below turns off the location check in SignCheckSum.
        /// </summary>
        int _CheckSumByteLocation = -1;

        protected byte[] InReport;
        protected byte[] OutReport;


        /// <summary>
        /// Null characters are removed from strings read by PopulateStringIn.
        /// </summary>
        protected static string WhiteSpaceTrash = "\0";

        protected abstract void InitializeOpCodeSend();
        protected abstract void InitializeOpCodeAck();

        

        protected int CheckSumByteLocation
        {
            get
            {
                return _CheckSumByteLocation;
            }
            set
            {
                _CheckSumByteLocation = value;
            }
        }

        protected byte[] OpCodeSend
        {
            get
            {
                return _OpCode;
            }
            set
            {
                _OpCode = value;
            }
        }
        protected byte[] OpCodeAck
        {
            get
            {
                return _OpCodeAck;
            }
            set
            {
                _OpCodeAck = value;
            }
        }

        protected byte Length
        {
            get 
            {
                return _Length;
            }
            set 
            {
                _Length = value;
            }
        }
        /// <summary>
        /// Any protocol not listed gives 0, which leaves both report arrays empty.
        /// </summary>
        public virtual int ReportSize
        {
            get
            {
                switch (ProtocolType)
                {
                    case ProtocolTypeEnum.ML1:
                        return OpCodes.ML1.OpCodes.ReportSize;
                    case ProtocolTypeEnum.EC8xx:
                    case ProtocolTypeEnum.EC8xx_16Bit:
                    case ProtocolTypeEnum.PicoLite:
                    case ProtocolTypeEnum.NA188800:
                    case ProtocolTypeEnum.NA188801:
                    case ProtocolTypeEnum.NA188802:
                    case ProtocolTypeEnum.NA188803:
                        return OpCodes.EC8xx.OpCodes.ReportSize;
                    default:
                        return 0;
                }
            }
        }

        public virtual int OutReportSize
        {
            get
            {
                return ReportSize;
            }
        }

        public virtual int InReportSize
        {
            get
            {
                return ReportSize;
            }
        }

        /// <summary>
        /// The abstract initializers run here, before the derived constructor body. They may only
        /// rely on what is already set, such as ProtocolType and field initializers.
        /// </summary>
        public OpCode(MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType)
        {
            this.deviceInfo = deviceInfo;
            this.ProtocolType = ProtocolType;

            InReport        = new byte[InReportSize];
            OutReport       = new byte[OutReportSize];

            InitializeOpCodeSend();
            InitializeOpCodeAck();
        }

        public virtual void Initialize(MicroXDevice deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }

        public void ReinitializeOpCodes()
        {
            InitializeOpCodeSend();
            InitializeOpCodeAck();
        }

        /// <summary>
        /// Used for OpCodes that wrap another (sort of inheritance)...
        /// </summary>
        public void Initialize(OpCode opCode)
        {
            // Only Send is borrowed from the wrapped opcode, so that opcode must already have one.
            if (opCode.Send == null)
            {
                throw new Exception("Source opcode class not initialized");
            }

            Send = opCode.Send;
        }

        /// <summary>
        /// Method to populate OutReport BLOB to be send to device...
        /// </summary>
        protected virtual void PopulateReport()
        {
            // Replaces OutReport with a new zero-filled array of OutReportSize bytes, so an
            // override that calls this first starts from a blank report.
            OutReport = Enumerable.ToArray(Enumerable.Repeat<byte>((byte)0x00, OutReportSize));
        }

        protected virtual void PopulateReport(Generic.Setup ReceivedStatus)
        {
            throw new NotSupportedException();
        }

		protected virtual void CheckPrerequisites(OpCode ReceivedOpCode)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Compares OpCodeAck byte by byte with InReport, starting at Index. Index moves past each
		/// compared byte, a mismatched one included, so on success it points just after the
		/// acknowledge code.
		/// </summary>
		protected virtual bool VerifyAck(ref int Index)
        {
            foreach (byte b in OpCodeAck)
            {
                if (b != InReport[Index++])
                {
                    return false;
                }
            }

            return true;
        }

		/// <summary>
		/// Zeroes InReport, then copies all of data to its start. Data longer than InReport throws,
		/// and shorter data leaves zero padding after it.
		/// </summary>
		public virtual bool ParseAck(ref byte[] data)
        {
            InitializeArray(ref InReport);
            Buffer.BlockCopy(data, 0, InReport, 0, data.Length);

            return true;
        }

        /// <summary>
        /// Assigns a new zero-filled array of the same length through ref instead of clearing the
        /// old array in place.
        /// </summary>
        public static void InitializeArray(ref byte[] Report)
        {
            Report = Enumerable.ToArray(Enumerable.Repeat<byte>((byte)0x00, Report.Length));
        }

        /// <summary>
        /// Writes the checksum at Index. The sum covers all of OutReport, including the byte at
        /// Index, so that byte has to be zero when this runs.
        /// </summary>
        protected virtual void SignCheckSum(int Index)
        {
            if ((CheckSumByteLocation > 0) && (Index != CheckSumByteLocation))
            {
                throw new Exception("Checksum compilation error. Checksum byte location mismatch.");
            }

            
            OutReport[Index++] = CalculateCheckSum(OutReport);
        }

        protected void InitializeOpCodeSend(byte[] OpCodeBuffer)
        {
            Buffer.BlockCopy(OpCodeBuffer, 0, OpCodeSend, 0, OpCodeBuffer.Length);
        }

        protected void InitializeOpCodeAck(byte[] OpCodeBuffer)
        {
            Buffer.BlockCopy(OpCodeBuffer, 0, OpCodeAck, 0, OpCodeBuffer.Length);
        }

        protected void PopulateOpCodeSend(ref int Index)
        {
            try
            {
                foreach (byte b in OpCodeSend)
                {
                    OutReport[Index++] = b;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected void PopulateOpCodeAck(ref int Index)
        {
            foreach (byte b in OpCodeAck)
            {
                OutReport[Index++] = b;
            }
        }

        /// <summary>
        /// Writes Str as ASCII into a field of exactly Length bytes: extra characters are dropped
        /// and the rest is zero-padded. For example, Index 10, Length 4 and "AB" write bytes 10 and
        /// 11, pad bytes 12 and 13, and leave Index at 14.
        /// </summary>
        protected void PopulateStringOut(ref int Index, string Str, int Length)
        {
            Int32 Limit = Index + Length - 1;
            byte[] bytes = new System.Text.ASCIIEncoding().GetBytes(Str);

            for (Int32 j = 0; j < bytes.Length; j++)
            {
                byte Byte = bytes[j];

                if (Index < (Limit + 1))
                {
                    OutReport[Index++] = Byte;
                }                
            }


            if (Index > (Limit + 1))
            {
                throw new Exception("Comment exceeds " + Length.ToString() + " chars");
            }
            else
            {
                for (Int32 i = Index; i <= Limit; i++)
                {
                    OutReport[Index++] = 0;
                }
            }
        }
		/// <summary>
		/// Reads Length bytes from Index, or everything up to the end of InReport when Length is
		/// negative. It strips null characters, trims whitespace and moves Index past the whole
		/// field.
		/// </summary>
		protected void PopulateStringIn(ref int Index, int Length, ref string Str)
		{			
			if (Length<0)
			{
				Length = InReport.Length - Index;
			}

			byte[] buffer = new byte[Length];
			Buffer.BlockCopy(InReport, Index, buffer, 0, Length);
			Str = System.Text.Encoding.ASCII.GetString(buffer).Replace(WhiteSpaceTrash, "").Trim();
			if (Str.Length > Length)
			{
				Str = Str.Substring(0, Length);

			}
			Index += Length;
		}

        /// <summary>
        /// Send must be set first, through OpCodeList.Initialize or Initialize(OpCode).
        /// </summary>
        public void Run()
        {                        
            PopulateReport();
            Send(GetReport());
        }

        public void WakeUp()
        {
            // A fixed four-byte sequence, sent as is, without OutReport or a checksum.
            byte[] wakeUp = new byte[]{0xEB,0x92,0x56,0xD3};

            Send(wakeUp);
        }

        public byte[] GetReport()
        {
            return OutReport;
        }

        public void SetReport(byte[] Report)
        {
            // Copies ReportSize bytes, so Report must hold at least that many.
            Array.Copy(Report, InReport, ReportSize);
        }

        /// <summary>
        /// Returns the byte sum modulo 256; for example 0x80 + 0x90 + 0x10 = 0x120 gives 0x20.
        /// </summary>
        protected byte CalculateCheckSum(byte[] Report)
        {
            ulong sum = 0;

            for (int i = 0; i < Report.Length; i++)
            {
                sum += Report[i];
            }

            return (byte)(sum % 256);
        }
	}
}
