// Stand-in for a BRALADEX engraver on the far end of the serial link (a device: not rebuilt, only
// played plainly enough for the program's code to run). It answers the firmware's probe with the
// model and version given on its command line and, after the restart prefix, plays the STC8
// bootloader that STC_ISP.ISP drives, keeping what is flashed in a 64 KiB image that it writes to
// <port>.flash (and the hardware option frame to <port>.option).
// Started by engraver.sh: Engraver.exe DEVICE-END MODEL VERSION [options]
//   --bootloader      start in the bootloader (a machine whose last flash failed)
//   --ignore-prefix   the firmware ignores the restart prefix; only a power cycle reaches the bootloader
//   --silent-after N  stop answering after N bootloader frames, until the next power cycle
//   --mcu ID          report this MCU id (hex) instead of 0xF654 (STC8A4K32S2A12)
// Lines on standard input: "power" cycles the power, "quit" ends it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

class Engraver
{
    enum State { Firmware, WaitSync, Isp, Silent }

    static readonly byte[] Probe = { 0xff, 0x09, 0x5a, 0xa5 };
    static readonly byte[] SecondQuery = { 0xff, 0xaa, 0x08, 0x01, 0x01, 0x5a, 0xa5, 0x55 };

    readonly object gate = new object();
    readonly List<byte> input = new List<byte>();
    readonly byte[] flash = Enumerable.Repeat((byte)0x00, 0x10000).ToArray();
    Stream link;
    string port;
    byte model;
    int major, minor;
    bool broken, ignorePrefix;
    int silentAfter = -1, frames;
    int mcu = 0xF654;
    State state;

