/*
 * Sets DCBA byte order for CIP conversion, reports the generic type as the value type, and accepts
 * every address, typing it as Int16.
 */
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using System;

namespace WellaVia.CIPComs.CipUtils
{
    public class CipByteTransformBase : ByteTransformBase
    {
        public CipByteTransformBase()
        {
            EndianType = EndianType.DCBA;
        }
        public override Type AnalysyseAddres<T>(string address, T value)
        {
            return typeof(T);
        }
        public override bool AnalysyseAddresType(ref string address, out Type addressType)
        {
            addressType = typeof(Int16);

            return true;
        }
    }
}
