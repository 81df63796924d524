using Torbetor.Common;

namespace Torbetor.Protocol
{
    /// <summary>
    /// 闹钟
    /// </summary>
    public class AlarmDate
    {
        /// <summary>
        /// 时
        /// </summary>
        public byte alarmHour;

        /// <summary>
        /// 分
        /// </summary>
        public byte alarmMinure;

        /// <summary>
        /// 日期
        /// </summary>
        public byte alarmDate;

        /// <summary>
        /// 在数据库中的ID
        /// </summary>
        public int ID;
    }
}
