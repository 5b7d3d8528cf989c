/*
 * Turns Modbus address text into a function code and a zero-based address, returning a failure
 * result rather than throwing when the text is bad. ModbusAddress holds the outcome, and
 * AddressAdd derives a later address with the same function.
 */
using WellaVia.Utilities.Results;

namespace WellaVia.ModbusTcpComs
{
    /// <summary>
    /// Modbus地址：功能码与起始地址
    /// </summary>
    public class ModbusAddress
    {
        public ModbusFunctionCode Function { get; set; }

        public ushort Address { get; set; }

        /// <summary>
        /// The sum wraps past 65535, so Address 65530 plus 10 gives 4.
        /// </summary>
        public ModbusAddress AddressAdd(ushort value) => new ModbusAddress { Function = Function, Address = (ushort)(Address + value) };
    }

    public static class ModbusInfo
    {
        /// <summary>
        /// 解析地址文本：5位以上的数字按首位选择区域（0线圈，1离散输入，3输入寄存器，4保持寄存器），
        /// 其余的数字使用默认功能码，默认功能码未知时为保持寄存器；地址不从0开始时减1
        /// </summary>
        public static PrirelinResult<ModbusAddress> AnalysisAddress(string address, bool isStartWithZero, ModbusFunctionCode defaultFunction)
        {
            if (string.IsNullOrWhiteSpace(address) || !address.All(char.IsDigit))
            {
                return new PrirelinResult<ModbusAddress>(false, $"地址【{address}】格式不正确");
            }
            // A default of UnknowFunction falls back to ReadRegister. For five or more digits, the
            // first digit overrides the default.
            var function = defaultFunction == ModbusFunctionCode.UnknowFunction ? ModbusFunctionCode.ReadRegister : defaultFunction;
            var number = address;
            if (address.Length >= 5)
            {
                function = address[0] switch
                {
                    '0' => ModbusFunctionCode.ReadCoil,
                    '1' => ModbusFunctionCode.ReadDiscrete,
                    '3' => ModbusFunctionCode.ReadInputRegister,
                    '4' => ModbusFunctionCode.ReadRegister,
                    _ => ModbusFunctionCode.UnknowFunction
                };
                number = address.Substring(1);
            }
            // Example: "40001" with isStartWithZero false gives ReadRegister at 0; "0" with it
            // false gives −1 and fails the range check. Digit strings beyond the int range make
            // int.Parse throw.
            int start = int.Parse(number) - (isStartWithZero ? 0 : 1);
            if (function == ModbusFunctionCode.UnknowFunction || start < 0 || start > ushort.MaxValue)
            {
                return new PrirelinResult<ModbusAddress>(false, $"地址【{address}】超出范围");
            }
            return PrirelinResult.CreateSuccessResult(new ModbusAddress { Function = function, Address = (ushort)start });
        }
    }
}
