/*
 * Wraps a protocol-specific ICommService from CommServiceFactory in an object that opens the
 * device link in its constructor and closes it in Dispose. Typed reads go through GetContent and
 * writes through the private Write<T>. Both hold the same lock, so one Connection carries one I/O
 * request at a time, and a write can be checked by reading the address back through Read. Static
 * helpers turn text or numbers into ProtocolType values and connection options, and the Use
 * overloads connect, run a callback and disconnect on exit. Config holds two process-wide socket
 * callback slots.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using WellaVia.Utilities.Results;
using WellaVia.Utilities.ComTypes;
using WellaVia.Cores;
using ProtocolType = WellaVia.Utilities.ComTypes.ProtocolType;

namespace PlcComm
{
    /// <summary>
    /// Static settable callback slots. Being static, a value assigned here is shared by every
    /// caller in the process, not held per Connection.
    /// </summary>
    public static class Config
    {
        public static Action<IPEndPoint, Byte[]> OnSocketSent { get; set; }

        public static Action<int, IPEndPoint, Byte[]> OnSocketReceived { get; set; }
    }
    /// <summary>
    /// 设备连接类。
    /// </summary>
    public class Connection : IDisposable
    {
        /// <summary>
        /// 协议类型。
        /// </summary>
        public ProtocolType ProtocolType { get; }
        /// <summary>
        /// 连接参数。
        /// </summary>
        public ConnectionOptions Options { get; }
        /// <summary>
        /// 通信服务对象。
        /// </summary>
        public ICommService CommService { get { return this.commService; } }
        /* 私有变量 */
        private ICommService commService = null;
        /// <summary>
        /// 以指定的协议类型及连接参数构造连接对象。
        /// </summary>
        public Connection(ProtocolType protocolType, ConnectionOptions options)
        {
            // Both properties are set before the service is created, so they hold the caller's
            // values even when the constructor later throws.
            this.ProtocolType = protocolType;
            this.Options = options;

            // A failed factory result and a successful result with a null Content are reported
            // separately. Either way the constructor throws before the try block, so Dispose is
            // not reached because no service is held yet.
            var result = CommServiceFactory.CreateService(protocolType);
            if (!result.IsSuccess)
            {
                if (string.IsNullOrEmpty(result.Message))
                    throw new ArgumentException($"使用协议 {protocolType} 创建服务失败。");
                throw new ArgumentException($"使用协议 {protocolType} 创建服务失败：{result.Message}");
            }
            this.commService = result.Content;
            if (this.commService == null)
                throw new ArgumentException($"使用协议 {protocolType} 创建服务失败：服务不存在。");

            // The completed flag lets the finally block tell success from failure without catching
            // anything. On a failed or throwing Connect it disposes the half-built object, and the
            // exception still reaches the caller, who never gets a reference to dispose.
            bool completed = false;
            try
            {
                var conret = this.commService.Connect(options);
                if (!conret.IsSuccess)
                {
                    if (string.IsNullOrEmpty(conret.Message))
                        throw new ArgumentException($"连接设备失败。");
                    throw new ArgumentException($"连接设备失败：{conret.Message}");
                }
                completed = true;
            }
            finally
            {
                if (!completed)
                    this.Dispose();
            }
        }
        /// <summary>
        /// 关闭连接，并释放相关资源。
        /// </summary>
        public void Dispose()
        {
            // Disconnect and Dispose are guarded separately, so a throwing Disconnect still lets
            // Dispose run. Errors from both are swallowed, so Dispose itself does not throw here.
            if (this.commService != null)
            {
                try { this.commService.Disconnect(); } catch { }
                try { this.commService.Dispose(); } catch { }
            }
        }
        /* 私有方法 */
        private Object ioLocker = new object();
        /// <summary>
        /// Runs one service call under ioLocker and turns the result into a value or an exception.
        /// A failed result throws with its Message, and a successful one with a null Content also
        /// throws. For a value-type TResult, Content can't be null, so only the IsSuccess test
        /// matters.
        /// </summary>
        private TResult GetContent<TResult>(Func<ICommService, PrirelinResult<TResult>> func)
        {
            lock (this.ioLocker)
            {
                var ret = func.Invoke(this.commService);
                if (ret.IsSuccess)
                {
                    if (ret.Content == null)
                        throw new Exception($"Reslt.Content 是 NULL，无法转换为 {typeof(TResult).Name} 实例。");
                    return ret.Content;
                }
                else throw new Exception(ret.Message);
            }
        }

        /// <summary>
        /// 读取地址对应的数据，将原始返回值直接返回。
        /// </summary>
        public Object Read(string address)
        {
            // Untyped read that returns the service's raw result object. The typed members below
            // use GetContent instead, and this method also serves as the read-back step for write
            // validation.
            if (string.IsNullOrEmpty(address))
                throw new ArgumentNullException(nameof(address));

            // Takes the same lock as GetContent and Write<T>, so a raw read can't interleave with
            // a typed read or write on this Connection.
            lock (this.ioLocker)
            {
                var ret = this.commService.ReadByAddress(address, 0x01);
                if (ret.IsSuccess)
                    return ret.Result;
                if (string.IsNullOrEmpty(ret.Message))
                    throw new IOException($"在地址 {address} 读取失败。");
                throw new ArgumentException($"在地址 {address} 读取失败：{ret.Message}");
            }
        }
        /// <summary>
        /// 按指定的解析方式解析地址对应的数据。
        /// </summary>
        private T Read<T>(string address, Func<Object, T> parser)
        {
            if (string.IsNullOrEmpty(address))
                throw new ArgumentNullException(nameof(address));
            if (parser == null)
                throw new ArgumentNullException(nameof(parser));
            var ret = this.Read(address);

            // A null read is accepted only when T is a reference type, for which default is
            // returned. For a value type such as Int32 there is no null to return, so it throws.
            if (ret == null)
            {
                if (typeof(T).IsValueType)
                    throw new Exception($"在地址 {address} 读取失败，返回了 NULL 值。");
                return default;
            }
            // A result already of type T is returned as is. The parser only runs for other runtime
            // types, and its exception is rewrapped with the address in the message.
            if (ret is T)
                return (T)ret;
            try
            {
                return parser.Invoke(ret);
            }
            catch (Exception ex)
            {
                throw new Exception($"在地址 {address} 读取的数据无法解析：{ex.Message}");
            }
        }

        /// <summary>
        /// 读取地址对应的数据，并按 Boolean 类型解析。
        /// </summary>
        public Boolean Boolean(string address) => this.GetContent<bool>(s => s.ReadBool(address));
        /// <summary>
        /// 读取地址对应的数据，并按 Int16 类型解析。
        /// </summary>
        public Int16 Int16(string address) => this.GetContent<Int16>(s => s.ReadInt16(address));
        /// <summary>
        /// 读取地址对应的数据，并按 Int32 类型解析。
        /// </summary>
        public Int32 Int32(string address) => this.GetContent<Int32>(s => s.ReadInt32(address));
        /// <summary>
        /// 读取地址对应的数据，并按 Float 类型解析。
        /// </summary>
        public Single Single(string address) => this.GetContent<Single>(s => s.ReadFloat(address));
        /// <summary>
        /// 读取地址对应的数据，并按 Double 类型解析。
        /// </summary>
        public Double Double(string address) => this.GetContent<Double>(s => s.ReadDouble(address));
        /// <summary>
        /// 读取地址对应的数据，并按 String 类型解析。
        /// </summary>
        public String String(string address, Int32 length, Encoding encoding = null)
        {
            if (string.IsNullOrEmpty(address))
                throw new ArgumentNullException(nameof(address));
            // Length must fit the UInt16 the service takes, so 1 to 65535 is allowed. For example,
            // 70000 is rejected here instead of wrapping to 4464 (70000 − 65536) in the cast
            // below.
            if (length < 1)
                throw new ArgumentOutOfRangeException(nameof(length));
            if (length > UInt16.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(length));
            // A null encoding falls back to UTF-8 before the call.
            if (encoding == null)
                encoding = Encoding.UTF8;
            return this.GetContent(s => s.ReadString(address, (UInt16)length, encoding));
        }

        /// <summary>
        /// Writes under the lock and turns a failed result into an exception. When requireValidate
        /// is set and a validation delegate is given, it then reads the address back and passes the
        /// raw object to that delegate, throwing if it returns false.
        /// </summary>
        private void Write<T>(string address, Func<ICommService, PrirelinResult> write, bool requireValidate, Func<Object, bool> validation)
        {
            if (string.IsNullOrEmpty(address))
                throw new ArgumentNullException(nameof(address));

            lock (this.ioLocker)
            {
                var ret = write.Invoke(this.commService);
                if (!ret.IsSuccess)
                {
                    if (string.IsNullOrEmpty(ret.Message))
                        throw new Exception($"在地址 {address} 读取失败。");
                    throw new ArgumentException($"在地址 {address} 读取失败：{ret.Message}");
                }
            }

            if (requireValidate && validation != null)
            {
                // Read takes ioLocker again inside this lock. C# Monitor locks are reentrant on
                // the same thread, so this nests without blocking.
                lock (this.ioLocker)
                {
                    var readBack = this.Read(address);
                    if (!validation.Invoke(readBack))
                        throw new ArgumentException($"在地址 {address} 写入后，读取验证未通过。");
                }
            }
        }

        /// <summary>
        /// 向地址写入指定数据。
        /// </summary>
        public void Write(string address, Boolean value, bool validate = false)
        {
            // Boolean and Int16 validation unbox directly, so the read-back object must be that
            // exact boxed type or the cast throws. The Int32, Single and Double overloads use
            // Convert instead and accept other numeric types; for example, a boxed Int16 of 5
            // passes the Int32 check against 5.
            this.Write<Boolean>(address, x => x.Write(address, value), validate, x => ((Boolean)x) == value);
        }
        /// <summary>
        /// 向地址写入指定数据。
        /// </summary>
        public void Write(string address, Int16 value, bool validate = false)
        {
            this.Write<Int16>(address, x => x.Write(address, value), validate, x => ((Int16)x) == value);
        }
        /// <summary>
        /// 向地址写入指定数据。
        /// </summary>
        public void Write(string address, Int32 value, bool validate = false)
        {
            this.Write<Int32>(address, x => x.Write(address, value), validate, x => Convert.ToInt32(x) == value);
        }
        /// <summary>
        /// 向地址写入指定数据。
        /// </summary>
        public void Write(string address, Single value, bool validate = false)
        {
            // The float comparison is exact equality, so validation passes only if the read-back
            // converts to the identical Single value.
            this.Write<Single>(address, x => x.Write(address, value), validate, x => Convert.ToSingle(x) == value);
        }
        /// <summary>
        /// 向地址写入指定数据。
        /// </summary>
        public void Write(string address, Double value, bool validate = false)
        {
            this.Write<Double>(address, x => x.Write(address, value), validate, x => Convert.ToDouble(x) == value);
        }
        /// <summary>
        /// 向地址写入指定数据。
        /// </summary>
        public void Write(string address, String value, bool validate = false)
        {
            // A null string is written as an empty string, and validation compares against that
            // same empty string, so writing null and validating does not fail on the null.
            this.Write<String>(address, x => x.Write(address, value ?? ""), validate, x => string.Equals((string)x, value ?? ""));
        }
        /* 静态方法 */
        static Type TypeOfProtocolType = typeof(ProtocolType);
        /// <summary>
        /// 枚举当前支持的通信协议类型。
        /// <para>协议类型的键值对集合。键 Key 对应基础类型的实际数值；值 Value 为协议类型。</para>
        /// </summary>
        public static SortedDictionary<int,ProtocolType> EnumProtocolType()
        {
            // The SortedDictionary orders entries by numeric value, not by enum declaration order
            // or name.
            var sdic = new SortedDictionary<int,ProtocolType>();
            foreach (var item in Enum.GetValues(TypeOfProtocolType))
                sdic.Add((int)item, (ProtocolType)item);
            return sdic;
        }

        /// <summary>
        /// 解析数值对应的通信协议类型。
        /// </summary>
        public static ProtocolType ParseProtocolType(int value)
        {
            try
            {
                // An undefined number is turned into InvalidCastException and then caught. The
                // catch also covers any exception IsDefined itself throws, so callers only ever
                // see ArgumentException.
                if (!Enum.IsDefined(TypeOfProtocolType, value))
                    throw new InvalidCastException();
                return (ProtocolType)value;
            }
            catch
            {
                throw new ArgumentException($"协议类型【{value}】不是有效值。");
            }
        }
        /// <summary>
        /// 解析字符串对应的通信协议类型。
        /// </summary>
        public static ProtocolType ParseProtocolType(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("未指定协议类型。");
            // TryParse matches names case-insensitively (for example "s7" gives S7) but also
            // accepts any numeric string. IsDefined is needed because "99" would parse into an
            // undefined value. Such strings fall through to the numeric path below, which rejects
            // them.
            if (Enum.TryParse<ProtocolType>(value, true, out var pt) && Enum.IsDefined(pt))
                return pt;
            // A numeric string goes through the same IsDefined check as the int overload. Text
            // that is neither a defined name nor an integer reaches the final throw.
            if (int.TryParse(value, out var num))
            {
                try
                {
                    if (!Enum.IsDefined(TypeOfProtocolType, num))
                        throw new InvalidCastException();
                    return (ProtocolType)num;
                }
                catch
                {
                    throw new ArgumentException($"协议类型【{value}】不是有效值。");
                }
            }
            throw new ArgumentException($"协议类型【{value}】不是有效值。");
        }

        /// <summary>
        /// 枚举西门子 PLC 型号。
        /// </summary>
        public static string[] EnumSiemensType()
        {
            // Returns the PLC model names from the enum, sorted with the default string comparer
            // so the list order doesn't depend on declaration order.
            string[] rets = Enum.GetNames(typeof(WellaVia.S7Coms.S7Utils.SiemensPlcType));
            Array.Sort<string>(rets);
            return rets;
        }

        /// <summary>
        /// 根据给定的终结点及西门子 PLC 型号构造一个连接选项对象。
        /// </summary>
        public static ConnectionOptions CreateOption(IPEndPoint endPoint, string plcName)
        {
            if (endPoint == null)
                throw new ArgumentNullException(nameof(endPoint));
            // Only IPv4 endpoints are accepted. The address is passed on as its text form along
            // with the port and model name, and plcName itself is not checked here.
            if (endPoint.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentOutOfRangeException(nameof(endPoint));
            return new ConnectionOptions(endPoint.Address.ToString(), endPoint.Port, plcName);
        }
        /// <summary>
        /// 根据给定的 IP 地址、端口及西门子 PLC 型号构造一个连接参数对象。
        /// </summary>
        public static ConnectionOptions CreateOption(string ip, int port, string plcName)
        {
            if (string.IsNullOrEmpty(ip))
                throw new ArgumentNullException(nameof(ip));
            // The port must be 1 to 65535. The ip text is parsed only to verify it is an IPv4
            // address, and the original string, not a reformatted one, goes into the options.
            if (port < 1 || port > UInt16.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(port));
            if (IPAddress.TryParse(ip, out var ipaddr))
            {
                if (ipaddr.AddressFamily == AddressFamily.InterNetwork)
                    return new ConnectionOptions(ip, port, plcName);
                else throw new ArgumentException("指定的 IP 地址无效。");
            }
            else throw new ArgumentException("指定的 IP 地址无效。");
        }
        /// <summary>
        /// 使用指定的协议类型及连接选项进行设备操作。本方法将自动打开连接并在方法退出时关闭连接。
        /// </summary>
        public static TResult Use<TResult>(ProtocolType protocolType, ConnectionOptions options, Func<ICommService, TResult> callback)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            // cs stays null until the factory returns a service, so the finally block only
            // disconnects a service that exists. Callback exceptions propagate after cleanup,
            // while errors from Disconnect and Dispose are swallowed.
            ICommService cs = null;
            try
            {
                var ret = CommServiceFactory.CreateService(protocolType);
                if (!ret.IsSuccess)
                {
                    if (string.IsNullOrEmpty(ret.Message))
                        throw new ArgumentException($"使用协议 {protocolType} 创建服务失败。");
                    throw new ArgumentException($"使用协议 {protocolType} 创建服务失败：{ret.Message}");
                }
                cs = ret.Content;
                if (cs == null)
                    throw new ArgumentException($"使用协议 {protocolType} 创建服务失败：服务不存在。");

                var con = cs.Connect(options);
                if (!con.IsSuccess)
                {
                    if (string.IsNullOrEmpty(con.Message))
                        throw new ArgumentException($"连接设备失败。");
                    throw new ArgumentException($"连接设备失败：{con.Message}");
                }
                // The callback gets the raw ICommService, without the lock or exception wrapping
                // that Connection adds.
                return callback.Invoke(cs);
            }
            finally
            {
                if (cs != null)
                {
                    try { cs.Disconnect(); } catch { }
                    try { cs.Dispose(); } catch { }
                }
            }
        }
        /// <summary>
        /// 使用指定的协议类型及连接选项进行设备操作。本方法将自动打开连接并在方法退出时关闭连接。
        /// </summary>
        public static void Use(ProtocolType protocolType, ConnectionOptions options, Action<ICommService> callback)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            // Reuses the generic overload with a null result, so creation, connection and cleanup
            // behave the same.
            Use<object>(protocolType, options, cs => { callback.Invoke(cs); return null; });
        }
        /// <summary>
        /// 使用指定的协议类型及连接参数进行设备操作。本方法将自动打开连接并在方法退出时关闭连接。
        /// </summary>
        public static TResult Use<TResult>(string protocol, string ip, int port, string plcName, Func<Connection, TResult> callback)
        {
            if (string.IsNullOrEmpty(protocol))
                throw new ArgumentNullException(nameof(protocol));
            if (string.IsNullOrEmpty(ip))
                throw new ArgumentNullException(nameof(ip));
            // A zero port throws ArgumentNullException before the range check. Other out-of-range
            // ports, negative or above 65535, throw ArgumentOutOfRangeException.
            if (port == 0)
                throw new ArgumentNullException(nameof(port));
            if (port < 1 || port > UInt16.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(port));

            // The protocol is parsed and the options built first, so a bad protocol string or IP
            // address is reported before a missing model name. A model name is required only for
            // S7.
            var pt = ParseProtocolType(protocol);
            var option = CreateOption(ip, port, plcName);
            if (pt == ProtocolType.S7 && string.IsNullOrEmpty(plcName))
                throw new ArgumentNullException(nameof(plcName));
            // The using block disposes the Connection even when the callback throws. A connection
            // failure throws from the constructor, so the callback never runs in that case.
            using (var conn = new Connection(pt, option))
                return callback.Invoke(conn);
        }
        /// <summary>
        /// 使用指定的协议类型及连接参数进行设备操作。本方法将自动打开连接并在方法退出时关闭连接。
        /// </summary>
        public static void Use(string protocol, string ip, int port, string plcName, Action<Connection> callback)
        {
            // Validates the callback and then forwards to the generic overload, which does all
            // other checking and cleanup.
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            Use<object>(protocol, ip, port, plcName, conn => { callback.Invoke(conn); return null; });
        }
    }
}
