/*
 * Declares the vocabulary of an STC microcontroller in-system programming routine: result and
 * failure codes, state names, chip identifiers, progress and info callback slots, and the settings
 * for one download.
 */
using System;


namespace STC_ISP{
    /// <summary>
    /// Default-initialized values take the first members: FailReason.NULL, IspResult.success and
    /// Status.idle.
    /// </summary>
    public enum FailReason{ NULL, openPortFailed, portCloseAtDeceting, ispTimeOut, mcuTypeNotMatch,}
    public enum IspResult{success, failed}
    public enum Status{ idle, detecting, atisp }
    public enum MCU{
        STC8A4K16S2A12 = 0xF652,
        STC8A4K32S2A12 = 0xF654,

        STC8G1K08A_8PIN = 0xF794,
        STC8H1K08_20PIN = 0xF754,
    }

    /// <summary>
    /// Each slot holds a delegate that starts out null when the struct is default-constructed.
    /// </summary>
    public struct Events{
        public Action<IspResult, FailReason> OnStatusChange;
        public Action<int> OnProgressChange;
        public Action<string> OnInfoChange;
    }

    /// <summary>
    /// prefix     : 由 isp_hex_builder.builde() 生成，文件类型为 *.prefix
    /// key        : 无加密时为null，有加密时为 byte[8] ，加密时还需输入 *.key文件（暂不支持）
    /// code       : *.bin 文件
    /// targetMCU  : 目标 MCU 的型号
    /// baudRate   : 下载时的波特率推荐值是115200
    /// </summary>
    public struct IspConfig{
        public int baudRate;
        public string portName;
        public bool deceteMcuOnly;
        public TargetMCU targetMCU;
        public byte[] prefix;
        public byte[] key;
        public byte[] code;
        public byte[] eeprom;
        public bool isBinEncryped;
        public int eepromStartAddress;
        public bool notEraseEepromNextTime;
        public string hint;
    };
}
