/*
 * Drives in-system programming of the listed microcontrollers over one shared serial port, as a
 * state machine that moves on each reply. Load turns the key, code and EEPROM images into
 * addressed command payloads, and it must run before Start, which reads the config and events Load
 * stores. Start opens the port at 57600 baud and keeps writing 0x7F until the chip answers.
 * serialPort_DataReceived gathers each complete reply frame and passes it to decode, which picks
 * the next command from the frame's length and first payload byte. The steps run strictly in
 * order: frequency trimming, baud switch, unlock, erase, block writes, hardware options and boot.
 * A timeout task pushed back after each reply can abort the run, and Dispose stops every task and
 * closes the port.
 */
using Tool;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO.Ports;
using System.Globalization;

namespace STC_ISP
{
    /// <summary>
    /// Per-chip constants: timeMeasureDiv divides every frequency derived from chip-reported
    /// counts, and ispTimePra is copied into the last byte of CMD_ISP_Setting. An MCU value not in
    /// the switch throws.
    /// </summary>
    public struct TargetMCU
    {
        public int timeMeasureDiv;
        public byte ispTimePra;
        public MCU mcu;

        public TargetMCU(MCU mcu)
        {
            this.mcu = mcu;
            switch (mcu)
            {
                case MCU.STC8A4K16S2A12:
                    timeMeasureDiv = 2;
                    ispTimePra = 129;
                    break;
                case MCU.STC8A4K32S2A12:
                    timeMeasureDiv = 2;
                    ispTimePra = 129;
                    break;
                case MCU.STC8G1K08A_8PIN:
                    timeMeasureDiv = 1;
                    ispTimePra = 152;
                    break;
                case MCU.STC8H1K08_20PIN:
                    timeMeasureDiv = 1;
                    ispTimePra = 152;
                    break;
                default:
                    throw (new Exception("未初始化！"));
            }
        }
    }

    public class ISP
    {
        /// <summary>
        /// Start sets this to detecting, and it becomes atisp once the chip answers detection, then
        /// idle on Dispose or timeout. The timeout callback only fails the run while it is still
        /// atisp.
        /// </summary>
        public Status status;
        /// <summary>
        /// The single shared instance, created lazily by GetInstance; the private constructor
        /// leaves that as the only way to obtain one.
        /// </summary>
        static ISP isp = null;
        private Events events;
        private IspConfig config;
        private SerialPort serialPort;
        private TimerTask TimerTaskTips;
        private TimerTask TimerTaskIspTimeOut;
        /// <summary>
        /// Two repeating writers: one sends 0x7F until the first detection reply, the other sends
        /// 0xFE from the frequency-range request until the measured-frequency reply.
        /// </summary>
        private KeepRunningTask runningTask0x7F, runningTask0xFE;

        /// <summary>
        /// Pre-built command payloads, sent in list order. keyIndex and codeIndex point at the next
        /// entry to send, and Start resets them.
        /// </summary>
        private List<byte[]> keyData = new List<byte[]>();
        private List<byte[]> codeData = new List<byte[]>();
        private int keyIndex = 0;
        private int codeIndex = 0;

