/*
 * Builds the timer-run command, whose packet is the opcode followed by the start time held in
 * Timer. Populate fills Timer from a DateTime when the timer is enabled, and resets it otherwise.
 * Replies are not decoded: ParseAck runs the base parse and then throws.
 */
using System;
using MicroLabAPI.Devices;
using DataNetBase.Sensors;
using AuxiliaryLibrary.MathLib;

namespace MicroLabAPI.OpCodes.EC8xx
{
	/// <summary>
	/// TimerRun command
	/// </summary>
	[Serializable]
	public class TimerRun : MicroLabAPI.OpCodes.Generic.TimerRun
	{
		public TimerRun(MicroXDevice deviceInfo)
            : base(deviceInfo, deviceInfo.Protocol)
		{
			Timer = new Time();
		}
		protected override void InitializeOpCodeSend()
		{
			OpCodeSend = OpCodes.Send.TimerRun;
		}
		protected override void InitializeOpCodeAck()
		{
		}

		public override bool ParseAck(ref byte[] data)
		{
			base.ParseAck(ref data);
			throw new Exception("Cannot parse acknowledgment packet.");
		}

		protected override bool VerifyAck(ref int Index)
		{
			throw new NotSupportedException();
		}


        protected override void PopulateReport()
        {
            base.PopulateReport();

            int index = OpCodes.StartByte;

			PopulateOpCodeSend ( ref index);
			// The time bytes follow the opcode, written by Time.Populate at the shared index.
			PopulateTime(ref index);
        }
        
		public override void Populate(DateTime TimerTime)
        {
            if (TimerRunEnabled)
            {
                // The year is stored as an offset from 2000 in one byte, so 2031 becomes 31.
                Timer.Year = (byte)(TimerTime.Year - 2000);
                Timer.Month = ((byte)TimerTime.Month);
                Timer.Day = ((byte)TimerTime.Day);
                Timer.Hour = ((byte)TimerTime.Hour);
                Timer.Minute = ((byte)TimerTime.Minute);
                Timer.Second = Convert.ToByte(TimerTime.Second);
            }
            else
            {
                // When disabled, the timer is reset instead of filled from TimerTime.
                InitializeTimerRun();
            }
        }

		protected void PopulateTime(ref int Index)
		{
			Timer.Populate(ref OutReport, ref Index);
		}

	}
}
