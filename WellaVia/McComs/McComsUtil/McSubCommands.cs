namespace WellaVia.McComs.McComsUtil
{
    /// <summary>
    /// 三菱plc识别地址的操作地址
    /// </summary>
    public enum McSubCommands
    {
        /// <summary>
        /// 字操作
        /// </summary>
        Word = 0x00,
        /// <summary>
        /// 位操作
        /// </summary>
        Bit = 0x01
    }
}
