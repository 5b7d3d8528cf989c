/*
 * Holds the settings of one ModbusTCP variable node: its address, data type, scale, offset, access
 * mode, a runtime value, and one entity for alarm, archive and set-limit settings. ToXmlElement
 * and LoadByXmlElement mirror each other. Each handles the base node first, then the fixed
 * attributes, then three flag attributes, and writes or reads each dependent group only when its
 * flag is true. GetNodeClassRenders turns the same state into label/value rows, following the same
 * flags. Value is displayed but never saved or loaded.
 */
using WellaVia.Nodes;
using WellaVia.NodeSettings;
using WellaVia.Utilities.ComTypes;
using System.Collections.Generic;
using System.Xml.Linq;

namespace WellaVia.ModbusTcpComs
{
    /// <summary>
    /// Modbus变量节点
    /// </summary>
    public class ModbusTCPVariable : PrirelinNodeClass, IXmlConvert
    {

        #region 属性

        /// <summary>
        /// 变量地址
        /// </summary>
        public string VarAddress
        {
            // Kept as text. It is written to and read from the VarAddress attribute unchanged, and
            // nothing in this class checks its form.
            get; set;
        }

        /// <summary>
        /// 变量的数据类型
        /// </summary>
        public DataType VarType
        {
            // Saved as the enum member name and parsed back case-insensitively on load.
            get; set;
        }

        /// <summary>
        /// 数据解析方式
        /// </summary>
        public string Type
        {
            // Defaults to "ModbusTCP" and is round-tripped through the Type attribute without any
            // check on its content.
            get; set;
        }

        /// <summary>
        /// 报警实体
        /// </summary>
        public AlarmEnitity Alarm = new AlarmEnitity();

        /// <summary>
        /// 比例系数
        /// </summary>
        public string Scale
        {
            // Kept as text rather than a number. Nothing in this class parses it, so any string
            // survives a save and load unchanged.
            get; set;
        }

        /// <summary>
        /// 偏移量
        /// </summary>
        public string Offset
        {
            // Text like Scale. It is saved, loaded and displayed as is, with no arithmetic applied
            // here.
            get; set;
        }

        /// <summary>
        /// 变量的值
        /// </summary>
        public object Value
        {
            // Not written to or read from XML. It only appears in the render rows, where a null
            // value yields a null text.
            get; set;
        }
        /// <summary>
        /// 变量的读写属性
        /// </summary>
        public PrirelinReadWrite AccessProperty
        {
            // Saved as the enum member name. LoadByXmlElement parses it back case-insensitively,
            // so an unknown name throws.
            get; set;
        }

        #endregion 属性

        #region 构造函数

        /// <summary>
        /// Gives a fresh node a full set of values, so ToXmlElement can write every fixed attribute
        /// right after construction.
        /// </summary>
        public ModbusTCPVariable()
        {
            Name = "变量";
            Description = "具体的通讯变量地址及类型";
            VarAddress = "0";
            NodeType = 100;
            NodeHead = "Variable";
            Type = "ModbusTCP";
            Scale = "1";
            Offset = "0";
            VarType = DataType.@float;
            AccessProperty = PrirelinReadWrite.只读;
        }

        #endregion 构造函数

        #region 基础节点操作


