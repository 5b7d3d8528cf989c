/*
 * Holds the settings of a Modbus TCP device node: server address, port and data format, saved and
 * restored as XML attributes added to those of the base node and listed for display in the detail
 * view. LoadByXmlElement reads back exactly the three attributes that ToXmlElement writes, and
 * GetNodeClassRenders adds them, plus the active and connection state, to the base list.
 */
using WellaVia.Nodes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.DataLibs;
using WellaVia.Utilities.Results;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Xml.Linq;

namespace WellaVia.ModbusTcpComs
{
    public class PrirelinNodeModbusTcp : ModbusNode, IXmlConvert
    {

        /// <summary>
        /// 取消令牌
        /// </summary>
        public CancellationTokenSource cts;

        /// <summary>
        /// 通信计时
        /// </summary>
        public Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Modbus Tcp通信字段
        /// </summary>
        public PrirelinModbusTcpClient Modtcp;

        /// <summary>
        /// 第一次尝试连接
        /// </summary>
        public bool FirstConnect { get; set; } = false;


        /// <summary>
        /// Shown in the detail list only while IsConnected is true.
        /// </summary>
        public long CommRate { get; set; }

        /// <summary>
        /// 服务器的IP地址或者URL地址
        /// </summary>
        public string ServerURL { get; set; }

        /// <summary>
        /// 服务器端口号
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 从站地址
        /// </summary>
        public int SlaveAddress { get; set; }

        /// <summary>
        /// 是否处于连接状态
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// 起始位从0开始
        /// </summary>
        public bool AddressStartWithZero { get; set; }

        /// <summary>
        /// 常用字符串反转方式
        /// </summary>
        public bool IsStringReverse { get; set; }

        /// <summary>
        /// 常用数据格式
        /// </summary>
        public EndianType DataFormat { get; set; }

        public PrirelinNodeModbusTcp()
        {
            Name = "Modbus TCP Client";
            Description = "1#软水系统";
            ModbusType = ModbusTCP;
            // Defaults to the local host on port 502, the standard Modbus TCP port; FirstConnect
            // starts as true.
            ServerURL = "127.0.0.1";
            Port = 502;
            FirstConnect = true;
        }

        #region 界面呈参数转换
        /// <summary>
        /// 从XML元素加载参数
        /// </summary>
        /// <param name="element"></param>
        public override void LoadByXmlElement(XElement element)
        {
            base.LoadByXmlElement(element);
            // Each attribute must be present, since Attribute returns null for a missing one and
            // reading Value then throws; a non-numeric Port throws from Convert.ToInt32.
            ServerURL = element.Attribute("ServerURL").Value;
            Port = Convert.ToInt32(element.Attribute("Port").Value);
            // Enum names are matched ignoring case, so "abcd" and "ABCD" both load; ToXmlElement
            // stores the enum name, which parses back here.
            DataFormat = (EndianType)Enum.Parse(typeof(EndianType), element.Attribute("DataFormat").Value, true);
        }

        /// <summary>
        /// 转换为XML元素
        /// </summary>
        /// <returns></returns>
        public override XElement ToXmlElement()
        {
            // Base attributes come first; this override adds only ServerURL, Port and DataFormat,
            // so SlaveAddress and the other settings of this class are not written by it.
            XElement element = base.ToXmlElement();
            element.SetAttributeValue("ServerURL", ServerURL);
            element.SetAttributeValue("Port", Port);
            element.SetAttributeValue("DataFormat", DataFormat);
            return element;
        }
        #endregion

        /// <summary>
        /// 获取 树状图的右边详细参数
        /// </summary>
        /// <returns></returns>
        public override List<PrirelinNodeClassRenderItem> GetNodeClassRenders()
        {
            List<PrirelinNodeClassRenderItem> content = base.GetNodeClassRenders();
            content.Add(new PrirelinNodeClassRenderItem("IP地址", ServerURL));
            content.Add(new PrirelinNodeClassRenderItem("端口号", Port.ToString()));
            content.Add(new PrirelinNodeClassRenderItem("数据格式", DataFormat.ToString()));
            content.Add(new PrirelinNodeClassRenderItem("激活情况", IsActive ? "已激活" : "未激活"));
            content.Add(new PrirelinNodeClassRenderItem("连接情况", IsConnected ? "已连接" : "未连接"));
            if (IsConnected)
            {
                content.Add(new PrirelinNodeClassRenderItem("通信速率", CommRate.ToString()));
            }
            return content;
        }
    }
}
