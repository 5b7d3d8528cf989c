/*
 * Enumerates five Siemens PLC models, from S7-200 to S7-1500.
 */
namespace WellaVia.S7Coms.S7Utils
{
    /// <summary>
    /// 西门子PLC型号
    /// </summary>
    public enum SiemensPlcType
    {
        S7200,
        S7200Smart,
        S7300,
        S71200,
        S71500
    }
}
