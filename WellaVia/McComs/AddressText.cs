/*
 * Splits a PLC address into a letter prefix, a digit run and a letter suffix, and can produce the
 * following address by incrementing the digits. The constructor first classifies every character,
 * then walks the characters with a small state value so that only the shape letters-digits-letters
 * is accepted. GetNext copies the prefix and suffix unchanged and keeps the digit width. ToString
 * and the implicit string conversion join the three parts back together in order.
 */
using WellaVia.CommBase;
using WellaVia.CommBase.Interfaces;
using WellaVia.Utilities.ComTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using WellaVia.Utilities.Extensions;


namespace WellaVia.McComs
{
    internal sealed class AddressText
    {
        #region 字段和常量

        private string _prefix;
        private string _number;
        private string _suffix;

        /// <summary>
        /// Only ASCII letters and digits are accepted; any other character, including a space,
        /// makes the constructor throw ArgumentException.
        /// </summary>
        private const string UpperChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string LowerChars = "abcdefghijklmnopqrstuvwxyz";
        private const string NumberChars = "0123456789";

        #endregion

        #region 属性

        /// <summary>
        /// 地址的前缀部分
        /// </summary>
        public string Prefix
        {
            get { return _prefix; }
        }

        /// <summary>
        /// 地址的数字部分
        /// </summary>
        public string Number
        {
            get { return _number; }
        }

        /// <summary>
        /// 地址的后缀部分，二进制数据表示的是第几位
        /// </summary>
        public string Suffix
        {
            get { return _suffix; }
        }

        /// <summary>
        /// 获取下一个地址
        /// </summary>
        public AddressText Next
        {
            // Each read builds a new instance, and the current one is never changed.
            get { return GetNext(); }
        }

        #endregion

        #region 构造方法

        /// <summary>
        /// 使用指定的地址信息初始化一个实例
        /// </summary>
        /// <param name="address">PLC的地址</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public AddressText(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            char[] chars = address.ToCharArray();
            int length = chars.Length;
            // Each character gets a class: 1 for a digit, 2 for an upper-case letter, 3 for a
            // lower-case letter.
            int[] flags = new int[length];

            for (int i = 0; i < length; i++)
            {
                if (NumberChars.IndexOf(chars[i]) > -1)
                {
                    flags[i] = 1;
                }
                else if (UpperChars.IndexOf(chars[i]) > -1)
                {
                    flags[i] = 2;
                }
                else if (LowerChars.IndexOf(chars[i]) > -1)
                {
                    flags[i] = 3;
                }
                else
                {
                    throw new ArgumentException($"位置 {i} 处的字符【{chars[i]}】无效。");
                }
            }

            // An empty string yields three empty parts, and an address that starts with a digit
            // has an empty prefix.
            var prefix = new List<char>(length);
            var number = new List<char>(length);
            var suffix = new List<char>(length);

            // The walk has four states: 0 means nothing read, 1 means inside the prefix, 2 inside
            // the digits, and 3 inside the suffix. Letters go to the prefix until a digit has been
            // seen and to the suffix afterwards, and a digit after the suffix has begun throws.
            // Example: "D100A" gives prefix "D", number "100" and suffix "A", while "D1A2" throws
            // at position 3.
            int index = 0;
            for (int i = 0; i < length; i++)
            {
                switch (flags[i])
                {
                    case 1:
                        {
                            if (index > 2)
                            {
                                throw new ArgumentException($"位置 {i} 的字符是【{chars[i]}】，此处不应出现数字。");
                            }
                            else
                            {
                                index = 2;
                                number.Add(chars[i]);
                            }

                            break;
                        }
                    case 2:
                    case 3:
                        {
                            if (index <= 1)
                            {
                                index = 1;
                                prefix.Add(chars[i]);
                            }
                            else if (index <= 3)
                            {
                                index = 3;
                                suffix.Add(chars[i]);
                            }
                            break;
                        }

                    default:
                        break;
                }
            }

            _prefix = new string(prefix.ToArray());
            _number = new string(number.ToArray());
            _suffix = new string(suffix.ToArray());
        }

        /// <summary>
        /// Only GetNext uses this, and it fills the fields directly without parsing.
        /// </summary>
        private AddressText()
        {
        }

        #endregion

        #region 获取下一个地址

        private AddressText GetNext()
        {
            AddressText rn = new AddressText();
            rn._prefix = _prefix;
            rn._suffix = _suffix;
            if (string.IsNullOrEmpty(_number))
            {
                // With no digits, the next address equals the current one.
                rn._number = "";
            }
            else
            {
                int number = int.Parse(_number);
                number += 1;
                // The D format pads to the old width, so "007" becomes "008"; the width grows only
                // on a carry, as when "999" becomes "1000". A digit run beyond the int range makes
                // int.Parse throw OverflowException.
                string result = number.ToString($"D{_number.Length}");
                rn._number = result;
            }

            return rn;
        }

        #endregion

        #region 转换方法

        /// <summary>
        /// 获取当前实例的PLC地址字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Prefix + Number + Suffix;
        }

        /// <summary>
        /// 将当前对象转换为地址表示的字符串
        /// </summary>
        /// <param name="instance"></param>
        public static implicit operator string(AddressText instance)
        {
            // A null instance converts to a null string instead of throwing.
            return instance?.ToString();
        }

        #endregion
    }
}
