using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using WellaVia.Cores;
using WellaVia.McComs.McComsUtil;
using WellaVia.Utilities;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;

namespace WellaVia.McComs;

public class McQnA1E : ICommDevice
{
    /// <summary>
    /// 基于端口的连接方式单元
    /// </summary>
    private ICommUnit _commUnit = null!;

    /// <summary>
    /// 三菱的PLC的类型
    /// </summary>
    public McPLCType McPLCType { get; private set; }

    /// <summary>
    /// 通讯的相关参数
    /// </summary>
    public ConnectionOptions Options { get; private set; } = null!;

    /// <summary>
    /// 是否已经连接成功
    /// </summary>
    public bool IsConnected => _commUnit != null && _commUnit.IsConnected;

    public PrirelinResult Connect(ConnectionOptions connectionOptions)
    {
        var result = new PrirelinResult();

        McPLCType = McPLCType.Mitsubishi_Fx3U;
        Options = connectionOptions;

        if (string.IsNullOrEmpty(Options.Ip) || !System.Net.IPAddress.TryParse(Options.Ip, out _))
        {
            result.IsSuccess = false;
            result.Message = $"Ip[{Options.Ip}]为空或者格式不正确";
            return result;
        }

        if (Options.Port is < 0 or > 65535)
        {
            result.IsSuccess = false;
            result.Message = $"Port[{Options.Port}]不正确";
            return result;
        }

        if (IsConnected)
        {
            result.IsSuccess = true;
            result.Message = $"Mc【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
            return result;
        }

        _commUnit = new CommUnitMcA1E(Options.Ip.Trim(), Options.Port, 1000);
        return _commUnit.Open(Options.ConnectTimeout);
    }

    public void Disconnect()
    {
        _commUnit?.Close();
    }

    public PrirelinResult<byte[]> ReadBytes(string startAddr, ushort length)
    {
        var result = new PrirelinResult<byte[]>();
        try
        {
            var bytes = new List<byte>();
            var mcAddress = McHelper.McTransferAddress(startAddr, McPLCType);

            var address = mcAddress.Address;

            if (string.IsNullOrEmpty(address))
            {
                result.IsSuccess = false;
                result.Message = "【McQnA3E】软元件地址不支持！";
                return result;
            }

            var addrs = address.Split(',');

            short mstart = Convert.ToInt16(addrs[0]);
            byte[] areaCode = new[] {Convert.ToByte(addrs[1]), Convert.ToByte(addrs[2])};

            bytes.Add((byte) (mstart % 256));
            bytes.Add((byte) (mstart / 256 % 256));
            bytes.Add((byte) (mstart / 256 / 256 % 256));
            bytes.Add((byte) (mstart / 256 / 256 / 256 % 256));

            List<byte> command = new List<byte>
            {
                0x01, 0xFF, 0x0A, 0x00
            };
            command.AddRange(bytes);
            command.AddRange(areaCode.Reverse());
            command.AddRange(BitConverter.GetBytes(length));

            var commandResult = _commUnit.SendAndReceive(command, 1024);
            if (!commandResult.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = "【McQnA1E】" + commandResult.Message;
                return result;
            }

            var endCodeBytes = commandResult.Datas.GetRange(1, 1);
            var endCode = string.Join("", endCodeBytes.Select(s => s.ToString("X2")));
            if (endCode != "00")
            {
                result.IsSuccess = false;
                result.Message = "【McQnA1E】未知异常";
                return result;
            }

            var content = commandResult.Datas.GetRange(2, commandResult.Datas.Count - 2);
            result.Content = content.ToArray();
            result.IsSuccess = true;
        }
        catch (Exception ex)
        {
            result.IsSuccess = false;
            result.Message = "【McQnA1E】Error: " + ex.Message;
        }

        return result;
    }

