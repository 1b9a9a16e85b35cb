/*
 * Holds a list of callbacks and runs them in order with the shared Parameters, logging each
 * failure and moving on to the next.
 */
using DataNetBase.Devices;
using MicroLabAPI.Devices;
using System;

namespace MicroLabAPI.OpCodes
{
	public class MethodDelegateStruct
	{
		private readonly MicroXDevice deviceInfo;

		public Delegate[] MethodHandlers;

		public object[] Parameters;

		public MethodDelegateStruct(MicroXDevice deviceInfo, Delegate[] MethodHandlers)
		{
			this.deviceInfo = deviceInfo;
			this.MethodHandlers = MethodHandlers;
			Parameters = null;
		}

		/// <summary>
		/// Each handler gets an OpCodeInvokerArgs built from false and Parameters. Null entries are
		/// skipped, and the loop ends as soon as the device is offline. A returned APIResult other
		/// than Ok is logged the same way as an exception.
		/// </summary>
		public void Run()
		{
			Delegate[] methodHandlers = MethodHandlers;
			foreach (Delegate @delegate in methodHandlers)
			{
				if (deviceInfo.Offline)
				{
					break;
				}
				try
				{
					if (@delegate == null)
					{
						continue;
					}
					object obj = @delegate.DynamicInvoke(new OpCodeInvokerArgs(false, Parameters));
					if (!(obj is APIResult) || (APIResult)obj == APIResult.Ok)
					{
						continue;
					}
					throw new Exception("Method returned Error");
				}
				catch (Exception ex)
				{
					deviceInfo.Log("ERROR!!! : Method [" + @delegate.Method.Name + "]" + ex.Message);
				}
			}
		}
	}
}
