namespace AuxiliaryLibrary
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Ports;
	using System.Runtime.InteropServices;
	using System.Threading;

	/// <summary>
	/// Serial port opened as a file: 8 data bits, no parity, one stop bit, no handshake. Built on
	/// System.IO.Ports.SerialPort. A device that SerialPort cannot open but that exists as a file
	/// (a pseudo terminal: Mono sets the modem lines, which a pty refuses) is opened as a raw file.
	/// </summary>
	public class Win32FileComPort : IDisposable
	{
		private SerialPort Port;
		private FileStream Device;
		private readonly Queue<byte> Received = new Queue<byte>();

		[DllImport("libc", SetLastError = true)]
		private static extern int tcgetattr(int fd, byte[] termios);

		[DllImport("libc", SetLastError = true)]
		private static extern void cfmakeraw(byte[] termios);

		[DllImport("libc", SetLastError = true)]
		private static extern int tcsetattr(int fd, int optional_actions, byte[] termios);
		private string _PortName;
		private int _BaudRate = 115200;

		public Win32FileComPort()
		{
		}

		public Win32FileComPort(string PortName)
		{
			_PortName = PortName;
			Open();
		}

		public string PortName
		{
			get { return _PortName; }
			set { _PortName = value; }
		}

		public int BaudRate
		{
			get { return _BaudRate; }
			set
			{
				_BaudRate = value;
				SetSettings(value);
			}
		}

		/// <summary>The message of the last failure, or an empty string.</summary>
		public string Fault { get; private set; } = string.Empty;

		public void Open(string PortName)
		{
			Close();
			_PortName = PortName;
			Open();
		}

		public void Open()
		{
			Close();
			try
			{
				Port = new SerialPort(_PortName, _BaudRate, Parity.None, 8, StopBits.One);
				Port.Handshake = Handshake.None;
				Port.ReadTimeout = 500;
				Port.WriteTimeout = 2000;
				Port.Open();
				Fault = string.Empty;
			}
			catch (Exception e)
			{
				Fault = e.Message;
				Port = null;
				if (Path.DirectorySeparatorChar == '/' && File.Exists(_PortName))
					OpenAsFile();
			}
		}

		private void OpenAsFile()
		{
			try
			{
				FileStream device = new FileStream(_PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
				int fd = device.SafeFileHandle.DangerousGetHandle().ToInt32();
				byte[] termios = new byte[256];
				if (tcgetattr(fd, termios) == 0)
				{
					cfmakeraw(termios);
					tcsetattr(fd, 0, termios);
				}
				lock (Received)
					Received.Clear();
				Device = device;
				Thread reader = new Thread(() => ReadDevice(device));
				reader.IsBackground = true;
				reader.Start();
				Fault = string.Empty;
			}
			catch (Exception e)
			{
				Fault = e.Message;
				Device = null;
			}
		}

		private void ReadDevice(FileStream Stream)
		{
			byte[] buffer = new byte[4096];
			try
			{
				int n;
				while (Device == Stream && (n = Stream.Read(buffer, 0, buffer.Length)) > 0)
					lock (Received)
						for (int i = 0; i < n; i++)
							Received.Enqueue(buffer[i]);
			}
			catch (Exception)
			{
			}
		}

		public bool IsOpen()
		{
			return (Port != null && Port.IsOpen) || Device != null;
		}

		public void Close()
		{
			try
			{
				if (Port != null)
					Port.Close();
				if (Device != null)
					Device.Dispose();
			}
			catch (Exception e)
			{
				Fault = e.Message;
			}
			Port = null;
			Device = null;
		}

		/// <summary>Closes and opens the port again with the same settings.</summary>
		public void Reconnect()
		{
			Open();
		}

		/// <summary>Changes the baud rate; true when the open port (if any) took it.</summary>
		public bool SetSettings(int BaudRate)
		{
			_BaudRate = BaudRate;
			try
			{
				if (Port != null)
					Port.BaudRate = BaudRate;
				return true;
			}
			catch (Exception e)
			{
				Fault = e.Message;
				return false;
			}
		}

		public uint GetInBufferCount()
		{
			try
			{
				if (Device != null)
					lock (Received)
						return (uint)Received.Count;
				return IsOpen() ? (uint)Port.BytesToRead : 0;
			}
			catch (Exception e)
			{
				Fault = e.Message;
				return 0;
			}
		}

		public bool Read(byte[] Buffer, uint Count, out uint Read)
		{
			Read = 0;
			try
			{
				if (Device != null)
				{
					lock (Received)
						while (Read < Count && Received.Count > 0)
							Buffer[Read++] = Received.Dequeue();
					return true;
				}
				while (Read < Count)
				{
					int n = Port.Read(Buffer, (int)Read, (int)(Count - Read));
					if (n <= 0)
						break;
					Read += (uint)n;
				}
				return true;
			}
			catch (Exception e)
			{
				Fault = e.Message;
				return false;
			}
		}

		public bool WriteData(byte[] Data, uint Count, out uint Sent)
		{
			Sent = 0;
			try
			{
				if (Device != null)
				{
					Device.Write(Data, 0, (int)Count);
					Device.Flush();
					Sent = Count;
					return true;
				}
				Port.Write(Data, 0, (int)Count);
				Sent = Count;
				return true;
			}
			catch (Exception e)
			{
				Fault = e.Message;
				return false;
			}
		}

		public bool WriteData(byte[] Data)
		{
			uint sent;
			return WriteData(Data, (uint)Data.Length, out sent);
		}

		public void Dispose()
		{
			Close();
		}
	}
}