    static void Main(string[] args)
    {
        var e = new Engraver();
        e.port = args[0].EndsWith(".engraver") ? args[0].Substring(0, args[0].Length - 9) : args[0];
        e.model = byte.Parse(args[1]);
        var version = args[2].Split('.');
        e.major = int.Parse(version[0]);
        e.minor = version.Length > 1 ? int.Parse(version[1]) : 0;
        for (int i = 3; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--bootloader": e.broken = true; break;
                case "--ignore-prefix": e.ignorePrefix = true; break;
                case "--silent-after": e.silentAfter = int.Parse(args[++i]); break;
                case "--mcu": e.mcu = int.Parse(args[++i].Replace("0x", ""), NumberStyles.HexNumber); break;
                default: throw new ArgumentException("unknown option " + args[i]);
            }
        }
        // Answer once into nothing first, so that the first real answer is not slowed by the JIT:
        // the program waits only 50 ms for it.
        e.link = Stream.Null;
        e.input.AddRange(Probe.Concat(SecondQuery));
        while (e.input.Count > 0 && e.Step()) { }
        e.state = e.broken ? State.WaitSync : State.Firmware;
        e.link = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        new Thread(e.ReadLink) { IsBackground = true }.Start();
        Console.WriteLine($"engraver: model {e.model}, firmware {args[2]}, on {e.port}, {e.state}");
        string line;
        while ((line = Console.ReadLine()) != "quit")
        {
            if (line == null)
                Thread.Sleep(Timeout.Infinite);
            else if (line.Trim() == "power")
                e.PowerCycle();
        }
    }

    /// <summary>On power-up the chip's bootloader listens for the 0x7F sync before the firmware runs.</summary>
    void PowerCycle()
    {
        lock (gate)
        {
            input.Clear();
            frames = 0;
            state = State.WaitSync;
            Console.WriteLine("engraver: power cycled");
        }
    }

    void ReadLink()
    {
        var chunk = new byte[4096];
        while (true)
        {
            int n = link.Read(chunk, 0, chunk.Length);
            if (n <= 0) { Thread.Sleep(10); continue; }
            lock (gate)
            {
                input.AddRange(chunk.Take(n));
                while (input.Count > 0 && Step()) { }
            }
        }
    }

    void Send(params byte[] data)
    {
        link.Write(data, 0, data.Length);
        link.Flush();
    }

    bool StartsWith(byte[] seq) => input.Count >= seq.Length && input.Take(seq.Length).SequenceEqual(seq);

    bool IsPartOf(params byte[][] seqs) => seqs.Any(s => input.Count < s.Length && s.Take(input.Count).SequenceEqual(input));

    /// <summary>Handles what stands at the head of the input; false when more bytes are needed.</summary>
    bool Step()
    {
        switch (state)
        {
            case State.Firmware: return FirmwareStep();
            case State.WaitSync:
                if (input[0] == 0x7F)
                {
                    input.Clear();
                    state = State.Isp;
                    SendStatus();
                    return false;
                }
                if (!broken)
                {
                    // No sync at power-up: the firmware runs and takes this byte.
                    state = State.Firmware;
                    return true;
                }
                input.RemoveAt(0);
                return true;
            case State.Isp: return IspStep();
            default:
                input.Clear();
                return false;
        }
    }

    bool FirmwareStep()
    {
        byte[] prefix = model == 14 ? new byte[] { 0xaa, 0xaa, 0xaa, 0xaa } : new byte[] { 0xff, 0xaa, 0xaa, 0xaa };
        if (StartsWith(Probe))
        {
            input.RemoveRange(0, Probe.Length);
            // The old MASTER tells its version in byte 3; the 2019 models only on a second query;
            // models 1, 11 and 13 tell none; the newer ones (and any other) in the 8-byte form.
            if (model == 14)
                Send(0xff, 0x02, model, (byte)major);
            else if (new byte[] { 1, 11, 13, 20, 21 }.Contains(model))
                Send(0xff, 0x02, model, 0x01);
            else
                Send(0xff, 0x02, model, 0x01, 0x01, (byte)major, (byte)minor, 0x01);
            return true;
        }
        if (StartsWith(SecondQuery))
        {
            input.RemoveRange(0, SecondQuery.Length);
            if (model == 20 || model == 21)
                Send(0xff, 0xaa, 0x08, 0x01, 0x01, 0x5a, 0xa5, (byte)major, 0x55);
            return true;
        }
        if (StartsWith(prefix))
        {
            input.RemoveRange(0, prefix.Length);
            if (!ignorePrefix)
            {
                state = State.WaitSync;
                Console.WriteLine("engraver: restarting into the bootloader");
            }
            return true;
        }
        if (IsPartOf(Probe, SecondQuery, prefix))
            return false;
        input.RemoveAt(0);
        return true;
    }

    bool IspStep()
    {
        // Stray sync (0x7F) and keep-alive (0xFE) bytes between frames are ignored.
        while (input.Count > 0 && input[0] != 0x46)
            input.RemoveAt(0);
        if (input.Count < 5)
            return false;
        if (input[1] != 0xB9 || input[2] != 0x6A || input[3] != 0x00)
        {
            input.RemoveAt(0);
            return true;
        }
        int total = input[4] + 2;
        if (input.Count < total)
            return false;
        var frame = input.Take(total).ToArray();
        input.RemoveRange(0, total);
        int sum = 0;
        for (int i = 2; i < total - 3; i++)
            sum += frame[i];
        if (frame[total - 1] != 0x16 || frame[total - 3] != (byte)(sum >> 8) || frame[total - 2] != (byte)sum)
        {
            Console.WriteLine("engraver: bad frame checksum");
            return true;
        }
        if (silentAfter >= 0 && ++frames > silentAfter)
        {
            silentAfter = -1;
            state = State.Silent;
            Console.WriteLine("engraver: stopped answering");
            return false;
        }
        Command(frame.Skip(5).Take(total - 8).ToArray());
        return true;
    }

    void Command(byte[] p)
    {
        switch (p[0])
        {
            case 0x00:
                // Counts of the clock at each (coarse, fine) trial point, in units of 57600/2 Hz.
                var reply = new List<byte> { 0x00, p[1] };
                for (int i = 0; i < p[1]; i++)
                {
                    int count = (int)Math.Round(ClockHz(p[2 + 2 * i], p[3 + 2 * i]) * 2 / 57600);
                    reply.Add((byte)(count >> 8));
                    reply.Add((byte)count);
                }
                Reply(reply.ToArray());
                break;
            case 0x01: Reply(0x01); break;
            case 0x05: Reply(0x05); break;
            case 0x03:
                for (int i = 0; i < flash.Length; i++)
                    flash[i] = 0xFF;
                Reply(0x03, 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06);
                break;
            case 0x26:
            case 0x06: Reply(0x06, 0x54); break;
            case 0x22:
            case 0x02:
            case 0xA2:
            case 0x82:
                Array.Copy(p, 5, flash, p[1] * 256 + p[2], p.Length - 5);
                Reply(0x02, 0x54);
                break;
            case 0x04:
                File.WriteAllBytes(port + ".flash", flash);
                File.WriteAllBytes(port + ".option", p);
                Reply(0x04, 0x54);
                Console.WriteLine("engraver: flashed, image in " + port + ".flash");
                break;
            case 0xFF:
                broken = false;
                state = State.Firmware;
                Console.WriteLine("engraver: running the firmware");
                break;
        }
    }

    /// <summary>The chip's own clock: 16 MHz at coarse 0, 50 kHz a coarse step, 12.5 kHz a fine step.</summary>
    static double ClockHz(int coarse, int fine) => 16e6 + coarse * 50e3 + fine * 12.5e3;

    void SendStatus()
    {
        var p = new byte[42];
        p[0] = 0x50;
        int count = (int)Math.Round(24e6 * 2 / 57600);   // in units of 57600/2 Hz, as the trial counts
        p[13] = (byte)(count >> 8);
        p[14] = (byte)count;
        p[20] = (byte)(mcu >> 8);
        p[21] = (byte)mcu;
        Reply(p);
    }

    /// <summary>46 B9 68 00 len payload sumH sumL 16, the sum over byte 2 to the payload's end.</summary>
    void Reply(params byte[] p)
    {
        var f = new byte[p.Length + 8];
        f[0] = 0x46; f[1] = 0xB9; f[2] = 0x68; f[3] = 0x00;
        f[4] = (byte)(f.Length - 2);
        p.CopyTo(f, 5);
        int sum = 0;
        for (int i = 2; i < f.Length - 3; i++)
            sum += f[i];
        f[f.Length - 3] = (byte)(sum >> 8);
        f[f.Length - 2] = (byte)sum;
        f[f.Length - 1] = 0x16;
        Send(f);
    }
}
