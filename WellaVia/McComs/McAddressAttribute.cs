/*
 * Attribute for enum fields that records which MC device area a field maps to; the area is fixed
 * once set.
 */
namespace WellaVia.McComs
{
    /// <summary>
    /// 其他厂家的地址区域对应的MC软元件区域
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class McAddressAttribute : Attribute
    {
        public McAddressAttribute(McAddressArea mcAddressArea)
        {
            McAddressArea = mcAddressArea;
        }

        public McAddressArea McAddressArea { get; }
    }
}
