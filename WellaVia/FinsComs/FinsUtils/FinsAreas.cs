namespace WellaVia.FinsComs.FinsUtils
{
    /// <summary>
    /// Fins协议存储区
    /// </summary>
    public enum FinsAreas
    {
        /// <summary>
        /// CIO
        /// </summary>
        CIO = 0X30,
        /// <summary>
        /// W寄存器
        /// </summary>
        WR = 0X31,
        /// <summary>
        /// H寄存器
        /// </summary>
        HR = 0X32,
        /// <summary>
        /// ar寄存器
        /// </summary>
        AR = 0X33,
        /// <summary>
        /// D寄存器
        /// </summary>
        DM = 0X02
    }
}
