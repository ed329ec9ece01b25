// Stand-in for System.IO.Ports.SerialPort, compiled only when not building on Windows: Mono's
// cannot open a pseudo-terminal and never raises DataReceived. A port is a link named COM<n> in
// the working folder (a pseudo-terminal made by socat, see stubs/engraver.sh); it is opened as a
// file, read on a background thread into a buffer, and DataReceived is raised after each read.
// Baud rate, parity and DTR mean nothing to a pseudo-terminal: they are kept and ignored.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.IO.Ports
{
    public enum Parity { None, Odd, Even, Mark, Space }

    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);

    public class SerialPort
    {
        /// <summary>One per Open, so a reader left over from an earlier Open never reads for a later one.</summary>
        class Session
        {
            // Reading and writing through one FileStream from two threads races on its buffer.
            public FileStream stream, writer;
            public Thread reader;
            public volatile bool running = true;
        }

        readonly List<byte> buffer = new List<byte>();
        readonly object writeLock = new object();
        Session session;

        public string PortName { get; set; } = "COM1";
        public int BaudRate { get; set; } = 9600;
        public bool DtrEnable { get; set; }
        public Parity Parity { get; set; }
        public bool IsOpen => session != null;

        public event SerialDataReceivedEventHandler DataReceived;

        public void Open()
        {
            if (IsOpen)
                throw new InvalidOperationException("The port is already open.");
            string path = Path.Combine(Environment.CurrentDirectory, PortName);
            if (!File.Exists(path))
                throw new IOException($"The port '{PortName}' does not exist.");
            // Raw bytes, and reads that give up after 0.1 s so that Close can stop the reader.
            RunStty(path);
            var s = new Session
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1),
                writer = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1),
            };
            lock (buffer)
                buffer.Clear();
            s.reader = new Thread(() => ReadLoop(s)) { IsBackground = true, Name = "SerialPort " + PortName };
            session = s;
            s.reader.Start();
        }

        static void RunStty(string path)
        {
            try
            {
                using (var p = Process.Start(new ProcessStartInfo("stty", $"-F \"{path}\" raw -echo min 0 time 1")
                { UseShellExecute = false, RedirectStandardError = true }))
                    p.WaitForExit(5000);
            }
            catch
            {
                // Not a terminal (a plain file): nothing to set.
            }
        }

        void ReadLoop(Session s)
        {
            var chunk = new byte[4096];
            while (s.running)
            {
                int n;
                try
                {
                    n = s.stream.Read(chunk, 0, chunk.Length);
                }
                catch
                {
                    return;
                }
                if (n <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                lock (buffer)
                {
                    for (int i = 0; i < n; i++)
                        buffer.Add(chunk[i]);
                    Monitor.PulseAll(buffer);
                }
                DataReceived?.Invoke(this, new SerialDataReceivedEventArgs());
            }
        }

        public void Close()
        {
            var s = session;
            if (s == null)
                return;
            session = null;
            s.running = false;
            // A DataReceived handler may close the port from the reader thread itself.
            if (s.reader != Thread.CurrentThread)
                s.reader.Join(2000);
            lock (writeLock)
            {
                foreach (var stream in new[] { s.writer, s.stream })
                {
                    try
                    {
                        stream.Dispose();
                    }
                    catch (IOException)
                    {
                        // The far end is gone (device unplugged): what was left unwritten is dropped.
                    }
                }
            }
            lock (buffer)
                Monitor.PulseAll(buffer);
        }

        public int BytesToRead
        {
            get
            {
                lock (buffer)
                    return buffer.Count;
            }
        }

        /// <summary>Waits for at least one byte, then gives what the buffer holds, up to count.</summary>
        public int Read(byte[] data, int offset, int count)
        {
            lock (buffer)
            {
                while (buffer.Count == 0)
                {
                    if (!IsOpen)
                        throw new InvalidOperationException("The port is closed.");
                    Monitor.Wait(buffer);
                }
                int n = Math.Min(count, buffer.Count);
                buffer.CopyTo(0, data, offset, n);
                buffer.RemoveRange(0, n);
                return n;
            }
        }

        /// <summary>Goes out at once; safe from two threads, a whole call at a time.</summary>
        public void Write(byte[] data, int offset, int count)
        {
            lock (writeLock)
            {
                var s = session;
                if (s == null)
                    throw new InvalidOperationException("The port is closed.");
                s.writer.Write(data, offset, count);
                s.writer.Flush();
            }
        }
    }
}
