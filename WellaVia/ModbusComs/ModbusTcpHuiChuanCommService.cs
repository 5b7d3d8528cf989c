/*
 * Same Modbus TCP service but with ModbusHuiChuanByteTransformBase as its byte transform, so only
 * transform-driven behaviour differs.
 */
using WellaVia.ModbusComs.ModbusUtil;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.ModbusComs
{
    [ProtocolType(ProtocolType.HuiChuanModbusTcp)]
    public class ModbusTcpHuiChuanCommService : ModbusTcpCommService
    {
        public ModbusTcpHuiChuanCommService()
        {
            _byteTransform = new ModbusHuiChuanByteTransformBase();
        }
    }
}
