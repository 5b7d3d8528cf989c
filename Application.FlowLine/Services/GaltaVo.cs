/*
 * Polls a networked device over TCP with fixed request frames, opening a new connection on each
 * call. Arrived reads one reply byte as a status, and Barcode converts the whole reply. Both catch
 * every exception and return 0 or an empty string instead.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Apewer;
using Application.Share.Prisms;

namespace Application.FlowLine.Services;

static class GaltaVo
{
    /// <summary>
    /// 到位
    /// </summary>
    public static int Arrived()
    {
        // Stays 0 if connecting, sending or receiving throws, so a failure looks the same as a
        // zero status.
        int state = 0;
        try
        {
            using Socket client = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // A missing config value falls back to a built-in address and to port 502.
            IPEndPoint ipep = new(IPAddress.Parse(EapConfig.GaltaVoIp ?? "172.16.105.123"), EapConfig.GaltaVoPort ?? 502);
            client.Connect(ipep);
            byte[] state_query = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x06, 0x01, 0x01, 0x05, 0x14, 0x00, 0x01 };
            client.Send(state_query);
            byte[] buffer = new byte[10];
            client.Receive(buffer);
            // If the reply is shorter than ten bytes, the unfilled bytes of the new array stay 0,
            // so a short reply also yields 0.
            state = buffer[9];
            client.Close();
        }
        catch { }
        return state;
    }

    /// <summary>
    /// 读取编码
    /// </summary>
    public static string Barcode()
    {
        try
        {
            using Socket client = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint ipep = new(IPAddress.Parse(EapConfig.GaltaVoIp ?? "172.16.105.123"), EapConfig.GaltaVoPort ?? 502);
            client.Connect(ipep);
            byte[] bar_query = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x06, 0x01, 0x03, 0x09, 0x25, 0x00, 0x14 };
            client.Send(bar_query);
            byte[] buffer = new byte[1024];
            int len = client.Receive(buffer);
            // 截取为包含实际接收数据的多个元素
            byte[] buffer2 = new byte[len];
            if (len > 0) { Buffer.BlockCopy(buffer, 0, buffer2, 0, len); }
            buffer = buffer2;
            // Converts the whole trimmed reply from the single Receive call, header bytes
            // included.
            string barcode = BytesUtility.ToX2(buffer, true);
            client.Close();
            return barcode;
        }
        catch { return ""; }
    }
}
