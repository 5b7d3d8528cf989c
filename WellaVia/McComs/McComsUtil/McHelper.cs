/*
 * Converts an address string to an McAddress by reflecting over the running assembly for the
 * single IAddressTransfer type tagged with the requested PLC type, then delegating to it.
 */
using WellaVia.CommBase.Interfaces;
using WellaVia.Utilities.ComTypes;
using System.Reflection;

namespace WellaVia.McComs.McComsUtil
{
    /// <summary>
    /// MC协议的辅助类
    /// </summary>
    class McHelper
    {
        /// <summary>
        /// 将地址字符串转换为MC协议地址
        /// </summary>
        /// <param name="address"></param>
        /// <param name="mcPLCType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static McAddress McTransferAddress(string address,McPLCType mcPLCType = McPLCType.McPlc)
        {
            // Where is lazy, so Count and First each rerun this reflection scan.
            var allTypes = Assembly.GetExecutingAssembly().GetTypes().Where(m =>
            {
                if (typeof(IAddressTransfer).IsAssignableFrom(m) && m.GetCustomAttribute<McPlcAttribute>() != null)
                {
                    return mcPLCType == m.GetCustomAttribute<McPlcAttribute>()?.PlcType;
                }
                return false;
            });
            // Zero or several matches both throw, so each PLC type needs exactly one transfer
            // class.
            if (allTypes == null||allTypes.Count()!=1)
            {
                throw new Exception("未获取到数据转换的IAddressTransfer接口，或者有多个转换接口");
            }
            var transfer = Activator.CreateInstance(allTypes.First()) as IAddressTransfer;
            // A null result or any non-McAddress object throws.
            if (transfer?.TransferAddress(address) is not McAddress result)
            {
                throw new Exception("地址转换失败");
            }
            return result;
        }
    }
}