    public PrirelinResult<T> BatchRead<T>(McAddressArea area, string startAddr, ushort count)
    {
        var result = new PrirelinResult<T>();
        try
        {
            byte subcommand = 1;
            var unitLen = 1;
            if (typeof(T) != typeof(bool))
            {
                subcommand = 0;
                unitLen = Marshal.SizeOf(typeof(T)) / 2;
            }

            List<byte> start = new List<byte>();


            if (area == McAddressArea.X || area == McAddressArea.Y)
            {
                var startMcAddress = startAddr.PadLeft(6, '0');
                for (var i = 0; i < 6; i += 2)
                {
                    var hex = startMcAddress[i] + startMcAddress[i + 1].ToString();
                    start.Add(Convert.ToByte(hex, 16));
                }

                start.Reverse();
            }
            else
            {
                if (!int.TryParse(startAddr, out var softElementAddress))
                {
                    result.IsSuccess = false;
                    result.Message = "软元件地址不支持！";
                    return result;
                }

                start.Add((byte) (softElementAddress % 256));
                start.Add((byte) (softElementAddress / 256 % 256));
                start.Add((byte) (softElementAddress / 256 / 256 % 256));
            }

            List<byte> command = new List<byte>
            {
                // 副标头 网络编号 PC编号 请求目标模块I/O编号
                0x50, 0x00, 0x00, 0xFF, 0xFF, 0x03, 0x00,

                // 请求数据长度 监视定时器
                0x0C, 0x00, 0x0A, 0x00,

                // 数据部分
                0x01, 0x04, subcommand, 0x00
            };

            // 软元件代码
            command.AddRange(start);
            command.Add((byte) area);

            // 处理软元件点数

            command.AddRange(BitConverter.GetBytes((ushort)(unitLen * count)));

            var readResult = _commUnit.SendAndReceive(command, 1024);
            if (!readResult.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = readResult.Message;
                return result;
            }

            var errorCodeBytes = readResult.Datas.GetRange(9, 2);
            errorCodeBytes.Reverse();
            var errorCode = string.Join("", errorCodeBytes.Select(s => s.ToString("X2")));
            if (errorCode != "0000")
            {
                result.IsSuccess = false;
                if (Errors.ResponseError.ContainsKey(errorCode))
                {
                    result.Message = Errors.ResponseError[errorCode];
                }
                else
                {
                    result.Message = "未知异常";
                }

                return result;
            }

            var dataBytes = readResult.Datas.GetRange(11, readResult.Datas.Count - 11);
            result.DataBytes.AddRange(dataBytes);

            // 判定类型 bit类型和其他类型
            if (typeof(T) == typeof(bool))
            {
                var index = 0;
                for (var i = 0; i < count; i++)
                {
                    var value = false;
                    if (i % 2 == 0)
                    {
                        value = (dataBytes[index] & 0x10) != 0;
                    }
                    else
                    {
                        value = (dataBytes[index] & 0x01) != 0;
                        index++;
                    }

                    result.Datas.Add((T) ((object) value));
                }
            }
            else
            {
                var len = unitLen * 2;
                var index = 0;
                while (index < dataBytes.Count)
                {
                    var values = dataBytes.GetRange(index, len);
                    if (values == null || values.Count == 0)
                    {
                        result.IsSuccess = false;
                        result.Message = "数据字节为空";
                        return result;
                    }

                    var type = typeof(BitConverter);
                    var method = type.GetMethods(System.Reflection.BindingFlags.Static |
                            System.Reflection.BindingFlags.Public)
                        .FirstOrDefault(mi =>
                            mi.ReturnType == typeof(T) && mi.GetParameters().Length == 2);
                    if (method == null)
                    {
                        result.IsSuccess = false;
                        result.Message = "未找到匹配的数据类型转换方法";
                        return result;
                    }

                    result.Datas.Add((T) (method.Invoke(type, new object[] {values.ToArray(), 0}) ??
                                          throw new Exception("字节到数据的转换的方式Invoke失败")));

                    index += len;
                }
            }
        }
        catch (Exception exception)
        {
            result.IsSuccess = false;
            result.Message = exception.Message;
        }

        return result;
    }

