using WellaVia.Utilities.Results;
using Newtonsoft.Json.Linq;

namespace WellaVia.CommBase.Interfaces
{
    /// <summary>
    /// IDeviceOpreation已经弃用
    /// </summary>
    public interface IDeviceOperation : IExtraInitAction
    {

        /// <summary>
        /// IDeviceOpreation已经弃用
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="extraInfos"></param>
        /// <returns></returns>

        public PrirelinResult<bool> Connect(string ip,string port,JObject extraInfos);
        /// <summary>
        /// IDeviceOpreation已经弃用
        /// </summary>
        public void DisConnect();

        /// <summary>
        /// IDeviceOpreation已经弃用
        /// </summary>
        /// <returns></returns>
        public bool Isconnected();
    }
}