        private byte[] CMD_GET_START_AND_CENTER_FREQ = new byte[] { 0x00, 0x02, 0x00, 0x00, 0x80, 0x00 };
        /// <summary>
        /// Each run overwrites bytes 2 to 25 with twelve trim-value pairs; bytes 0 and 1 keep the
        /// values given here.
        /// </summary>
        private byte[] CMD_SETFREQ = new byte[] { 0x00, 0x0C, 0x89, 0x00, 0x8A, 0x01, 0x8B, 0x02, 0x8C, 0x03, 0x80, 0x00, 0x8E, 0x01, 0x8F, 0x02, 0x90, 0x03, 0x91, 0x00, 0x92, 0x01, 0x93, 0x02, 0x94, 0x03 };
        private byte[] CMD_ISP_Setting = new byte[] { 0x01, 0x00, 0x00, 0xFF, 0xF8, 0x01, 0x8B, 0x81 };
        private byte[] CMD_UNLOCK = new byte[] { 0x05, 0x00, 0x00, 0x5A, 0xA5 };
        private byte[] CMD_ERASER = new byte[] { 0x03, 0x00, 0x00, 0x5A, 0xA5 };
        /// <summary>
        /// Bytes 33 and 34 receive the chosen trim pair and byte 37 depends on
        /// notEraseEepromNextTime; the other bytes are sent as written here.
        /// </summary>
        private byte[] CMD_HARDOPTION = new byte[] { 4, 0, 0, 0x5A, 0xA5, 255, 255, 255, 0, 255, 255, 0, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 0, 255, 0x3D, 9, 0, 0, 143, 1, 1, 255, 255, 255, 255, 255, 139, 191, 247, 255 };
        private byte[] CMD_RUN = new byte[] { 255 };
        /// <summary>
        /// Receive buffer that accumulates bytes across DataReceived events until a whole frame is
        /// present.
        /// </summary>
        private List<byte> dataR = new List<byte>();

        private ISP() { }

        /// <summary>
        /// Creates the port only on the first call, with DTR on and even parity. Later calls return
        /// the same object, so Start sets the port name and baud rate on each run.
        /// </summary>
        public static ISP GetInstance()
        {
            if (isp == null)
            {
                isp = new ISP();
                isp.serialPort = new SerialPort();
                isp.serialPort.DataReceived += isp.serialPort_DataReceived;
                isp.serialPort.DtrEnable = true;
                isp.serialPort.Parity = Parity.Even;
            }
            return isp;
        }

        /// <summary>
        /// Every payload begins with a command byte, then a big-endian address in bytes 1 and 2,
        /// then 0x5A 0xA5, then the data. The key is cut into four 64-byte blocks at addresses 0,
        /// 64, 128 and 192. The key must therefore hold at least 256 bytes, or Array.Copy throws,
        /// and only the first key block uses 0x26.
        /// </summary>
        public void Load(IspConfig config, Events events)
        {
            this.events = events;
            this.config = config;
            keyData.Clear();
            codeData.Clear();
            if (this.config.key != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    byte[] data = new byte[69];
                    data[0] = i == 0 ? (byte)0x26 : (byte)0x06;
                    data[1] = (byte)(i * 64 / 256);
                    data[2] = (byte)(i * 64 % 256);
                    data[3] = 0x5A;
                    data[4] = 0xA5;
                    Array.Copy(this.config.key, i * 64, data, 5, 64);
                    keyData.Add(data);
                }
            }
            if (this.config.code != null)
            {
                // The padded array replaces config.code on the caller's object and makes the block
                // count a multiple of four. For example, 1000 bytes become 1024, which yields
                // eight 128-byte blocks.
                if (config.code.Length % 512 != 0)
                {
                    config.code = To512Alignment(config.code);
                }
                for (int i = 0; i < config.code.Length / 128; i++)
                {
                    byte[] data = new byte[133];
                    // The first block gets a different command byte from the rest; isBinEncryped
                    // picks the 0xA2/0x82 pair instead of 0x22/0x02.
                    data[0] = config.isBinEncryped ? (i == 0 ? (byte)0xA2 : (byte)0x82) : (i == 0 ? (byte)0x22 : (byte)0x02);
                    // The address is i*128; for i = 3 that is 384, giving bytes 0x01 and 0x80.
                    data[1] = (byte)(i * 128 / 256);
                    data[2] = (byte)(i * 128 % 256);
                    data[3] = 0x5A;
                    data[4] = 0xA5;
                    Array.Copy(config.code, i * 128, data, 5, 128);
                    codeData.Add(data);
                }
            }
            // EEPROM blocks are appended to codeData, so they are sent right after the code
            // blocks. They use the same command byte as the non-first code blocks, with addresses
            // offset by eepromStartAddress.
            if (this.config.eeprom != null)
            {
                if (config.eeprom.Length % 512 != 0)
                {
                    config.eeprom = To512Alignment(config.eeprom);
                }
                for (int i = 0; i < config.eeprom.Length / 128; i++)
                {
                    byte[] data = new byte[133];
                    data[0] = 0x02;
                    data[1] = (byte)((i * 128 + config.eepromStartAddress) / 256);
                    data[2] = (byte)((i * 128 + config.eepromStartAddress) % 256);
                    data[3] = 0x5A;
                    data[4] = 0xA5;
                    Array.Copy(config.eeprom, i * 128, data, 5, 128);
                    codeData.Add(data);
                }
            }
        }

