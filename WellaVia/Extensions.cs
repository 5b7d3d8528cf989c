/*
 * Internal helpers for the communication code: hex text conversion, a BitConverter wrapper that
 * serialises a boxed value, a type-checked IList.Add, background-thread runners, and socket
 * extensions for a timed connect, a liveness check, receiving, and sent/received notifications.
 * The socket helpers tie these together: Connect starts a delayed InBackground watchdog that
 * disposes a socket that is still unconnected, and Receive calls RaiseReceived, which, like
 * RaiseSent, copies the data into an array on a background thread and hands it to the
 * PlcComm.Config callbacks. Every background action started in this class runs with @try set, so
 * its exceptions are swallowed.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using WellaVia.Utilities.Results;

/// <summary>
/// [WellaVia 通讯组件的扩展部分]
/// </summary>
internal static class Extensions
{
    /// <summary>
    /// Returned for every failed Hex parse; it is the same array instance each time.
    /// </summary>
    private static byte[] EmptyBytes = new Byte[0];
    private static string EmptyString = "";
    /// <summary>
    /// Holds the digit for each nibble value from 0 to 15; Hex(string) lowercases its input first,
    /// so uppercase digits parse too.
    /// </summary>
    private const string HexCollection = "0123456789abcdef";
    /// <summary>
    /// Writes two lowercase digits per byte, high nibble first, with the separator only between
    /// bytes: {0x1F, 0xA0} gives "1f-a0" with "-" and "1fa0" with no separator, and an empty array
    /// gives "".
    /// </summary>
    public static string Hex(this byte[] bytes, string seperator = null)
    {
        var len = bytes.Length;
        var nosp = string.IsNullOrEmpty(seperator);
        if (len > 0)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                if (i > 0 && !nosp)
                    sb.Append(seperator);
                sb.Append(HexCollection[bytes[i] / 16]);
                sb.Append(HexCollection[bytes[i] % 16]);
            }
            return sb.ToString();
        }
        else return "";
    }
    /// <summary>
    /// Reads two digits per byte and returns the empty array for null, fewer than two characters,
    /// odd length or any non-hex character: "1Fa0" gives {0x1F, 0xA0}, while "1fg0" gives none.
    /// </summary>
    public static byte[] Hex(this string hexString)
    {
        if (string.IsNullOrEmpty(hexString) || hexString.Length < 2)
            return EmptyBytes;
        if (hexString.Length % 2 != 0) return EmptyBytes;
        var chars = hexString.ToLower().ToCharArray();
        var len = chars.Length / 2;
        var rets = new byte[len];
        for (int i = 0; i < len; i++)
        {
            var j = i * 2;
            var c0 = HexCollection.IndexOf(chars[j]);
            var c1 = HexCollection.IndexOf(chars[j + 1]);
            if (c0 < 0 || c1 < 0)
                return EmptyBytes;
            // c0 and c1 are each 0 to 15, so the value is at most 255; the full System name is
            // needed because the nested Convert class shadows Convert here.
            rets[i] = System.Convert.ToByte(c0 * 16 + c1);
        }
        return rets;
    }
    /// <summary>
    /// Shadows System.BitConverter inside this class, so its methods call the framework version by
    /// full name; the To* methods read from offset 0 in the machine's byte order.
    /// </summary>
    internal static class BitConverter
    {
        #region public method
        /// <summary>
        /// 将 byte[] 数组转换为一个 Int16 元素。
        /// </summary>
        internal static Int16 ToInt16(Byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            // Throws if value holds fewer than 2 bytes; any bytes after the first two are ignored.
            return System.BitConverter.ToInt16(value, 0);
        }
        /// <summary>
        /// 将 byte[] 数组转换为一个 UInt16 元素。
        /// </summary>
        internal static UInt16 ToUInt16(Byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            return System.BitConverter.ToUInt16(value, 0);
        }
        /// <summary>
        /// 将 byte[] 数组转换为一个 Int32 元素。
        /// </summary>
        internal static Int32 ToInt32(Byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            return System.BitConverter.ToInt32(value, 0);
        }

        /// <summary>
        /// 将指定的对象拆解为 byte[] 数组。
        /// <para>如果对象不支持导出数组，则抛出 NotImplementedException 异常。</para>
        /// <para>当执行支持的内置类型时，会直接映射到数据上。</para>
        /// </summary>
        internal static byte[] GetBytes(object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value), $"[{nameof(BitConverter)}.{nameof(GetBytes)}] 参数无效。");

            // Byte arrays are returned as the same instance, not copied.
            if (value as Byte[] is Byte[] bytes)
                return bytes;

            // Strings become plain UTF-8 bytes with no length prefix or terminator.
            if (value as string is string str)
                return System.Text.Encoding.UTF8.GetBytes(str);

            var type = value.GetType();
            if (type.IsGenericType)
            {
                // 可空类型提升
                var t1 = typeof(Nullable<>);
                if (type.GetGenericTypeDefinition() == t1)
                    value = t1.GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty).GetGetMethod().Invoke(value, null);
            }

            // 内置类型
            if (value is Boolean boo)
                return System.BitConverter.GetBytes(boo);

            if (value is Char ch)
                return System.BitConverter.GetBytes(ch);

            if (value is Int16 i16)
                return System.BitConverter.GetBytes(i16);

            if (value is Int32 i32)
                return System.BitConverter.GetBytes(i32);

            if (value is Int64 i64)
                return System.BitConverter.GetBytes(i64);

            // A Byte is widened to Int16, so it yields two bytes: 0x05 gives {0x05, 0x00} on a
            // little-endian machine.
            if (value is Byte b8)
                return System.BitConverter.GetBytes((Int16)b8);

            if (value is UInt16 ui16)
                return System.BitConverter.GetBytes(ui16);

            if (value is UInt32 ui32)
                return System.BitConverter.GetBytes(ui32);

            if (value is UInt64 ui64)
                return System.BitConverter.GetBytes(ui64);

            if (value is Single sg)
                return System.BitConverter.GetBytes(sg);

            if (value is Double db)
                return System.BitConverter.GetBytes(db);

            var tbyte = typeof(Byte[]);
            foreach (var m in typeof(BitConverter).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name != "GetBytes") continue;
                if (!m.ReturnType.Equals(tbyte))
                    continue;
                var ps = m.GetParameters();
                if (ps == null || ps.Length != 1 || ps[0].ParameterType != type) continue;
                return m.Invoke(null, new object[] { value }) as Byte[];
            }
            // Reached for any type not handled above, such as decimal or DateTime.
            throw new NotImplementedException($"[{nameof(BitConverter)}.{nameof(GetBytes)}] 输入的参数是 {type.Name} 类型，其代码尚未实现。");
        }
        #endregion
    }
    /// <summary>
    /// Shadows System.Convert within this class; FromHexString returns the empty array on failure,
    /// just as Hex(string) does.
    /// </summary>
    internal static class Convert
    {
        /// <summary>
        /// 将一个不含前置符的十六进制字符串转换为 byte[] 数组。
        /// <para>返回 Byte[0]，或者由字符串转换而成的结果。</para>
        /// </summary>
        public static Byte[] FromHexString(string hexString) => Extensions.Hex(hexString);
    }

    #region 在添加元组时会检查元组的类型定义，如果类型定义有误，则抛出异常
    /// <summary>
    /// Adds an untyped value to a typed list. Null is added as default(T) only when T is a class,
    /// so an interface or value-type T, including a nullable one, throws on null. Otherwise the
    /// runtime type must be assignable to T, so adding a boxed int to an IList&lt;long&gt; throws
    /// ArgumentException.
    /// </summary>
    internal static void Add<T>(this IList<T> list, object value)
    {
        var type = typeof(T);
        if (value == null)
        {
            if (type.IsClass)
                list.Add(default(T));
            else throw new ArgumentException($"[List.Add] List 元素参数是 {type.Name}，输入参数是 NULL 值，无法添加。");
        }
        else
        {
            var argType = value.GetType();
            if (type.IsAssignableFrom(value.GetType()))
                list.Add((T)value);
            else throw new ArgumentException($"[List.Add] List 元素参数是 {type.Name}，输入参数的类型是 {argType}，无法添加。");
        }
    }
    #endregion
    #region 等待
    /// <summary>
    /// 任务调度停止运行指定的时间。
    /// <para>这是对 <see cref="System.Threading.Thread.Sleep(Int32)"/> 方法的包装，可以跳过毫秒小于等于 0 的参数。</para>
    /// </summary>
    /// <param name="milliseconds">等待时间。单位：毫秒。</param>
    public static void Sleep(this int milliseconds)
    {
        if (milliseconds > 0)
            System.Threading.Thread.Sleep(milliseconds);
    }
    #endregion
    #region 网络对象的快捷封装方法
    /// <summary>
    /// 以后台线程的方式立即异步执行指定的操作。
    /// </summary>
    /// <param name="action">异步执行的操作。</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static System.Threading.Thread InBackground(Action action, bool @try = false)
    {
        if (action == null) return null;
        var thread = new System.Threading.Thread(v =>
        {
            Invoke(() => ((Action)v).Invoke(), @try);
        })
        { IsBackground = true };
        thread.Start(action);
        return thread;
    }
    /// <summary>
    /// 以后台线程的方式延迟一段时间后执行指定的操作。
    /// </summary>
    /// <param name="delay">延迟时间，单位：毫秒。</param>
    /// <param name="action">延迟后异步执行的操作。</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static System.Threading.Thread InBackground(int delay, Action action, bool @try = false)
    {
        if (action == null) return null;
        var thread = new System.Threading.Thread(v =>
        {
            // The delay is spent on the new thread, not the caller's; zero or a negative value
            // runs the action at once.
            if (delay > 0)
                System.Threading.Thread.Sleep(delay);
            Invoke(() => ((Action)v).Invoke(), @try);
        })
        { IsBackground = true };
        thread.Start(action);
        return thread;
    }
    private static void Invoke(System.Action action, bool @try = false)
    {
        if (action == null)
            return;
        if (@try)
        {
            try { action.Invoke(); } catch { }
            return;
        }
        else action.Invoke();
    }
    /// <summary>
    /// 套接字建立与指定 <see cref="IPEndPoint"/> 终结点的连接，指定等待超时。
    /// </summary>
    /// <param name="endpoint">要连接到的 <see cref="IPEndPoint"/>。</param>
    /// <param name="timeout">连接最长等待时间，单位：毫秒。</param>
    public static void Connect(this Socket socket, IPEndPoint endpoint, int timeout)
    {
        if (socket == null)
            throw new ArgumentNullException(nameof(socket));
        if (endpoint == null)
            throw new ArgumentNullException(nameof(endpoint));
        if (timeout < 1)
            throw new ArgumentOutOfRangeException(nameof(timeout));
        // Read by the watchdog thread; cleared only after Connect returns without throwing.
        bool connecting = true;
        if (timeout > 0)
            InBackground(timeout, () =>
            {
                // Checking Connected as well keeps a socket that connected just before the
                // deadline, even while connecting is still true.
                if (connecting && !socket.Connected)
                {
                    socket.Close();
                    socket.Dispose();
                }
            }, true);
        // 执行连接
        try
        {
            socket.Connect(endpoint);
        }
        catch (SocketException sktex)
        {
            // NotSocket is taken to mean the watchdog disposed the socket and is reported as
            // TimedOut; other errors, such as a refused connection, are rethrown unchanged.
            if (sktex.SocketErrorCode == SocketError.NotSocket)
                throw new SocketException((int)SocketError.TimedOut);
            throw;
        }
        connecting = false;
    }

    /// <summary>
    /// 确定套接字是否在线（是否已连接到远程主机）。
    /// </summary>
    public static bool Online(this Socket socket)
    {
        if (socket == null)
            return false;

        // 读取或接收已有数据时返回 True；0 字节可用时返回 False。
        var poll = socket.Poll(1000, SelectMode.SelectRead);
        var available = socket.Available;
        return !(poll && available == 0);
    }

    /// <summary>
    /// 接收数据。
    /// </summary>
    /// <param name="maxLength">最大接收字节数。</param>
    public static byte[] Receive(this Socket socket, int maxLength = 1024)
    {
        if (socket == null)
            throw new ArgumentNullException(nameof(socket));
        if (maxLength < 0 || maxLength > UInt16.MaxValue)
            throw new ArgumentOutOfRangeException(nameof(maxLength));
        var data = new byte[maxLength];
        var len = socket.Receive(data, 0, maxLength, SocketFlags.None);
        // 网络接收事件
        RaiseReceived(socket, data, len);
        if (len < maxLength)
        {
            var bytes = new byte[len];
            Array.Copy(data, bytes, len);
            return bytes;
        }
        else return data;
    }

    /// <summary>
    /// 发起网络已发送消息的回调事件。
    /// <para>如果 Config.OnSocketSent 回调为空，则相关操作会被跳过。</para>
    /// </summary>
    /// <param name="socket">触发事件的网络对象 Socket。</param>
    /// <param name="data">已发送的数据。</param>
    public static void RaiseSent(this Socket socket, IEnumerable<byte> data)
    {
        if (socket == null) return;
        if (data == null) return;
        // 后台线程
        InBackground(() =>
        {
            // 提前准本数据
            var rip = socket.RemoteEndPoint as IPEndPoint;
            if (rip == null) return;
            if (!(data is byte[] bytes))
            {
                if (!(data is List<byte> list))
                {
                    list = new List<byte>();
                    list.AddRange(data);
                }
                bytes = list.ToArray();
            }
            PlcComm.Config.OnSocketSent?.Invoke(rip, bytes);
        }, true);
    }
    /// <summary>
    /// 发起网络已接收消息的回调事件。
    /// <para>如果 Config.OnSocketReceived 回调为空，则相关操作会被跳过。</para>
    /// </summary>
    /// <param name="socket">触发事件的网络对象 Socket。</param>
    /// <param name="data">已接收的数据。</param>
    public static void RaiseReceived(this Socket socket, IEnumerable<byte> data) => RaiseReceived(socket, data, -1);
    /// <summary>
    /// 发起网络已接收消息的回调事件。
    /// <para>如果 Config.OnSocketReceived 回调为空，则相关操作会被跳过。</para>
    /// </summary>
    /// <param name="socket">触发事件的网络对象 Socket。</param>
    /// <param name="data">已接收的数据。</param>
    /// <param name="length">已接收数据的有效长度。</param>
    public static void RaiseReceived(this Socket socket, IEnumerable<byte> data, int length)
    {
        if (socket == null) return;
        if (data == null) return;
        // 后台线程
        InBackground(() =>
        {
            // 提前准备数据
            var rip = socket.RemoteEndPoint as IPEndPoint;
            var lip = socket.LocalEndPoint as IPEndPoint;
            if (rip == null || lip == null) return;
            if (!(data is byte[] bytes))
            {
                if (!(data is List<byte> list))
                {
                    list = new List<byte>();
                    list.AddRange(data);
                }
                bytes = list.ToArray();
            }
            if (length > -1 && bytes.Length > length)
            {
                var bufs = new byte[length];
                if (length > 0)
                    Buffer.BlockCopy(bytes, 0, bufs, 0, length);
                bytes = bufs;
            }
            PlcComm.Config.OnSocketReceived?.Invoke(lip.Port, rip, bytes);
        }, true);
    }
    #endregion
}
