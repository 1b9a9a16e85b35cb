// Stand-in for the wireless receiver (network coordinator) that 002 DataNetAPI talks to over a
// serial line; it is a device, so it is not rebuilt, only answered for. The program sits on one end
// of a pty pair made by Debian's socat and answers every frame of the PC from what the frame holds,
// as a receiver with two loggers in its network (see Network.cs).
//
//   socat pty,raw,echo=0,link=/tmp/ttyDataNet pty,raw,echo=0,link=/tmp/ttyDataNetDevice &
//   mono ReceiverDevice.exe /tmp/ttyDataNetDevice
//
// The suite then finds the receiver on /tmp/ttyDataNet (setting AdditionalCOMPorts). Without a path
// the program uses its standard input and output (socat ... EXEC:"mono ReceiverDevice.exe").
//
// As a remote unit it reaches the program through the relay server (stubs/RelayServer): a logger
// with its own GSM link (the first logger, with the serial number given). It connects to the
// relay's device port, sends its serial number on one line and then answers the frames the relay
// pipes through as that logger does on the pty, itself saying hello and acknowledging:
//
//   mono ReceiverDevice.exe --relay 127.0.0.1 29751 [serial]
namespace ReceiverDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;

    public static class Program
    {
        public static int Main(string[] args)
        {
            Stream input, output;
            bool relay = args.Length > 2 && args[0] == "--relay";
            if (relay)
                input = output = new TcpClient(args[1], int.Parse(args[2])).GetStream();
            else if (args.Length > 0)
            {
                FileStream port = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                input = output = port;
            }
            else
            {
                input = Console.OpenStandardInput();
                output = Console.OpenStandardOutput();
            }
            Network network = new Network(new FrameLink(output));
            if (relay)
            {
                network.Loggers.RemoveAt(1);
                network.Remote = network.Loggers[0];
                if (args.Length > 3)
                    network.Remote.SerialNumber = uint.Parse(args[3]);
                // Its own radio address (the PC knows a unit by it), apart from the pty's loggers.
                network.Remote.Address = 0x0013A20040000000UL + network.Remote.SerialNumber;
                byte[] serialNumber = System.Text.Encoding.ASCII.GetBytes(network.Remote.SerialNumber.ToString("00000000") + "\n");
                output.Write(serialNumber, 0, serialNumber.Length);
                Console.Error.WriteLine("ReceiverDevice: remote logger " + network.Remote.SerialNumber + " (" + network.Remote.Comment + ")");
            }
            else
                Console.Error.WriteLine("ReceiverDevice: receiver " + network.Receiver.SerialNumber + ", loggers " +
                    string.Join(", ", network.Loggers.ConvertAll(l => l.SerialNumber.ToString()).ToArray()));
            FrameReader reader = new FrameReader();
            byte[] buffer = new byte[256];
            while (true)
            {
                int count;
                try
                {
                    count = input.Read(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    if (relay)
                        return 0;
                    // The other end of the pty is closed between two scans; wait for the next open.
                    Thread.Sleep(50);
                    continue;
                }
                if (count <= 0)
                {
                    if (args.Length == 0 || relay)
                        return 0;
                    Thread.Sleep(50);
                    continue;
                }
                foreach (byte[] frame in reader.Add(buffer, count))
                {
                    try
                    {
                        network.Handle(frame);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("ReceiverDevice: " + e.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Frame layout of the line, both ways: sync A1 2B C3 4D, a length byte that counts itself, the
    /// body and the checksum, the body, and the checksum (low byte of the sum of length and body).
    /// A frame is handed on without the sync bytes, so [0] is the length and [1] the opcode.
    /// </summary>
    public class FrameReader
    {
        public static readonly byte[] Sync = { 0xA1, 0x2B, 0xC3, 0x4D };
        private readonly List<byte> Pending = new List<byte>();

        public List<byte[]> Add(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
                Pending.Add(data[i]);
            List<byte[]> frames = new List<byte[]>();
            while (Pending.Count >= 7)
            {
                if (Pending[0] != Sync[0] || Pending[1] != Sync[1] || Pending[2] != Sync[2] || Pending[3] != Sync[3])
                {
                    Pending.RemoveAt(0);
                    continue;
                }
                int length = Pending[4];
                if (length < 3)
                {
                    Pending.RemoveRange(0, 4);
                    continue;
                }
                if (Pending.Count < length + 4)
                    break;
                byte[] frame = Pending.GetRange(4, length).ToArray();
                Pending.RemoveRange(0, length + 4);
                if (Checksum(frame, length - 1) == frame[length - 1])
                    frames.Add(frame);
                else
                    Console.Error.WriteLine("ReceiverDevice: checksum error, frame dropped");
            }
            return frames;
        }

        public static byte Checksum(byte[] frame, int count)
        {
            long sum = 0;
            for (int i = 0; i < count; i++)
                sum += frame[i];
            return (byte)sum;
        }
    }

    /// <summary>Writes frames to the line: sync, length, body, checksum.</summary>
    public class FrameLink
    {
        private readonly Stream Output;
        private readonly object WriteLock = new object();

        public FrameLink(Stream output)
        {
            Output = output;
        }

        public virtual void Send(List<byte> body)
        {
            List<byte> frame = new List<byte>(body);
            frame.Insert(0, (byte)(body.Count + 2));
            frame.Add(FrameReader.Checksum(frame.ToArray(), frame.Count));
            frame.InsertRange(0, FrameReader.Sync);
            lock (WriteLock)
            {
                Console.Error.WriteLine("   <- " + BitConverter.ToString(frame.ToArray(), 4));
                Output.Write(frame.ToArray(), 0, frame.Count);
                Output.Flush();
            }
            // A radio answer takes a moment; the pause also keeps the replies apart on the line.
            Thread.Sleep(15);
        }
    }
}
