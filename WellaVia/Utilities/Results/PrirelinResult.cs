/*
 * Defines the result objects that operations return instead of throwing: a base with success flag,
 * error code and message, a one-value generic and a two-value generic. Static factories build
 * successes with code 0 and failures that copy code and message from another result, so a failure
 * can be passed up through differently typed results. A bare base object starts as a failure with
 * code 10000 and message "Unknown" until a factory or setter changes it. Some success messages
 * come from the shared language resources; others are the fixed English "Success".
 */
using WellaVia.Utilities.Tools;
using System;
using System.Collections;
using System.Collections.Generic;

namespace WellaVia.Utilities.Results
{
    /// <summary>
    /// 带有泛型的结果类
    /// </summary>
    public class PrirelinResult<T> : PrirelinResult
    {
        /// <summary>
        /// 数据内容
        /// </summary>
        public T Content { get; set; }
        /// <summary>
        /// 附加值
        /// </summary>
        public List<T> Datas { get; set; } = new List<T>();

        public ArrayList DataList { get; set; } = new ArrayList();

        public List<Object> Temp { get; set; } = new List<Object>();

        public List<byte> DataBytes { get; set; } = new List<byte>();
        /// <summary>
        /// Unlike the base default, this starts successful with message "OK" but keeps the default
        /// error code 10000.
        /// </summary>
        public PrirelinResult() : base(true, "OK") { }
        public PrirelinResult(bool isSuccess, string message) : base(isSuccess, message) { }
        /// <summary>
        /// These two constructors leave IsSuccess false, so they describe failures.
        /// </summary>
        public PrirelinResult(string msg) : base(msg) { }
        public PrirelinResult(int err, string msg) : base(err, msg)  { }
    }

    public class PrirelinResult<T1,T2> : PrirelinResult
    {
        /// <summary>
        /// Starts as a failure with code 10000 and message "Unknown", exactly like the base
        /// default.
        /// </summary>
        public PrirelinResult() { }
        public PrirelinResult(string msg) : base(msg) { }
        public PrirelinResult(int err, string msg) : base(err, msg) { }
        public T1 Content1 { get; set; } 
        public T2 Content2 { get; set; }

        /// <summary>
        /// Copies code and message but not IsSuccess, which stays false; a null argument throws a
        /// NullReferenceException when its members are read.
        /// </summary>
        public static PrirelinResult<T1, T2> CreateFailedResult(PrirelinResult result)
        {
            return new PrirelinResult<T1, T2>
            {
                ErrorCode = result.ErrorCode,
                Message = result.Message
            };
        }

        /// <summary>
        /// Unlike the one-value factory, the success message comes from the current language
        /// resources rather than the fixed "Success".
        /// </summary>
        public static PrirelinResult<T1, T2> CreateSuccessResult(T1 value1,T2 value2)
        {
            return new PrirelinResult<T1, T2>
            {
                IsSuccess = true,
                ErrorCode = 0,
                Message = StringResources.Language.SuccessText,
                Content1 = value1,
                Content2 = value2,
            };
        }


    }


    /// <summary>
    /// 基础的结果类对象，包含了错误码和消息文本
    /// </summary>
    public class PrirelinResult
    {
        /// <summary>
        /// 读写时用于反馈结果对象
        /// </summary>
        public virtual object Result { get; set; }
        /// <summary>
        /// 指示本次访问是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 指示本次访问的错误码
        /// </summary>
        public int ErrorCode { get; set; } = 10000;

        /// <summary>
        /// 指示本次访问消息提示，当访问失败时，可以输出相关的诊断信息
        /// </summary>
        public string Message { get; set; } = "Unknown";


        public bool IsDataTypeByAddress { get; set; }

        public Type AddressDataType { get; set; }

        /// <summary>
        /// 实例化默认的结果对象
        /// </summary>
        public PrirelinResult(  ) { }

