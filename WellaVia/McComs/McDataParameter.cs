namespace WellaVia.McComs
{
    /// <summary>
    /// 随机读写、多块读写的一项参数
    /// </summary>
    public class McDataParameter
    {
        /// <summary>
        /// 软元件区域
        /// </summary>
        public McAddressArea Area { get; set; }

        /// <summary>
        /// 起始地址（X、Y为十六进制）
        /// </summary>
        public string Start { get; set; }

        /// <summary>
        /// 是否按双字操作
        /// </summary>
        public bool IsDoubleWord { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// 数据个数（多块读取）
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 写入的值，或读取的结果
        /// </summary>
        public List<object> Datas { get; set; } = new List<object>();
    }
}
