namespace WellaVia.ModbusTcpComs
{
    /// <summary>
    /// 基于Modbus的PLC通讯功能码
    /// </summary>
    public enum ModbusFunctionCode
    {
        /// <summary>
        /// 未知的命令代码
        /// </summary>
        UnknowFunction = 0,
        /// <summary>
        /// 读取线圈输出寄存器
        /// </summary>
        ReadCoil = 0x01,
        /// <summary>
        /// 读取输入线圈寄存器
        /// </summary>
        ReadDiscrete = 0x02,
        /// <summary>
        /// 读取保持寄存器离散量
        /// </summary>
        ReadRegister = 0x03,
        /// <summary>
        /// 读取输入寄存器数值
        /// </summary>
        ReadInputRegister = 0x04,
        /// <summary>
        /// 写单线圈输出寄存器
        /// </summary>
        WriteOneCoil = 0x05,
        /// <summary>
        /// 写单个保持寄存器数据
        /// </summary>
        WriteOneRegister = 0x06,
        /// <summary>
        /// 写多线圈输出寄存器
        /// </summary>
        WriteCoil = 0x0F,
        /// <summary>
        /// 写多个保持寄存器
        /// </summary>
        WriteRegister = 0x10
    }
}
