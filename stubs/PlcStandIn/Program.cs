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
    case "s7": using (S7Server server = new S7Server(int.Parse(args[1]))) { Console.WriteLine($"S7 stand-in on 127.0.0.1:{server.Port}"); Thread.Sleep(Timeout.Infinite); } break;
    case "mc": using (McServer server = new McServer(int.Parse(args[1]))) { Console.WriteLine($"MC (3E/1E) stand-in on 127.0.0.1:{server.Port}"); Thread.Sleep(Timeout.Infinite); } break;
    default:
        Console.WriteLine("usage: PlcStandIn modbus|s7|mc|cip PORT");
        return 1;
}
return 0;
