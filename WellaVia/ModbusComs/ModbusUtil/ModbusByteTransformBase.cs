/*
 * Checks that Modbus address text is a plain integer, turns a bare number below 10000 into a
 * holding-register address by adding 40000, and picks the value type from the leading digit: 0 or
 * 1 gives bool, anything else short; a failed parse returns false with addressType left as
 * typeof(Nullable).
 */
using WellaVia.Cores;
using System;

namespace WellaVia.ModbusComs.ModbusUtil
{
    public class ModbusByteTransformBase : ByteTransformBase
    {
        public override bool AnalysyseAddresType(ref string address, out Type addressType)
        {
            addressType = typeof(Nullable);
            if (!int.TryParse(address, out int intAddress))
            {
                return false;
            }

            // A leading zero blocks the shift, so "00001" stays a bool coil address while "1"
            // becomes "40001" and is typed short.
            if (intAddress < 10000 && address[0] != '0')
            {
                intAddress = intAddress + 40000;
                address = intAddress.ToString();
            }

            switch (address[0])
            {
                case '0':
                    addressType = typeof(bool);
                    break;

                case '1':
                    addressType = typeof(bool);
                    break;

                case '3':
                    addressType = typeof(short);
                    break;

                case '4':
                    addressType = typeof(short);
                    break;

                default:
                    addressType = typeof(short);
                    break;
            }

            return true;
        }
    }
}
