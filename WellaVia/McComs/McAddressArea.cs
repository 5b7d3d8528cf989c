using WellaVia.McComs.McComsUtil;
using System.ComponentModel;

namespace WellaVia.McComs
{
    /// <summary>
    /// 寄存器地址
    /// </summary>
    public enum McAddressArea
    {
        /// <summary>
        /// 输入继电器
        /// </summary>
        [Description("输入继电器")]
        X = 0x9C,

        /// <summary>
        /// 输出继电器
        /// </summary>
        [Description("输出继电器")]
        Y = 0x9D,

        /// <summary>
        /// 链接继电器
        /// </summary>
        [Description("链接继电器")]
        B = 0xA0,

        /// <summary>
        /// 内部辅助继电器
        /// </summary>
        [Description("内部辅助继电器")]
        M = 0x90,

        /// <summary>
        /// 锁存继电器
        /// </summary>
        [Description("锁存继电器")]
        L = 0x92,

        /// <summary>
        /// 步进继电器
        /// </summary>
        [Description("步进继电器")]
        S = 0x98,

        /// <summary>
        /// 报警器
        /// </summary>
        [Description("报警器")]
        F = 0x93,

        /// <summary>
        /// 控制继电器
        /// </summary>
        [Description("控制继电器")]
        SM = 0x91,

        /// <summary>
        /// 控制存储器
        /// </summary>
        [Description("控制存储器")]
        SD = 0xA9,

        /// <summary>
        /// 扩展数据存储器D
        /// </summary>
        [McA1EAddress(new byte[] { 0x44, 0x21 })]
        [Description("基恩士plc中扩展数据存储器D，为了区分，以DD代替")]
        DD = 0xAA,

        /// <summary>
        /// 数据存储器D
        /// </summary>
        [McA1EAddress(new byte[] { 0x44, 0x20 })]
        [Description("数据存储器D")]
        D = 0xA8,

        /// <summary>
        /// 文件寄存器
        /// </summary>
        [Description("文件寄存器")]
        R = 0xAF,

        /// <summary>
        /// 文件寄存器
        /// </summary>
        [Description("文件寄存器")]
        ZR = 0xB0,

        /// <summary>
        /// 链路寄存器
        /// </summary>
        [Description("链路寄存器")]
        W = 0xB4,

        /// <summary>
        /// 定时器(当前值)
        /// </summary>
        [Description("定时器(当前值)")]
        TN = 0xC2,

        /// <summary>
        /// 定时器(触点)
        /// </summary>
        [Description("定时器(触点)")]
        TS = 0xC1,

        /// <summary>
        /// 定时器(线圈)
        /// </summary>
        [Description("定时器(线圈)")]
        TC = 0xC0,

        /// <summary>
        /// 计数器(触点)
        /// </summary>
        [Description("计数器(触点)")]
        CS = 0xC4,

        /// <summary>
        /// 计数器(线圈)
        /// </summary>
        [Description("计数器(线圈)")]
        CC = 0xC3,

        /// <summary>
        /// 计数器(当前值)
        /// </summary>
        [Description("计数器(当前值)")]
        CN = 0xC5,
    }
}
