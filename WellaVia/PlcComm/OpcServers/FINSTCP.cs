/*
 * Empty class with no members; it does not implement IChannel.
 */
namespace PlcComm.OpcServers
{
    internal class FINSTCP
    {
    }
}
