// Stands in for the PLCs on the line: starts one loopback PLC stand-in on 127.0.0.1 and runs until killed.
using PlcStandIn;

using StandInServer? server = args.Length != 2 ? null : args[0] switch
{
    "modbus" => new ModbusServer(int.Parse(args[1])),
    "s7" => new S7Server(int.Parse(args[1])),
    "mc" => new McServer(int.Parse(args[1])),
    "cip" => new CipServer(int.Parse(args[1])),
    _ => null
};
if (server == null)
{
    Console.WriteLine("usage: PlcStandIn modbus|s7|mc|cip PORT");
    return 1;
}
Console.WriteLine($"{args[0]} stand-in on 127.0.0.1:{server.Port}");
Thread.Sleep(Timeout.Infinite);
return 0;
