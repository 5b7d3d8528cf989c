/*
 * Message texts for the framework: DefaultLanguage returns Chinese strings from virtual read-only
 * properties, and English overrides each of them with English text, so code holding a
 * DefaultLanguage reference gets the language of whichever instance it was given.
 */
namespace WellaVia.Languages
{
    /// <summary>
    /// 框架的默认语言文本（中文）
    /// </summary>
    public class DefaultLanguage
    {
        /// <summary>
        /// Each property is expression-bodied over a literal, so every read returns the same text
        /// and no setter exists.
        /// </summary>
        public virtual string NotSupportedFunction => "当前的功能逻辑不支持";
        public virtual string SuccessText => "成功";
        public virtual string UnknownError => "未知错误";
        /// <summary>
        /// The suffix after AllenBradley names a status code; a new code needs a property here and
        /// an override in English, or English mode falls back to this Chinese text.
        /// </summary>
        public virtual string AllenBradley04 => "它没有正确生成或匹配标记不存在。";
        public virtual string AllenBradley05 => "引用的特定项（通常是实例）无法找到。";
        public virtual string AllenBradley06 => "请求的数据量不适合响应缓冲区，发生了部分数据传送。";
        public virtual string AllenBradley0A => "尝试处理其中一个属性时发生错误。";
        public virtual string AllenBradley13 => "命令中没有提供足够的命令数据/参数来执行所请求的服务。";
        public virtual string AllenBradley1C => "与属性计数相比，提供的属性数量不足。";
        public virtual string AllenBradley1E => "此服务中的服务请求出错。";
        public virtual string AllenBradley26 => "IOI字长与处理的IOI数量不匹配。";
        /// <summary>
        /// The SessionStatus group covers errors in encapsulation and session handling, kept apart
        /// from the service-status texts above.
        /// </summary>
        public virtual string AllenBradleySessionStatus01 => "发件人发出无效或不受支持的封装命令。";
        public virtual string AllenBradleySessionStatus02 => "接收器中的内存资源不足以处理命令。";
        public virtual string AllenBradleySessionStatus03 => "封装消息的数据部分中的数据形成不良或不正确。";
        public virtual string AllenBradleySessionStatus64 => "向目标发送封装消息时，始发者使用了无效的会话句柄。";
        public virtual string AllenBradleySessionStatus65 => "目标收到一个无效长度的信息。";
        public virtual string AllenBradleySessionStatus69 => "不支持的封装协议修订。";
    }

    /// <summary>
    /// 英文文本
    /// </summary>
    public class English : DefaultLanguage
    {
        /// <summary>
        /// Overrides every base property; the texts are not word-for-word translations, so editing
        /// one language does not change the other.
        /// </summary>
        public override string NotSupportedFunction => "The current function logic does not support";
        public override string SuccessText => "Success";
        public override string UnknownError => "Unknown Error";
        /// <summary>
        /// Longer than its Chinese counterpart, which leaves out the part about the IOI not being
        /// deciphered.
        /// </summary>
        public override string AllenBradley04 => "The IOI could not be deciphered. Either it was not formed correctly or the match tag does not exist.";
        public override string AllenBradley05 => "The particular item referenced (usually instance) could not be found.";
        public override string AllenBradley06 => "The amount of data requested would not fit into the response buffer. Partial data transfer has occurred.";
        public override string AllenBradley0A => "An error has occurred trying to process one of the attributes.";
        public override string AllenBradley13 => "Not enough command data / parameters were supplied in the command to execute the service requested.";
        public override string AllenBradley1C => "An insufficient number of attributes were provided compared to the attribute count.";
        public override string AllenBradley1E => "A service request in this service went wrong.";
        public override string AllenBradley26 => "The IOI word length did not match the amount of IOI which was processed.";
        public override string AllenBradleySessionStatus01 => "The sender issued an invalid or unsupported encapsulation command.";
        public override string AllenBradleySessionStatus02 => "Insufficient memory resources in the receiver to handle the command.";
        public override string AllenBradleySessionStatus03 => "Poorly formed or incorrect data in the data portion of the encapsulation message.";
        public override string AllenBradleySessionStatus64 => "An originator used an invalid session handle when sending an encapsulation message.";
        public override string AllenBradleySessionStatus65 => "The target received a message of invalid length.";
        public override string AllenBradleySessionStatus69 => "Unsupported encapsulation protocol revision.";
    }
}
