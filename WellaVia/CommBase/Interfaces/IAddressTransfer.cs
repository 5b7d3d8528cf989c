using WellaVia.McComs;

namespace WellaVia.CommBase.Interfaces
{
    /// <summary>
    /// 协议地址转换的接口
    /// </summary>
    public interface IAddressTransfer
    {
        /// <summary>
        /// 转换地址
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        McAddress TransferAddress(string address);

    }
}