    public PrirelinResult<T> BatchRead<T>(string address, ushort count)
    {
        var result = new PrirelinResult<T>();
        try
        {
            var mcAddress = McHelper.McTransferAddress(address);
            var code = mcAddress.Area;
            var startAddress = mcAddress.Address;
            result = BatchRead<T>(code, startAddress, count);
        }
        catch (Exception exception)
        {
            result.IsSuccess = false;
            result.Message = exception.Message;
        }

        return result;
    }

    public PrirelinResult RandomRead(List<McDataParameter> parameters)
    {
        var result = new PrirelinResult() {IsSuccess = true};
        try
        {
            List<byte> command = new List<byte>
            {
                0x50, 0x00, 0x00, 0xFF, 0xFF, 0x03, 0x00,
                // 请求数据长度 监视定时器 命令 子命令
                0x0C, 0x00, 0x0A, 0x00,
                0x03, 0x04, 0x00, 0x00
            };

            // 必须对command需要进行注入其他的数据
            var sortParameters = parameters.OrderBy(p => p.IsDoubleWord).ToList();
            command.Add(BitConverter.GetBytes(sortParameters.Count(s => !s.IsDoubleWord))[0]);
            command.Add(BitConverter.GetBytes(sortParameters.Count(s => s.IsDoubleWord))[0]);

            foreach (var it in sortParameters)
            {
                List<byte> start = new List<byte>();
                if (it.Area == McAddressArea.X || it.Area == McAddressArea.Y)
                {
                    var startMcAddress = it.Start.PadLeft(6, '0');
                    for (var j = 0; j < 6; j += 2)
                    {
                        var hex = startMcAddress[j] + startMcAddress[j + 1].ToString();
                        start.Add(Convert.ToByte(hex, 16));
                    }

                    start.Reverse();
                }
                else
                {
                    if (!int.TryParse(it.Start, out var softElementAddress))
                    {
                        result.Message = "软元件地址不支持！";
                        result.IsSuccess = false;
                        return result;
                    }

                    start.Add((byte) (softElementAddress % 256));
                    start.Add((byte) (softElementAddress / 256 % 256));
                    start.Add((byte) (softElementAddress / 256 / 256 % 256));
                }

                command.AddRange(start);
                command.Add((byte) it.Area);
            }

            ushort valueLen = (ushort) (command.Count - 9);
            command[7] = BitConverter.GetBytes(valueLen)[0];
            command[8] = BitConverter.GetBytes(valueLen)[1];

            var readResult = _commUnit.SendAndReceive(command, 1024);
            if (!readResult.IsSuccess)
            {
                result.Message = readResult.Message;
                result.IsSuccess = false;
                return result;
            }

            var errorCodeBytes = readResult.Datas.GetRange(9, 2);
            errorCodeBytes.Reverse();
            var errorCode = string.Join("", errorCodeBytes.Select(s => s.ToString("X2")));
            if (errorCode != "0000")
            {
                if (Errors.ResponseError.ContainsKey(errorCode))
                {
                    result.Message = Errors.ResponseError[errorCode];
                }
                else
                {
                    result.Message = "未知异常";
                }

                result.IsSuccess = false;
                return result;
            }

            var dataBytes = readResult.Datas.GetRange(11, readResult.Datas.Count - 11);
            var dataIndex = 0;
            foreach (var it in sortParameters)
            {
                var itemLen = Marshal.SizeOf(it.DataType);
                var values = dataBytes.GetRange(dataIndex, itemLen);
                var type = typeof(BitConverter);
                var method = type.GetMethods(System.Reflection.BindingFlags.Static |
                        System.Reflection.BindingFlags.Public)
                    .FirstOrDefault(mi =>
                        mi.ReturnType == it.DataType && mi.GetParameters().Length == 2) ??
                             throw new Exception(
                                 $"未获取到[{it.DataType}]对应类型的转换方法");
                if (method == null)
                {
                    result.Message = "未找到匹配的数据类型转换方法";
                    result.IsSuccess = false;
                    return result;
                }

                it.Datas.Add(method.Invoke(type, new object[] {values.ToArray(), 0}) ??
                             throw new Exception(
                                 $"数据类型[{it.DataType}]对应类型的转换方法Invoke失败"));
                dataIndex += itemLen;
            }
        }
        catch (Exception exception)
        {
            result.IsSuccess = false;
            result.Message = exception.Message;
        }

        return result;
    }