        public void Start()
        {
            try
            {
                keyIndex = 0;
                codeIndex = 0;
                dataR.Clear();
                // Every run starts at 57600 baud because decode scales all chip-reported counts by
                // 57600; the download rate is switched to later.
                isp.serialPort.BaudRate = 57600;
                isp.serialPort.PortName = config.portName;
                serialPort.Open();
                events.OnInfoChange($"Open port {config.portName} success!\r\n");
                events.OnProgressChange(1);
                // The optional prefix goes out without parity, then even parity is restored for
                // the protocol frames.
                if (config.prefix != null)
                {
                    serialPort.Parity = Parity.None;
                    serialPort.Write(config.prefix, 0, config.prefix.Length);
                    serialPort.Parity = Parity.Even;
                }
                status = Status.detecting;
                events.OnInfoChange("Detecting...\r\n");
                // Stops any writer left from an earlier run, then starts one that repeats 0x7F
                // with interval argument 10 until decode sees the detection reply.
                runningTask0x7F?.Stop();
                runningTask0x7F = new KeepRunningTask();
                runningTask0x7F.Run(() =>
                {
                    try
                    {
                        serialPort.Write(new byte[] { 0x7F }, 0, 1);
                    }
                    catch
                    {
                        // A write failure while detecting, such as the port having been closed,
                        // ends the run.
                        events.OnStatusChange(IspResult.failed, FailReason.portCloseAtDeceting);
                        Dispose();
                    }
                }, 10, false);
                // When the 2000 timer fires, the hint is shown only if detection is still running.
                TimerTaskTips?.Cancel();
                TimerTaskTips = new TimerTask();
                TimerTaskTips.Run(() =>
                {
                    if (!runningTask0x7F.cancelled && config.hint != null)
                    {
                        events.OnInfoChange(config.hint);
                    }
                }, 2000);
            }
            catch
            {
                // Any exception while configuring or opening the port is reported as
                // openPortFailed.
                events.OnStatusChange(IspResult.failed, FailReason.openPortFailed);
                Dispose();
            }
        }

