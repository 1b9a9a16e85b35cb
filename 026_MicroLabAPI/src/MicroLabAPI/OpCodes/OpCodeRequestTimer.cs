/*
 * Resends one command on a background worker until it is stopped, the device goes offline or the
 * retry count runs out, then reports the outcome. Each round runs the send method and waits in 40
 * ms steps, checking for cancellation at each step. When the worker ends, the timer removes itself
 * through the device's opcode list and runs either the OnFailed or the OnAcknowledged handlers.
 * RunAcknowledge runs acknowledgement handlers without a timer.
 */
using DataNetBase.Devices;
using MicroLabAPI.Devices;
using System;
using System.ComponentModel;
using System.Threading;

namespace MicroLabAPI.OpCodes
{
	public class OpCodeRequestTimer
	{
		private const int OpCodeRequestTimerSubInterval = 40;

		private const int TotalSubIntervals = 120;

		private RemoveOpCodeRequestTimerDelegate RemoveOpCodeRequestTimer;

		private readonly MicroXDevice OpCodeRequestDeviceInfo;

		private readonly MethodDelegateStruct Method;

		private readonly MethodDelegateStruct OnAcknowledged;

		private readonly MethodDelegateStruct OnFailed;

		private BackgroundWorker OpCodeWorker = new BackgroundWorker();

		private bool _Started = false;

		private object TimerLock = new object();

		public readonly GenericOpCodeEnum OpCode;

		/// <summary>
		/// 4800 ms, while a normal round waits 119 steps of 40 ms (4760 ms) after the send.
		/// </summary>
		public static int TotalRetryTime { get; } = 120 * OpCodeRequestTimerSubInterval;

		/// <summary>
		/// Zero retries means no limit; with 3 retries, rounds run at indices 0, 1 and 2.
		/// </summary>
		private bool RetriesLeft
		{
			get
			{
				if (Retries != 0)
				{
					return RetryIndex < Retries;
				}
				return true;
			}
		}

		/// <summary>
		/// False once retries run out, the device is offline or cancellation has been requested.
		/// </summary>
		private bool Retry
		{
			get
			{
				if (RetriesLeft && !OpCodeRequestDeviceInfo.Offline)
				{
					return !OpCodeWorker.CancellationPending;
				}
				return false;
			}
		}

		private int RetryIndex { get; set; }

		private int Retries { get; set; }

		public bool Started
		{
			get
			{
				return _Started;
			}
			// Only writes while the flag is false, so after the first Start it stays true.
			private set
			{
				if (!_Started)
				{
					_Started = value;
				}
			}
		}

		/// <summary>
		/// The remove callback is read from the device's opcode list here, so that list must exist
		/// when the timer is created. OnAcknowledged may be null, which RunPostOps checks.
		/// </summary>
		public OpCodeRequestTimer(MicroXDevice deviceInfo, GenericOpCodeEnum OpCode, Delegate MethodHandler, Delegate[] OnAcknowledged, Delegate[] OnFailed, int Retries)
		{
			RetryIndex = 0;
			OpCodeRequestDeviceInfo = deviceInfo;
			RemoveOpCodeRequestTimer = deviceInfo.OpCodes.RemoveOpCodeRequestTimer;
			this.OpCode = OpCode;
			Method = new MethodDelegateStruct(deviceInfo, new Delegate[1] { MethodHandler });
			this.OnAcknowledged = new MethodDelegateStruct(deviceInfo, OnAcknowledged);
			this.OnFailed = new MethodDelegateStruct(deviceInfo, OnFailed);
			this.Retries = Retries;
			OpCodeWorker.DoWork += OpCodeWorker_DoWork;
			OpCodeWorker.RunWorkerCompleted += OpCodeWorker_RunWorkerCompleted;
			OpCodeWorker.WorkerSupportsCancellation = true;
		}

		/// <summary>
		/// The lock and the Started check keep RunWorkerAsync from being called twice.
		/// </summary>
		public void Start()
		{
			lock (TimerLock)
			{
				if (!Started)
				{
					OpCodeWorker.RunWorkerAsync();
					Started = true;
				}
			}
		}

		public void Stop()
		{
			lock (TimerLock)
			{
				if (Started)
				{
					OpCodeWorker.CancelAsync();
					Started = false;
				}
			}
		}

		public void RunPostOps()
		{
			if (OnAcknowledged.MethodHandlers != null)
			{
				try
				{
					OnAcknowledged.Run();
				}
				catch (Exception ex)
				{
					MicroXDevice.WriteToLog("ERROR RunPostOps - " + ex.Message);
				}
			}
		}

		private void OpCodeWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			while (Retry)
			{
				try
				{
					if (OpCodeRequestDeviceInfo.Offline)
					{
						Stop();
					}
					else
					{
						Method.Run();
					}
					// MicroLiteIDevice waits 9 steps (360 ms) per round and other devices 119
					// steps (4760 ms); a cancellation request cuts the wait short.
					for (int i = 1; i < (OpCodeRequestDeviceInfo is MicroLiteIDevice ? 10 : 120); i++)
					{
						if (OpCodeWorker.CancellationPending)
						{
							break;
						}
						Thread.Sleep(40);
					}
					RetryIndex++;
				}
				catch (Exception ex)
				{
					// Stop requests cancellation, so Retry turns false and the loop exits instead
					// of repeating the failing round.
					if (!OpCodeRequestDeviceInfo.Offline)
					{
						Stop();
						if (Method.MethodHandlers != null)
						{
							MicroXDevice.WriteToLog("ERROR OpCodeWorker_DoWork - " + ex.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// The timer leaves the device list before any handler runs. If the worker was not
		/// cancelled and Retry is false, the failure handlers run with the opcode as their only
		/// parameter; otherwise the acknowledgement handlers run.
		/// </summary>
		private void OpCodeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			RemoveOpCodeRequestTimer?.Invoke(OpCode);
			if (!e.Cancelled && !Retry)
			{
				OnFailed.Parameters = new object[1] { OpCode };
				OnFailed.Run();
			}
			else
			{
				RunPostOps();
			}
		}

		public void Close()
		{
			Stop();
		}

		/// <summary>
		/// Runs acknowledgement handlers once for a command that has no timer, logging any
		/// exception.
		/// </summary>
		public static void RunAcknowledge(MicroXDevice deviceInfo, Delegate[] OnAcknowledged)
		{
			MethodDelegateStruct methodDelegateStruct = new MethodDelegateStruct(deviceInfo, OnAcknowledged);
			if (methodDelegateStruct.MethodHandlers != null)
			{
				try
				{
					methodDelegateStruct.Run();
				}
				catch (Exception ex)
				{
					MicroXDevice.WriteToLog("ERROR RunAcknowledge - " + ex.Message);
				}
			}
		}
	}
}
