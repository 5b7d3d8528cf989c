/*
 * Exposes an OPC UA server through the common read/write interface by delegating to the
 * OpcUaService created in the constructor. Connect validates the address and opens an anonymous
 * session. Write and Read each send a single RequestNode through UAWrite or UARead, and Read turns
 * the returned value into bytes by looking up its CLR type. The stream members ReceiveMsg and
 * SendMsgc always report failure, and Dispose closes the session once, guarded by _disposed.
 */
using WellaVia.Cores;
using WellaVia.Nodes;
using WellaVia.S7Coms.S7Utils;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Extensions;
using WellaVia.Utilities.Results;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WellaVia.OpcComs
{
    /// <summary>
    /// OpcUa通信交互
    /// </summary>
    [ProtocolType(ProtocolType.OpcUa)]
    public class OpcUaCommService : CommReadWrite, IOpcUaCommService
    {
        /// <summary>
        /// Opc通信服务
        /// </summary>
        private readonly IOpcUaService _opcUaService;

        public ConnectionOptions Options { get; private set; }

        /// <summary>
        /// Asks the underlying service each time instead of storing a flag, so it turns false as
        /// soon as that session is closed or drops.
        /// </summary>
        public bool IsConnected => _opcUaService?.IsConnected ?? false;
        private bool _disposed;


        /// <summary>
        /// 
        /// Opc通信服务
        /// </summary>
        public OpcUaCommService()
        {
            _opcUaService = new OpcUaService();
        }
        
        /// <summary>
        /// Options is replaced before any check, even when the call then fails. The checks run in
        /// order: IP, port, then existing connection. The IP must be a literal address that
        /// IPAddress.TryParse accepts, so a host name such as "plc-host" is rejected, and a port
        /// outside 0 to 65535 fails. An already connected service returns success and keeps its
        /// current session.
        /// </summary>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            PrirelinResult Result = new PrirelinResult();
            Options = connectionOptions;
            if (string.IsNullOrEmpty(Options.Ip) || !System.Net.IPAddress.TryParse(Options.Ip, out var ipAddress))
            {
                Result.IsSuccess = false;
                Result.Message = $"Ip[{Options.Ip}]为空或者格式不正确";
                return Result;
            }
            if (Options.Port < 0 || Options.Port > 65535)
            {
                Result.IsSuccess = false;
                Result.Message = $"Port[{Options.Port}]不正确";
                return Result;
            }
            if(IsConnected)
            {
                Result.IsSuccess = true;
                Result.Message = $"OpcUa【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
                return Result;
            }
            // Sets the byte transform's endian type to DCBA before the session opens; a 10000 ms
            // session timeout is requested, and the session is named after OptionName, or after
            // the IP when OptionName is null.
            _byteTransform.EndianType = EndianType.DCBA;
            var url = $"opc.tcp://{connectionOptions.Ip}:{connectionOptions.Port}";
            return _opcUaService.AnonymousConnect(url, sessionName: connectionOptions.OptionName ?? connectionOptions.Ip, sessionTimeout: 10000);
            
        }

        public void Disconnect() 
        {
            // Exceptions from closing are swallowed, so Dispose can call this without throwing.
            try
            {
                _opcUaService?.DisConnect();
            }catch { }
        }

        #region IO

        /// <summary>
        /// Both stream-style IO methods return a failed result and never touch the session.
        /// </summary>
        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
        {
            return new PrirelinResult<byte> { IsSuccess = false, Message = "不支持该操作" };
        }

        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
        {
            return new PrirelinResult { IsSuccess = false, Message = "不支持该操作" };
        }

        #endregion

        #region Dispose
        ///<Summary>Performs application-defined tasks associated with freeing, releasing,
        ///   or resetting unmanaged resources.
        ///</Summary> 
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }
        ///<PARAM name="disposing">Indicating whether to release managed resources.</PARAM>
        protected virtual void Dispose(bool disposing)
        {
            // _disposed turns repeated Dispose calls into no-ops, and the session is closed only
            // on the Dispose(true) path.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Free other state(managed objects).
                    Disconnect();
                }
                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Fails fast when the session is down; otherwise it writes value to the single node at
        /// address with no completion callback, keeping the value's .NET type unchanged.
        /// </summary>
        public PrirelinResult Write<T>(string address, T value)
        {
            PrirelinResult Result = new PrirelinResult();
            if(_opcUaService == null || !_opcUaService.IsConnected)
            {
                Result.IsSuccess = false;
                Result.Message = $"OpcUa session is not connected";
                return Result;
            }
            var nodes = new List<RequestNode>();
            nodes.Add(new RequestNode()
            {
                NodeAddress = address,
                WriteVarValue = value
            });
            return _opcUaService.UAWrite(nodes, null);
        }

        /// <summary>
        /// The short overload routes through the generic write, so the value goes out as a short.
        /// </summary>
        public override PrirelinResult Write(string address, short value) => Write<short>(address, value);

        /// <summary>
        /// Reads one node and returns its value as bytes, along with the data type that was
        /// detected.
        /// </summary>
        public override PrirelinResult<byte[]> Read(string address, ushort length)
        {
            //创建一个接收解析结果
            PrirelinResult<byte[]> readResult = new PrirelinResult<byte[]>();
            if (_opcUaService == null || !_opcUaService.IsConnected)
            {
                readResult.IsSuccess = false;
                readResult.Message = $"OpcUa session is not connected";
                return readResult;
            }
            var nodes = new List<RequestNode>();
            nodes.Add(new RequestNode()
            {
                NodeAddress = address
            });
            //核心操作
            var result = _opcUaService.UARead(nodes, null);
            PrirelinResult<byte[]> value = new PrirelinResult<byte[]>();
            value.IsDataTypeByAddress = result.IsDataTypeByAddress;
             
            if (result.IsSuccess)
            {
                // UARead fills ReadVarValue and ReadVarType on the same RequestNode objects, so
                // the results are read back from the list passed in.
                var node = nodes.FirstOrDefault();
                if (node == null)
                {
                    readResult.IsSuccess = false;
                    readResult.Message = $"{address}获取节点失败";
                    return readResult;
                }
                // A null value, or one whose text is empty, counts as a failed read, so an empty
                // string held by the server is reported as a failure.
                if(node.ReadVarValue ==  null || string.IsNullOrEmpty(node.ReadVarValue.ToString()))                
                {
                    readResult.IsSuccess = false;
                    readResult.Message = $"{address}读取节点数据为空";
                    return readResult;
                }
                var readStrValue = node.ReadVarValue.ToString()!;
                if(node.ReadVarType == null || string.IsNullOrEmpty(node.ReadVarType?.ToString()))
                {
                    value.IsSuccess = false;
                    value.Message = $"[{address}]未获取到读取的变量类型";
                    return value;
                }

                // ReadVarType holds an enum value. The field with the same name is looked up on
                // that enum type, and the CLR type is taken from the field's PlcDataTypeAttribute;
                // a member without the attribute leads to the failure below.
                Type? dataType = node.ReadVarType?.GetType()?.GetField(node.ReadVarType?.ToString()!)?
                    .GetCustomAttribute<PlcDataTypeAttribute>()?.DataType;
                if (dataType == null)
                {
                    value.IsSuccess = false;
                    value.Message = $"[{address}]未获取到读取的变量类型";
                    return value;
                }
                // Strings skip numeric conversion and are returned as their UTF-8 bytes.
                if(dataType == typeof(string))
                {
                    value.IsSuccess = true;
                    value.Content = Encoding.UTF8.GetBytes(readStrValue);
                    return value;
                }
                Type bitConvertType = typeof(BitConverter);
                // 获取 BitConverter.GetBytes 方法
                MethodInfo? getBytesMethod = bitConvertType.GetMethods(BindingFlags.Static | BindingFlags.Public)
                    .FirstOrDefault(mi => mi.Name.Equals("GetBytes") &&
                    mi.ReturnType == typeof(byte[]) && mi.GetParameters().Count() == 1
                    && mi.GetParameters().FirstOrDefault()!.ParameterType == dataType);
                    
                // Only a BitConverter.GetBytes overload with exactly one parameter of dataType
                // qualifies, so a type with no such overload, such as byte or DateTime, fails
                // here.
                if (getBytesMethod == null)
                {
                    value.IsSuccess = false;
                    value.Message = $"[{address}]未获取到数据转换的方法";
                    return value;
                }

                // 将字符串转换为目标类型
                object? parsedValue = dataType.GetMethod("Parse", new[] { typeof(string) })?.Invoke(null, new object[] { readStrValue });
                if (parsedValue == null)
                {
                    value.IsSuccess = false;
                    value.Message = $"[{address}]Parse方法转换失败";
                    return value;
                }
                // 转换为目标类型
                object convertedValue = Convert.ChangeType(parsedValue, dataType);

                value.AddressDataType = dataType;
                value.Content = getBytesMethod.Invoke(bitConvertType,
                    new object?[] { convertedValue }) as byte[]
                    ;
            }
            else
            {
                // A failed UARead passes its message through unchanged.
                value.IsSuccess = false;
                value.Message = result.Message;
            }
            return value;
        }
    }
}
