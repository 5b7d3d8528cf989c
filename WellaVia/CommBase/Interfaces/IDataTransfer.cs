namespace WellaVia.CommBase.Interfaces
{
    /// <summary>
    /// 实现类型与字节数组的转化
    /// </summary>
    public interface IDataTransfer
    {
        /// <summary>
        /// 数据读取的数量
        /// </summary>
        public ushort ReadCount { get; }

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="Content"></param>
        public void ParseSource(byte[] Content);

        /// <summary>
        /// 生成总线的数据
        /// </summary>
        /// <returns></returns>
        public byte[] ToSource();
    }

}
