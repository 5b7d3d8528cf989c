// 替身：代替 OPC UA SDK 的 Opc.Ua.Server 节点管理器（MasterNodeManager、CustomNodeManager2），只含本项目调用的成员。
namespace Opc.Ua.Server
{
    /// <summary>
    /// No node manager for the standard namespace is created, so a node such as the Objects folder
    /// exists only as a key of the external reference table. Find sees only nodes registered
    /// through AddPredefinedNode.
    /// </summary>
    public interface INodeManager
    {
        void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences);
    }

    public class MasterNodeManager
    {
        private readonly INodeManager[] _nodeManagers;
        private readonly Dictionary<NodeId, IList<IReference>> _externalReferences = new Dictionary<NodeId, IList<IReference>>();

        /// <summary>替身不建动态命名空间，dynamicNamespaceUri 不用</summary>
        public MasterNodeManager(IServerInternal server, ApplicationConfiguration configuration, string dynamicNamespaceUri, params INodeManager[] additionalManagers)
        {
            _nodeManagers = additionalManagers;
        }

        /// <summary>各节点管理器建地址空间，并把指向其节点的外部引用（如挂在 Objects 文件夹下）交回</summary>
        internal void Startup()
        {
            foreach (INodeManager nodeManager in _nodeManagers)
                nodeManager.CreateAddressSpace(_externalReferences);
        }

        internal NodeState? Find(NodeId nodeId) =>
            _nodeManagers.OfType<CustomNodeManager2>().Select(m => m.Find(nodeId)).FirstOrDefault(n => n != null);

        /// <summary>节点的正向引用所指的节点：外部引用的目标和它的子节点；节点不存在时为 null</summary>
        internal IEnumerable<NodeState>? Browse(NodeId nodeId)
        {
            NodeState? node = Find(nodeId);
            if (!_externalReferences.TryGetValue(nodeId, out IList<IReference>? references) && node == null)
                return null;
            IEnumerable<NodeState> targets = (references ?? new List<IReference>()).OfType<NodeStateReference>().Where(r => !r.IsInverse).Select(r => r.Target);
            return node == null ? targets : targets.Concat(node.Children);
        }
    }

    public class CustomNodeManager2 : INodeManager
    {
        private readonly Dictionary<NodeId, NodeState> _predefinedNodes = new Dictionary<NodeId, NodeState>();

        protected CustomNodeManager2(IServerInternal server, ApplicationConfiguration configuration, params string[] namespaceUris)
        {
            // Only the first URI is registered, whereas the SDK registers each of namespaceUris.
            NamespaceIndex = ((ServerInternal)server).GetNamespaceIndex(namespaceUris[0]);
        }

        public ISystemContext SystemContext { get; } = new ServerSystemContext();

        public ushort NamespaceIndex { get; }

        /// <summary>替身没有预定义的节点集，基类不建节点</summary>
        public virtual void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
        }

        /// <summary>登记节点及其所有子节点</summary>
        protected void AddPredefinedNode(ISystemContext context, NodeState node)
        {
            _predefinedNodes[node.NodeId] = node;
            foreach (BaseInstanceState child in node.Children)
                AddPredefinedNode(context, child);
        }

        internal NodeState? Find(NodeId nodeId) => _predefinedNodes.TryGetValue(nodeId, out NodeState? node) ? node : null;

        private class ServerSystemContext : ISystemContext { }
    }
}
