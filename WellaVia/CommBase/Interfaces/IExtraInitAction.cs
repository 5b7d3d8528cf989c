/*
 * Contract for extra device setup, driven by JSON parameters.
 */
using Newtonsoft.Json.Linq;

namespace WellaVia.CommBase.Interfaces
{
    /// <summary>
    /// 其他设备需求的远程初始化操作
    /// </summary>
    public interface IExtraInitAction
    {
        /// <summary>
        /// 设备其他参数json
        /// </summary>
        public JObject ExtraParams { get; }

        /// <summary>
        /// Runs device-specific setup; jObject defaults to null, so callers may omit it.
        /// </summary>
        public void ExtraInitAction(JObject jObject=null);

    }
}
