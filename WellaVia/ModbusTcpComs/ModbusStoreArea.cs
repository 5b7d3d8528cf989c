namespace WellaVia.ModbusTcpComs
{
    /// <summary>
    /// Modbus数据存储区
    /// </summary>
    public enum ModbusStoreArea
    {
        /// <summary>
        /// 未知存储区域
        /// </summary>
        未知存储区域 = -1,
        /// <summary>
        /// 输出线圈
        /// </summary>
        输出线圈0XXXX_RW = 0X00,
        /// <summary>
        /// 输入线圈
        /// </summary>
        输入线圈1XXXX_R = 0X01,
        /// <summary>
        /// 输入寄存器
        /// </summary>
        输入寄存器3XXXX_R = 0X02,
        /// <summary>
        /// 保持寄存器
        /// </summary>
        保持寄存器4XXXX_RW = 0x03,
    }
}
