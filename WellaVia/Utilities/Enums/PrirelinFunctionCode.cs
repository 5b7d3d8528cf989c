/*
 * Holds Modbus read function codes 1 to 4 as bytes: coils, discrete inputs, holding registers,
 * input registers.
 */
namespace WellaVia.Utilities.Enums
{
    /// <summary>
    /// Modbus读取功能码
    /// </summary>
    public enum PrirelinFunctionCode : byte
    {
        CoilDIScrete = 1,
        InputDIScrete = 2,
        OutputAnalog = 3,
        InputAnalog = 4
    }
}
