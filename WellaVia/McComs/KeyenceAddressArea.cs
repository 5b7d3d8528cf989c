/*
 * Lists the memory areas known under KeyenceAddressArea names and links each one to a
 * McAddressArea member through its McAddress attribute, while Description holds a readable label.
 * The enum values here are only a dense index from 0x0 to 0xF. The codes in McAddressArea differ
 * from them, so the link to a McAddressArea member is carried by the attribute alone.
 */
using System.ComponentModel;

namespace WellaVia.McComs
{

    /// <summary>
    /// Some names are changed so that no two members share a name: RO stands for the output relay
    /// R, and T2 and C2 stand for the timer and counter contacts beside T and C. FM and ZF share
    /// the file register label but link to different members, R and ZR. McAddressArea members S, F,
    /// TC and CC have no entry here.
    /// </summary>
    internal enum KeyenceAddressArea
    {
        /// <summary>
        /// 输入继电器
        /// </summary>
        [Description("输入继电器R"), McAddress(McAddressArea.X)]
        R = 0x0,

        /// <summary>
        /// 输出继电器
        /// </summary>
        [Description("输出继电器R，为了区分用RO代替"), McAddress(McAddressArea.Y)]
        RO = 0x1,

        /// <summary>
        /// 链接继电器
        /// </summary>
        [Description("链接继电器"),McAddress(McAddressArea.B)]
        B = 0x2,

        /// <summary>
        /// 内部辅助继电器
        /// </summary>
        [Description("内部辅助继电器"), McAddress(McAddressArea.M)]
        MR = 0x3,

        /// <summary>
        /// 锁存继电器
        /// </summary>
        [Description("锁存继电器"), McAddress(McAddressArea.L)]
        LR = 0x4,

        /// <summary>
        /// 控制继电器
        /// </summary>
        [Description("控制继电器"), McAddress(McAddressArea.SM)]
        CR = 0x5,

        /// <summary>
        /// 控制存储器
        /// </summary>
        [Description("控制存储器"), McAddress(McAddressArea.SD)]
        CM = 0x6,

        /// <summary>
        /// 数据存储器D
        /// </summary>
        [Description("数据存储器D"), McAddress(McAddressArea.D)]
        DM = 0x7,

        /// <summary>
        /// 扩展数据存储器D
        /// </summary>
        [Description("扩展数据存储器D"), McAddress(McAddressArea.DD)]
        EM = 0x8,

        /// <summary>
        /// 文件寄存器
        /// </summary>
        [Description("文件寄存器"), McAddress(McAddressArea.R)]
        FM = 0x9,

        /// <summary>
        /// 文件寄存器
        /// </summary>
        [Description("文件寄存器"), McAddress(McAddressArea.ZR)]
        ZF = 0xA,

        /// <summary>
        /// 链路寄存器
        /// </summary>
        [Description("链路寄存器"), McAddress(McAddressArea.W)]
        W = 0xB,

        /// <summary>
        /// 定时器(当前值)
        /// </summary>
        [Description("T定时器(当前值)"), McAddress(McAddressArea.TN)]
        T = 0xC,

        /// <summary>
        /// 定时器(触点)，为了区分用T2代替
        /// </summary>
        [Description("T定时器(接点)，为了区分用T2代替"), McAddress(McAddressArea.TS)]
        T2 = 0xD,

        /// <summary>
        /// 计数器(当前值)
        /// </summary>
        [Description("C计数器(当前值)"), McAddress(McAddressArea.CN)]
        C = 0xE,

        /// <summary>
        /// 计数器(触点)，为了区分用C2代替
        /// </summary>
        [Description("C计数器(接点)，为了区分用C2代替"), McAddress(McAddressArea.CS)]
        C2 = 0xF,
    }
}