        /// <summary>
        /// 从节点加载配置
        /// </summary>
        /// <param name="element"></param>
        public override void LoadByXmlElement(XElement element)
        {
            // The base reads its own attributes first. After that, XElement.Attribute returns null
            // for a missing name, so reading .Value on any absent attribute below throws a
            // NullReferenceException instead of leaving a default.
            base.LoadByXmlElement(element);
            this.Type = element.Attribute("Type").Value;
            this.VarAddress = element.Attribute("VarAddress").Value;
            // Enum.Parse through the enum type with ignoreCase true. "FLOAT" and "float" both map
            // to the same member, and a name that is not a member throws ArgumentException.
            this.VarType = (DataType)DataType.Parse(typeof(DataType), element.Attribute("VarType").Value, true);
            this.Scale = element.Attribute("Scale").Value;
            this.Offset = element.Attribute("Offset").Value;
            this.AccessProperty = (PrirelinReadWrite)PrirelinReadWrite.Parse(typeof(PrirelinReadWrite), element.Attribute("AccessProperty").Value, true);
            //报警配置
            Alarm.AlarmEnable = bool.Parse(element.Attribute("AlarmEnable").Value);
            Alarm.ArchiveEnable = bool.Parse(element.Attribute("ArchiveEnable").Value);
            Alarm.SetLimitEnable = bool.Parse(element.Attribute("SetLimitEnable").Value);
            // The three flags above are read unconditionally because they decide which of the
            // following groups exist in the element. A group whose flag is false is skipped and
            // keeps whatever values the Alarm entity already had.
            if (Alarm.AlarmEnable)
            {
                
                // This group holds one discrete-alarm setting and four limit levels, LoLo, Low,
                // High and HiHi. Each limit level has an enable, a threshold, a priority and a
                // note, and every one of these attributes must be present when AlarmEnable is
                // true.
                Alarm.AlarmType = bool.Parse(element.Attribute("AlarmType").Value);
                Alarm.DiscreteAlarmType = bool.Parse(element.Attribute("DiscreteAlarmType").Value);
                Alarm.DiscreteAlarmPriority = int.Parse(element.Attribute("DiscreteAlarmPriority").Value);
                Alarm.DiscreteAlarmNote = element.Attribute("DiscreteAlarmNote").Value;
                Alarm.LoLoAlarmEnable = bool.Parse(element.Attribute("LoLoAlarmEnable").Value);
                // float.Parse and int.Parse use the current culture, as do the ToString calls in
                // ToXmlElement. A file saved under a culture that writes 1,5 for one and a half
                // can fail to load under one that expects 1.5.
                Alarm.LoLoAlarmValue = float.Parse(element.Attribute("LoLoAlarmValue").Value);
                Alarm.LoLoAlarmPriority = int.Parse(element.Attribute("LoLoAlarmPriority").Value);
                Alarm.LoLoAlarmNote = element.Attribute("LoLoAlarmNote").Value;
                Alarm.LowAlarmEnable = bool.Parse(element.Attribute("LowAlarmEnable").Value);
                Alarm.LowAlarmValue = float.Parse(element.Attribute("LowAlarmValue").Value);
                Alarm.LowAlarmPriority = int.Parse(element.Attribute("LowAlarmPriority").Value);
                Alarm.LowAlarmNote = element.Attribute("LowAlarmNote").Value;
                Alarm.HighAlarmEnable = bool.Parse(element.Attribute("HighAlarmEnable").Value);
                Alarm.HighAlarmValue = float.Parse(element.Attribute("HighAlarmValue").Value);
                Alarm.HighAlarmPriority = int.Parse(element.Attribute("HighAlarmPriority").Value);
                Alarm.HighAlarmNote = element.Attribute("HighAlarmNote").Value;
                Alarm.HiHiAlarmEnable = bool.Parse(element.Attribute("HiHiAlarmEnable").Value);
                Alarm.HiHiAlarmValue = float.Parse(element.Attribute("HiHiAlarmValue").Value);
                Alarm.HiHiAlarmPriority = int.Parse(element.Attribute("HiHiAlarmPriority").Value);
                Alarm.HiHiAlarmNote = element.Attribute("HiHiAlarmNote").Value;
            }
            if (Alarm.ArchiveEnable)
            {
                // Read as whole seconds. The render rows split this same number into hours,
                // minutes and seconds.
                Alarm.ArchivePeriod = int.Parse(element.Attribute("ArchivePeriod").Value);
            }
            if (Alarm.SetLimitEnable)
            {
                // Both limits are required whenever SetLimitEnable is true, and neither is
                // compared with the other here.
                Alarm.SetLimitMax = float.Parse(element.Attribute("SetLimitMax").Value);
                Alarm.SetLimitMin = float.Parse(element.Attribute("SetLimitMin").Value);
            }
        }

