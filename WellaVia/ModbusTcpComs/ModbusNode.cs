/*
 * Describes a Modbus device node on top of PrirelinNodeClass. The constructor fills defaults: node
 * type 2, Modbus type TCP, creation and installation time set to now, and active. LoadByXmlElement
 * and ToXmlElement extend the base XML form with one attribute per property, each keyed by the
 * property's own name.
 */
using WellaVia.Nodes;
using System;
using System.Data.Common;
using System.Xml.Linq;

namespace WellaVia.ModbusTcpComs
{
    /// <summary>
    /// Modbus节点
    /// </summary>
    public class ModbusNode : PrirelinNodeClass
    {
        /// <summary>
        /// Modbus_RTU
        /// </summary>
        public const int ModbusRTU = 1000;

        /// <summary>
        /// Modbus_TCP
        /// </summary>
        public const int ModbusTCP = 2000;

        /// <summary>
        /// Modbus_ASCII
        /// </summary>
        public const int ModbusASCII = 3000;

        /// <summary>
        /// Modbus_UDP
        /// </summary>
        public const int ModbusUDP = 4000;

        /// <summary>
        /// Modbus类型
        /// </summary>
        public int ModbusType { get; set; }

        /// <summary>
        /// 安装日期
        /// </summary>
        public DateTime InstallationDate { get; set; }

        /// <summary>
        /// 连接超时
        /// </summary>
        public int ConnectTimeOut { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 节点是否激活
        /// </summary>
        public bool IsActive { get; set; }

        /// <inheritdoc/>
        public ModbusNode()
        {
            NodeType = 2;
            NodeHead = "ModbusNode";
            CreateTime = DateTime.Now;

            ModbusType = ModbusTCP;

            InstallationDate = DateTime.Now;
            IsActive = true;
        }

        /// <inheritdoc/>
        public override void LoadByXmlElement(XElement element)
        {
            base.LoadByXmlElement(element);
            // Every attribute is required. A missing one makes Attribute return null and the !
            // access throws, and a malformed value throws from its Parse call; properties assigned
            // before that point stay changed.
            ModbusType = int.Parse(element.Attribute(nameof(ModbusType))!.Value);
            ConnectTimeOut = int.Parse(element.Attribute(nameof(ConnectTimeOut))!.Value);
            // DateTime.Parse here and the parameterless DateTime.ToString in ToXmlElement both use
            // the current culture, so saved dates load back reliably only under the same culture
            // settings.
            CreateTime = DateTime.Parse(element.Attribute(nameof(CreateTime))!.Value);
            InstallationDate = DateTime.Parse(element.Attribute(nameof(InstallationDate))!.Value);
            IsActive = bool.Parse(element.Attribute(nameof(IsActive))!.Value);
        }

        /// <inheritdoc/>
        public override XElement ToXmlElement()
        {
            // The base element is built first so its attributes stay in place, and the attribute
            // names added here must match the ones LoadByXmlElement reads.
            XElement element = base.ToXmlElement();
            element.SetAttributeValue(nameof(ModbusType), ModbusType);
            element.SetAttributeValue(nameof(ConnectTimeOut), ConnectTimeOut);
            element.SetAttributeValue(nameof(CreateTime), CreateTime.ToString());
            element.SetAttributeValue(nameof(InstallationDate), InstallationDate.ToString());
            element.SetAttributeValue(nameof(IsActive), IsActive.ToString());
            return element;
        }
    }
}
