/*
 * Builds the OPC UA address space from NodeDatas.xml and keeps its variables refreshed from PLC
 * channels. The constructor deserializes the protocol list. CreateAddressSpace turns each
 * protocol, device and variable into folder and variable nodes under the Objects folder, and
 * records every variable in readNodes with its protocol name, device properties and address.
 * Monitor then starts a background loop that, about once a second, resolves each protocol name to
 * a class in this namespace, reads the address through IChannel and writes value, timestamp and
 * status into the node. The model classes below mirror the XML layout.
 */
using System;
using System.Collections.Generic;
using Opc.Ua;
using Opc.Ua.Server;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace PlcComm.OpcServers
{
    public class NodeManager : CustomNodeManager2
    {
        /// <summary>
        /// Protocol tree read from XML; after the constructor it is only read.
        /// </summary>
        private List<ProtocolModel> nodeDatas = new List<ProtocolModel>();
        /// <summary>
        /// One entry per created variable node, filled in CreateAddressSpace before Monitor starts
        /// and afterwards only iterated by the polling loop.
        /// </summary>
        private List<ReadNodeModel> readNodes = new List<ReadNodeModel>();
        public NodeManager(IServerInternal server, ApplicationConfiguration configuration, params string[] namespaceUris)
            : base(server, configuration, namespaceUris)
        {
            // The root element for List<ProtocolModel> defaults to ArrayOfProtocolModel, e.g.
            // <ArrayOfProtocolModel><ProtocolModel Name="ModbusTCP"><DeviceList><DeviceModel
            // DName="D1">...
            XmlSerializer xmlSerializer=new XmlSerializer(typeof(List<ProtocolModel>));
            // FileMode.Open needs NodeDatas.xml to exist in the working directory; if it is
            // missing or not valid XML, the constructor throws.
            using (FileStream stream=new FileStream("NodeDatas.xml",FileMode.Open)) {
                nodeDatas = (List<ProtocolModel>)xmlSerializer.Deserialize(stream);
            }
        }

        public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            //基础节点的创建
            base.CreateAddressSpace(externalReferences);
            IList<IReference> references;
            // externalReferences carries references to add to nodes owned by other node managers;
            // the list for ObjectsFolder is created here if none exists yet, so the protocol
            // folders become visible under Objects.
            if (!externalReferences.TryGetValue(Opc.Ua.ObjectIds.ObjectsFolder, out references))
            {
                references = new List<IReference>();
                externalReferences[Opc.Ua.ObjectIds.ObjectsFolder] = references;
            }

            foreach (ProtocolModel protocolModel in nodeDatas)
            {
                //创建协议节点
                FolderState protocolFolder = CreateFolder(null, protocolModel.Name);
                // Forward Organizes reference from Objects to the folder, applied by the manager
                // that owns Objects.
                references.Add(new NodeStateReference(ReferenceTypeIds.Organizes, false, protocolFolder));
                // Matching inverse reference on the folder itself, so browsing works in both
                // directions.
                protocolFolder.AddReference(ReferenceTypeIds.Organizes, true, Opc.Ua.ObjectIds.ObjectsFolder);
                //创建协议下面的设备节点
                foreach (DeviceModel deviceModel in protocolModel.DeviceList)
                {
                    // Device folder ids derive from the protocol folder, e.g. ModbusTCP and D1
                    // give ModbusTCP.D1.
                    FolderState deviceFolder = CreateFolder(protocolFolder, deviceModel.DName);
                    foreach (VariableModel variable in deviceModel.VariableList)
                    {
                        //创建变量节点
                        BaseDataVariableState variableNode = CreateVariable(deviceFolder, variable.Name, DataTypeIds.Int16);
                        // All variables of one device hold the same PropertyList instance.
                        readNodes.Add(new ReadNodeModel()
                        {
                            VarNode = variableNode,
                            Protocol= protocolModel.Name,
                            PropList=deviceModel.PropertyList,
                            Address=variable.Address
                        });
                    }
                }
                // Registers the protocol folder together with its device and variable children,
                // once the whole subtree is built.
                AddPredefinedNode(SystemContext, protocolFolder);
            }
            //开启数据更新
            Monitor();
        }

        //创建节点函数
        private FolderState CreateFolder(NodeState parent, String name)
        {
            FolderState folder = new FolderState(parent);
            folder.SymbolicName = name;
            folder.ReferenceTypeId = ReferenceTypeIds.Organizes;
            folder.TypeDefinitionId = ObjectTypeIds.FolderType;
            // Top-level folders use their bare name as identifier; children prefix the parent's
            // identifier and a dot. NodeIds stay unique only while sibling names differ.
            string newNodeId = parent == null ? name : parent.NodeId.Identifier?.ToString() + "." + name;

            folder.NodeId = new NodeId(newNodeId, NamespaceIndex);

            folder.BrowseName = new QualifiedName(name, NamespaceIndex);
            folder.DisplayName = new LocalizedText("zh", name);
            folder.Description = "Prirelin Folder - " + name;
            if (parent != null)
            {
                parent.AddChild(folder);
            }
            return folder;
        }

        //创建变量函数
        private BaseDataVariableState CreateVariable(NodeState parent, String name, NodeId dataType)
        {

            BaseDataVariableState variable = new BaseDataVariableState(parent);
            variable.Description = "Prirelin Variable - " + name;
            variable.SymbolicName = name;
            variable.ReferenceTypeId = ReferenceTypeIds.Organizes;
            variable.TypeDefinitionId = VariableTypeIds.BaseDataVariableType;
            // Unlike CreateFolder, the identifier always reads the parent's id, so parent must not
            // be null here.
            variable.NodeId = new NodeId(parent.NodeId.Identifier?.ToString() + "." + name, NamespaceIndex);
            variable.BrowseName = new QualifiedName(name, NamespaceIndex);
            variable.DisplayName = new LocalizedText("en", name);
            variable.DataType = dataType;
            variable.ValueRank = ValueRanks.Scalar;
            // Clients may write the value as well as read it; the next successful poll overwrites
            // it.
            variable.AccessLevel = AccessLevels.CurrentReadOrWrite;
            variable.UserAccessLevel = AccessLevels.CurrentReadOrWrite;
            variable.Historizing = false;
            // Starts at 0 with Good status until the first poll replaces it.
            variable.Value = 0;
            variable.StatusCode = StatusCodes.Good;
            variable.Timestamp = DateTime.Now;
            if (parent != null)
            {
                parent.AddChild(variable);
            }
            return variable;
        }

        /// <summary>
        /// Starts one polling task and returns at once; the loop has no stop condition and runs for
        /// the life of the process.
        /// </summary>
        private void Monitor()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    foreach (var readNode in readNodes)
                    {
                        // Status is reset to Good before each attempt and set to Bad only if
                        // something in the try throws.
                        readNode.VarNode.StatusCode = StatusCodes.Good;
                        IChannel channel = null;
                        try
                        {
                            // Protocol names map to class names in this namespace, e.g. ModbusTCP
                            // resolves to ModbusTCP; the lookup is case-sensitive.
                            Type? type = Assembly.GetExecutingAssembly().GetType("PlcComm.OpcServers." + readNode.Protocol);
                            if (type == null)
                            {
                                // An unknown protocol name lands in the catch and marks the node
                                // Bad.
                                throw new Exception();
                            }
                            // A fresh channel is created, configured and connected for every
                            // variable on every pass; a class without a public parameterless
                            // constructor or without IChannel throws here and also yields Bad.
                            channel = (IChannel)Activator.CreateInstance(type);
                            channel.SetProperties(readNode.PropList);
                            channel.Connect();
                            object value = channel.Read(readNode.Address);
                            readNode.VarNode.Value = value;
                            readNode.VarNode.Timestamp = DateTime.Now;
                            
                        }
                        catch
                        {
                            // On failure the value and timestamp keep their previous contents;
                            // only the status changes.
                            readNode.VarNode.StatusCode = StatusCodes.Bad;
                        }
                        finally
                        {
                            // Disconnect runs whether or not Read succeeded, but only when an
                            // instance was created.
                            if (channel != null)     
                                channel.Disconnect();
                        }
                        // Publishes the changes made above to subscribed clients; without it
                        // monitored items would not see new values.
                        readNode.VarNode.ClearChangeMasks(SystemContext, false);
                    }
                    // The delay follows a full pass, so one cycle is one second plus the time of
                    // all reads.
                    await Task.Delay(1000);
                }
            });
        }
    }


    /// <summary>
    /// XML model: Name is read from an attribute, DeviceList from a child element.
    /// </summary>
    public class ProtocolModel
    {
        [XmlAttribute]
        public string Name { get; set; }
        public List<DeviceModel> DeviceList { get; set; }
    }
    public class DeviceModel
    {
        [XmlAttribute]
        public string DName { get; set; }
        /// <summary>
        /// Nullable: a device without a PropertyList element passes null to SetProperties.
        /// </summary>
        public List<PropertyModel>? PropertyList { get; set; }
        public List<VariableModel> VariableList { get; set; }

    }

    public class PropertyModel
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
    }

    public class VariableModel {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Address { get; set; }
    }

    /// <summary>
    /// Pairs a variable node with the protocol, properties and address needed to re-read it.
    /// </summary>
    internal class ReadNodeModel
    {
        public BaseDataVariableState VarNode { get; set; }
        public string Protocol {  get; set; }
        public List<PropertyModel> PropList {  get; set; } 
        public string Address { get; set; }
    }

}
