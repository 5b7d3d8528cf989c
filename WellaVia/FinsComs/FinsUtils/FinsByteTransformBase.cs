/*
 * Sets DCBA byte order for FINS conversion, reports the generic type as the value type, and
 * accepts only addresses whose first character is D (either case), typing them as Int16.
 */
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using System;

namespace WellaVia.FinsComs.FinsUtils
{
    public class FinsByteTransformBase : ByteTransformBase
    {
        public FinsByteTransformBase()
        {
            EndianType = EndianType.DCBA;
        }
        public override Type AnalysyseAddres<T>(string address, T value)
        {
            return typeof(T);
        }

        public override bool AnalysyseAddresType(ref string address, out Type addressType)
        {
            // addressType is set before the check, so the out parameter still holds Int16 when
            // false is returned.
            addressType = typeof(Int16);
            if (address.Substring(0, 1).ToUpperInvariant() == "D")
            {
                addressType = typeof(Int16);
                return true;
            }
            return false;
        }
    }
}
