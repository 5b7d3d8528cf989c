// 替身：代替 OPC UA SDK（Opc.Ua）的地址空间节点（文件夹、变量、引用），只含本项目调用的成员。
namespace Opc.Ua
{
    /// <summary>
    /// Nodes here keep only their children and drop every reference added to them, whereas the
    /// SDK's NodeState stores references and lists them when the node is browsed.
    /// </summary>
    public interface ISystemContext { }

    public interface IReference
    {
        NodeId ReferenceTypeId { get; }
        bool IsInverse { get; }
    }

    /// <summary>指向一个节点对象的引用；服务器浏览源节点时列出其目标</summary>
    public class NodeStateReference : IReference
    {
        public NodeStateReference(NodeId referenceTypeId, bool isInverse, NodeState target)
        {
            ReferenceTypeId = referenceTypeId;
            IsInverse = isInverse;
            Target = target;
        }

        public NodeId ReferenceTypeId { get; }
        public bool IsInverse { get; }
        public NodeState Target { get; }
    }

    public abstract class NodeState
    {
        private readonly List<BaseInstanceState> _children = new List<BaseInstanceState>();

        public NodeId NodeId { get; set; }
        public string SymbolicName { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public LocalizedText Description { get; set; }

        internal IReadOnlyList<BaseInstanceState> Children => _children;

        /// <summary>替身不保存反向引用：浏览走 CreateAddressSpace 填入的外部引用表</summary>
        public void AddReference(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId)
        {
        }

        public void AddChild(BaseInstanceState child)
        {
            _children.Add(child);
        }

        /// <summary>替身没有订阅，变化无处可报</summary>
        public void ClearChangeMasks(ISystemContext context, bool includeChildren)
        {
        }
    }

    public abstract class BaseInstanceState : NodeState
    {
        protected BaseInstanceState(NodeState parent) { Parent = parent; }

        public NodeState Parent { get; }
        public NodeId ReferenceTypeId { get; set; }
        public NodeId TypeDefinitionId { get; set; }
    }

    public class FolderState : BaseInstanceState
    {
        public FolderState(NodeState parent) : base(parent) { }
    }

    public class BaseDataVariableState : BaseInstanceState
    {
        public BaseDataVariableState(NodeState parent) : base(parent) { }

        public NodeId DataType { get; set; }
        public int ValueRank { get; set; }
        public byte AccessLevel { get; set; }
        public byte UserAccessLevel { get; set; }
        public bool Historizing { get; set; }
        public object? Value { get; set; }
        public StatusCode StatusCode { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
