namespace WellaVia.McComs
{
    /// <summary>
    /// 走MC协议的PLC类型，决定地址的转换方式
    /// </summary>
    public enum McPLCType
    {
        /// <summary>
        /// 三菱PLC（默认）
        /// </summary>
        McPlc,

        /// <summary>
        /// 三菱FX3U（A1E帧）
        /// </summary>
        Mitsubishi_Fx3U,

        /// <summary>
        /// 基恩士KV7500
        /// </summary>
        Keyence_KV7500,

        /// <summary>
        /// 基恩士KV8000
        /// </summary>
        Keyence_KV8000,
    }
}