        /// <summary>
        /// 节点序列化为Xml元素
        /// </summary>
        /// <returns></returns>
        public override XElement ToXmlElement()
        {
            // The base element comes first, and these attributes are added to it.
            // SetAttributeValue replaces an attribute that already has the same name, so repeated
            // names never duplicate.
            var element = base.ToXmlElement();
            element.SetAttributeValue("Type", Type);
            element.SetAttributeValue("VarAddress", VarAddress);
            // An enum passed as the value is stored via its ToString, which gives the member name
            // that LoadByXmlElement parses back.
            element.SetAttributeValue("VarType", VarType);
            element.SetAttributeValue("Scale", Scale);
            element.SetAttributeValue("Offset", Offset);
            element.SetAttributeValue("AccessProperty", AccessProperty);
            //报警配置
            element.SetAttributeValue("AlarmEnable", Alarm.AlarmEnable.ToString());
            element.SetAttributeValue("ArchiveEnable",Alarm.ArchiveEnable.ToString());
            element.SetAttributeValue("SetLimitEnable",Alarm.SetLimitEnable.ToString());
            // The groups below mirror the flag checks in LoadByXmlElement. An attribute written
            // only under a flag here must be read only under the same flag there, or loading
            // throws on the missing attribute.
            if (Alarm.AlarmEnable)
            {
                
                element.SetAttributeValue("AlarmType", Alarm.AlarmType.ToString());
                element.SetAttributeValue("DiscreteAlarmType", Alarm.DiscreteAlarmType.ToString());
                element.SetAttributeValue("DiscreteAlarmPriority", Alarm.DiscreteAlarmPriority.ToString());
                element.SetAttributeValue("DiscreteAlarmNote", Alarm.DiscreteAlarmNote.ToString());
                element.SetAttributeValue("LoLoAlarmEnable", Alarm.LoLoAlarmEnable.ToString());
                // Floats are formatted with the current culture. This matches the float.Parse on
                // load only when both run under the same culture.
                element.SetAttributeValue("LoLoAlarmValue", Alarm.LoLoAlarmValue.ToString());
                element.SetAttributeValue("LoLoAlarmPriority", Alarm.LoLoAlarmPriority.ToString());
                element.SetAttributeValue("LoLoAlarmNote", Alarm.LoLoAlarmNote.ToString());
                element.SetAttributeValue("LowAlarmEnable", Alarm.LowAlarmEnable.ToString());
                element.SetAttributeValue("LowAlarmValue", Alarm.LowAlarmValue.ToString());
                element.SetAttributeValue("LowAlarmPriority", Alarm.LowAlarmPriority.ToString());
                element.SetAttributeValue("LowAlarmNote", Alarm.LowAlarmNote.ToString());
                element.SetAttributeValue("HighAlarmEnable", Alarm.HighAlarmEnable.ToString());
                element.SetAttributeValue("HighAlarmValue", Alarm.HighAlarmValue.ToString());
                element.SetAttributeValue("HighAlarmPriority", Alarm.HighAlarmPriority.ToString());
                element.SetAttributeValue("HighAlarmNote", Alarm.HighAlarmNote.ToString());
                element.SetAttributeValue("HiHiAlarmEnable", Alarm.HiHiAlarmEnable.ToString());
                element.SetAttributeValue("HiHiAlarmValue", Alarm.HiHiAlarmValue.ToString());
                element.SetAttributeValue("HiHiAlarmPriority", Alarm.HiHiAlarmPriority.ToString());
                element.SetAttributeValue("HiHiAlarmNote", Alarm.HiHiAlarmNote.ToString());
            }
            if (Alarm.ArchiveEnable)
            {
                // Stored as whole seconds. For example, a period of 3725 is written as "3725".
                element.SetAttributeValue("ArchivePeriod", Alarm.ArchivePeriod.ToString());
            }
            if (Alarm.SetLimitEnable)
            {
                // SetAttributeValue overwrites the SetLimitEnable value already written above, so
                // the element still carries a single SetLimitEnable attribute.
                element.SetAttributeValue("SetLimitEnable", Alarm.SetLimitEnable.ToString());
                element.SetAttributeValue("SetLimitMax", Alarm.SetLimitMax.ToString());
                element.SetAttributeValue("SetLimitMin", Alarm.SetLimitMin.ToString());
            }
            return element;
        }