    public PrirelinResult MultiRead(List<McDataParameter> parameters)
    {
        var result = new PrirelinResult() {IsSuccess = true};
        try
        {
            ushort valueLen = (ushort) (parameters.Count * 6 + 8);
            List<byte> command = new List<byte>
            {
                0x50, 0x00, 0x00, 0xFF, 0xFF, 0x03, 0x00
            };

            command.AddRange(BitConverter.GetBytes(valueLen));
            command.AddRange(new byte[]
            {
                0x0A, 0x00,
                0x06, 0x04
            });
            command.AddRange(new byte[]
            {
                0x00, 0x00
            });

            command.Add(BitConverter.GetBytes(parameters.Count(s => !s.IsDoubleWord))[0]);
            command.Add(BitConverter.GetBytes(parameters.Count(s => s.IsDoubleWord))[0]);

            var sortParameters = parameters.OrderBy(p => p.IsDoubleWord).ToList();
            foreach (var it in sortParameters)
            {
                List<byte> start = new List<byte>();
                if (it.Area == McAddressArea.X || it.Area == McAddressArea.Y)
                {
                    var startMcAddress = it.Start.PadLeft(6, '0');
                    for (var j = 0; j < 6; j += 2)
                    {
                        var hex = startMcAddress[j] + startMcAddress[j + 1].ToString();
                        start.Add(Convert.ToByte(hex, 16));
                    }

                    start.Reverse();
                }
                else
                {
                    if (!int.TryParse(it.Start, out var softElementAddress))
                    {
                        throw new Exception("软元件地址不支持！");
                    }

                    start.Add((byte) (softElementAddress % 256));
                    start.Add((byte) (softElementAddress / 256 % 256));
                    start.Add((byte) (softElementAddress / 256 / 256 % 256));
                }

                command.AddRange(start);
                command.Add((byte) it.Area);
                var pointCount = (ushort) ((Marshal.SizeOf(it.DataType)) / 2 * it.Count);
                command.AddRange(BitConverter.GetBytes(pointCount));
            }

            var readResult = _commUnit.SendAndReceive(command, 1024);
            if (!readResult.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = readResult.Message;
                return result;
            }

            var errorCodeBytes = readResult.Datas.GetRange(9, 2);
            errorCodeBytes.Reverse();
            var errorCode = string.Join("", errorCodeBytes.Select(s => s.ToString("X2")));
            if (errorCode != "0000")
            {
                if (Errors.ResponseError.ContainsKey(errorCode))
                {
                    result.IsSuccess = false;
                    result.Message = Errors.ResponseError[errorCode];
                }
                else
                {
                    result.IsSuccess = false;
                    result.Message = "未知异常";
                }

                return result;
            }

            var dataBytes = readResult.Datas.GetRange(11, readResult.Datas.Count - 11);
            var dataIndex = 0;
            foreach (var it in sortParameters)
            {
                for (var i = 0; i < it.Count; i++)
                {
                    var itemLen = Marshal.SizeOf(it.DataType);
                    List<byte> values = dataBytes.GetRange(dataIndex, itemLen);
                    var type = typeof(BitConverter);
                    var method = type.GetMethods(System.Reflection.BindingFlags.Static |
                            System.Reflection.BindingFlags.Public)
                        .FirstOrDefault(mi =>
                            mi.ReturnType == it.DataType && mi.GetParameters().Length == 2) ??
                                 throw new Exception(
                                     $"未获取到[{it.DataType}]对应类型的转换方法");
                    if (method == null)
                    {
                        result.IsSuccess = false;
                        result.Message = "未找到匹配的数据类型转换方法";
                    }

                    it.Datas.Add(method?.Invoke(type, new object[] {values.ToArray(), 0}) ??
                                 throw new Exception(
                                     $"数据类型[{it.DataType}]对应类型的转换方法Invoke失败"));
                    dataIndex += itemLen;
                }
            }
        }
        catch (Exception exception)
        {
            result.IsSuccess = false;
            result.Message = exception.Message;
        }

        return result;
    }

