/*
 * Keeps the active request timers and looks them up by command, where one command may have several
 * timers. The indexer returns a new list of the matches, which Contains and Remove build on.
 */
using System.Collections.Generic;
using System.Linq;

namespace MicroLabAPI.OpCodes
{
    public class OpCodeRequestTimerList : List<OpCodeRequestTimer>
    {
        public OpCodeRequestTimerList this[GenericOpCodeEnum GenericOpCode]
        {
            get
            {
                OpCodeRequestTimerList temp = new OpCodeRequestTimerList();
                temp.AddRange((from OpCodeRequestTimer OpCodeRequestTimerInst in this
                               where OpCodeRequestTimerInst.OpCode == GenericOpCode
                               select OpCodeRequestTimerInst).ToArray());
                return temp;
            }
        }

        public bool Contains(GenericOpCodeEnum GenericOpCode)
        {
            return this[GenericOpCode].Count > 0;
        }

        /// <summary>
        /// Requests each timer to stop without removing it from the list here.
        /// </summary>
        public void Close()
        {
            foreach (OpCodeRequestTimer item in this)
                item.Close();
        }

        /// <summary>
        /// Iterates the filtered copy, so removing from this list does not change the collection
        /// being enumerated; a failed removal is written to the console.
        /// </summary>
        public void Remove(GenericOpCodeEnum GenericOpCode)
        {
            foreach (OpCodeRequestTimer item in this[GenericOpCode])
                try
                {
                    Remove(item);
                }
                catch (System.Exception ex)
                {
                    System.Console.Write(ex.Message);
                }
        }
    }
}
