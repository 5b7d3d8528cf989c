/*
 * Defines the shared vocabulary of the communication code: protocols, byte orders for multi-byte
 * values, PLC data type names, device kinds, access modes, and value types each tagged through
 * PlcDataType with the CLR type it stands for. PlcDevice is a catalog in which every member
 * carries a display string and the protocol it speaks, and the enum itself is tagged with its
 * device kind, so picking a device entry leads to a ProtocolType. PlcMapAttribute can be put only
 * on properties and records two types and an offset for mapping such a property to PLC data.
 */
using System.ComponentModel;
using WellaVia.Utilities.Attributes;

namespace WellaVia.Utilities.ComTypes
{
    /// <summary>
    /// 通讯协议类型
    /// </summary>
    public enum ProtocolType
    {
        ModbusTcp,
        HuiChuanModbusTcp,
        S7,
        ConnectedCIP,
        OpcUa
    }

    /// <summary>
    /// 多字节数据的字节顺序
    /// </summary>
    public enum EndianType
    {
        /// <summary>大端</summary>
        ABCD,
        /// <summary>小端</summary>
        DCBA,
        /// <summary>字内字节交换</summary>
        BADC,
        /// <summary>字交换</summary>
        CDAB,
        /// <summary>大端字交换，同CDAB</summary>
        BigEndianWordShuffle
    }

    /// <summary>
    /// PLC数据类型
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// The @ prefix lets keywords such as bool, int and string serve as member names; values
        /// follow declaration order, starting at bit = 0.
        /// </summary>
        bit, @bool, @byte, @short, word, @ushort, @int, dint, @uint, real, @float, @double, @string, @decimal, @long, @ulong, bytearray
    }

    /// <summary>
    /// 设备类型
    /// </summary>
    public enum DeviceType
    {
        Plc
    }

    /// <summary>
    /// 读写方式
    /// </summary>
    public enum PrirelinReadWrite
    {
        只读,
        只写,
        读写
    }

    /// <summary>
    /// 设备值的类型
    /// </summary>
    public enum DeviceValueTypeEnum
    {
        [PlcDataType(typeof(object))] None,
        [PlcDataType(typeof(bool))] @bool,
        [PlcDataType(typeof(sbyte))] @sbyte,
        [PlcDataType(typeof(byte))] @byte,
        [PlcDataType(typeof(short))] @short,
        [PlcDataType(typeof(ushort))] @ushort,
        [PlcDataType(typeof(int))] @int,
        [PlcDataType(typeof(uint))] @uint,
        [PlcDataType(typeof(long))] @long,
        [PlcDataType(typeof(ulong))] @ulong,
        [PlcDataType(typeof(float))] @float,
        [PlcDataType(typeof(double))] @double,
        [PlcDataType(typeof(string))] @string,
        [PlcDataType(typeof(DateTime))] datetime
    }

    /// <summary>
    /// PLC设备目录：设备名称（Description）对应的通讯协议
    /// </summary>
    [DeviceType(DeviceType.Plc)]
    public enum PlcDevice
    {
        /// <summary>
        /// Each Description repeats its member's name, and the five Siemens members all map to
        /// ProtocolType.S7, so the protocol alone does not say which model was picked.
        /// </summary>
        [Description("ModbusTcp"), ProtocolType(ProtocolType.ModbusTcp)] ModbusTcp,
        [Description("HuiChuanModbusTcp"), ProtocolType(ProtocolType.HuiChuanModbusTcp)] HuiChuanModbusTcp,
        [Description("S7200"), ProtocolType(ProtocolType.S7)] S7200,
        [Description("S7200Smart"), ProtocolType(ProtocolType.S7)] S7200Smart,
        [Description("S7300"), ProtocolType(ProtocolType.S7)] S7300,
        [Description("S71200"), ProtocolType(ProtocolType.S7)] S71200,
        [Description("S71500"), ProtocolType(ProtocolType.S7)] S71500,
        [Description("ConnectedCIP"), ProtocolType(ProtocolType.ConnectedCIP)] ConnectedCIP,
        [Description("OpcUa"), ProtocolType(ProtocolType.OpcUa)] OpcUa
    }

    /// <summary>
    /// 属性与PLC数据的映射
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PlcMapAttribute : Attribute
    {
        public Type DataType { get; set; }
        public Type T { get; set; }
        public int Offset { get; set; }
    }
}