    public PrirelinResult Write(string startAddr, byte[] data)
    {
        var mcAddress = McHelper.McTransferAddress(startAddr);
        var code = mcAddress.Area;
        var address = mcAddress.Address;
        var values = new List<short>();
        for (var i = 0; i < data.Length; i += 2)
        {
            values.Add(Extensions.BitConverter.ToInt16(data[i..]));
        }

        return BatchWrite(code, address, values);
    }

    public PrirelinResult BatchWrite<T>(McAddressArea area, string startAddr, List<T> values)
    {
        var result = new PrirelinResult() {IsSuccess = true};
        try
        {
            byte subcommand = 1; // 1：按位处理，0：按字处理
            int unitLen = 1;
            if (typeof(T) != typeof(bool))
            {
                subcommand = 0;
                unitLen = Marshal.SizeOf(typeof(T)) / 2;
            }

            List<byte> start = new List<byte>();
            if (area == McAddressArea.X || area == McAddressArea.Y)
            {
                var startMcAddress = startAddr.PadLeft(6, '0');
                for (var i = 0; i < 6; i += 2)
                {
                    var hex = startMcAddress[i] + startMcAddress[i + 1].ToString();
                    start.Add(Convert.ToByte(hex, 16));
                }

                start.Reverse();
            }
            else
            {
                if (!int.TryParse(startAddr, out var softElementAddress))
                {
                    throw new Exception("软元件地址不支持！");
                }

                start.Add((byte) (softElementAddress % 256));
                start.Add((byte) (softElementAddress / 256 % 256));
                start.Add((byte) (softElementAddress / 256 / 256 % 256));
            }

            List<byte> command = new List<byte>
            {
                0x50, 0x00, 0x00, 0xFF, 0xFF, 0x03, 0x00,

                // 请求数据长度 监视定时器
                0x0C, 0x00, 0x0A, 0x00,

                // 命令 子命令
                0x01, 0x14, subcommand, 0x00
            };
            command.AddRange(start);
            command.Add((byte) area);

            var valuesCount = (ushort) (unitLen * values.Count);
            command.AddRange(BitConverter.GetBytes(valuesCount));
            if (subcommand == 1)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        command.Add(0x00);
                    }

                    var text = values[i]?.ToString();
                    if (text == null)
                    {
                        throw new Exception(
                            $"位操作[{i}]中的值[{values[i]}]转换为String类型为空");
                    }

                    if (bool.Parse(text))
                    {
                        byte v = 0x01;
                        if (i % 2 == 0)
                        {
                            v = (byte) (v * 16);
                        }

                        command[command.Count - 1] = (byte) (command[command.Count - 1] | v);
                    }
                }
            }
            else
            {
                for (var i = 0; i < values.Count; i++)
                {
                    var value = values[i];
                    if (value == null)
                    {
                        throw new Exception($"位操作[{i}]的values数组中的值为空");
                    }

                    command.AddRange(Extensions.BitConverter.GetBytes(value));
                }
            }

            ushort valueLen = (ushort) (command.Count - 9);
            command[7] = BitConverter.GetBytes(valueLen)[0];
            command[8] = BitConverter.GetBytes(valueLen)[1];

            var commandResult = _commUnit.SendAndReceive(command, 1024);
            if (!commandResult.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = commandResult.Message;
                return result;
            }

            var errorCodeBytes = commandResult.Datas.GetRange(9, 2);
            errorCodeBytes.Reverse();
            var errorCode = string.Join("", errorCodeBytes.Select(s => s.ToString("X2")));
            if (errorCode != "0000")
            {
                if (Errors.ResponseError.ContainsKey(errorCode))
                {
                    result.IsSuccess = false;
                    result.Message = Errors.ResponseError[errorCode];
                }
                else
                {
                    result.IsSuccess = false;
                    result.Message = "未知异常";
                }
            }
        }
        catch (Exception exception)
        {
            result.IsSuccess = false;
            result.Message = exception.Message;
        }

        return result;
    }

    /// <summary>
    /// 单个值写入
    /// 多个值写入的则可以使用subCmd
    /// </summary>
    /// <param name="parameters"></param>
    /// <param name="subCmd">按字操作用Word</param>
    /// <returns></returns>
    public PrirelinResult RandomWrite(List<McDataParameter> parameters,
        McSubCommands subCmd = McSubCommands.Word)
    {
        var result = new PrirelinResult() {IsSuccess = true};
        try
        {
            List<byte> command = new List<byte>
            {
                0x50, 0x00, 0x00, 0xFF, 0xFF, 0x03, 0x00,
                // 请求数据长度 监视定时器 命令 子命令
                0x0C, 0x00, 0x0A, 0x00,
                0x02, 0x14, (byte) subCmd, 0x00
            };

            // 必须对command需要进行注入其他的数据
            if (subCmd == McSubCommands.Bit)
            {
                command.Add(BitConverter.GetBytes(parameters.Count)[0]);
                foreach (var it in parameters)
                {
                    List<byte> start = new List<byte>();
                    if (it.Area == McAddressArea.X || it.Area == McAddressArea.Y)
                    {
                        var startMcAddress = it.Start.PadLeft(6, '0');
                        for (var j = 0; j < 6; j += 2)
                        {
                            var hex = startMcAddress[j] + startMcAddress[j + 1].ToString();
                            start.Add(Convert.ToByte(hex, 16));
                        }

                        start.Reverse();
                    }
                    else
                    {
                        if (!int.TryParse(it.Start, out var softElementAddress))
                        {
                            throw new Exception("软元件地址不支持！");
                        }

                        start.Add((byte) (softElementAddress % 256));
                        start.Add((byte) (softElementAddress / 256 % 256));
                        start.Add((byte) (softElementAddress / 256 / 256 % 256));
                    }

                    command.AddRange(start);
                    command.Add((byte) it.Area);
                    var temp = it.Datas[0]?.ToString();
                    if (temp == null)
                    {
                        throw new Exception($"值[{it.Datas[0]}]转换为String类型为空");
                    }

                    if (bool.Parse(temp))
                    {
                        command.Add(0x01);
                    }
                    else
                    {
                        command.Add(0x00);
                    }
                }
            }
            else
            {
                command.Add(BitConverter.GetBytes(parameters.Count(p => !p.IsDoubleWord))[0]);
                command.Add(BitConverter.GetBytes(parameters.Count(p => p.IsDoubleWord))[0]);
                var sortParameters = parameters.OrderBy(p => p.IsDoubleWord).ToList();
                foreach (var it in sortParameters)
                {
                    List<byte> start = new List<byte>();
                    if (it.Area == McAddressArea.X || it.Area == McAddressArea.Y)
                    {
                        var startMcAddress = it.Start.PadLeft(6, '0');
                        for (var j = 0; j < 6; j += 2)
                        {
                            var hex = startMcAddress[j] + startMcAddress[j + 1].ToString();
                            start.Add(Convert.ToByte(hex, 16));
                        }

                        start.Reverse();
                    }
                    else
                    {
                        if (!int.TryParse(it.Start, out var softElementAddress))
                        {
                            throw new Exception("软元件地址不支持！");
                        }

                        start.Add((byte) (softElementAddress % 256));
                        start.Add((byte) (softElementAddress / 256 % 256));
                        start.Add((byte) (softElementAddress / 256 / 256 % 256));
                    }

                    command.AddRange(start);
                    command.Add((byte) it.Area);
                    var bytes = Extensions.BitConverter.GetBytes(it.Datas[0]);
                    command.Add(bytes[0]);
                    command.Add(bytes[1]);
                    if (it.IsDoubleWord)
                    {
                        command.Add(bytes[2]);
                        command.Add(bytes[3]);
                    }
                }
            }

            ushort valueLen = (ushort) (command.Count - 9);
            command[7] = BitConverter.GetBytes(valueLen)[0];
            command[8] = BitConverter.GetBytes(valueLen)[1];

            var commandResult = _commUnit.SendAndReceive(command, 1024);
            if (!commandResult.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = commandResult.Message;
                return result;
            }

            var errorCodeBytes = commandResult.Datas.GetRange(9, 2);
            errorCodeBytes.Reverse();
            var errorCode = string.Join("", errorCodeBytes.Select(s => s.ToString("X2")));
            if (errorCode != "0000")
            {
                if (Errors.ResponseError.ContainsKey(errorCode))
                {
                    result.IsSuccess = false;
                    result.Message = Errors.ResponseError[errorCode];
                }
                else
                {
                    result.IsSuccess = false;
                    result.Message = "未知异常";
                }
            }
        }
        catch (Exception exception)
        {
            result.IsSuccess = false;
            result.Message = exception.Message;
        }

        return result;
    }

    public PrirelinResult MultiWrite(List<McDataParameter> parameters)
    {
        var result = new PrirelinResult() {IsSuccess = true};
        try
        {
            List<byte> command = new List<byte>
            {
                0x50, 0x00, 0x00, 0xFF, 0xFF, 0x03, 0x00,

                0x0C, 0x00, 0x0A, 0x00,

                0x06, 0x14, 0x00, 0x00
            };

            command.Add(BitConverter.GetBytes(parameters.Count(p => !p.IsDoubleWord))[0]);
            command.Add(BitConverter.GetBytes(parameters.Count(p => p.IsDoubleWord))[0]);
            var sortParameters = parameters.OrderBy(p => p.IsDoubleWord).ToList();
            foreach (var it in sortParameters)
            {
                List<byte> start = new List<byte>();
                if (it.Area == McAddressArea.X || it.Area == McAddressArea.Y)
                {
                    var startMcAddress = it.Start.PadLeft(6, '0');
                    for (var j = 0; j < 6; j += 2)
                    {
                        var hex = startMcAddress[j] + startMcAddress[j + 1].ToString();
                        start.Add(Convert.ToByte(hex, 16));
                    }

                    start.Reverse();
                }
                else
                {
                    if (!int.TryParse(it.Start, out var softElementAddress))
                    {
                        throw new Exception("软元件地址不支持！");
                    }

                    start.Add((byte) (softElementAddress % 256));
                    start.Add((byte) (softElementAddress / 256 % 256));
                    start.Add((byte) (softElementAddress / 256 / 256 % 256));
                }

                command.AddRange(start);
                command.Add((byte) it.Area);
                command.AddRange(BitConverter.GetBytes((ushort) it.Datas.Count));
                foreach (var itt in it.Datas)
                {
                    command.Add(Extensions.BitConverter.GetBytes(itt)[0]);
                    command.Add(Extensions.BitConverter.GetBytes(itt)[1]);
                }
            }

            ushort valueLen = (ushort) (command.Count - 9);
            command[7] = BitConverter.GetBytes(valueLen)[0];
            command[8] = BitConverter.GetBytes(valueLen)[1];
            var commandResult = _commUnit.SendAndReceive(command, 1024);
            if (!commandResult.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = commandResult.Message;
                return result;
            }

            var errorCodeBytes = commandResult.Datas.GetRange(9, 2);
            errorCodeBytes.Reverse();
            var errorCode = string.Join("", errorCodeBytes.Select(s => s.ToString("X2")));
            if (errorCode != "0000")
            {
                if (Errors.ResponseError.ContainsKey(errorCode))
                {
                    result.IsSuccess = false;
                    result.Message = Errors.ResponseError[errorCode];
                }
                else
                {
                    result.IsSuccess = false;
                    result.Message = "未知异常";
                }
            }
        }
        catch (Exception exception)
        {
            result.IsSuccess = false;
            result.Message = exception.Message;
        }

        return result;
    }

    public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
    {
        throw new NotSupportedException();
    }

    public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
    {
        throw new NotSupportedException();
    }
}
