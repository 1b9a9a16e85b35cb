/*
 * Event arguments for a command's outcome: whether it was acknowledged, plus any extra values. The
 * one-argument constructor leaves Parameters null, and the params constructor stores the given
 * array.
 */
using System;

namespace MicroLabAPI.OpCodes
{
    public class OpCodeInvokerArgs : EventArgs
    {
        bool _Acknowledged;
        object[] _Parameters;

        public bool Acknowledged 
        {
            get { return _Acknowledged; }
            set { _Acknowledged = value; }
        }

        public object[] Parameters
        {
            get { return _Parameters; }
            set { _Parameters = value; }
        }

        public OpCodeInvokerArgs(bool Acknowledged)
        {
            this.Acknowledged = Acknowledged;
            Parameters = null;
        }

        public OpCodeInvokerArgs(bool Acknowledged, params object[] Parameters)
        {
            this.Acknowledged = Acknowledged;
            this.Parameters = Parameters;
        }
    }
}
