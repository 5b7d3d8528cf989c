// 替身：代替 OPC UA SDK（Opc.Ua）的服务消息（读、写、浏览的请求与结果），只含本项目调用的成员。
using System.Globalization;

namespace Opc.Ua
{
    /// <summary>
    /// Results here carry only a value and a status code, whereas the SDK's DataValue also has
    /// source and server timestamps.
    /// </summary>
    public class RequestHeader { }

    public class ResponseHeader
    {
        public StatusCode ServiceResult { get; set; }
    }

    public class ReadValueId
    {
        public NodeId NodeId { get; set; }
        /// <summary>替身只读写 Value 属性</summary>
        public uint AttributeId { get; set; }
    }

    public class ReadValueIdCollection : List<ReadValueId> { }

    public class DataValue
    {
        public object? Value { get; set; }
        public StatusCode StatusCode { get; set; }
        public Variant WrappedValue => new Variant(Value);
    }

    public class DataValueCollection : List<DataValue> { }

    public class Variant
    {
        public Variant(object? value)
        {
            Value = value;
            TypeInfo = new TypeInfo(TypeInfo.GetBuiltInType(value));
        }

        public object? Value { get; }

        public TypeInfo TypeInfo { get; }
    }

    public class TypeInfo
    {
        public TypeInfo(BuiltInType builtInType) { BuiltInType = builtInType; }

        public BuiltInType BuiltInType { get; }

        /// <summary>
        /// Only the scalar types listed below are mapped here, whereas the SDK's Variant also holds
        /// arrays, byte strings, NodeIds and other values. Those throw ArgumentException here.
        /// </summary>
        internal static BuiltInType GetBuiltInType(object? value) => value switch
        {
            null => BuiltInType.Null,
            bool => BuiltInType.Boolean,
            sbyte => BuiltInType.SByte,
            byte => BuiltInType.Byte,
            short => BuiltInType.Int16,
            ushort => BuiltInType.UInt16,
            int => BuiltInType.Int32,
            uint => BuiltInType.UInt32,
            long => BuiltInType.Int64,
            ulong => BuiltInType.UInt64,
            float => BuiltInType.Float,
            double => BuiltInType.Double,
            string => BuiltInType.String,
            DateTime => BuiltInType.DateTime,
            _ => throw new ArgumentException($"{value.GetType()} is not a built-in type.")
        };

        /// <summary>按内置类型把文本还原为值（替身在连接上以文本传送值）</summary>
        internal static object? Parse(BuiltInType builtInType, string? text)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return builtInType switch
            {
                BuiltInType.Null => null,
                BuiltInType.Boolean => bool.Parse(text!),
                BuiltInType.SByte => sbyte.Parse(text!, c),
                BuiltInType.Byte => byte.Parse(text!, c),
                BuiltInType.Int16 => short.Parse(text!, c),
                BuiltInType.UInt16 => ushort.Parse(text!, c),
                BuiltInType.Int32 => int.Parse(text!, c),
                BuiltInType.UInt32 => uint.Parse(text!, c),
                BuiltInType.Int64 => long.Parse(text!, c),
                BuiltInType.UInt64 => ulong.Parse(text!, c),
                BuiltInType.Float => float.Parse(text!, c),
                BuiltInType.Double => double.Parse(text!, c),
                BuiltInType.String => text,
                BuiltInType.DateTime => DateTime.Parse(text!, c, DateTimeStyles.RoundtripKind),
                _ => throw new ArgumentException($"{builtInType} is not supported.")
            };
        }

        internal static string? Format(object? value) => value switch
        {
            DateTime time => time.ToString("o", CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString()
        };
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public DataValue Value { get; set; } = new DataValue();
    }

    public class WriteValueCollection : List<WriteValue> { }

    public class StatusCodeCollection : List<StatusCode> { }

    public class DiagnosticInfo { }

    public class DiagnosticInfoCollection : List<DiagnosticInfo> { }

    public class ReferenceDescription
    {
        public ExpandedNodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription> { }
}
