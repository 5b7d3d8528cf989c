/*
 * Shared node types: a contract for loading from and saving to XML, a name–value row used to
 * display a node, and a request record. The request record carries an address, data format, count,
 * values, and outcome for each node passed to the OPC UA read and write calls.
 */
using System.Xml.Linq;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Nodes
{
    /// <summary>
    /// 可与Xml元素互相转换的对象
    /// </summary>
    public interface IXmlConvert
    {
        void LoadByXmlElement(XElement element);

        XElement ToXmlElement();
    }

    /// <summary>
    /// 节点显示的一行：名称与值
    /// </summary>
    public class PrirelinNodeClassRenderItem
    {
        public string Name { get; set; }

        public string? Value { get; set; }

        public PrirelinNodeClassRenderItem(string name, string? value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Both factories fix the row label, to "名称" here and "描述" in CreateNodeDescription, and
        /// keep only the value variable.
        /// </summary>
        public static PrirelinNodeClassRenderItem CreateNodeName(string? value) => new PrirelinNodeClassRenderItem("名称", value);

        public static PrirelinNodeClassRenderItem CreateNodeDescription(string? value) => new PrirelinNodeClassRenderItem("描述", value);
    }

    /// <summary>
    /// 一个读写请求节点
    /// </summary>
    public class RequestNode
    {
        public string NodeAddress { get; set; }
        public DataType? PlcDataFormat { get; set; }
        public int Count { get; set; }
        public object? ReadVarValue { get; set; }
        public object? WriteVarValue { get; set; }
        public DeviceValueTypeEnum? ReadVarType { get; set; }
        /// <summary>
        /// OperationResult and Message hold the per-node outcome, separate from the batch result
        /// returned by the service.
        /// </summary>
        public bool OperationResult { get; set; }
        public string Message { get; set; }
    }
}
