/*
 * Describes a connected engraving device and identifies it over a serial port. DetecDevice opens
 * the port, sends a fixed query, and checks the reply header. It then reads the model byte and,
 * depending on the model and the reply length, either reads the firmware version from that reply
 * or sends a second query for it. Every outcome is reported through the returned tuple and the
 * optional ConnectEvent callback. CreatVirtualDevice builds a Device with fixed MASTER_2 limits
 * without any port.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Threading.Tasks;
using Tool;

namespace BRALADEX
{
    public class Device
    {
        #region init

        /// <summary>
        /// Chooses the display name in the constructor, which throws for any model value not listed
        /// in its switch.
        /// </summary>
        public Model model;
        public string name;

        /// <summary>
        /// 机器通信协议，用不到
        /// </summary>
        public int ctrlVer;

        /// <summary>
        /// Text form of firmVer with one decimal place, so 6.0m gives "6.0" and a MASTER_OLD
        /// version byte of 5 gives "5.0".
        /// </summary>
        public string firmVerName;

        /// <summary>
        /// 当前固件版本
        /// </summary>
        public decimal firmVer;

        /// <summary>
        /// Only the long detection reply fills this, from data[7]; every other path passes 0.
        /// </summary>
        public int pcbVersion;

        /// <summary>
        /// 像素最大宽度
        /// </summary>
        public int maxWidth;

        /// <summary>
        /// 像素最大高度
        /// </summary>
        public int maxHight;

        /// <summary>
        /// 电机最大进给
        /// </summary>
        public int maxStepX;

        /// <summary>
        /// In the virtual device both axes get the same step and pixel counts, so X and Y limits
        /// match.
        /// </summary>
        public int maxStepY;
        public float mmPerStep;
        public float mmPerPixel;
        public int roomSize;
        public bool supportCNC;
        public bool supportBattery;
        public bool supportAccSense;
        public bool supportHeartBeat;
        public bool supportWeakLeavelAdjust;
        public bool supportMotorSpeedAdjust;
        public bool supportPreviewSpeedAdjust;
        public bool supportLaserTempMeasure;
        public bool supportLaserPwm;
        public Setting setting;
        public Size maxPixelSize;
        public SizeF maxWorkSize;
        public byte battery;

        /// <summary>
        /// Copies the version numbers as given and derives only name and firmVerName; the size,
        /// step and feature fields keep their defaults until a caller sets them.
        /// </summary>
        public Device(Model model, int controlVersion, decimal firmVer, int pcbVersion)
        {
            this.model = model;
            this.pcbVersion = pcbVersion;
            ctrlVer = controlVersion;
            this.firmVer = firmVer;
            firmVerName = firmVer.ToString("0.0");
            switch (model)
            {
                case Model.NOR_2019: name = "BRALADEX KZ 2019"; break;
                case Model.BLE_2019: name = "BRALADEX BL 2019"; break;
                case Model.MASTER_1: name = "BRALADEX MASTER 1"; break;
                case Model.MASTER_2: name = "BRALADEX MASTER 2"; break;
                case Model.MASTER_2_Plus: name = "BRALADEX MASTER 2 Plus"; break;
                case Model.MASTER_2_Max: name = "BRALADEX MASTER 2 Max"; break;
                case Model.MASTER_2_Mini: name = "BRALADEX MASTER 2 Mini"; break;
                case Model.MASTER_OLD: name = "BRALADEX MASTER 1"; break;
                case Model.NOR_OLD: name = "BRALADEX KZ"; break;
                case Model.LIT_OLD: name = "BRALADEX FKZ"; break;
                case Model.BLE_OLD: name = "BRALADEX BL"; break;
                default: throw new Exception("new device model, name it.");
            }
        }

        /// <summary>
        /// DetecDevice raises at most two of these per call: first OpenPortSuccess or
        /// OpenPortFailed, then VerifySuccess or VerifyFailed once the port has opened.
        /// </summary>
        public enum ConnectEvent
        {
            OpenPortSuccess, OpenPortFailed, VerifySuccess, VerifyFailed
        }

        /// <summary>
        /// The numbers are consistent with each other: 2300 pixels × 0.075 mm = 172.5 mm and 6900
        /// steps × 0.025 mm = 172.5 mm, which is the maxWorkSize given here.
        /// </summary>
        public static Device CreatVirtualDevice()
        {
            Device device = new Device(Model.MASTER_2, 1, 6.0m, 0);
            device.maxWidth = device.maxHight = 2300;
            device.maxStepX = device.maxStepY = 6900;
            device.mmPerPixel = 0.075f;
            device.mmPerStep = 0.025f;
            device.supportCNC = true;
            device.supportBattery = false;
            device.supportAccSense = true;
            device.supportHeartBeat = false;
            device.supportWeakLeavelAdjust = true;
            device.supportMotorSpeedAdjust = true;
            device.supportPreviewSpeedAdjust = true;
            device.supportLaserTempMeasure = true;
            device.supportLaserPwm = true;
            device.maxPixelSize = new Size(2300, 2300);
            device.maxWorkSize = new SizeF(172.5f, 172.5f);

            return device;
        }

        /// <summary>
        /// Returns success, a user-facing reason, a log string (exception text or a hex dump of the
        /// reply) and the detected Device. Pass an existing SerialPort together with
        /// closePortWhenSuccess = false to keep that port open for further use after a successful
        /// detection. Every failure after the port opens closes the port again.
        /// </summary>
        public static async Task<(bool success, string reason, string log, Device device)> DetecDevice(string portName,
            bool closePortWhenSuccess, SerialPort serial = null, Action<ConnectEvent> action = null)
        {
            if (serial == null)
            {
                serial = new SerialPort();
            }

            serial.DtrEnable = true;
            serial.BaudRate = 57600;
            serial.PortName = portName;
            // Closing first lets a port object that is already open be reconfigured with the
            // settings above and then reopened.
            serial.Close();
            try
            {
                serial.Open();
            }
            catch (Exception e)
            {
                action?.Invoke(ConnectEvent.OpenPortFailed);
                return (false, "Open port failed. Please close other controll software.", e.ToString(), null);
            }
            action?.Invoke(ConnectEvent.OpenPortSuccess);

            serial.Write(new byte[] { 0xff, 0x09, 0x5a, 0xa5 }, 0, 4);
            // The whole reply must arrive within this 50 ms wait, because ReadAllBytes is called
            // only once.
            await Task.Delay(50);
            byte[] data = SerialHelper.ReadAllBytes(serial);
            // A valid reply has at least 4 bytes, starts with 0xff, and has 2 as its second byte.
            // The model code is in data[2].
            if (data.Length < 4 || data[0] != 0xff || data[1] != 2)
            {
                serial.Close();
                action?.Invoke(ConnectEvent.VerifyFailed);
                return (false, data.Length == 0 ? "No response data from device." : "Wrong response data.",
                    data.ToString(ToStringHelper.DispType.Hex, " "), null);
            }
            if (Enum.IsDefined(typeof(Model), data[2]))
            {
                // These three report no firmware version, so firmVer is 0.0.
                if ((Model)data[2] == Model.BLE_OLD || (Model)data[2] == Model.NOR_OLD || (Model)data[2] == Model.LIT_OLD)
                {
                    if (closePortWhenSuccess)
                        serial.Close();
                    action?.Invoke(ConnectEvent.VerifySuccess);
                    Device res = new Device((Model)data[2], 1, 0.0m, 0);
                    return (true, "", "", res);
                }
                else if ((Model)data[2] == Model.MASTER_OLD)
                {
                    if (closePortWhenSuccess)
                        serial.Close();
                    action?.Invoke(ConnectEvent.VerifySuccess);
                    // MASTER_OLD carries its version as a whole number in data[3], so a byte of 5
                    // gives firmVer 5.
                    Device res = new Device((Model)data[2], 1, data[3], 0);
                    return (true, "", "", res);
                }
                else if (data.Length == 4)
                {
                    // A 4-byte first reply carries no firmware version, so a second query asks for
                    // it.
                    serial.Write(new byte[] { 0xff, 0xaa, 0x08, 0x01, 0x01, 0x5a, 0xa5, 0x55 }, 0, 8);
                    await Task.Delay(50);
                    byte[] data2 = SerialHelper.ReadAllBytes(serial);
                    // The second reply is accepted only if it is longer than 8 bytes, starts with
                    // 0xff and has 1 at index 3. Its data2[7] becomes a whole-number firmware
                    // version, while the control version still comes from data[3].
                    if (data2.Length > 8 && data2[0] == 0xff && data2[3] == 1)
                    {
                        if (closePortWhenSuccess)
                            serial.Close();
                        action?.Invoke(ConnectEvent.VerifySuccess);
                        Device res = new Device((Model)data[2], data[3], data2[7], 0);
                        return (true, "", "", res);
                    }
                    else
                    {
                        serial.Close();
                        action?.Invoke(ConnectEvent.VerifyFailed);
                        return (false, "Second respons error.", data2.ToString(ToStringHelper.DispType.Hex, " "), null);
                    }
                }
                else
                {
                    // Longer replies carry the control version in data[3] and a format marker in
                    // data[4]; only 1 and 1, in a reply of 8 bytes or more, are decoded.
                    if (data[3] == 1)
                    {
                        if (data.Length >= 8 && data[4] == 1)
                        {
                            if (closePortWhenSuccess)
                                serial.Close();
                            action?.Invoke(ConnectEvent.VerifySuccess);
                            // The minor version must be 0–20; anything larger is treated as 0. For
                            // example, data[5]=6 and data[6]=3 give 6.3, but data[6]=25 gives 6.0.
                            data[6] = data[6] > 20 ? (byte)0 : data[6];
                            Device res = new Device((Model)data[2], data[3],
                                data[5] + (decimal)data[6] / 10, data[7]);
                            return (true, "", "", res);
                        }
                        else
                        {
                            serial.Close();
                            action?.Invoke(ConnectEvent.VerifyFailed);
                            return (false, "Unsupport response data, please update your software.",
                                "response:" + data.ToString(ToStringHelper.DispType.Hex, " "), null);
                        }
                    }
                    else
                    {
                        serial.Close();
                        action?.Invoke(ConnectEvent.VerifyFailed);
                        return (false,
                            "Unsupport response data(control version not support), please update your software.",
                            "response:" + data.ToString(ToStringHelper.DispType.Hex, " "), null);
                    }
                }
            }
            else
            {
                serial.Close();
                action?.Invoke(ConnectEvent.VerifyFailed);
                return (false, "Unsupported device, please update your software.",
                    "response:" + data.ToString(ToStringHelper.DispType.Hex, " "), null);
            }
        }

        #endregion
    }
}
