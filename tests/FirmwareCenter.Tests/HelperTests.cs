/*
 * Covers the device model, config, log, compression, web, file, text, geometry and threading
 * helpers by calling each one directly and pinning its output against small worked inputs. Tests
 * that touch files call NewWorkDir first and then use relative names. Only the ThreadHelper part
 * and the LinkLabel check use Windows Forms controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BRALADEX;
using Newtonsoft.Json;
using Tool;
using Xunit;

namespace FirmwareCenter.Tests
{
    /// <summary>Settings, log, zip, web, device model and the small helpers.</summary>
    public class HelperTests
    {
        [Fact]
        public void DeviceNamesEachModelAndDescribesTheVirtualOne()
        {
            // The name comes from the model alone. A version of 6.25m is named "6.3", so the
            // midpoint is rounded up rather than to even.
            Assert.Equal("BRALADEX MASTER 2 Plus", new Device(Model.MASTER_2_Plus, 1, 6.25m, 0).name);
            Assert.Equal("6.3", new Device(Model.MASTER_2_Plus, 1, 6.25m, 0).firmVerName);
            // Enum values ordered by their byte value map to these names. Two values share the
            // name BRALADEX MASTER 1, so a name does not identify a single model.
            Assert.Equal(new[] { "BRALADEX BL", "BRALADEX KZ", "BRALADEX FKZ", "BRALADEX MASTER 1", "BRALADEX KZ 2019", "BRALADEX BL 2019", "BRALADEX MASTER 1", "BRALADEX MASTER 2", "BRALADEX MASTER 2 Plus", "BRALADEX MASTER 2 Max", "BRALADEX MASTER 2 Mini" },
                Enum.GetValues(typeof(Model)).Cast<Model>().OrderBy(m => (byte)m).Select(m => new Device(m, 1, 1, 0).name));
            // A value outside the enum throws a plain Exception instead of falling back to a
            // default name.
            Assert.Equal("new device model, name it.", Assert.Throws<Exception>(() => new Device((Model)99, 1, 1, 0)).Message);

            var v = Device.CreatVirtualDevice();
            // The virtual device is fixed to MASTER 2 at version 6.0 with these sizes, and the
            // next assertion pins its feature flags.
            Assert.Equal((Model.MASTER_2, "BRALADEX MASTER 2", "6.0", 2300, 6900, 0.075f, new SizeF(172.5f, 172.5f)),
                (v.model, v.name, v.firmVerName, v.maxWidth, v.maxStepY, v.mmPerPixel, v.maxWorkSize));
            Assert.True(v.supportCNC && v.supportLaserPwm && !v.supportBattery && !v.supportHeartBeat);

            var s = new Setting { motorSpeed = 1, previewSpeed = 2, weakLevel = 3, senseLevel = 4, carvingTime = 5, pwmValue = 6 };
            // ToString prints name:value pairs joined by CRLF in its own order, not in the order
            // the fields are set.
            Assert.Equal("carvingTime:5\r\npwmValue:6\r\nweakLevel:3\r\nsenseLevel:4\r\nmotorSpeed:1\r\npreviewSpeed:2", s.ToString());
        }

        [Fact]
        public void ConfigJsonShapesRoundTrip()
        {
            // An empty object still yields an ispInfo with failed false.
            Assert.False(JsonConvert.DeserializeObject<LocalConfig>("{}").ispInfo.failed);
            var local = JsonConvert.DeserializeObject<LocalConfig>("{\"ispInfo\":{\"failed\":true,\"deviceName\":\"BRALADEX MASTER 1\",\"log\":\"x\"}}");
            Assert.Equal((true, "BRALADEX MASTER 1"), (local.ispInfo.failed, local.ispInfo.deviceName));
            // Serialization writes failed, deviceName and log in that order, which is the exact
            // file text that FlashTests asserts after a successful flash.
            Assert.Equal("{\"ispInfo\":{\"failed\":true,\"deviceName\":\"BRALADEX MASTER 1\",\"log\":\"x\"}}", JsonConvert.SerializeObject(local));

            var remote = JsonConvert.DeserializeObject<BRALADEX.RemoteConfig>(
                "{\"windows\":{\"server\":{\"ip_v1\":\"h\",\"port_v1\":9},\"update\":{\"enable\":true,\"targetVersionCode\":[1,2]}," +
                "\"imageBroadcasts\":[{\"targetDevice\":[\"a\"]}],\"links\":{\"feedbackURL\":\"u\"}}}");
            // The nested server, broadcast and link sections map by their JSON names, including
            // the _v1 suffixes.
            Assert.Equal((9, "a", "u"), (remote.windows.server.port_v1, remote.windows.imageBroadcasts[0].targetDevice[0], remote.windows.links.feedbackURL));
            Assert.Equal(new[] { 1, 2 }, remote.windows.update.targetVersionCode);
            Assert.Contains("\"port_v1\":9", JsonConvert.SerializeObject(remote));
        }

        [Fact]
        public void ConfigTextRoundTripsThroughAFile()
        {
            Ui.NewWorkDir();
            var config = new Config();
            config.AddOrModify("port", "COM3");
            config.AddOrModify("speed", "5");
            // Setting a key again replaces its value in place, so speed keeps its position after
            // port.
            config.AddOrModify("speed", "7");
            config.AddOrModify("gone", "x");
            config.Delete("gone");
            config.Save("a.cfg");
            var read = new Config(File.ReadAllText("a.cfg"));
            Assert.Equal("<port> = <COM3>;\r\n<speed> = <7>;\r\n", read.GetAllConfig());
            // An absent key reads as an empty string, and Contains reports false for it.
            Assert.Equal("", read.GetConfig("gone"));
            Assert.False(read.Contains("gone"));

            var parsed = new Config("<a> = <1>; <a> = <2>; <b> = 3; c = <4>; <d> <5>; <e> = <>;");
            // Only entries in the form <key> = <value>; are kept. The b, c and d entries each miss
            // a bracket or the equals sign, and the repeated a keeps its first value. An empty
            // value is allowed, as e shows.
            Assert.Equal("<a> = <1>;\r\n<e> = <>;\r\n", parsed.GetAllConfig());
        }

        [Fact]
        public void LogAppendsAndSlimsToTheLastBytes()
        {
            Ui.NewWorkDir();
            File.WriteAllText("a.log", "old line\r\n");
            var log = new Log("a.log");
            log.d("started");
            log.e("broke");
            log.Close();
            var lines = File.ReadAllLines("a.log");
            // Opening a log appends to the existing file.
            Assert.Equal("old line", lines[0]);
            // Each entry is a timestamp with milliseconds, then three spaces, then the text.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}   started$", lines[1]);
            Assert.EndsWith("   >ERROR<   broke", lines[2]);
            // Close writes an end marker as the last line.
            Assert.EndsWith(">>>>>>>>>>>>>>>>>>LOG FILE END<<<<<<<<<<<<<<<<<<", lines[3]);

            File.WriteAllText("b.log", new string('x', 100) + "0123456789");
            log = new Log("b.log");
            // The 110-byte file is under the 200-byte limit, so nothing changes.
            log.SlimToLimit(200, 10);
            Assert.Equal(110, new FileInfo("b.log").Length);
            // Over the 50-byte limit, only the last 10 bytes survive, placed after a notice line
            // with today's date; the new entry is appended after them.
            log.SlimToLimit(50, 10);
            log.d("next");
            log.Flush();
            log.Close();
            var text = File.ReadAllText("b.log");
            Assert.StartsWith("Earlier logs have been cleaned up at " + DateTime.Now.ToString("yyyy-MM-dd") + ".\r\n0123456789", text);
            Assert.Contains("   next\r\n", text);
        }

        [Fact]
        public void ZipRoundTripsAndRefusesBadInput()
        {
            // The digits of i % 97 over 20000 values repeat every 97 numbers, so the packed form
            // must be under a quarter of the input size.
            var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Range(0, 20000).Select(i => i % 97)));
            var packed = ZipHelper.Compress(data);
            Assert.True(packed.Length < data.Length / 4);
            Assert.Equal(data, ZipHelper.Decompress(packed));
            // Empty input round-trips to an empty array.
            Assert.Empty(ZipHelper.Decompress(ZipHelper.Compress(new byte[0])));
            // Ten bytes that are not compressed data must throw rather than return a result.
            Assert.ThrowsAny<Exception>(() => ZipHelper.Decompress(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }));
        }

        [Fact]
        public void WebHelperTalksToAServerAndReportsFailure()
        {
            Ui.NewWorkDir();
            using (var server = new WebServer("http://127.0.0.1:18931/"))
            {
                // A non-ASCII body must come back unchanged through the synchronous, asynchronous,
                // concurrent and file download paths.
                server.Body = "配置 ok";
                Assert.Equal("配置 ok", WebHelper.DownloadString(server.Url + "a.json"));
                Assert.Equal("配置 ok", WebHelper.DownloadStringAsync(server.Url + "a.json").Result);
                // Two downloads at once both get the content.
                Assert.Equal(new[] { "配置 ok", "配置 ok" }, System.Threading.Tasks.Task.WhenAll(WebHelper.DownloadStringAsync(server.Url + "a.json"), WebHelper.DownloadStringAsync(server.Url + "a.json")).Result);
                Assert.True(WebHelper.DownloadFile(server.Url + "a.json", "got.json"));
                Assert.Equal("配置 ok", File.ReadAllText("got.json"));
                File.WriteAllText("up.txt", "上传 data");
                // UploadFile returns a success flag and the reply text; here the reply contains
                // the uploaded file's text.
                var (ok, reply) = WebHelper.UploadFile(server.Url + "upload.php", Path.GetFullPath("up.txt"));
                Assert.True(ok);
                Assert.Contains("上传 data", reply);
            }
            // Once the server is disposed, the same calls fail without throwing: they return empty
            // strings, false, and a false pair whose text names WebException.
            Assert.Equal("", WebHelper.DownloadString("http://127.0.0.1:18931/a.json"));
            Assert.Equal("", WebHelper.DownloadStringAsync("http://127.0.0.1:18931/a.json").Result);
            Assert.False(WebHelper.DownloadFile("http://127.0.0.1:18931/a.json", "got2.json"));
            var failed = WebHelper.UploadFile("http://127.0.0.1:18931/upload.php", Path.GetFullPath("up.txt"));
            Assert.False(failed.Item1);
            Assert.Contains("WebException", failed.Item2);
        }

        [Fact]
        public void FileAndTextHelpers()
        {
            Ui.NewWorkDir();
            // The bytes 200, 100 and 1 sum to 301, so only 301 matches.
            Assert.True(FileHelper.CheckFileSum(new byte[] { 200, 100, 1 }, 301));
            Assert.False(FileHelper.CheckFileSum(new byte[] { 200, 100, 1 }, 300));
            // Only the last extension is returned, in lower case; a name without a dot gives an
            // empty string.
            Assert.Equal((".gz", ""), (FileHelper.GetFileExtensionName("A.TAR.GZ"), FileHelper.GetFileExtensionName("README")));
            // A name after either \ or / comes back in lower case, and a bare name with no
            // separator gives an empty string.
            Assert.Equal(("a.png", "b.png", ""), (FileHelper.GetFileName(@"C:\x\A.png"), FileHelper.GetFileName("/x/B.PNG"), FileHelper.GetFileName("c.png")));
            File.WriteAllText("busy.txt", "");
            Assert.False(FileHelper.IsFileInUse("busy.txt"));
            // Another open stream makes the file count as in use, even one that shares read and
            // write access.
            using (new FileStream("busy.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Assert.True(FileHelper.IsFileInUse("busy.txt"));
            // A missing file also counts as in use.
            Assert.True(FileHelper.IsFileInUse("missing.txt"));

            var bytes = new byte[] { 1, 0xAB };
            // Each byte is followed by the separator, a space by default, so the result ends with
            // one; binary output is padded to eight digits.
            Assert.Equal(("01 AB ", "1,171,", "00000001-10101011-"), (bytes.ToString(ToStringHelper.DispType.Hex), bytes.ToString(ToStringHelper.DispType.Dec, ","), bytes.ToString(ToStringHelper.DispType.Bin, "-")));
            Assert.Equal("01 AB ", bytes.ToList().ToString(ToStringHelper.DispType.Hex));
            Assert.Equal(("0F", "00001111", "15"), (((byte)15).ToString(ToStringHelper.DispType.Hex), ((byte)15).ToString(ToStringHelper.DispType.Bin), ((byte)15).ToString(ToStringHelper.DispType.Dec)));
            // Only the first two bytes of the second array are appended.
            Assert.Equal(new byte[] { 1, 0xAB, 7, 8 }, bytes.Add(new byte[] { 7, 8, 9 }, 2));

            Assert.Equal((1, 9.5), (MathHelper.Min(3, 1, 2), MathHelper.Max(9.5, 2.0)));
            // A requested length of 40 yields 32 upper-case hex characters, while 5 yields five.
            Assert.Matches("^[0-9A-F]{32}$", RandomHelper.GenerateRandomName(40));
            Assert.Equal(5, RandomHelper.GenerateRandomName(5).Length);
            var rect = new Rectangle(0, 0, 5, 4);
            // SetCenter places the top-left at the centre minus half the size, using integer
            // halves: 10 − 5/2 = 8 and 10 − 4/2 = 8. GetCenter adds the halves back, giving (10,
            // 10).
            RectangleHelper.SetCenter(ref rect, new Point(10, 10));
            Assert.Equal((new Rectangle(8, 8, 5, 4), new Point(10, 10)), (rect, RectangleHelper.GetCenter(rect)));

            var info = ExceptionHelper.GetExceptionMsg(new InvalidOperationException("bad"));
            Assert.Contains("[Type]: InvalidOperationException", info);
            Assert.Contains("[Info]: bad", info);
            // Null is accepted and reported with a fixed marker text.
            Assert.Contains("[未经处理的异常 ex=null]", ExceptionHelper.GetExceptionMsg(null));
            Assert.Matches("^0x[0-9A-F]+$", DebugHelper.GetAddress(new object()));

            var link = new LinkLabel { Text = "Check a or a" };
            link.Links.Clear();
            // Finds the first "a", at index 6 of "Check a or a", and stores 1 as its link data;
            // "zzz" is not found and adds no link.
            link.SetLink("a", 1);
            link.SetLink("zzz", 2);
            Assert.Equal((1, 6, 1, (object)1), (link.Links.Count, link.Links[0].Start, link.Links[0].Length, link.Links[0].LinkData));
        }

        [Fact]
        public void TasksRunLaterOrRepeatedly()
        {
            var form = Ui.Run(() => { var f = new Form(); f.Show(); return f; });
            var ran = new List<string>();
            ThreadHelper.RunOnUiThread(() => ran.Add("now"), form);
            ThreadHelper.RunOnUiThreadDelayed(() => ran.Add("later"), 100, form);
            var unshown = new Form();
            // Calls aimed at a form that was never shown are dropped and never run.
            ThreadHelper.RunOnUiThread(() => ran.Add("dropped"), unshown);
            ThreadHelper.RunOnUiThreadDelayed(() => ran.Add("dropped"), 10, unshown);
            Assert.True(Ui.WaitFor(() => ran.Contains("later")));
            // Leaves time for any dropped call to run before the list is checked.
            Thread.Sleep(100);
            Assert.Equal(new[] { "now", "later" }, Ui.Run(() => ran.ToArray()));
            Ui.Run(() => form.Dispose());

            int once = 0, restarted = 0, cancelled = 0;
            // The one-shot timer fires once, after 50 ms.
            new TimerTask().Run(() => once++, 50);
            var restart = new TimerTask();
            restart.Run(() => restarted++, 200);
            Thread.Sleep(150);
            // At 150 ms the trigger is reset to 300 ms. The zero count at 400 ms and the single
            // run by 700 ms show that the new time counts from this call, not from Run.
            restart.SetNewTrigTime(300);
            var cancel = new TimerTask();
            cancel.Run(() => cancelled++, 100);
            // Cancelled before its 100 ms trigger, so it never runs.
            cancel.Cancel();
            Thread.Sleep(250);
            Assert.Equal((1, 0, 0), (once, restarted, cancelled));
            Thread.Sleep(300);
            Assert.Equal((1, 1, 0), (once, restarted, cancelled));

            // The repeating task is checked both on a new thread and without one.
            foreach (var newThread in new[] { false, true })
            {
                int count = 0;
                var task = new KeepRunningTask();
                // It repeats every 10 ms, so 200 ms must give at least three runs.
                task.Run(() => Interlocked.Increment(ref count), 10, newThread);
                Thread.Sleep(200);
                Assert.True(count >= 3, "repeats");
                task.Stop();
                // After Stop, the test waits for cancelled to become true; from then on the count
                // must not change over the next 100 ms.
                Assert.True(SpinWait.SpinUntil(() => task.cancelled, 1000));
                int stopped = count;
                Thread.Sleep(100);
                Assert.Equal(stopped, count);
            }
        }
    }
}