        /// <summary>
        /// 使用指定的消息实例化一个默认的对象
        /// </summary>
        /// <param name="msg">消息</param>
        public PrirelinResult( string msg) => this.Message = msg;

        /// <summary>
        /// 使用指定的错误码和错误消息实例化对象
        /// </summary>
        /// <param name="err">错误码</param>
        /// <param name="msg">错误消息</param>
        public PrirelinResult( int err, string msg)
        {
            this.ErrorCode = err;
            this.Message = msg;
        }

        /// <summary>
        /// 使用指定的是否成功，及提示消息来实例化对象
        /// </summary>
        /// <param name="isSuccess">是否成功</param>
        /// <param name="message">消息</param>
        public PrirelinResult(bool isSuccess,string message)
        {
            this.IsSuccess = isSuccess;
            this.Message = message;
        }

        /// <summary>
        /// 将结果类对象的错误信息修改成设备类信息
        /// </summary>
        /// <typeparam name="TResult">结果类型</typeparam>
        /// <param name="result">结果内容</param>
        public void CopyErrorFromOther<TResult>(TResult result) where TResult : PrirelinResult
        {
            // A null source leaves this object untouched; otherwise it is forced to failure even
            // if the source succeeded, e.g. copying a result with IsSuccess true and ErrorCode 0
            // gives IsSuccess false and ErrorCode 0.
            if (result != null)
            {
                this.IsSuccess = false;
                this.ErrorCode = result.ErrorCode;
                this.Message = result.Message;
            }
        }


        /// <summary>
        /// 根据错误文本实例化一个失败的结果对象
        /// </summary>
        /// <param name="failedMessage">错误文本</param>
        /// <returns>失败的结果对象</returns>
        public static PrirelinResult CreateFailedResult(string failedMessage)
        {
            // Sets 10000 explicitly, the same value as the property default.
            return new PrirelinResult
            {
                IsSuccess = false,
                ErrorCode = 10000,
                Message = failedMessage
            };
        }

        /// <summary>
        /// 创建一个失败的结果类对象
        /// </summary>
        /// <typeparam name="T">自定义结果类型</typeparam>
        /// <param name="result">另一个结果类对象</param>
        /// <returns>失败的消息</returns>
        public static PrirelinResult<T> CreateFailedResult<T>(PrirelinResult result)
        {
            // Only code and message carry over; Content is default(T) and the lists start empty,
            // and a null argument throws when read.
            return new PrirelinResult<T>
            {
                IsSuccess = false,
                ErrorCode = result.ErrorCode,
                Message = result.Message
            };
        }

        /// <summary>
        /// 创建一个失败的结果类对象
        /// </summary>
        /// <typeparam name="T">自定义结果类型</typeparam>
        /// <param name="errMessage">错误的消息信息</param>
        /// <returns>失败的消息</returns>
        public static PrirelinResult<T> CreateFailedResult<T>(string errMessage)
        {
            // ErrorCode stays at its default 10000 because only the message is supplied.
            return new PrirelinResult<T>
            {
                IsSuccess = false,
                Message = errMessage
            };
        }

        /// <summary>
        /// 创建一个成功的结果类对象
        /// </summary>
        /// <returns>成功的消息</returns>
        public static PrirelinResult CreateSuccessResult()
        {
            // Code 0 together with IsSuccess true marks success; the message ignores the language
            // setting.
            return new PrirelinResult
            {
                IsSuccess = true,
                ErrorCode = 0,
                Message = "Success"
            };
        }

        /// <summary>
        /// 创建一个成功的结果类对象
        /// </summary>
        /// <typeparam name="T">自定义类型</typeparam>
        /// <param name="value">成功时携带的数据对象</param>
        /// <returns>带有结果的对象</returns>
        public static PrirelinResult<T> CreateSuccessResult<T>(T value)
        {
            // The lists on the new object still start empty; only Content carries the value.
            return new PrirelinResult<T>
            {
                IsSuccess = true,
                ErrorCode = 0,
                Message = "Success",
                Content = value
            };
        }
    }
}
