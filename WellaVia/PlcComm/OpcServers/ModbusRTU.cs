/*
 * Implements IChannel with empty connect, disconnect and property methods; Read ignores the
 * address and returns the fixed value 123.
 */
using System.Collections.Generic;

namespace PlcComm.OpcServers
{
    internal class ModbusRTU : IChannel
    {
        public void Connect()
        {

        }

        public void Disconnect()
        {

        }

        public object Read(string address)
        {
            return 123;
        }

        public void SetProperties(List<PropertyModel> properties)
        {

        }
    }
}
