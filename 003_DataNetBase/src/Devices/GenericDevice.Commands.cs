using System;

namespace DataNetBase.Devices
{
    public abstract partial class GenericDevice
    {
        /// <summary>Re-enters a method with one text argument on the form's thread (ShowMessage).</summary>
        public delegate void CallbackFunction(string Text);

        /// <summary>Sends the last setup to the device again and starts it.</summary>
        public virtual APIResult ResendSetupAndRun()
        {
            throw new NotSupportedException();
        }
    }
}
