/*
 * Checks whether a socket is still live. Connected alone only reflects the last operation, so a
 * short read poll is added: readable with no bytes available means the peer closed the connection.
 */
using System.Net.Sockets;

namespace WellaVia.Utilities.Extensions;

/// <summary>
///     Socket扩展方法
/// </summary>
public static class SocketExtension
{
    public static bool IsConnectedExt(this Socket socket)
    {
        if (socket == null)
        {
            return false;
        }

        // The poll timeout is in microseconds; pending data counts as connected even when the poll
        // reports readable.
        return socket.Connected && (!socket.Poll(200, SelectMode.SelectRead) || socket.Available != 0);
    }

    public static bool IsConnectFailedExt(this Socket socket)
    {
        if (socket == null)
        {
            return true;
        }

        // Exact negation of IsConnectedExt, except that null counts as failed.
        return !socket.Connected || (socket.Poll(200, SelectMode.SelectRead) && socket.Available == 0);
    }
}