        /// <summary>
        /// Bytes can arrive split across events, so they are appended to dataR, and anything before
        /// the first 0x46 is discarded. A frame is accepted once it starts 0x46 0xB9, holds byte-4
        /// plus 2 bytes, and has 0x16 at index byte-4 plus 1. For example, a byte-4 value of 12
        /// needs 14 bytes with 0x16 at index 13. Incomplete frames stay buffered for the next
        /// event.
        /// </summary>
        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] data = new byte[serialPort.BytesToRead];
            serialPort.Read(data, 0, data.Length);
            dataR.AddRange(data);
            if (dataR.Contains(70))
            {
                int index = dataR.IndexOf(70);
                if (index != 0)
                {
                    dataR.RemoveRange(0, index);
                }
                if (dataR.Count > 5 && dataR[0] == 70 && dataR[1] == 185 && dataR.Count >= dataR[4] + 2 && dataR[dataR[4] + 1] == 22)
                {
                    decode(dataR.ToArray());
                    dataR.Clear();
                }
            }
        }

        /// <summary>
        /// Byte 4 is the frame's length field and byte 5 its first payload byte, and together they
        /// select the handler. The handlers are tested one after another, not with else, and each
        /// reply sends exactly the next command.
        /// </summary>
        private void decode(byte[] data)
        {
            // Detection reply: stops the 0x7F writer and reports the frequency measured at the
            // detection rate. In detect-only mode it ends the run here as a success.
            if (data[4] == 0x30 && data[5] == 0x50)
            {
                runningTask0x7F.Stop();
                // The measured value counts in units of the 57600 detect rate, divided per chip.
                events.OnInfoChange($"Target MCU freqency:{(data[18] * 256 + data[19]) * 57600 / config.targetMCU.timeMeasureDiv}Hz" + "\r\n");
                if (config.deceteMcuOnly)
                {
                    events.OnStatusChange(IspResult.success, FailReason.NULL);
                    Dispose();
                    return;
                }
                // Bytes 25 and 26 hold the chip identifier, compared as a big-endian number
                // against the MCU enum value.
                int mcu = data[25] * 256 + data[26];
                if (mcu != (int)config.targetMCU.mcu)
                {
                    events.OnStatusChange(IspResult.failed, FailReason.mcuTypeNotMatch);
                    events.OnInfoChange($"MCU not match, expect:{config.targetMCU.mcu}, now:0x{Convert.ToString(mcu, 16)}\r\n");
                    Dispose();
                    return;
                }

                events.OnProgressChange(2);
                events.OnInfoChange("Acquire frequency range...\r\n");
                Send_CMD(CMD_GET_START_AND_CENTER_FREQ);

                events.OnProgressChange(3);
                // Starts the 0xFE writer, which runs until the measured-frequency reply, then arms
                // a timeout of 1000 that fails the run only while status is still atisp.
                runningTask0xFE?.Stop();
                runningTask0xFE = new KeepRunningTask();
                runningTask0xFE.Run(() =>
                {
                    serialPort.Write(new byte[] { 0xFE }, 0, 1);
                }, 10, false);

                status = Status.atisp;
                TimerTaskIspTimeOut?.Cancel();
                TimerTaskIspTimeOut = new TimerTask();
                TimerTaskIspTimeOut.Run(() =>
                {
                    if (status == Status.atisp)
                    {
                        status = Status.idle;
                        events.OnStatusChange(IspResult.failed, FailReason.ispTimeOut);
                        Dispose();
                    }
                }, 1000);
            }
            // Frequency-range reply: bytes 7-8 and 9-10 are the counts for the start and center
            // frequency, each scaled like the detection frequency.
            if (data[4] == 12 && data[5] == 0)
            {
                events.OnProgressChange(4);
                int sf = (data[7] * 256 + data[8]) * 57600 / config.targetMCU.timeMeasureDiv;
                int cf = (data[9] * 256 + data[10]) * 57600 / config.targetMCU.timeMeasureDiv;
                events.OnInfoChange($"Start frequency:{sf}Hz" + "\r\n");
                events.OnInfoChange($"Center frequency:{cf}Hz" + "\r\n");

                // Treats the span from start to center as 128 trim steps, so the center maps to
                // trim 128. With start 20,000,000 Hz and center 24,000,000 Hz, fstep is 31,250 and
                // hz24 is 128.5 cast down to 128. With the same start, a center of 23,968,750 Hz
                // gives 129.
                float fstep = (cf - sf) / 128f;
                byte hz24 = (byte)((24000000 - cf) / fstep + 0.5 + 128);
                events.OnInfoChange("24MHz freq parameter: 0x" + ToStringHelper.ToString(hz24, ToStringHelper.DispType.Hex) + "\r\n");
                // Fills twelve pairs: hz24-1, hz24 and hz24+1, each paired with a second byte of 0
                // to 3. For hz24 = 0x80 the pairs are 0x7F/0..3, 0x80/0..3 and 0x81/0..3.
                for (int i = 0; i < 12; i++)
                {
                    CMD_SETFREQ[2 + 2 * i] = (byte)(i / 4 - 1 + hz24);
                    CMD_SETFREQ[2 + 2 * i + 1] = (byte)(i % 4);
                }
                events.OnInfoChange("Regulating frequency...\r\n");
                Send_CMD(CMD_SETFREQ);
                events.OnProgressChange(5);
                TimerTaskIspTimeOut.SetNewTrigTime(1000);
            }
            // Measured-frequency reply: twelve counts at bytes 7 to 30, in the same order as the
            // CMD_SETFREQ pairs. The index of the one closest to 24 MHz therefore selects the
            // pair, and ties keep the first.
            if (data[4] == 32 && data[5] == 0)
            {
                events.OnProgressChange(6);
                runningTask0xFE.Stop();
                List<int> freqList = new List<int>();
                List<int> errorList = new List<int>();

                int index;
                for (int i = 7; i < 31; i += 2)
                {
                    freqList.Add(((data[i] * 256 + data[i + 1]) * 57600 / config.targetMCU.timeMeasureDiv));
                }
                foreach (var freq in freqList)
                {
                    errorList.Add((Math.Abs(24000000 - freq)));
                }
                index = errorList.IndexOf(errorList.Min());
                // The error is in percent; for example, 24,120,000 Hz reports 0.5%.
                events.OnInfoChange($"Set freq at:{freqList[index]}Hz error:{(freqList[index] - 24000000) * 100d / 24000000}%" + "\r\n");
                CMD_HARDOPTION[33] = CMD_SETFREQ[2 + 2 * index];
                CMD_HARDOPTION[34] = CMD_SETFREQ[2 + 2 * index + 1];
                events.OnInfoChange("IRC parameter:0x" + ToStringHelper.ToString(CMD_HARDOPTION[33], ToStringHelper.DispType.Hex) + " 0x" + ToStringHelper.ToString(CMD_HARDOPTION[34], ToStringHelper.DispType.Hex) + "\r\n");

                // Reload value for the download baud rate, with integer division done left to
                // right. At 115200, 24000000/115200 is 208 and 208/4 is 52, so bt = 65484, sent as
                // 0xFF 0xCC.
                int bt = 65536 - 24000000 / (config.baudRate) / 4;
                CMD_ISP_Setting[3] = (byte)(bt >> 8);
                CMD_ISP_Setting[4] = (byte)(bt);
                events.OnInfoChange("Baudrate parameter:0x" + ToStringHelper.ToString(CMD_ISP_Setting[3], ToStringHelper.DispType.Hex) + " 0x" + ToStringHelper.ToString(CMD_ISP_Setting[4], ToStringHelper.DispType.Hex) + "\r\n");
                CMD_ISP_Setting[5] = 0x01;
                CMD_ISP_Setting[6] = CMD_SETFREQ[2 + 2 * index];
                CMD_ISP_Setting[7] = config.targetMCU.ispTimePra;
                events.OnInfoChange("Setting download baudrate:" + config.baudRate.ToString() + "bps" + "...\r\n");
                Send_CMD(CMD_ISP_Setting);
                events.OnProgressChange(7);
                TimerTaskIspTimeOut.SetNewTrigTime(1000);
            }
            // This reply moves the port to config.baudRate before unlock is sent, so all later
            // traffic uses the download rate.
            if (data[4] == 0x07 && data[5] == 0x01)
            {
                events.OnProgressChange(8);
                serialPort.BaudRate = config.baudRate;
                events.OnInfoChange("Unlocking...\r\n");
                Send_CMD(CMD_UNLOCK);
                events.OnProgressChange(9);
                TimerTaskIspTimeOut.SetNewTrigTime(1000);
            }
            if (data[4] == 0x07 && data[5] == 0x05)
            {
                events.OnProgressChange(10);
                events.OnInfoChange("Erasing...\r\n");
                Send_CMD(CMD_ERASER);
                events.OnProgressChange(11);
                // Erasing gets a longer timeout of 3000, against 1000 for the other steps.
                TimerTaskIspTimeOut.SetNewTrigTime(3000);
            }
            // After erase, the first key block is sent if a key was loaded, otherwise the first
            // code block.
            if (data[4] == 0x0E && data[5] == 0x03)
            {
                events.OnProgressChange(30);
                if (keyData.Count != 0)
                {
                    events.OnInfoChange("Writting Key...\r\n");
                    Send_CMD(keyData[keyIndex++]);
                }
                else
                {
                    events.OnInfoChange("Writting Code...\r\n");
                    Send_CMD(codeData[codeIndex++]);
                }
                TimerTaskIspTimeOut.SetNewTrigTime(1000);
            }
            // Write acknowledgements, told apart by byte 5 while byte 6 is 0x54.
            if (data[4] == 0x08)
            {
                // Key acknowledgement: sends the next key block, or after the last one switches to
                // code blocks.
                if (data[5] == 0x06 && data[6] == 0x54)
                {
                    if (keyIndex < keyData.Count)
                    {
                        Send_CMD(keyData[keyIndex++]);
                    }
                    else
                    {
                        events.OnInfoChange("Writting Code...\r\n");
                        Send_CMD(codeData[codeIndex++]);
                    }
                }
                if (data[5] == 0x02 && data[6] == 0x54)
                {
                    // Progress runs from 35 to 95 across the code blocks. With 5 of 10 sent, 35 +
                    // 30 + 0.5 = 65.5, which is cast to 65.
                    events.OnProgressChange((int)(35 + (float)codeIndex / codeData.Count * 100 * 0.6 + 0.5));
                    if (codeIndex < codeData.Count)
                    {
                        Send_CMD(codeData[codeIndex++]);
                    }
                    else
                    {
                        // Once every code and EEPROM block is acknowledged, the hardware option
                        // block follows. Its byte 37 is 253 when notEraseEepromNextTime is set and
                        // 255 otherwise.
                        CMD_HARDOPTION[37] = config.notEraseEepromNextTime ? (byte)253 : (byte)255;
                        events.OnInfoChange("Write hardware option...\r\n");
                        Send_CMD(CMD_HARDOPTION);
                    }
                }
                // Hardware option acknowledgement: sends CMD_RUN, and Dispose then cancels the
                // timeout and closes the port before success is reported.
                if (data[5] == 0x04 && data[6] == 0x54)
                {
                    events.OnProgressChange(100);
                    events.OnInfoChange("Booting...\r\n");
                    events.OnInfoChange(">>>>>>>>>>>>SUCCESS<<<<<<<<<<<<<<<");
                    Send_CMD(CMD_RUN);
                    Dispose();
                    events.OnStatusChange(IspResult.success, FailReason.NULL);
                }
                TimerTaskIspTimeOut.SetNewTrigTime(1000);
            }
        }

        /// <summary>
        /// Wraps a payload in a frame: 0x46 0xB9 0x6A 0x00, a length byte equal to frame length
        /// minus 2, the payload, a big-endian sum of bytes 2 through the last payload byte, then
        /// 0x16. For CMD_RUN the frame is 9 bytes with length byte 7. Nothing is written while the
        /// port is closed.
        /// </summary>
        private void Send_CMD(byte[] data)
        {
            if (serialPort.IsOpen)
            {
                byte[] frame = new byte[data.Length + 8];
                frame[0] = 0x46;
                frame[1] = 0xB9;
                frame[2] = 0x6A;
                frame[3] = 0x00;
                frame[4] = (byte)(frame.Length - 2);
                for (int i = 0; i < data.Length; i++)
                {
                    frame[i + 5] = data[i];
                }
                int sum = 0;
                for (int i = 2; i < frame.Length - 3; i++)
                {
                    sum += frame[i];
                }
                frame[frame.Length - 3] = (byte)(sum / 256);
                frame[frame.Length - 2] = (byte)(sum % 256);
                frame[frame.Length - 1] = 0x16;
                serialPort.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>
        /// Ends any run: sets idle, stops both writers and both timers, and closes the port. The
        /// null-conditional calls let it run before those tasks exist.
        /// </summary>
        public void Dispose()
        {
            status = Status.idle;
            runningTask0x7F?.Stop();
            runningTask0xFE?.Stop();
            TimerTaskTips?.Cancel();
            TimerTaskIspTimeOut?.Cancel();
            serialPort.Close();
        }

        /// <summary>
        /// Reads the whole file and pads it with 0xFF to a multiple of 512 bytes.
        /// </summary>
        public static byte[] LoadBinFile(string fileName)
        {
            return To512Alignment(File.ReadAllBytes(fileName));
        }

        /// <summary>
        /// Parses Intel HEX text and stops at the 00000001 end record. For each line starting with
        /// ':' it collects the data digits without the trailing two-digit checksum, the 4-digit
        /// address and the 2-digit length. Records whose type field does not end in 0 or 1 are
        /// skipped.
        /// </summary>
        public static byte[] LoadHexFile(string fileName)
        {
            using (FileStream fileRom = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                StreamReader srReadData = new StreamReader(fileRom);
                var readLine = "";
                var hexstrRec = "";
                var hexstrAddress = "";
                var hexstrLength = "";
                while (true)
                {
                    readLine = srReadData.ReadLine();
                    if (readLine == null) break;
                    if (readLine.Substring(0, 1) == ":")
                    {
                        if (readLine.Substring(1, 8) == "00000001") break;
                        if (readLine.Substring(8, 1) != "0" && readLine.Substring(8, 1) != "1") continue;
                        hexstrRec += readLine.Substring(9, readLine.Length - 11);
                        hexstrAddress += readLine.Substring(3, 4);
                        hexstrLength += readLine.Substring(1, 2);
                    }
                }
                fileRom.Close();
                fileRom.Dispose();
                srReadData.Dispose();
                var count = 0;
                var allhexstrLength = hexstrRec.Length;
                // Hex pairs become bytes in record order, so hexdats holds the data of all records
                // back to back.
                var hexdats = new byte[allhexstrLength / 2];
                for (var i = 0; i < allhexstrLength; i += 2)
                {
                    hexdats[count] = (byte)Int16.Parse(hexstrRec.Substring(i, 2), NumberStyles.HexNumber);
                    count++;
                }
                count = 0;
                allhexstrLength = hexstrAddress.Length;
                var adshex = new Int16[allhexstrLength / 4];
                for (Int32 i = 0; i < allhexstrLength; i += 4)
                {
                    adshex[count] = Int16.Parse(hexstrAddress.Substring(i, 4), NumberStyles.HexNumber);
                    count++;
                }
                count = 0;
                allhexstrLength = hexstrLength.Length;
                var lenhex = new byte[allhexstrLength / 2];
                for (Int32 i = 0; i < allhexstrLength; i += 2)
                {
                    lenhex[count] = (byte)Int16.Parse(hexstrLength.Substring(i, 2), NumberStyles.HexNumber);
                    count++;
                }
                // The image is sized to end at the last byte of the record with the highest
                // address, and each record's bytes are copied to its own address, so gaps stay 0.
                // For example, records at 0x0000 length 16 and 0x0100 length 8 give 264 bytes.
                Int32 maxindex = 0;
                Int32 maxAdr = 0;
                for (var i = 0; i < adshex.Length; i++)
                {
                    if (maxAdr < adshex[i])
                    {
                        maxAdr = adshex[i];
                        maxindex = i;
                    }
                }
                var AllBytes = new byte[maxAdr + lenhex[maxindex]];
                Int32 istart = 0;
                for (Int32 i = 0; i < lenhex.Length; i++)
                {
                    Array.Copy(hexdats, istart, AllBytes, adshex[i], lenhex[i]);
                    istart = istart + lenhex[i];
                }
                // Only the bytes past the image end are padded with 0xFF.
                return To512Alignment(AllBytes);
            }
        }

        /// <summary>
        /// Returns the input itself when it is already aligned, an empty array included. Otherwise
        /// it returns a new array rounded up to the next multiple of 512: 1000 bytes become 1024,
        /// with bytes 1000-1023 set to 0xFF.
        /// </summary>
        private static byte[] To512Alignment(byte[] bin)
        {
            if (bin.Length % 512 == 0)
            {
                return bin;
            }
            byte[] bin512 = new byte[bin.Length + 512 - (bin.Length % 512)];
            bin.CopyTo(bin512, 0);
            for (int i = bin.Length; i < bin512.Length; i++)
            {
                bin512[i] = 0xFF;
            }
            return bin512;
        }
    }
}
