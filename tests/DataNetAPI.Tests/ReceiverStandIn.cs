// Test stand-in for the USB receiver: the master side of a pseudo terminal whose slave device the
// coordinator opens as its serial port. It records every frame the PC sends, answers the PC hello
// with a receiver hello, acknowledges each command, reports commands for a logger as delivered
// (op 0x24 with the message sequence) and sends what the logger answers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace DataNetAPI.Tests
{
    public sealed class ReceiverStandIn : IDisposable
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, uint nfds, int timeout);

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd { public int fd; public short events; public short revents; }

        public static readonly byte[] Sync = { 0xA1, 0x2B, 0xC3, 0x4D };
        private readonly int Master;
        private readonly Thread Reader;
        private volatile bool Stopped;
        private readonly List<byte> Pending = new List<byte>();
        public readonly List<byte[]> Received = new List<byte[]>();
        public string PortName { get; }
        /// <summary>Answer to the PC hello (a whole frame with sync header), or null for no answer.</summary>
        public byte[] HelloAnswer;
        /// <summary>The logger's answers (whole frames) to a command frame of the PC, or null.</summary>
        public Func<byte[], byte[][]> Logger;

        public ReceiverStandIn()
        {
            Master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            if (Master < 0 || grantpt(Master) != 0 || unlockpt(Master) != 0)
                throw new InvalidOperationException("no pseudo terminal");
            PortName = Marshal.PtrToStringAnsi(ptsname(Master));
            Reader = new Thread(ReadLoop) { IsBackground = true };
            Reader.Start();
        }

        /// <summary>Frames a payload (op code first) as the receiver sends it: sync, length, payload, checksum.</summary>
        public static byte[] Frame(params byte[] payload)
        {
            List<byte> f = new List<byte>(Sync);
            f.Add((byte)(payload.Length + 2));
            f.AddRange(payload);
            int sum = 0;
            for (int i = 4; i < f.Count; i++) sum += f[i];
            f.Add((byte)sum);
            return f.ToArray();
        }

        public void Send(byte[] frame)
        {
            write(Master, frame, (IntPtr)frame.Length);
        }

        /// <summary>Waits until a frame the PC sent satisfies the predicate.</summary>
        public byte[] WaitFor(Predicate<byte[]> match, int ms = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                lock (Received)
                    foreach (byte[] f in Received)
                        if (match(f)) return f;
                Thread.Sleep(20);
            }
            return null;
        }

        private void ReadLoop()
        {
            byte[] buf = new byte[512];
            while (!Stopped)
            {
                PollFd p = new PollFd { fd = Master, events = 1 };
                if (poll(ref p, 1, 100) <= 0 || (p.revents & 1) == 0)
                {
                    Thread.Sleep(20); // the slave is closed between two opens
                    continue;
                }
                int n = read(Master, buf, (IntPtr)buf.Length);
                if (n <= 0) continue;
                for (int i = 0; i < n; i++) Pending.Add(buf[i]);
                Split();
            }
        }

        // Cuts complete frames (sync, length, length-1 more bytes) out of the pending bytes.
        private void Split()
        {
            while (true)
            {
                int start = IndexOfSync();
                if (start < 0 || Pending.Count < start + 5) return;
                int len = Pending[start + 4];
                if (Pending.Count < start + 4 + len) return;
                byte[] frame = Pending.GetRange(start, 4 + len).ToArray();
                Pending.RemoveRange(0, start + 4 + len);
                lock (Received) Received.Add(frame);
                ThreadPool.QueueUserWorkItem(_ => Answer(frame));
            }
        }

        // Frame of a command: sync, length, op, network ID (2), route count, route (2 each),
        // message sequence, parameters, checksum. Hello, shutdown, ACK+route table and ACK/NACK
        // frames of the PC are not acknowledged. Each answer comes a little later, as over radio.
        private void Answer(byte[] frame)
        {
            Thread.Sleep(30);
            byte op = frame[5];
            if (op == 0x11)
            {
                if (HelloAnswer != null) Send(HelloAnswer);
                return;
            }
            if (op == 0x15 || op == 0x16 || (op >= 0x31 && op <= 0x33))
                return;
            Send(Frame(0x31, 0));
            Thread.Sleep(30);
            int seq = frame.Length > 9 ? 9 + 2 * frame[8] : 0;
            if ((frame[6] != 0 || frame[7] != 0) && seq < frame.Length - 1)
                Send(Frame(0x24, frame[6], frame[7], frame[seq], 1));
            byte[][] replies = Logger?.Invoke(frame);
            if (replies != null)
                foreach (byte[] reply in replies)
                {
                    Thread.Sleep(30);
                    Send(reply);
                }
        }

        private int IndexOfSync()
        {
            for (int i = 0; i + 3 < Pending.Count; i++)
                if (Pending[i] == Sync[0] && Pending[i + 1] == Sync[1] && Pending[i + 2] == Sync[2] && Pending[i + 3] == Sync[3])
                    return i;
            return -1;
        }

        public void Dispose()
        {
            Stopped = true;
            Reader.Join(1000);
            close(Master);
        }
    }
}
