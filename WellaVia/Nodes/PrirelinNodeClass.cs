/*
 * Describes a named node class that round-trips through XML and produces render items.
 * ToXmlElement writes Name and Description as attributes on an element named by NodeHead, and
 * LoadByXmlElement reads the same two attributes back. Subclasses can override all three virtual
 * methods and change NodeType and NodeHead through their protected setters.
 */
using WellaVia.Utilities.Extensions;
using WellaVia.Utilities.Tools;
using System.Collections.Generic;
using System.Xml.Linq;

namespace WellaVia.Nodes
{	
	/// <summary>
	/// 节点类描述类
	/// </summary>
	public class PrirelinNodeClass : IXmlConvert
	{
        #region Public Properties

        /// <summary>
        /// 唯一的名称
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// 描述信息
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// 节点是什么类型的
        /// </summary>
        public int NodeType { get; protected set; }

        /// <summary>
        /// 节点的Xml元素名称
        /// </summary>
        protected string NodeHead { get; set; }


        #endregion

        #region Constructor 

        /// <summary>
        /// 实例化一个节点类
        /// </summary>
        public PrirelinNodeClass()
        {
            // These are the base defaults; the element name set here is the one ToXmlElement
            // emits.
            NodeType = 1;
            NodeHead = "NodeClass";
        }

        #endregion

        #region To or By Xml

        /// <summary>
        /// 通过xml节点元素进行加载
        /// </summary>
        public virtual void LoadByXmlElement(XElement element)
        {
            // Both attributes must be present: a missing one makes Attribute return null, and
            // reading Value then throws NullReferenceException.
            this.Name = element.Attribute("Name")!.Value;
            this.Description = element.Attribute("Description")!.Value;
        }

        /// <summary>
        /// 转换成Xml节点元素
        /// </summary>
        /// <returns></returns>
        public virtual XElement ToXmlElement()
        {
            var xNode = new XElement(NodeHead);
            // SetAttributeValue with a null value writes no attribute, so a null Name or
            // Description is left out of the element.
            xNode.SetAttributeValue("Name", Name);
            xNode.SetAttributeValue("Description", Description);
            return xNode;
        }
        #endregion

        #region To Json
        public virtual List<PrirelinNodeClassRenderItem> GetNodeClassRenders()
        {
            List<PrirelinNodeClassRenderItem> _items = new List<PrirelinNodeClassRenderItem>();
            //Name类型节点
            _items.Add(PrirelinNodeClassRenderItem.CreateNodeName(Name));
            //Description类型节点
            _items.Add(PrirelinNodeClassRenderItem.CreateNodeDescription(Description));
            return _items;
        }
        #endregion

    }
}
