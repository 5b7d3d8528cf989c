/*
 * Translates Inovance-style addresses such as "D100" or "M5" into numeric Modbus address text,
 * then types them by the base Modbus rule. A known letter prefix adds a fixed offset to the number
 * after it and rewrites the ref address; text without a known letter is passed on unchanged. The
 * rewritten text is then parsed, a small number without a leading zero gets 40000 added, and the
 * leading digit picks bool or short. A failure returns false with addressType left as
 * typeof(Nullable).
 */
using System;

namespace WellaVia.ModbusComs.ModbusUtil
{
    public class ModbusHuiChuanByteTransformBase : ModbusByteTransformBase
    {
        public override bool AnalysyseAddresType(ref string address, out Type addressType)
        {
            addressType = typeof(Nullable);

            if (string.IsNullOrWhiteSpace(address)) {
                return false;
            }
           
            // Everything after the first character is the candidate number; for a one-character
            // address it is empty and the prefix step is skipped, so "5" goes straight to the
            // numeric rules and becomes "40005".
            string addressValue= address.Substring(1);
            if (addressValue.Length>0) {
                // The tail must be an integer even when the first character is a digit, so "100"
                // parses here as "00" and then continues unchanged.
                if (!int.TryParse(addressValue, out int startPosition))
                {
                    return false;
                }
                switch (address[0])
                {
                    case 'M': case 'm'://辅助继电器=10000
                        startPosition = startPosition + 10000;
                        address = startPosition.ToString();
                        break;
                    case 'B': case 'b'://内部继电器
                        // Worked example: "B5" gives 5 + 100000 + 12288 = 112293, which starts
                        // with 1 and is typed bool below.
                        startPosition = startPosition + 100000;
                        startPosition = startPosition + 12288;
                        address = startPosition.ToString();
                        break;
                    case 'S': case 's'://特殊继电器=57344
                        startPosition = startPosition + 100000;
                        startPosition = startPosition + 57344;
                        address = startPosition.ToString();
                        break;
                    case 'X': case 'x'://输入继电器
                        startPosition = startPosition + 100000;
                        startPosition = startPosition + 63488;
                        address = startPosition.ToString();
                        break;
                    case 'Y': case 'y'://输出继电器
                        startPosition = startPosition + 100000;
                        startPosition = startPosition + 64512;
                        address = startPosition.ToString();
                        break;
                    case 'D': case 'd'://数据存储器
                        // Worked example: "D100" gives 400100, which starts with 4 and is typed
                        // short.
                        startPosition = startPosition + 400000; //保持寄存器:4XXXXX数据存储器D
                        address = startPosition.ToString();
                        break;

                    case 'R':
                    case 'r'://文件寄存器
                        startPosition = startPosition + 400000;
                        startPosition = startPosition + 12288;
                        address = startPosition.ToString();
                        break;
                }
            }
            
            // An unlisted letter such as "Z5" leaves the address unconverted, so this parse fails
            // and the method returns false.
            if (!int.TryParse(address, out int intAddress))
            {
                return false;
            }

            // This is the same shift as in the base class, and it is reached by plain numbers such
            // as "100", which becomes "40100".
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
                case 'B':
                case 'M':
                case 'S':
                case 'X':
                case 'Y':
                case 'b':
                case 'm':
                case 's':
                case 'x':
                case 'y':
                    addressType = typeof(bool);
                    break;

                case 'D':
                case 'R':
                case 'd':
                case 'r':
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
