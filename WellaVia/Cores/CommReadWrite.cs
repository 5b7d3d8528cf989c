/*
 * Implements the ICommReadWrite contract as a base class in which every typed read and write
 * funnels through two virtual byte-level methods, Read(address, length) and Write(address,
 * byte[]); a derived class overrides them to do the actual transfer. A typed read first sizes the
 * request with GetWordLength, then fetches raw bytes, then converts them through the shared
 * _byteTransform, using ByteTransformHelper to carry success and message across. A typed write
 * goes the other way: it turns the value into bytes with AnalysyseAddresAdndGetBytes and then
 * calls Write. Read(address, DataType) dispatches an enum value to the typed readers, and
 * ReadByAddress, the string-typed Read and ReadNodes all build on it. Bool edge detection keeps
 * the last seen level for each address in one concurrent dictionary, which the rise, fall and
 * cache-seeding methods all share.
 */
using WellaVia.CommBase.Interfaces;
using WellaVia.Nodes;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Extensions;
using WellaVia.Utilities.LogHelper;
using WellaVia.Utilities.Results;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace WellaVia.Cores
{
    /// <summary>
    /// Overriding the byte-level Read and Write is enough to make every typed reader and writer
    /// here work, because each of them ends in one of those two calls. Most typed methods are
    /// virtual, so a subclass can also replace a single conversion. ReadFloat(string) and the
    /// dispatching Read(address, DataType) are not virtual.
    /// </summary>
    public class CommReadWrite : ICommReadWrite
    {
        public ILogNet LogNet { get; set; }

        /// <summary>
        /// Every byte conversion in this class goes through this instance, in both directions, and
        /// so does the address analysis in ReadByAddress and the writers. It is protected and
        /// assignable, so a subclass can swap in a transform with a different byte order or address
        /// syntax, and all typed methods follow it.
        /// </summary>
        protected IByteTransform _byteTransform = new ByteTransformBase();

        /// <summary>
        /// 类型与数据类型的对应字典
        /// </summary>
        public virtual Dictionary<Type, DataType> TypeDataDic { get; set; } = new Dictionary<Type, DataType>()
        {
            [typeof(bool)]     = DataType.@bool,
            [typeof(byte)]     = DataType.@byte,
            [typeof(short)]    = DataType.@short,
            [typeof(ushort)]   = DataType.@ushort,
            [typeof(int)]      = DataType.@int,
            [typeof(uint)]     = DataType.@uint,
            [typeof(float)]    = DataType.@float,
            [typeof(double)]   = DataType.@double,
            [typeof(string)]   = DataType.@string,
        };

        /// <summary>
        /// 用于布尔类型的情况获取的缓存字典
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _boolDics = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// 连接对象的唯一Id标识，有些时候比如多个服务器链接，每个服务器都有一个唯一的Id
        /// </summary>
        public string ConnectionId { get; set; }

        /// <summary>
        /// 每个数据单位对应的字长度，为0时按默认规则计算
        /// </summary>
        protected ushort WordLength { get; set; }

        /// <summary>
        /// 获取读取操作的最佳方数组长度
        /// </summary>
        /// <param name="address"></param>
        /// <param name="length"></param>
        /// <param name="dataTypeLength"></param>
        /// <returns></returns>
        protected virtual ushort GetWordLength(string address, int length, int dataTypeLength)
        {
            // A WordLength of zero means the request is sized in 16-bit words: the byte count is
            // halved and rounded up.
            if (WordLength == 0)
            {
                // The byte count is length times the element size, plus one, divided by two. For
                // example, one float gives (1*4+1)/2 = 2, three shorts give (6+1)/2 = 3, and a
                // 5-byte string gives (5+1)/2 = 3.
                int result = (length * dataTypeLength + 1) / 2;
                // A length of 0 gives (0+1)/2 = 0, which is raised to 1, so the raw read always
                // asks for at least one unit.
                return (ushort)((result == 0) ? 1 : result);
            }
            // A nonzero WordLength scales the element count instead of halving it. For example,
            // WordLength 2 with 3 floats asks for 2*3*4 = 24. The ushort cast keeps only the low
            // 16 bits, so a product above 65535 wraps around.
            return (ushort)(WordLength * length * dataTypeLength);
        }

        /// <summary>
        /// 根据地址判断数据类型，然后读取返回
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public virtual PrirelinResult ReadByAddress(string address, ushort length = 1)
        {
            // The result is returned untouched except on the failure path; on success the Read
            // call below builds the result instead.
            var result = new PrirelinResult();
            // The address is passed by ref, so the transform can rewrite it while it infers the
            // CLR type. Both the failure message and the later Read see the rewritten form, not
            // the caller's text.
            if (!_byteTransform.AnalysyseAddresType(ref address, out var type))
            {
                result.IsSuccess = false;
                result.Message = $"根据地址{address}，未获取到对应的数据类型，或者未实现对应的转换方法";
                return result;
            }

            // The indexer throws KeyNotFoundException for any inferred type that is not a key in
            // TypeDataDic. Overriding or reassigning that dictionary changes which address types
            // can be read here.
            var dataType = TypeDataDic[type];

            // The length reaches only the string reader; the dispatcher ignores it for every
            // scalar type.
            return Read(address, dataType, length);
        }

        /// <summary>
        /// 读取Nodes节点数据
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public PrirelinResult ReadNodes(List<RequestNode> nodes, Action<List<RequestNode>> inputCallback = null, CancellationToken token = default)
        {
            var response = new PrirelinResult();
            // An empty list is reported as a failure before any node is touched, and the callback
            // is not invoked.
            if (nodes.Count == 0)
            {
                response.IsSuccess = false;
                response.Message = "nodes is empty";
                return response;
            }

            // Only nodes that returned a non-null value are counted, and the final success test
            // compares this count with the full list size.
            int okCount = 0;
            var failedNodes = new System.Text.StringBuilder();

            // Nodes are read one by one, in list order, and each one makes a separate Read round
            // trip.
            foreach (var node in nodes)
            {
                // The value is cleared before the cancellation check, so the node being processed
                // when cancellation is seen ends up with a null value. Nodes after it keep
                // whatever they held before.
                node.ReadVarValue = null;
                // Cancellation returns at once, without calling inputCallback, so results already
                // written to earlier nodes are left in place but never reported.
                if (token.IsCancellationRequested)
                {
                    response.IsSuccess = false;
                    response.Message = "CancellationTokenSource is triggered!";
                    return response;
                }

                // Nodes without an address or without a PlcDataFormat are skipped silently. Their
                // OperationResult is not updated and they are not listed as failed, yet they still
                // make the overall result fail because okCount cannot reach nodes.Count.
                if (string.IsNullOrEmpty(node.NodeAddress)) continue;
                if (!node.PlcDataFormat.HasValue) continue;

                // node.Count is cast to ushort and passed on as the length, which only the string
                // type uses.
                var readResult = Read(node.NodeAddress, node.PlcDataFormat.Value, (ushort)node.Count);
                // OperationResult mirrors the read's success flag alone, so a read that succeeds
                // with a null value has OperationResult true but still lands in the failure branch
                // below.
                node.OperationResult = readResult.IsSuccess;
                if (readResult.IsSuccess && readResult.Result != null)
                {
                    node.ReadVarValue = readResult.Result;
                    ++okCount;
                }
                else
                {
                    failedNodes.Append($" [{node.NodeAddress}读取数据失败:{node.Message}]");
                    node.ReadVarValue = null;
                }
            }

            // The callback receives the whole list once, after every node has been attempted,
            // whatever the outcome.
            if (inputCallback != null)
            {
                inputCallback(nodes);
            }

            // Success requires every node to have produced a value. For example, with 3 nodes of
            // which one has no address and two read fine, okCount is 2, which is not 3, so the
            // call fails even though the failed-address list is empty.
            response.IsSuccess = okCount == nodes.Count;
            response.Message = response.IsSuccess ? $"读取成功-> 总数量{nodes.Count}，实际成功数量{okCount}" : $"读取失败: OK数量不一致-> 总数量{nodes.Count}，实际成功数量{okCount}, 失败地址:{failedNodes.ToString()}";
            return response;
        }

        /// <summary>
        /// 读取数据，需要手动指定数据格式
        /// <para>读取Bit类型的地址,1个int 一个方法，</para>
        /// </summary>
        /// <param name="address">plc 地址</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="length">数据长度</param>
        /// <returns></returns>
        public PrirelinResult Read(string address, DataType dataType, ushort length = 1)
        {
            // Only the cases below fill this result. The reserved types and unknown values return
            // it as constructed.
            var result = new PrirelinResult();
            switch (dataType)
            {
                // bit and bool are aliases and both go to the single-value ReadBool, so each call
                // yields one bool.
                case DataType.bit:
                case DataType.@bool:
                    var r1 = ReadBool(address);
                    result.IsSuccess = r1.IsSuccess;
                    result.Message = r1.Message;
                    result.Result = r1.IsSuccess ? r1.Content : null;
                    break;
                case DataType.@byte:
                    // A byte is fetched with the raw reader at length 1, and the result counts as
                    // a success only when exactly one byte comes back.
                    var r2 = Read(address, 1);
                    // A successful raw read of any other length is turned into a failure here, but
                    // the raw read's message is still copied below.
                    if (r2.IsSuccess && r2.Content != null && r2.Content.Length == 1)
                    {
                        result.Result = r2.Content[0];
                        result.IsSuccess = true;
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.Result = null;
                    }
                    result.Message = r2.Message;
                    break;
                case DataType.@short:
                    var r3 = ReadInt16(address);
                    result.IsSuccess = r3.IsSuccess;
                    result.Message = r3.Message;
                    result.Result = r3.IsSuccess ? r3.Content : null;
                    break;
                // word shares the unsigned 16-bit path with ushort.
                case DataType.word:
                case DataType.@ushort:
                    var r4 = ReadUInt16(address);
                    result.IsSuccess = r4.IsSuccess;
                    result.Message = r4.Message;
                    result.Result = r4.IsSuccess ? r4.Content : null;
                    break;
                case DataType.@int:
                // int and dint both read one signed 32-bit value.
                case DataType.dint:
                    var r5 = ReadInt32(address);
                    result.IsSuccess = r5.IsSuccess;
                    result.Message = r5.Message;
                    result.Result = r5.IsSuccess ? r5.Content : null;
                    break;
                case DataType.@uint:
                    var r6 = ReadUInt32(address);
                    result.IsSuccess = r6.IsSuccess;
                    result.Message = r6.Message;
                    result.Result = r6.IsSuccess ? r6.Content : null;
                    break;
                // real and float both read one single-precision value.
                case DataType.real:
                case DataType.@float:
                    var r7 = ReadFloat(address);
                    result.IsSuccess = r7.IsSuccess;
                    result.Message = r7.Message;
                    result.Result = r7.IsSuccess ? r7.Content : null;
                    break;
                case DataType.@double:
                    var r8 = ReadDouble(address);
                    result.IsSuccess = r8.IsSuccess;
                    result.Message = r8.Message;
                    result.Result = r8.IsSuccess ? r8.Content : null;
                    break;
                // String is the only case that passes the caller's length on; it is read through
                // the UTF-8 overload.
                case DataType.@string:
                    var r9 = ReadString(address, length);
                    result.IsSuccess = r9.IsSuccess;
                    result.Message = r9.Message;
                    result.Result = r9.IsSuccess ? r9.Content : null;
                    break;
                case DataType.@decimal:
                    /// reserved.
                    break;
                case DataType.@long:
                    /// reserved.
                    break;
                case DataType.@ulong:
                    /// reserved.
                    break;
                case DataType.bytearray:
                    /// reserved.
                    break;
                // An enum value not listed above falls through here. This includes numeric strings
                // that the string-typed Read parses into undefined members.
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// 读取地址上的数据
        /// </summary>
        /// <param name="address">数据地址</param>
        /// <param name="length">数据长度，如果你读取的是bool，那么这个长度代表bit为单位，其他的类型为字节为单位</param>
        /// <returns>带有成功标志的字节数据</returns>
        public virtual PrirelinResult<byte[]> Read(string address, ushort length)
        {
            // This base version reaches no device and only returns a result carrying the
            // not-supported message. Every typed reader ends in this call, so they all report that
            // message until a subclass overrides it.
            return new PrirelinResult<byte[]>(Utilities.Tools.StringResources.Language.NotSupportedFunction);
        }

        /// <summary>
        /// 读取数据，结果依然封装在实例化的 类对象里，所有的数据类型都将存在
        /// </summary>
        /// <param name="address">数据地址</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="length">数据长度</param>
        /// <returns>带有成功标志的字节数据</returns>
        public virtual PrirelinResult Read(string address, string dataType, ushort length = 1)
        {
            // The parse ignores case, so "FLOAT", "Real" and "dint" all map to members.
            // Enum.TryParse also accepts numeric text, which can yield a value that the
            // dispatcher's default case ignores.
            if (!Enum.TryParse<DataType>(dataType, true, out var result))
            {
                return new PrirelinResult() { IsSuccess = false, Message = $"{dataType}转换为类型{nameof(DataType)}失败" };
            }
            // Dispatches through the enum overload, so string and enum callers get identical
            // behaviour.
            return Read(address, result, length);
        }

        /// <inheritdoc cref="Read(string)"/>
        public virtual PrirelinResult<T> Read<T>() where T : class, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Read(string, ushort)"/>
        public virtual Task<PrirelinResult<byte[]>> ReadAsync(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Read(string)"/>
        public virtual Task<PrirelinResult<T>> ReadAsync<T>() where T : class, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadBool(string)"/>
        public virtual PrirelinResult<bool[]> ReadBool(string address, ushort length)
        {
            // The length is passed to the raw reader unchanged, without going through
            // GetWordLength, so for bools it counts bits rather than words.
            var read = Read(address, length);
            read.Message += $" -->【ReadBool】address[{address}], length: {length}";
            // The address tag is appended to the raw read's message before conversion, so it also
            // appears when the read failed.
            return ByteTransformHelper.GetResultFromBytes(read, m => _byteTransform.TransBool(m, 0, length));
        }

        /// <summary>
        /// 读取Bool类型的数据，返回读取结果 
        /// </summary>
        /// <param name="address">地址</param>
        /// <returns></returns>
        public virtual PrirelinResult<bool> ReadBool(string address)
        {
            // After this call and the tag on the next line, the message carries two tags: the
            // inner one with "length: 1" and then this shorter one.
            var read = ReadBool(address, 1);
            read.Message += $" -->【ReadBool】address[{address}]";
            // The one-element bool array result becomes a single-value result through
            // GetResultFromArray.
            return ByteTransformHelper.GetResultFromArray(read);
        }

        /// <inheritdoc cref="ReadBool(string, ushort)"/>
        public virtual Task<PrirelinResult<bool[]>> ReadBoolAsync(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadBool(string)"/>
        public virtual Task<PrirelinResult<bool>> ReadBoolAsync(string address)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 读取bool类型的上升沿
        /// <para>结果值返回True的时候代表上升沿出现</para>
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public PrirelinResult<bool> ReadBoolRiseEdge(string address)
        {
            // The rise-edge reader, the fall-edge reader and SetBoolCache all use the same
            // per-address cache. Calling the rise and fall readers on one address therefore
            // compares each call against the level the other one stored.
            var read = ReadBool(address);
            if (read.IsSuccess)
            {
                bool currVal = read.Content;
                // The edge flag goes into Result, while Content keeps the current level. With no
                // cached entry the flag is false, so the first call on an address never reports an
                // edge. For example, a cached false followed by a current true gives true; a
                // second true in a row gives false.
                read.Result = _boolDics.TryGetValue(address, out var val) && !val & currVal;
                // The cache is updated only after a successful read, so a failed read leaves the
                // previous level in place for the next comparison.
                _boolDics.AddOrUpdate(address, currVal, (r1, r2) => currVal);
            }
            return read;
        }

        /// <summary>
        /// 设置Bool类型的上升沿数据
        /// </summary>
        /// <param name="address"></param>
        /// <param name="val"></param>
        public void SetBoolCache(string address, bool val)
        {
            // Seeds or overrides the level remembered for an address. Seeding false before the
            // first ReadBoolRiseEdge lets a signal that is already high report a rise on that
            // first read. Keys are compared as exact strings, so differently written forms of one
            // address get separate entries.
            _boolDics.AddOrUpdate(address, val, (r1, r2) => val);
        }

        /// <summary>
        /// 读取bool类型的下降沿
        /// <para>结果值返回True的时候代表下降沿出现</para>
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public PrirelinResult<bool> ReadBoolFallEdge(string address)
        {
            var read = ReadBool(address);
            if (read.IsSuccess)
            {
                bool currVal = read.Content;
                // This is the mirror of the rise test: it needs a cached true and a current false.
                // A missing entry also gives false here.
                read.Result = _boolDics.TryGetValue(address, out var val) && val && !currVal;
                // As with the rise edge, only successful reads move the cached level forward.
                _boolDics.AddOrUpdate(address, currVal, (r1, r2) => currVal);
            }
            return read;
        }

        /// <inheritdoc cref="ReadCustomer{T}(string)"/>
        public virtual PrirelinResult<T> ReadCustomer<T>(string address) where T : IDataTransfer, new()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 使用自定义的类对象来读取数据信息，需要继承自<see cref="IDataTransfer"/>，规定了解析规则和创建规则
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="address"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual PrirelinResult<T> ReadCustomer<T>(string address, T obj) where T : IDataTransfer, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadCustomer{T}(string)"/>
        public virtual Task<PrirelinResult<T>> ReadCustomerAsync<T>(string address) where T : IDataTransfer, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadCustomer{T}(string, T)"/>
        public virtual Task<PrirelinResult<T>> ReadCustomerAsync<T>(string address, T obj) where T : IDataTransfer, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadDouble(string)"/>
        public virtual PrirelinResult<double> ReadDouble(string address)
        {
            // Wraps the array overload with a count of 1, tags the message, and reduces the array
            // to a single value.
            var read = ReadDouble(address, 1);
            read.Message += $" -->【ReadDouble】address[{address}]";
            return ByteTransformHelper.GetResultFromArray(read);
        }

        /// <inheritdoc cref="ReadDouble(string, ushort)"/>
        public virtual PrirelinResult<double[]> ReadDouble(string address, ushort length)
        {
            // Each double is 8 bytes, so with WordLength at zero one value requests (8+1)/2 = 4
            // words. TransDouble then decodes length values starting at offset 0.
            return ByteTransformHelper.GetResultFromBytes(Read(address, GetWordLength(address, length, 8)), m => _byteTransform.TransDouble(m, 0, length));
        }

        /// <inheritdoc cref="ReadDouble(string)"/>
        public virtual Task<PrirelinResult<double>> ReadDoubleAsync(string address)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadDouble(string, ushort)"/>
        public virtual Task<PrirelinResult<double[]>> ReadDoubleAsync(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadFloat(string, ushort)"/>
        public PrirelinResult<float> ReadFloat(string address)
        {
            // Unlike the other single-value wrappers this one is not virtual, but it still calls
            // the virtual array overload.
            var read = ReadFloat(address, 1);
            read.Message += $" -->【ReadFloat】address[{address}]";
            return ByteTransformHelper.GetResultFromArray(read);
        }

        /// <inheritdoc cref="ReadFloat(string)"/>
        public virtual PrirelinResult<float[]> ReadFloat(string address, ushort length)
        {
            // Each float is 4 bytes, so one value asks for 2 words and three values ask for
            // (12+1)/2 = 6.
            return ByteTransformHelper.GetResultFromBytes(Read(address, GetWordLength(address, length, 4)), m => _byteTransform.TransSingle(m, 0, length));
        }

        /// <inheritdoc cref="ReadFloat(string)"/>
        public virtual Task<PrirelinResult<float>> ReadFloatAsync(string address)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadFloat(string, ushort)"/>
        public virtual Task<PrirelinResult<float[]>> ReadFloatAsync(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadInt16(string, ushort)"/>
        public virtual PrirelinResult<short> ReadInt16(string address)
        {
            // Calls the array overload with a count of 1, so the attribute-driven conversion below
            // also applies to single reads.
            var read = ReadInt16(address, 1);
            read.Message += $" -->【ReadInt16】address[{address}]";
            return ByteTransformHelper.GetResultFromArray(read);
        }

        /// <summary>
        /// 批量读取有符号的16位整数，顺序为由高到低
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="length">数量</param>
        /// <returns>带有成功标志的结果数据对象</returns>
        public virtual PrirelinResult<short[]> ReadInt16(string address, ushort length)
        {
            // This result is used only on the attribute-driven path; the ordinary path builds its
            // result through ByteTransformHelper.
            var result = new PrirelinResult<short[]>();
            // Each value is 2 bytes, so with WordLength at zero n values ask for (2n+1)/2 = n
            // words.
            var readLength = GetWordLength(address, length, 2);
            var res = Read(address, readLength);

            // When the raw read reports that its address carries its own data type, decoding does
            // not use TransInt16. Instead it looks up the first public instance method on
            // _byteTransform that has DataConvertTypeNameAttribute, takes exactly three
            // parameters, and whose lower-cased type name contains the reported type's lower-cased
            // name. That method is called once per element. A failed raw read skips this branch
            // and falls through to the ordinary conversion.
            if (res.IsSuccess && res.IsDataTypeByAddress)
            {
                try
                {
                    // 动态特性转换
                    var method = _byteTransform.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(m => m.IsDefined(typeof(DataConvertTypeNameAttribute), false)
                        && m.GetParameters().Length == 3
                        && m.GetCustomAttribute<DataConvertTypeNameAttribute>(false).DataConvertTypeNameLower.Contains(
                            res.AddressDataType.Name.ToLowerInvariant()));

                    // Elements that no conversion fills stay 0. If no method matches, or Content
                    // is null, the call still succeeds with an array of zeros.
                    short[] shortVals = new short[length];
                    for (int i = 0; i < length; i++)
                    {

                        if (res.Content != null)
                        {
                            // The method is called with the raw bytes, the element's byte offset
                            // i*2, and a count of 1. For example, element 2 starts at byte 4. A
                            // null method makes the null-conditional return null, and the element
                            // is left at 0.
                            var objValue = method?.Invoke(_byteTransform, new object[] { res.Content, i * 2, 1 });
                            if (objValue != null)
                            {
                                // Only an array return is used, and only its first element. Any
                                // other return type leaves the element at 0.
                                var arr = objValue as Array;
                                if (arr != null)
                                {
                                    // The value is round-tripped through ToString and short.Parse.
                                    // A number outside the short range, such as 40000, or a null
                                    // element that becomes an empty string, throws FormatException
                                    // or OverflowException, and the catch below turns that into a
                                    // failed result.
                                    if (arr.Length > 0)
                                        shortVals[i] = short.Parse(arr.GetValue(0)?.ToString() ?? string.Empty);
                                }
                            }
                        }
                    }

                    // Success is set only after every element has been converted.
                    result.IsSuccess = true;
                    result.Content = shortVals;
                }
                catch (Exception ex)
                {
                    // Any exception from reflection, invocation or parsing is reported as a failed
                    // conversion with its text. The elements decoded so far are dropped.
                    result.IsSuccess = false;
                    result.Message = $"读取数据后，转换数据出错 -> {ex.Message}";
                }

                return result;
            }
            // This is the ordinary path: the raw bytes are decoded with TransInt16 from offset 0,
            // and a failed read carries through as a failure.
            return ByteTransformHelper.GetResultFromBytes(res, m => _byteTransform.TransInt16(m, 0, length));

        }

        /// <inheritdoc cref="ReadInt16(string)"/>
        public virtual Task<PrirelinResult<short>> ReadInt16Async(string address)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadInt16(string, ushort)"/>
        public virtual Task<PrirelinResult<short[]>> ReadInt16Async(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 读取有符号的32位整数
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <returns>带有成功标志的结果数据对象</returns>
        public virtual PrirelinResult<int> ReadInt32(string address)
        {
            // Calls the array overload with a count of 1, appends an address tag, and reduces the
            // array to one value.
            var read = ReadInt32(address, 1);
            read.Message += $" -->【ReadInt32】address[{address}]";
            return ByteTransformHelper.GetResultFromArray(read);
        }

        /// <summary>
        /// 批量读取有符号的32位整数
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="length">数量</param>
        /// <returns>带有成功标志的结果数据对象</returns>
        public virtual PrirelinResult<int[]> ReadInt32(string address, ushort length)
        {
            // Each value is 4 bytes, so one value asks for 2 words with WordLength at zero.
            var readLength = GetWordLength(address, length, 4);
            // TransInt32 decodes length values from offset 0, using the byte order of the current
            // _byteTransform.
            return ByteTransformHelper.GetResultFromBytes(Read(address, readLength), m => _byteTransform.TransInt32(m, 0, length));
        }

        /// <inheritdoc cref="ReadInt32(string)"/>
        public virtual Task<PrirelinResult<int>> ReadInt32Async(string address)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadInt32(string, ushort)"/>
        public virtual Task<PrirelinResult<int[]>> ReadInt32Async(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 读取有符号的64位整数
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <returns>带有成功标志的结果数据对象</returns>
        public virtual PrirelinResult<long> ReadInt64(string address)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 批量读取有符号的64位整数
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="length">数量</param>
        /// <returns>带有成功标志的结果数据对象</returns>
        public virtual PrirelinResult<long[]> ReadInt64(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadInt64(string)"/>
        public virtual Task<PrirelinResult<long>> ReadInt64Async(string address)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadInt64(string, ushort)"/>
        public virtual Task<PrirelinResult<long[]>> ReadInt64Async(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 写入字符串数据
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="value"></param>
        public PrirelinResult WriteString(string address, string value)
        {
            // The transform picks the byte layout from the address and the string. The byte-level
            // Write then sends it, so this call shares the base not-supported result until Write
            // is overridden.
            byte[] writeBytes = _byteTransform.AnalysyseAddresAdndGetBytes<string>(address, value);
            return Write(address, writeBytes);
        }

        /// <inheritdoc cref="ReadString(string, ushort)"/>
        public virtual PrirelinResult<string> ReadString(string address, ushort length)
        {
            var result = new PrirelinResult<string>();
            // The zero-length check appears here as well as in the encoding overload, so this
            // overload returns its own failure message before any decoding or cleanup.
            if (length == 0)
            {
                result.IsSuccess = false;
                result.Message = "读取字符串数据的长度为0";
                return result;
            }
            // The default encoding is UTF-8. Calling the encoding overload directly skips the
            // control-character cleanup below.
            result = ReadString(address, length, System.Text.Encoding.UTF8);
            // The null-conditional leaves Content null on a failed read, and otherwise passes it
            // through the RemoveControlChars extension.
            result.Content = result.Content?.RemoveControlChars();
            return result;
        }

        /// <inheritdoc cref="ReadString(string, ushort, System.Text.Encoding)"/>
        public virtual PrirelinResult<string> ReadString(string address, ushort length, System.Text.Encoding encoding)
        {
            var result = new PrirelinResult<string>();
            // A zero length is rejected before the address is touched and before any read is made.
            if (length == 0)
            {
                result.IsSuccess = false;
                result.Message = "读取字符串数据的长度为0";
                return result;
            }
            // The address is split on dots for the "db" rewrite below; addresses without "db" keep
            // their original form.
            string[] array = address.Split('.');
            // The rewrite needs "db" anywhere in the address, in any case, plus a second
            // dot-separated part longer than two characters.
            if (address.ToLowerInvariant().Contains("db") && array.Length > 1 && array[1].Length > 2)
            {
                // The third character of the second part is forced to 'B'. For example,
                // "DB1.DBW10" becomes "DB1.DBB10", while "DB1.DBB10" stays as it is.
                if (array[1].Substring(2, 1).ToLowerInvariant() != "b")
                {
                    char[] chars = array[1].ToCharArray();
                    chars[2] = 'B';
                    array[1] = new string(chars);
                }
                // The address is rebuilt from the first two parts only, so anything after a second
                // dot is dropped. For example, "DB1.DBX0.1" becomes "DB1.DBB0".
                address = $"{array[0]}.{array[1]}";
            }
            // The string length is treated as a byte count with element size 1, so with WordLength
            // at zero 10 characters ask for (10+1)/2 = 5 words.
            ushort readWordByte = GetWordLength(address, length, 1);

            // TransString decodes the whole returned buffer with the given encoding; it is not cut
            // to length.
            return ByteTransformHelper.GetResultFromBytes(Read(address, readWordByte), m => _byteTransform.TransString(m, encoding));
        }

        /// <inheritdoc cref="ReadString(string, ushort)"/>
        public virtual Task<PrirelinResult<string>> ReadStringAsync(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadString(string, ushort, System.Text.Encoding)"/>
        public virtual Task<PrirelinResult<string>> ReadStringAsync(string address, ushort length, System.Text.Encoding encoding)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadStruct{T}(string, ushort)"/>
        public virtual PrirelinResult<T> ReadStruct<T>(string address, ushort length) where T : class, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadStruct{T}(string, ushort)"/>
        public virtual Task<PrirelinResult<T>> ReadStructAsync<T>(string address, ushort length) where T : class, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadUInt16(string, ushort)"/>
        public virtual PrirelinResult<ushort> ReadUInt16(string address)
        {
            // Tags the message with the address and reduces the one-element array result to a
            // single value.
            var read = ReadUInt16(address, 1);
            read.Message += $" -->【ReadUInt16】address[{address}]";
            return ByteTransformHelper.GetResultFromArray(read);
        }

        /// <summary>
        /// 读取无符号的16位整数
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="length">数量</param>
        /// <returns>带有成功标志的结果数据对象</returns>
        public virtual PrirelinResult<ushort[]> ReadUInt16(string address, ushort length)
        {
            // Each value is 2 bytes, so n values ask for n words when WordLength is zero.
            var readLength = GetWordLength(address, length, 2);
            // TransUInt16 decodes length values from offset 0; a failed raw read carries through
            // without conversion.
            return ByteTransformHelper.GetResultFromBytes(Read(address, readLength), m => _byteTransform.TransUInt16(m, 0, length));
        }

        /// <inheritdoc cref="ReadUInt16(string)"/>
        public virtual Task<PrirelinResult<ushort>> ReadUInt16Async(string address)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadUInt16(string, ushort)"/>
        public virtual Task<PrirelinResult<ushort[]>> ReadUInt16Async(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadUInt32(string)"/>
        public virtual PrirelinResult<uint> ReadUInt32(string address)
        {
            // Like the other single-value wrappers, this one appends its own tag after the array
            // overload has appended its own.
            var read = ReadUInt32(address, 1);
            read.Message += $" -->【ReadUInt32】address[{address}]";
            return ByteTransformHelper.GetResultFromArray(read);
        }

        /// <inheritdoc cref="ReadUInt32(string, ushort)"/>
        public virtual PrirelinResult<uint[]> ReadUInt32(string address, ushort length)
        {
            // Each value is 4 bytes, so one value asks for 2 words with WordLength at zero.
            var readLength = GetWordLength(address, length, 4);
            return ByteTransformHelper.GetResultFromBytes(Read(address, readLength), m => _byteTransform.TransUInt32(m, 0, length));
        }

        /// <inheritdoc cref="ReadUInt32(string)"/>
        public virtual Task<PrirelinResult<uint>> ReadUInt32Async(string address)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadUInt32(string, ushort)"/>
        public virtual Task<PrirelinResult<uint[]>> ReadUInt32Async(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadUInt64(string)"/>
        public virtual PrirelinResult<ulong> ReadUInt64(string address)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadUInt64(string, ushort)"/>
        public virtual PrirelinResult<ulong[]> ReadUInt64(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadUInt64(string)"/>
        public virtual Task<PrirelinResult<ulong>> ReadUInt64Async(string address)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="ReadUInt64(string, ushort)"/>
        public virtual Task<PrirelinResult<ulong[]>> ReadUInt64Async(string address, ushort length)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 一直等待Bool数据，直到超时，超时后返回<see cref="PrirelinResult{T}"/> 结果对象。
        /// </summary>
        /// <param name="address"></param>
        /// <param name="waitValue"></param>
        /// <param name="readInterval">发起读取数据的时间间隔</param>
        /// <param name="waitTimeout">系统等待的超时时间</param>
        /// <returns></returns>
        public virtual PrirelinResult<TimeSpan> Wait(string address, bool waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual PrirelinResult<TimeSpan> Wait(string address, short waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual PrirelinResult<TimeSpan> Wait(string address, ushort waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual PrirelinResult<TimeSpan> Wait(string address, int waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual PrirelinResult<TimeSpan> Wait(string address, uint waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual PrirelinResult<TimeSpan> Wait(string address, long waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual PrirelinResult<TimeSpan> Wait(string address, ulong waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual Task<PrirelinResult<TimeSpan>> WaitAsync(string address, bool waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual Task<PrirelinResult<TimeSpan>> WaitAsync(string address, short waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual Task<PrirelinResult<TimeSpan>> WaitAsync(string address, ushort waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual Task<PrirelinResult<TimeSpan>> WaitAsync(string address, int waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual Task<PrirelinResult<TimeSpan>> WaitAsync(string address, uint waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual Task<PrirelinResult<TimeSpan>> WaitAsync(string address, long waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Wait(string, bool, int, int)"/>
        public virtual Task<PrirelinResult<TimeSpan>> WaitAsync(string address, ulong waitValue, int readInterval, int waitTimeout)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 将数据写入到PLC数据，地址格式为”M100“，”D100“，”W1A0“等
        /// </summary>
        /// <param name="address">字符串数据</param>
        /// <param name="value">实际的数据</param>
        /// <returns>返回写入结果</returns>
        public virtual PrirelinResult Write(string address, byte[] value)
        {
            // Like the byte-level Read, this base version sends nothing and only returns a result
            // carrying the not-supported message. Every typed synchronous writer funnels into it.
            return new PrirelinResult<byte[]>(Utilities.Tools.StringResources.Language.NotSupportedFunction);
        }

        /// <inheritdoc cref="WriteCustomer{T}(string, T)"/>
        public virtual PrirelinResult Write(string address, bool[] value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, bool value)
        {
            // Each scalar writer gets its bytes from AnalysyseAddresAdndGetBytes, so the address,
            // and not the value alone, decides the encoding. The bytes then go through the
            // byte-level Write.
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<bool>(address, value));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, short value)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<short>(address, value));
        }

        /// <inheritdoc cref="WriteCustomer{T}(string, T)"/>
        public virtual PrirelinResult Write(string address, short[] values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, ushort value)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<ushort>(address, value));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, ushort[] values)
        {
            // The array writers use the same generic conversion, with the element type as the type
            // argument, so the whole array becomes one buffer and one Write call.
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<ushort>(address, values));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, int value)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<int>(address, value));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, int[] values)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<int>(address, values));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, uint value)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<uint>(address, value));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, uint[] values)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<uint>(address, values));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, long value)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<long>(address, value));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, long[] values)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<long>(address, values));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, ulong value)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<ulong>(address, value));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, ulong[] values)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<ulong>(address, values));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, float value)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<float>(address, value));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, float[] values)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<float>(address, values));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, double value)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<double>(address, value));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, double[] values)
        {
            return Write(address, _byteTransform.AnalysyseAddresAdndGetBytes<double>(address, values));
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, string value)
        {
            // Forwards to WriteString, so this uses the same address-aware string encoding.
            return WriteString(address, value);
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, string value, System.Text.Encoding encoding)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, string value, int length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual PrirelinResult Write(string address, string value, int length, System.Text.Encoding encoding)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="WriteCustomer{T}(string, T)"/>
        public virtual PrirelinResult Write<T>(T data) where T : class, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, byte[] value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="WriteCustomer{T}(string, T)"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, bool[] value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, bool value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, short value)
        {
            // Unlike the synchronous Write(short), this encodes with TransByte alone, without
            // looking at the address, and passes the bytes to the byte-array WriteAsync overload.
            byte[] buffer = _byteTransform.TransByte(value);
            return WriteAsync(address, buffer);
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, short[] values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, ushort value)
        {
            // The unchecked cast to short keeps the 16 bits unchanged. For example, 65535 becomes
            // -1, and TransByte produces the same two bytes that 65535 would.
            byte[] buffer = _byteTransform.TransByte((short)value);
            return WriteAsync(address, buffer);
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, ushort[] values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, int value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, int[] values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, uint value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, uint[] values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, long value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, long[] values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, ulong value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, ulong[] values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, float value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, float[] values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, double value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, double[] values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, string value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, string value, System.Text.Encoding encoding)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, string value, int length)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="Write(string, byte[])"/>
        public virtual Task<PrirelinResult> WriteAsync(string address, string value, int length, System.Text.Encoding encoding)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="WriteCustomer{T}(string, T)"/>
        public virtual Task<PrirelinResult> WriteAsync<T>(T data) where T : class, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="WriteCustomer{T}(string, T)"/>
        public virtual PrirelinResult WriteCustomer<T>(string address, T value) where T : IDataTransfer, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="WriteCustomer{T}(string, T)"/>
        public virtual Task<PrirelinResult> WriteCustomerAsync<T>(string address, T value) where T : IDataTransfer, new()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual Task<PrirelinResult> SendMsgAsync(string msg, int timeout = 1500)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual Task<PrirelinResult<string>> ReceiveMsgAsync(int timeout = 2000, int bytesLen = 1024, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

    }
}
