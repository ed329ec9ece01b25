/*
 * Runs the shared ISP instance through whole programming runs and checks the log, the images
 * written to the working folder and the file loaders. Start sets the port, baud rate and chip,
 * then loads the config. Its handlers add log text to info and complete result on the first status
 * report, and the run starts after that. Tests wait on result and then read COM3.flash and
 * COM3.option from dir. xUnit builds a new instance for each test, so dir, info and result are
 * fresh each time, and Dispose disposes the singleton after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using STC_ISP;
using Xunit;

namespace FirmwareCenter.Tests
{
    public class IspTests : IDisposable
    {
        readonly string dir = Ui.NewWorkDir();
        readonly List<string> info = new List<string>();
        /// <summary>
        /// Completed only by the first status report: TrySetResult ignores later ones, so a test
        /// sees the first outcome the run announced.
        /// </summary>
        readonly TaskCompletionSource<(IspResult, FailReason)> result = new TaskCompletionSource<(IspResult, FailReason)>();

        public void Dispose() => ISP.GetInstance().Dispose();

        /// <summary>
        /// The fixed seed gives each payload the same bytes on every run, and different seeds keep
        /// the code, EEPROM and key apart.
        /// </summary>
        static byte[] Random(int length, int seed)
        {
            var data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        ISP Start(IspConfig config)
        {
            config.portName = "COM3";
            config.baudRate = 115200;
            config.targetMCU = new TargetMCU(MCU.STC8A4K32S2A12);
            var isp = ISP.GetInstance();
            // info is locked here and in Log because the run adds text while the test thread reads
            // it. Progress reports are ignored.
            isp.Load(config, new Events
            {
                OnInfoChange = s => { lock (info) info.Add(s); },
                OnProgressChange = p => { },
                OnStatusChange = (r, reason) => result.TrySetResult((r, reason)),
            });
            isp.Start();
            return isp;
        }

        string Log() { lock (info) return string.Concat(info); }

        [Fact]
        public void KeyGoesFirstThenCodeAndEepromAtTheirAddresses()
        {
            byte[] code = Random(700, 1), eeprom = Random(300, 2);
            using (new Engraver("COM3", "23 6.2 --bootloader"))
            {
                Start(new IspConfig { code = code, eeprom = eeprom, eepromStartAddress = 0x8000, key = Random(256, 3), notEraseEepromNextTime = true });
                Assert.True(result.Task.Wait(10000));
                Assert.Equal((IspResult.success, FailReason.NULL), result.Task.Result);
            }
            var log = Log();
            // The key's log line must come before the code's, so the key is written first.
            Assert.True(log.IndexOf("Writting Key...") < log.IndexOf("Writting Code..."), log);
            var image = File.ReadAllBytes(Path.Combine(dir, "COM3.flash"));
            // The 700 code bytes must be followed by 324 bytes of 0xFF up to 1024. The 300 EEPROM
            // bytes at 0x8000 need 212 more up to 512. Each area therefore rounds up to whole
            // 512-byte blocks.
            Assert.Equal(code.Concat(Enumerable.Repeat((byte)0xFF, 324)), image.Take(1024));
            Assert.Equal(eeprom.Concat(Enumerable.Repeat((byte)0xFF, 212)), image.Skip(0x8000).Take(512));
            Assert.Equal(253, File.ReadAllBytes(Path.Combine(dir, "COM3.option"))[37]);
        }

        [Fact]
        public void DetectingTheChipOnlyWritesNothing()
        {
            using (new Engraver("COM3", "23 6.2 --bootloader"))
            {
                Start(new IspConfig { code = Random(512, 5), deceteMcuOnly = true });
                Assert.True(result.Task.Wait(10000));
                Assert.Equal((IspResult.success, FailReason.NULL), result.Task.Result);
            }
            // Detection alone must still report the frequency, but it must neither erase nor leave
            // a flash image behind.
            Assert.Contains("Target MCU freqency:23990400Hz", Log());
            Assert.DoesNotContain("Erasing", Log());
            Assert.False(File.Exists(Path.Combine(dir, "COM3.flash")));
        }

        [Fact]
        public void HintShowsAfterTwoSecondsWithoutAnswer()
        {
            using (new Engraver("COM3", "23 6.2 --ignore-prefix"))
            {
                var isp = Start(new IspConfig { code = Random(512, 6), prefix = new byte[] { 0xff, 0xaa, 0xaa, 0xaa }, hint = "Cycle the power." });
                // At 1.5 s the hint must be absent. At 2.5 s it must be the last log text, with
                // the run still detecting and no result. So the hint fires between those marks
                // without ending detection.
                System.Threading.Thread.Sleep(1500);
                Assert.DoesNotContain("Cycle the power.", Log());
                System.Threading.Thread.Sleep(1000);
                Assert.EndsWith("Cycle the power.", Log());
                Assert.Equal(Status.detecting, isp.status);
                Assert.False(result.Task.IsCompleted);
            }
        }

        [Fact]
        public void LoadsIntelHexAndBinFilesPaddedTo512()
        {
            // Two data records leave a gap: 16 bytes at 0x0000 and 4 bytes at 0x0020. Bytes 0x10
            // to 0x1F must read 0, but everything after the last record up to 512 reads 0xFF. The
            // fill inside the data therefore differs from the padding after it.
            File.WriteAllLines("a.hex", new[]
            {
                ":020000040000FA",
                ":10000000000102030405060708090A0B0C0D0E0F78",
                ":04002000DEADBEEFB4",
                ":00000001FF",
            });
            var hex = ISP.LoadHexFile("a.hex");
            Assert.Equal(512, hex.Length);
            Assert.Equal(Enumerable.Range(0, 16).Select(i => (byte)i), hex.Take(16));
            Assert.All(hex.Skip(16).Take(16), b => Assert.Equal(0, b));
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, hex.Skip(32).Take(4));
            Assert.All(hex.Skip(36), b => Assert.Equal(0xFF, b));

            File.WriteAllBytes("a.bin", Random(700, 7));
            var bin = ISP.LoadBinFile("a.bin");
            // 700 bytes round up to 1024, while exactly 512 stays 512, so no extra block is added
            // when the length already fits.
            Assert.Equal(1024, bin.Length);
            Assert.Equal(File.ReadAllBytes("a.bin"), bin.Take(700));
            Assert.All(bin.Skip(700), b => Assert.Equal(0xFF, b));
            File.WriteAllBytes("b.bin", Random(512, 8));
            Assert.Equal(512, ISP.LoadBinFile("b.bin").Length);
        }
    }
}
