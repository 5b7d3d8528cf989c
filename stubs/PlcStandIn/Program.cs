// Stands in for the PLCs on the line: starts one loopback PLC stand-in on 127.0.0.1 and runs until killed.
using PlcStandIn;

switch (args.Length == 2 ? args[0] : "")
{
    case "modbus":
        using (ModbusServer server = new ModbusServer(int.Parse(args[1])))
        {
            Console.WriteLine($"Modbus TCP stand-in on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }
        break;
    default:
        Console.WriteLine("usage: PlcStandIn modbus PORT");
        return 1;
}
return 0;
