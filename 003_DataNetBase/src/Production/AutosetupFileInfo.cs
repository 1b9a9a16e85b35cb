/*
 * Pairs a file name with an opcode list and takes both its identity and its display text from that
 * list's SetupFileID.
 */
using System;

namespace DataNetBase.Production
{
	[Serializable]
	public class AutosetupFileInfo
	{
		public string FileName { get; protected set; }
		public OpCodes.GenericOpCodeList OpCodes { get; protected set; }
		/// <summary>
		/// Reads through OpCodes, so a null opcode list makes ID and ToString throw.
		/// </summary>
		public SetupFileID ID { get { return OpCodes.ID; } }

		public AutosetupFileInfo(string fileName, OpCodes.GenericOpCodeList opCodes)
		{
			FileName = fileName;
			this.OpCodes = opCodes;
		}

		public override string ToString()
		{
			return OpCodes.ID.ToString();
		}
	}
}
