/*
 * Abstract serializable base that holds a SetupFileID, which only derived classes can assign.
 */
using System;

using DataNetBase.Production;

namespace DataNetBase.OpCodes
{
	[Serializable]
	public abstract class GenericOpCodeList
	{
		public SetupFileID ID { get; protected set; }

		protected GenericOpCodeList() { }
	}
}
