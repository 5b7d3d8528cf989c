/*
 * Wraps a PrirelinModbusTcpClient behind the network interfaces. Connect opens the link, then
 * ExtraInitAction uses reflection to copy JSON settings onto the client's JsonProperty-marked
 * properties. Reads parse a textual address into a function code and start address, split the
 * request into chunks of at most 120 units, and route each chunk to the client call for coils,
 * discrete inputs, holding registers or input registers. Writes parse the address the same way and
 * always send a multi-register request. ExtraParams kept from Connect serve as the fallback for
 * later ExtraInitAction calls, and DisConnect and Dispose both close the client.
 */
using WellaVia.Utilities.DataLibs;
using WellaVia.CommBase.Interfaces;
using WellaVia.Utilities.Results;
using WellaVia.Utilities.Tools;
using WellaVia.Utilities.ComTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WellaVia.ModbusTcpComs
{
    /// <summary>
    /// Modbus的设备协议类
    /// </summary>
    public class ModbusTcpNetWork : IPrirelinNetWork, IReadWriteNet, IDeviceOperation, IExtraInitAction, IDisposable
    {
        /// <summary>
        /// 用于标识Modbus的消息ID的自增对象
        /// </summary>
        public SoftIncrementCount MessageId { get => softIncrementCount; }

        /// <summary>
        /// 额外参数对象
        /// </summary>
        public JObject ExtraParams { get; private set; }

        /// <summary>
        /// The single client that every call goes through; it lives as long as the instance and is
        /// shared by connect, read and write.
        /// </summary>
        private PrirelinModbusTcpClient _modbusTcpClient = new PrirelinModbusTcpClient();

        private SoftIncrementCount softIncrementCount;

        /// <inheritdoc/>
        public ModbusTcpNetWork()
        {
            softIncrementCount = new SoftIncrementCount(65535, 0);
        }

        /// <inheritdoc/>
        public PrirelinResult<bool> Connect(string ip, string port, JObject extraInfos)
        {
            // A null argument keeps the ExtraParams stored earlier, so reconnecting without
            // settings still reapplies the earlier ones through the fallback in ExtraInitAction.
            if (extraInfos != null)
            {
                this.ExtraParams = extraInfos;
            }

            PrirelinResult<bool> ret = _modbusTcpClient.Connect(ip, port);
            if (ret.IsSuccess)
            {
                // Settings are applied only after a successful connect; a failed result is
                // returned without touching the client's properties.
                ExtraInitAction(extraInfos);
            }

            return ret;
        }

        /// <inheritdoc/>
        public void ExtraInitAction(JObject jObject = null)
        {
            var jObjectInit = jObject ?? ExtraParams; //若初始化JObject为空，则采用默认的
            // With neither an argument nor stored settings there is nothing to apply, and the
            // client keeps its current values.
            if (jObjectInit == null) return;
            if (_modbusTcpClient == null) return;

            // Only public properties of the client's runtime type that carry JsonPropertyAttribute
            // can be set this way; all other properties are never touched.
            var jsonProperties = _modbusTcpClient.GetType().GetProperties()
                .Where(m => m.IsDefined(typeof(JsonPropertyAttribute), false)).ToList();

            if (jsonProperties == null || jsonProperties.Count == 0) return;

            foreach (var property in jsonProperties)
            {
                var propertyType = property.PropertyType; //记录属性的数据类型
                var defaultAttribute = property.GetCustomAttribute<System.ComponentModel.DefaultValueAttribute>(); //记录属性的默认值特性

                object defaultValue;

                // Without a DefaultValue attribute, the fallback is a new instance of the property
                // type, which for value types is zero or false, e.g. 0 for an int property.
                if (defaultAttribute == null)
                {
                    defaultValue = Activator.CreateInstance(propertyType);
                }
                else
                {
                    defaultValue = defaultAttribute.Value;
                }

                #region 基于Json对象初始化设备中'标识了JsonPropertyAttribute的属性值'

                var originalValue = jObjectInit.GetValueFromJsonObject(property.Name, defaultValue) ?? defaultValue;
                // Enum properties take the setting's name or number; Convert.ChangeType coerces the
                // others to the property's type and throws when it can't, which stops the loop with
                // earlier properties already assigned.
                var settingPropertyValue = propertyType.IsEnum
                    ? Enum.Parse(propertyType, originalValue.ToString(), true)
                    : Convert.ChangeType(originalValue, propertyType);
                
                property.SetValue(_modbusTcpClient, settingPropertyValue);
                #endregion

            }
        }

        /// <inheritdoc/>
        public void DisConnect()
        {
            _modbusTcpClient?.DisConnect();
        }

        #region Dispose

        /// <summary>
        /// Guards Dispose so that DisConnect runs at most once, and only on the disposing path.
        /// </summary>
        private bool _disposed = false; //设置一个标识是否执行释放操作的字段

        /// <summary>
        /// 实例被释放时执行的操作
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // 释放托管资源
                    DisConnect();
                }

                _disposed = true;
            }
        }
        /// <inheritdoc/>
        public void Dispose()
        {
            // 调用Dispose方法
            this.Dispose(true);
            // 通知垃圾回收器无需调用析构函数
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <inheritdoc/>
        public bool Isconnected()
        {
            return _modbusTcpClient.IsConnected;
        }

        /// <inheritdoc/>
        public PrirelinResult<byte[]> Read(string address, ushort length)
        {
            // The address string must yield one of the four read function codes; if parsing leaves
            // UnknowFunction, ReadModBusBase returns its invalid-function failure.
            PrirelinResult<ModbusAddress> addressContent = ModbusInfo.AnalysisAddress(address, _modbusTcpClient.AddressStartWithZero, ModbusFunctionCode.UnknowFunction);
            if (!addressContent.IsSuccess) return PrirelinResult.CreateFailedResult<byte[]>(addressContent);

            // 分割成多次读取
            List<byte> list = new List<byte>();
            // Reads are split into chunks of at most 120 units: a length of 250 gives requests of
            // 120, 120 and 10 at offsets 0, 120 and 240. A length of 0 skips the loop and returns
            // an empty array without contacting the device.
            ushort alreadyFinished = 0;
            while (alreadyFinished < length)
            {
                ushort lengthTmp = (ushort)Math.Min((length - alreadyFinished), 120);
                // 核心的读取数据
                var read = ReadModBusBase(addressContent.Content.AddressAdd(alreadyFinished), lengthTmp);
                // Any failed chunk discards the bytes already gathered and returns only the
                // failure.
                if (!read.IsSuccess) return PrirelinResult.CreateFailedResult<byte[]>(read);

                list.AddRange(read.Content);
                alreadyFinished += lengthTmp;
            }

            return PrirelinResult.CreateSuccessResult(list.ToArray());
        }

        /// <summary>
        /// 检测分析后的地址信息，并使用分析到的功能码与起始地址来操作设备
        /// </summary>
        /// <param name="address"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private PrirelinResult<byte[]> ReadModBusBase(ModbusAddress address, ushort length)
        {
            PrirelinResult<byte[]> read = new PrirelinResult<byte[]>();
            // The function code decides which client call runs; the start address and length pass
            // through unchanged.
            switch (address.Function)
            {
                case ModbusFunctionCode.ReadCoil: read = _modbusTcpClient.ReadOutputStatus(address.Address, length); break;
                case ModbusFunctionCode.ReadDiscrete: read = _modbusTcpClient.ReadInputStatus(address.Address, length); break;
                case ModbusFunctionCode.ReadRegister: read = _modbusTcpClient.ReadKeepReg(address.Address, length); break;
                case ModbusFunctionCode.ReadInputRegister: read = _modbusTcpClient.ReadInputReg(address.Address, length); break;
                default: read = PrirelinResult.CreateFailedResult<byte[]>(PrirelinResult.CreateFailedResult($"功能码【{address.Function}】无效")); break;
            }
            return read;
        }

        /// <inheritdoc/>
        public PrirelinResult<bool> ReadBool(string address)
        {
            // Reads one unit and returns only the first bit of the converted array.
            PrirelinResult<byte[]> read = Read(address, 1);
            if (!read.IsSuccess) return PrirelinResult.CreateFailedResult<bool>(read.Message);

            return PrirelinResult.CreateSuccessResult(read.Content.GetBitArrayFromByteArray()[0]);
        }

        /// <inheritdoc/>
        public PrirelinResult<short> ReadInt16(string address)
        {
            PrirelinResult<byte[]> read = Read(address, 1);
            if (!read.IsSuccess) return PrirelinResult.CreateFailedResult<short>(read.Message);
            // The register bytes are turned into shorts using ABCD byte order, and only the first
            // element is returned.
            return PrirelinResult.CreateSuccessResult((short)read.Content.GetShortArrayFromByteArray(EndianType.ABCD)[0]);
        }

        /// <inheritdoc/>
        public PrirelinResult Write(string address, byte[] values)
        {
            // WriteOneRegister is only the default passed to parsing; just the parsed Address is
            // used, and the bytes go out through a multi-register preset.
            PrirelinResult<ModbusAddress> addressContent = ModbusInfo.AnalysisAddress(address, _modbusTcpClient.AddressStartWithZero, ModbusFunctionCode.WriteOneRegister);
            if (!addressContent.IsSuccess) return PrirelinResult.CreateFailedResult<bool>(addressContent);

            var write = _modbusTcpClient.PreSetMultiByteArray(addressContent.Content.Address, values);
            // The client reports a response that differs from the request (e.g. an exception
            // response) as Content false; that write failed.
            return write.IsSuccess && !write.Content ? PrirelinResult.CreateFailedResult("写入失败，设备的响应与请求不一致") : write;
        }

        /// <inheritdoc/>
        public PrirelinResult Write(string address, short value)
        {
            PrirelinResult<ModbusAddress> addressContent = ModbusInfo.AnalysisAddress(address, _modbusTcpClient.AddressStartWithZero, ModbusFunctionCode.WriteOneRegister);
            if (!addressContent.IsSuccess) return PrirelinResult.CreateFailedResult<bool>(addressContent);
            // The single value is wrapped in a one-element array so it goes through the same
            // multi-register request as the array overload.
            var write = _modbusTcpClient.PreSetMultiReg(addressContent.Content.Address, new short[] { value });
            return write.IsSuccess && !write.Content ? PrirelinResult.CreateFailedResult("写入失败，设备的响应与请求不一致") : write;
        }

        /// <inheritdoc/>
        public PrirelinResult Write(string address, short[] values)
        {
            PrirelinResult<ModbusAddress> addressContent = ModbusInfo.AnalysisAddress(address, _modbusTcpClient.AddressStartWithZero, ModbusFunctionCode.WriteOneRegister);
            if (!addressContent.IsSuccess) return PrirelinResult.CreateFailedResult<bool>(addressContent);
            var write = _modbusTcpClient.PreSetMultiReg(addressContent.Content.Address, values);
            return write.IsSuccess && !write.Content ? PrirelinResult.CreateFailedResult("写入失败，设备的响应与请求不一致") : write;
        }
    }
}
