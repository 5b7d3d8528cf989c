/*
 * Exposes a CIP controller through the shared read/write service. Connect creates a new Cip device
 * and registers its session, Read passes straight through to that device, and Disconnect or
 * Dispose ends the session. The device instance is the only connection state and is replaced on
 * each new connect.
 */
using WellaVia.CIPComs;
using WellaVia.Cores;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;
using System;
using System.Buffers.Binary;

namespace WellaVia.CIPComs
{
    [ProtocolType(ProtocolType.ConnectedCIP)]
    public class CipCommService : CommReadWrite, ICipCommService
    {
        #region 构造函数
        public CipCommService()
        {
            _byteTransform = new CipUtils.CipByteTransformBase();
        }
        #endregion
        /// <summary>
        /// Null until the first Connect; Read dereferences it, so Connect must come first.
        /// </summary>
        private Cip _commDevice;
        /// <summary>
        /// 获取通信的连接信息
        /// </summary>
        public ConnectionOptions Options
        {
            get; private set;
        }

        private bool _disposed;

        public bool IsConnected => _commDevice != null && _commDevice.IsConnected;

        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            if (IsConnected)
            {

                // The message shows Options from the live connection; the new argument is not
                // stored in this case.
                return new PrirelinResult() { IsSuccess = true, Message = $"Cip【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接" };
            }
            Options = connectionOptions;
            _commDevice = new Cip();
            // Only this service's own transform takes the configured byte order; the Cip device
            // keeps its fixed DCBA transform.
            _byteTransform.EndianType = connectionOptions.EndianType;
            return _commDevice.Connect(Options);
        }

        public void Disconnect()
        {

            // Leaves _commDevice in place; its IsConnected turns false because Cip drops its comm
            // unit.
            _commDevice?.Disconnect();
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // _disposed turns repeated Dispose calls into no-ops, and only the disposing path
            // disconnects.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Free any other managed objects here.
                    Disconnect();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// CIP按元素个数读取，长度就是元素个数
        /// </summary>
        protected override ushort GetWordLength(string address, int length, int dataTypeLength) => (ushort)length;

        /// <summary>
        /// CIP的STRING按一个元素读取：2字节字符数后跟字符，字符串长度由PLC给出
        /// </summary>
        public override PrirelinResult<string> ReadString(string address, ushort length, System.Text.Encoding encoding)
        {
            return ByteTransformHelper.GetResultFromBytes(Read(address, 1), m => encoding.GetString(m, 2, BitConverter.ToUInt16(m, 0)));
        }

        public override PrirelinResult<byte[]> Read(string address, UInt16 length)
        {
            return _commDevice.Read(address, length);
        }

        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
        {
            throw new NotImplementedException();
        }

        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
        {
            throw new NotImplementedException();
        }
    }
}
