/*
 * Declares attributes that tag code elements with a data-type name, device type, memory read/write
 * mode, PLC value type or communication protocol. Each one only stores its constructor argument in
 * a property.
 */
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Utilities.Attributes
{
    /// <summary>
    /// 数据类型的特性
    /// </summary>
    [AttributeUsage( AttributeTargets.All, AllowMultiple = true )]
    public class DataConvertTypeNameAttribute : Attribute
    {
        public string DataConvertTypeNameLower { get; set; }

        public DataConvertTypeNameAttribute( string dataConvertTypeName )
        {
            // Lowercased with the invariant culture, so names differing only in case store the
            // same value. A null name throws NullReferenceException.
            DataConvertTypeNameLower = dataConvertTypeName.ToLowerInvariant( );
        }
    }

    /// <summary>
    /// Allowed only on enums, several times per enum.
    /// </summary>
    [AttributeUsage( AttributeTargets.Enum, AllowMultiple = true )]
    public class DeviceTypeAttribute : Attribute
    {
        public DeviceType DeviceType { get; }

        public DeviceTypeAttribute( DeviceType deviceType )
        {
            DeviceType = deviceType;
        }
    }

    /// <summary>
    /// 操作Memory的读写方式
    /// </summary>
    public class OperationTypeAttribute : Attribute
    {
        /// <summary>
        /// With no AttributeUsage, this and PlcDataTypeAttribute take the defaults: any target,
        /// once per element, inherited.
        /// </summary>
        public PrirelinReadWrite ReadWrite { get; set; }

        public OperationTypeAttribute( PrirelinReadWrite readWrite )
        {
            ReadWrite = readWrite;
        }
    }

    /// <summary>
    /// Plc数据类型
    /// </summary>
    public class PlcDataTypeAttribute : Attribute
    {
        public PlcDataTypeAttribute( Type dataType )
        {
            DataType = dataType;
        }
        public Type DataType { get; set; }
    }

    /// <summary>
    /// 通讯协议类型
    /// </summary>
    [AttributeUsage( AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = false )]
    public class ProtocolTypeAttribute : Attribute
    {
        /// <summary>
        /// Allowed once per class or field; S7CommService is tagged with ProtocolType.S7.
        /// </summary>
        public ProtocolType ProtocolType { get; set; }

        public ProtocolTypeAttribute( ProtocolType protocolType )
        {
            ProtocolType = protocolType;
        }
    }
}
