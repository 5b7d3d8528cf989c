/*
 * Class attribute recording the MC PLC type an address transfer serves; the type is fixed once
 * set.
 */
namespace WellaVia.McComs
{
    /// <summary>
    /// 地址转换类适用的PLC类型
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class McPlcAttribute : Attribute
    {
        public McPlcAttribute(McPLCType plcType)
        {
            PlcType = plcType;
        }

        public McPLCType PlcType { get; }
    }
}
