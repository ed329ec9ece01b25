namespace BRALADEX
{
    /// <summary>
    /// Byte codes for the machine models. The newer models use 20–26 and the older ones 1, 11, 13
    /// and 14, so the values do not follow declaration order.
    /// </summary>
    public enum Model : byte
    {
        NOR_2019 = 20, // 2019年新代码 普通激光
        BLE_2019 = 21, // 2019年新代码 低功率激光
        MASTER_1=22,    // 雕刻机大师1代
        MASTER_2 = 23,    // 雕刻机大师2代
        MASTER_2_Plus = 24, // 雕刻机大师2Plus代
        MASTER_2_Max = 25, // 雕刻机大师2Max代
        MASTER_2_Mini = 26, // 雕刻机大师2Mini代

        NOR_OLD = 11,      // 普通激光
        LIT_OLD = 13,      // 精灵或启智
        BLE_OLD = 1,       // 低功率激光
        MASTER_OLD = 14,   // 雕刻机大师
    }
}
