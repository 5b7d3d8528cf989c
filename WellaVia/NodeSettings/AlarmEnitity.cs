/*
 * Settings holder for one variable's alarms, archiving, and setpoint limits, with no logic of its
 * own. It holds a discrete alarm plus four analog thresholds named LoLo, Low, High, and HiHi, each
 * with an enable flag, value, priority, and note.
 */
namespace WellaVia.NodeSettings
{
    /// <summary>
    /// 变量的报警与归档设置
    /// </summary>
    public class AlarmEnitity
    {
        public bool AlarmEnable { get; set; }
        public bool ArchiveEnable { get; set; }
        public bool SetLimitEnable { get; set; }
        public bool AlarmType { get; set; }
        public bool DiscreteAlarmType { get; set; }
        public int DiscreteAlarmPriority { get; set; }
        public string DiscreteAlarmNote { get; set; }
        public bool LoLoAlarmEnable { get; set; }
        public float LoLoAlarmValue { get; set; }
        public int LoLoAlarmPriority { get; set; }
        public string LoLoAlarmNote { get; set; }
        public bool LowAlarmEnable { get; set; }
        public float LowAlarmValue { get; set; }
        public int LowAlarmPriority { get; set; }
        public string LowAlarmNote { get; set; }
        public bool HighAlarmEnable { get; set; }
        public float HighAlarmValue { get; set; }
        public int HighAlarmPriority { get; set; }
        public string HighAlarmNote { get; set; }
        public bool HiHiAlarmEnable { get; set; }
        public float HiHiAlarmValue { get; set; }
        public int HiHiAlarmPriority { get; set; }
        public string HiHiAlarmNote { get; set; }
        public int ArchivePeriod { get; set; }
        /// <summary>
        /// The limits are plain floats with no checks, so nothing here keeps SetLimitMin at or
        /// below SetLimitMax.
        /// </summary>
        public float SetLimitMax { get; set; }
        public float SetLimitMin { get; set; }
    }
}
