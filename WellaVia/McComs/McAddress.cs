namespace WellaVia.McComs
{
    /// <summary>
    /// MC协议的地址：软元件区域和起始地址
    /// </summary>
    public class McAddress
    {
        public McAddress(McAddressArea area, string address)
        {
            Area = area;
            Address = address;
        }

        /// <summary>
        /// 软元件区域
        /// </summary>
        public McAddressArea Area { get; set; }

        /// <summary>
        /// 起始地址（X、Y为十六进制）
        /// </summary>
        public string Address { get; set; }
    }
}
