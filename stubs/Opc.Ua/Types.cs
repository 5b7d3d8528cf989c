// 替身：代替 OPC UA SDK（Opc.Ua）的枚举、常量、节点标识与状态码，只含本项目调用的成员。
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace Opc.Ua
{
    public enum ApplicationType { Server, Client }

    public enum UserTokenType { Anonymous, UserName, Certificate }

    public enum MessageSecurityMode { SignAndEncrypt = 3 }

    public enum TimestampsToReturn { Both = 2 }

    public enum BuiltInType
    {
        Null, Boolean, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float, Double, String, DateTime,
        Guid, ByteString, XmlElement, NodeId, ExpandedNodeId, StatusCode, QualifiedName, LocalizedText,
        ExtensionObject, DataValue, Variant, DiagnosticInfo, Number, Integer, UInteger, Enumeration
    }

    public static class SecurityPolicies
    {
        public const string Basic256Sha256 = "http://opcfoundation.org/UA/SecurityPolicy#Basic256Sha256";
    }

    public static class Attributes
    {
        public const uint Value = 13;
    }

    public static class ValueRanks
    {
        public const int Scalar = -1;
    }

    public static class AccessLevels
    {
        public const byte CurrentReadOrWrite = 3;
    }

    public static class StatusCodes
    {
        public const uint Good = 0;
        public const uint Bad = 0x80000000;
        public const uint BadCertificateInvalid = 0x80120000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadUserAccessDenied = 0x801F0000;
        public const uint BadIdentityTokenInvalid = 0x80200000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadAttributeIdInvalid = 0x80350000;
    }

    public static class ObjectIds
    {
        public static readonly NodeId ObjectsFolder = new NodeId(85);
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId Organizes = new NodeId(35);
    }

    public static class ObjectTypeIds
    {
        public static readonly NodeId FolderType = new NodeId(61);
    }

    public static class VariableTypeIds
    {
        public static readonly NodeId BaseDataVariableType = new NodeId(63);
    }

    public static class DataTypeIds
    {
        public static readonly NodeId Int16 = new NodeId(4);
    }

    public static class Utils
    {
        public static string Format(string text, params object[] args) => string.Format(CultureInfo.InvariantCulture, text, args);

        public static string GetHostName() => Dns.GetHostName();
    }

    public struct StatusCode
    {
        public StatusCode(uint code) { Code = code; }

        public uint Code { get; }

        public static implicit operator StatusCode(uint code) => new StatusCode(code);

        public static bool operator ==(StatusCode a, StatusCode b) => a.Code == b.Code;

        public static bool operator !=(StatusCode a, StatusCode b) => a.Code != b.Code;

        public override bool Equals(object? obj) => obj is StatusCode other && other.Code == Code;

        public override int GetHashCode() => Code.GetHashCode();

        public static bool IsGood(StatusCode code) => (code.Code & 0xC0000000) == 0;

        /// <summary>
        /// IsBad is internal in this stub, so only this assembly can call it, whereas the SDK's
        /// StatusCode.IsBad is public.
        /// </summary>
        internal static bool IsBad(StatusCode code) => (code.Code & 0x80000000) != 0;
    }

    /// <summary>节点标识：命名空间序号加数字或字符串标识；文本形式为 "ns=2;s=名称" 或 "i=85"</summary>
    public class NodeId
    {
        /// <summary>
        /// Only numeric (i=) and string (s=) identifiers, with an optional decimal ns= prefix,
        /// parse in this stub; the SDK's NodeId parsing also accepts GUID (g=) and opaque (b=)
        /// identifiers.
        /// </summary>
        private static readonly Regex TextForm = new Regex(@"^(?:ns=(\d+);)?(?:i=(\d+)|s=(.+))$", RegexOptions.Singleline);

        internal NodeId(uint value) { Identifier = value; }

        public NodeId(string value, ushort namespaceIndex)
        {
            Identifier = value;
            NamespaceIndex = namespaceIndex;
        }

        public NodeId(string text)
        {
            Match match = TextForm.Match(text ?? "");
            if (!match.Success)
                throw new ArgumentException($"Invalid NodeId '{text}'.");
            NamespaceIndex = match.Groups[1].Success ? ushort.Parse(match.Groups[1].Value) : (ushort)0;
            Identifier = match.Groups[2].Success ? uint.Parse(match.Groups[2].Value) : match.Groups[3].Value;
        }

        public object Identifier { get; }

        public ushort NamespaceIndex { get; }

        public static implicit operator NodeId(string text) => new NodeId(text);

        public override bool Equals(object? obj) => obj is NodeId other && other.NamespaceIndex == NamespaceIndex && other.Identifier.Equals(Identifier);

        public override int GetHashCode() => HashCode.Combine(NamespaceIndex, Identifier);

        public override string ToString() => (NamespaceIndex == 0 ? "" : $"ns={NamespaceIndex};") + (Identifier is uint ? "i=" : "s=") + Identifier;
    }

    public class ExpandedNodeId
    {
        private readonly NodeId _nodeId;

        public ExpandedNodeId(NodeId nodeId) { _nodeId = nodeId; }

        public static implicit operator ExpandedNodeId(NodeId nodeId) => new ExpandedNodeId(nodeId);

        public override string ToString() => _nodeId.ToString();
    }

    public class QualifiedName
    {
        public QualifiedName(string name, ushort namespaceIndex)
        {
            Name = name;
            NamespaceIndex = namespaceIndex;
        }

        public string Name { get; }

        public ushort NamespaceIndex { get; }
    }

    public class LocalizedText
    {
        /// <summary>
        /// The locale argument is dropped and there is no Locale property, so only the text is
        /// kept; the SDK's LocalizedText stores the locale it is given.
        /// </summary>
        public LocalizedText(string? locale, string text)
        {
            Text = text;
        }

        public string Text { get; }

        public static implicit operator LocalizedText(string text) => new LocalizedText(null, text);

        public override string ToString() => Text;
    }
}