        /// <summary>
        ///  获取节点渲染项
        /// </summary>
        /// <returns></returns>
        public override List<PrirelinNodeClassRenderItem> GetNodeClassRenders()
        {
            // Rows are appended after the base node's rows, in the order they should appear. Fixed
            // settings come first, then the alarm, archive and set-limit groups, each only when
            // its flag is on.
            var renders = base.GetNodeClassRenders();
            renders.Add(new PrirelinNodeClassRenderItem("变量地址", VarAddress));
            renders.Add(new PrirelinNodeClassRenderItem("变量类型", VarType.ToString()));
            renders.Add(new PrirelinNodeClassRenderItem("比例系数", Scale.ToString()));
            renders.Add(new PrirelinNodeClassRenderItem("偏移量", Offset.ToString()));
            renders.Add(new PrirelinNodeClassRenderItem("读写属性", AccessProperty.ToString()));
            // The null-conditional gives a null text when no value has been set yet, instead of
            // throwing.
            renders.Add(new PrirelinNodeClassRenderItem("当前数值", Value?.ToString()));
            if (Alarm.AlarmEnable)
            {

                // This row is only reached when AlarmEnable is true, so it always reads 启用.
                renders.Add(new PrirelinNodeClassRenderItem("报警启用", Alarm.AlarmEnable ? "启用" : "禁用"));
                renders.Add(new PrirelinNodeClassRenderItem("报警类型", Alarm.AlarmType ? "条件报警" : "离散报警"));
                // AlarmType false selects the discrete branch, which shows the edge direction,
                // priority and note. True selects the condition branch, which lists only those of
                // the four limit levels whose own enable flag is set.
                if (!Alarm.AlarmType)
                {
                    renders.Add(new PrirelinNodeClassRenderItem("离散报警类型", Alarm.DiscreteAlarmType ? "上升沿" : "下降沿"));
                    renders.Add(new PrirelinNodeClassRenderItem("离散报警优先级", Alarm.DiscreteAlarmPriority.ToString()));
                    renders.Add(new PrirelinNodeClassRenderItem("离散报警说明", Alarm.DiscreteAlarmNote));
                }
                else
                {
                    // Each level is shown only when enabled, so a condition alarm with every level
                    // disabled adds just the two rows above.
                    if (Alarm.LoLoAlarmEnable)
                    {
                        renders.Add(new PrirelinNodeClassRenderItem("LoLo启用", Alarm.LoLoAlarmEnable ? "启用" : "禁用"));
                        renders.Add(new PrirelinNodeClassRenderItem("LoLo报警值", Alarm.LoLoAlarmValue.ToString()));
                        renders.Add(new PrirelinNodeClassRenderItem("LoLo优先级", Alarm.LoLoAlarmPriority.ToString()));
                        renders.Add(new PrirelinNodeClassRenderItem("LoLo报警说明", Alarm.LoLoAlarmNote));
                    }
                    if (Alarm.LowAlarmEnable)
                    {
                        renders.Add(new PrirelinNodeClassRenderItem("Low启用", Alarm.LowAlarmEnable ? "启用" : "禁用"));
                        renders.Add(new PrirelinNodeClassRenderItem("Low报警值", Alarm.LowAlarmValue.ToString()));
                        renders.Add(new PrirelinNodeClassRenderItem("Low优先级", Alarm.LowAlarmPriority.ToString()));
                        renders.Add(new PrirelinNodeClassRenderItem("Low报警说明", Alarm.LowAlarmNote));
                    }
                    if (Alarm.HighAlarmEnable)
                    {
                        renders.Add(new PrirelinNodeClassRenderItem("High启用", Alarm.HighAlarmEnable ? "启用" : "禁用"));
                        renders.Add(new PrirelinNodeClassRenderItem("High报警值", Alarm.HighAlarmValue.ToString()));
                        renders.Add(new PrirelinNodeClassRenderItem("High优先级", Alarm.HighAlarmPriority.ToString()));
                        renders.Add(new PrirelinNodeClassRenderItem("High报警说明", Alarm.HighAlarmNote));

                    }
                    if (Alarm.HiHiAlarmEnable)
                    {
                        renders.Add(new PrirelinNodeClassRenderItem("HiHi启用", Alarm.HiHiAlarmEnable ? "启用" : "禁用"));
                        renders.Add(new PrirelinNodeClassRenderItem("HiHi报警值", Alarm.HiHiAlarmValue.ToString()));
                        renders.Add(new PrirelinNodeClassRenderItem("HiHi优先级", Alarm.HiHiAlarmPriority.ToString()));
                        renders.Add(new PrirelinNodeClassRenderItem("HiHi报警说明", Alarm.HiHiAlarmNote));
                    }
                }

            }
            // This group is independent of AlarmEnable, so archive rows can appear even with
            // alarms off.
            if (Alarm.ArchiveEnable)
            {
                renders.Add(new PrirelinNodeClassRenderItem("归档启用", Alarm.ArchiveEnable ? "启用" : "禁用"));
                // Integer division splits the seconds. For example, 3725 gives 3725/3600 = 1 hour,
                // 3725%3600 = 125 and 125/60 = 2 minutes, and 3725%60 = 5 seconds, showing
                // "1小时2分钟5秒". A period of 90 shows "0小时1分钟30秒".
                renders.Add(new PrirelinNodeClassRenderItem("归档周期", (Alarm.ArchivePeriod / 3600).ToString() + "小时" + (Alarm.ArchivePeriod % 3600 / 60).ToString() + "分钟" + (Alarm.ArchivePeriod % 60).ToString() + "秒"));
            }
            // Like the archive group, this is shown whenever its own flag is true, regardless of
            // the alarm settings.
            if (Alarm.SetLimitEnable)
            {
                renders.Add(new PrirelinNodeClassRenderItem("设定限制启用", Alarm.SetLimitEnable ? "启用" : "禁用"));
                renders.Add(new PrirelinNodeClassRenderItem("设定高限", Alarm.SetLimitMax.ToString()));
                renders.Add(new PrirelinNodeClassRenderItem("设定低限", Alarm.SetLimitMin.ToString()));
            }
            // Returns the same list the base produced, now extended. Callers receive every row in
            // one list.
            return renders;
        }
        #endregion 基础节点操作
    }
}
