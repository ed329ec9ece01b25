/*
 * Provides the devices that sit on the port side for the UI tests. Engraver runs the engraver
 * script under bash on a named port and collects its standard output. RawDevice joins a port name
 * to a second pseudo-terminal through socat and writes queued byte replies back. Tests create both
 * in using blocks before the code under test opens the port, and dispose them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace FirmwareCenter.Tests
{
    /// <summary>The engraver stand-in (stubs/engraver.sh), started in the current working folder.</summary>
    public sealed class Engraver : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Holds every line the script has printed for the life of the process; WaitForOutput
        /// searches all of it, so earlier lines still match.
        /// </summary>
        readonly List<string> output = new List<string>();

        /// <summary>
        /// Walks up from the folder of the test binaries to the first ancestor that contains a
        /// stubs folder.
        /// </summary>
        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public Engraver(string port, string arguments)
        {
            // The port and arguments follow the script path directly. Standard input stays open
            // for the power and quit commands.
            process = Process.Start(new ProcessStartInfo("bash", $"\"{RepoRoot}/stubs/engraver.sh\" {port} {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Environment.CurrentDirectory,
            });
            // Output arrives on another thread, so the list is locked both when adding and when
            // searching. A null Data value marks the end of the stream and is skipped.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
            // The constructor returns only after the script prints its model line, waiting up to
            // 30 seconds, so the port exists before a test opens it.
            if (!WaitForOutput("engraver: model", 30000))
                throw new Exception("engraver stand-in did not start");
        }

        public bool WaitForOutput(string text, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            // Polls every 50 ms against a wall-clock deadline and returns false on timeout instead
            // of throwing.
            while (DateTime.Now < end)
            {
                lock (output)
                    if (output.Any(l => l.Contains(text))) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        public void PowerCycle() => process.StandardInput.WriteLine("power");

        public void Dispose()
        {
            // Asks the script to quit and waits up to five seconds; the process is not forced to
            // end.
            process.StandardInput.WriteLine("quit");
            process.WaitForExit(5000);
        }
    }

    /// <summary>
    /// A link COM&lt;n&gt; whose far end answers each write it receives with the next of the given
    /// raw replies, for the reply forms a real engraver does not send.
    /// </summary>
    public sealed class RawDevice : IDisposable
    {
        readonly Process socat;
        readonly FileStream end;

        public RawDevice(string port, params byte[][] replies)
        {
            // Creates two linked pseudo-terminals: the code under test opens the port name, and
            // this class reads and writes the ".raw" end.
            socat = Process.Start(new ProcessStartInfo("socat", $"PTY,link={port},raw,echo=0 PTY,link={port}.raw,raw,echo=0") { UseShellExecute = false });
            // Waits at most 100 × 50 ms, five seconds in all, for socat to create both links.
            for (int i = 0; i < 100 && !(File.Exists(port) && File.Exists(port + ".raw")); i++)
                Thread.Sleep(50);
            // A buffer size of 1 turns off FileStream buffering, so each reply reaches the link as
            // soon as it is written.
            end = new FileStream(port + ".raw", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            var queue = new Queue<byte[]>(replies);
            // Only this background thread touches the queue after construction, and it does not
            // keep the test process alive.
            new Thread(() =>
            {
                var buffer = new byte[256];
                try
                {
                    // Sends one queued reply, in order, for each read that returns data. Once the
                    // queue is empty the thread stops reading, so later writes get no answer.
                    while (queue.Count > 0 && end.Read(buffer, 0, buffer.Length) > 0)
                    {
                        var reply = queue.Dequeue();
                        end.Write(reply, 0, reply.Length);
                        end.Flush();
                    }
                }
                catch (Exception)
                {
                    // Disposed.
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit(2000);
        }
    }
}
