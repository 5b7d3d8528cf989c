/*
 * Describes one batch read block on a ModbusTCP device: a store area, start address, length and
 * slave (unit) id, with the block's variables held in varList. The constructor defaults to ten
 * holding registers from address 0 on slave 1. GetNodeClassRenders appends these settings as
 * labelled text items to the base class's list for display.
 */
using WellaVia.Nodes;
using WellaVia.Utilities.Results;
using System;
using System.Collections.Generic;

namespace WellaVia.ModbusTcpComs
{
    /// <summary>
    /// ModbusTCP组对象
    /// </summary>
    public class ModbusTCPGroup : PrirelinNodeClass
    {
        /// <summary>
        /// 数据存储区
        /// </summary>
        public ModbusStoreArea StoreArea { get; set; }

        /// <summary>
        /// 起始位
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// 长度
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 从机地址，Unit Id
        /// </summary>
        public int SlaveID { get; set; }

        /// <summary>
        /// ModbusTCP
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 是否激活
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Starts empty and this class never fills it, so callers add the group's variables
        /// themselves.
        /// </summary>
        public List<ModbusTCPVariable> varList = new List<ModbusTCPVariable>();

        /// <inheritdoc/>
        public ModbusTCPGroup()
        {
            Name = "组对象";
            Description = "作为一次批量的线圈或寄存器数据读取";
            StoreArea = ModbusStoreArea.保持寄存器4XXXX_RW;
            SlaveID = 1;
            Start = 0;
            Length = 10;
            NodeType = 100;
            NodeHead = "ModbusGroup";
            Type = "ModbusTCP";
            IsActive = true;
        }

        /// <inheritdoc/>
        public override List<PrirelinNodeClassRenderItem> GetNodeClassRenders()
        {
            List<PrirelinNodeClassRenderItem> list = base.GetNodeClassRenders();
            // Base items come first, then these in a fixed order; IsActive is shown as 已激活 or 未激活,
            // and StoreArea by its enum name through ToString.
            list.Add(new PrirelinNodeClassRenderItem("激活情况", IsActive ? "已激活" : "未激活"));
            list.Add(new PrirelinNodeClassRenderItem("存储区", StoreArea.ToString()));
            list.Add(new PrirelinNodeClassRenderItem("起始地址", Start.ToString()));
            list.Add(new PrirelinNodeClassRenderItem("长度", Length.ToString()));
            list.Add(new PrirelinNodeClassRenderItem("从站地址", SlaveID.ToString()));
            return list;
        }
    }
}
