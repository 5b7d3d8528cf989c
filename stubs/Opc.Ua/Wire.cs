// 替身自己的连接协议（代替 OPC UA 的二进制协议 opc.tcp）：一行一条 JSON 消息，客户端发请求，服务器回一条应答。
using System.Text;
using System.Text.Json;

namespace Opc.Ua
{
    /// <summary>请求和应答共用的消息；Op 为 CreateSession、Read、Write 或 Browse</summary>
    internal class WireMessage
    {
        public string? Op { get; set; }
        public uint Status { get; set; }
        public string? Text { get; set; }
        public string? SessionName { get; set; }
        public UserTokenType TokenType { get; set; }
        public string? UserName { get; set; }
        public string? Password { get; set; }
        public List<WireItem> Items { get; set; } = new List<WireItem>();
    }

    /// <summary>一个节点：读写时带值和状态，浏览时带名称</summary>
    internal class WireItem
    {
        public string? NodeId { get; set; }
        public uint Status { get; set; }
        public BuiltInType Type { get; set; }
        /// <summary>
        /// Values travel as text tagged with their BuiltInType in Type, where opc.tcp encodes each
        /// value as a binary Variant.
        /// </summary>
        public string? Value { get; set; }
        public string? BrowseName { get; set; }
        public string? DisplayName { get; set; }

        public object? GetValue() => TypeInfo.Parse(Type, Value);

        public static WireItem Of(string? nodeId, object? value) =>
            new WireItem { NodeId = nodeId, Type = TypeInfo.GetBuiltInType(value), Value = TypeInfo.Format(value) };
    }

    internal class WireConnection
    {
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;

        public WireConnection(Stream stream)
        {
            _reader = new StreamReader(stream, new UTF8Encoding(false));
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
        }

        public void Send(WireMessage message) => _writer.WriteLine(JsonSerializer.Serialize(message));

        /// <summary>对方关闭连接时返回 null</summary>
        public WireMessage? Receive()
        {
            string? line = _reader.ReadLine();
            return line == null ? null : JsonSerializer.Deserialize<WireMessage>(line);
        }
    }
}
