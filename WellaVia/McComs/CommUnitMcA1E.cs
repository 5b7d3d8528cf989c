/*
 * Receives an MC A1E response with a single socket read and returns only the bytes that read
 * delivered; zero bytes is an error.
 */
using System.Net.Sockets;

namespace WellaVia.McComs
{
    /// <summary>
    /// MC协议A1E帧的TCP通讯单元：一次接收即为一帧响应
    /// </summary>
    public class CommUnitMcA1E : CommUnitMc
    {
        public CommUnitMcA1E(string ip, int port, int readTimeoutMs) : base(ip, port, readTimeoutMs) { }

        protected override byte[] ReceiveFrame(int receiveLen)
        {
            byte[] buffer = new byte[receiveLen];
            int n = _socket!.Receive(buffer, 0, receiveLen, SocketFlags.None);
            if (n == 0)
            {
                throw new Exception("未接收到响应数据");
            }
            // The range slice trims the unused tail, so reading 5 bytes into a 20-byte buffer
            // returns 5 bytes.
            return buffer[..n];
        }
    }
}
