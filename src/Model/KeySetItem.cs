/*
 * One control code entry: its names, protocol, function, code, serial settings and two flags. The
 * database layer, the serial protocol and the UI all pass it around. Every string property starts
 * empty rather than null, and the copy constructor copies all ten properties.
 */
using System;
using Torbetor.Common;

namespace Torbetor.Model
{
    /// <summary>
    /// 单条控制码项: 设备, 品牌, 型号, 通讯方式, 功能及其控制码
    /// </summary>
    [Serializable]
    public class KeySetItem
    {
        /// <summary>
        /// 在数据库中的ID, 0 表示不在代码库中
        /// </summary>
        public int Id { get; set; }
        public string DeviceType { get; set; } = string.Empty;
        public string BrandName { get; set; } = string.Empty;
        public string ModelName { get; set; } = string.Empty;
        /// <summary>
        /// Unknown is both the default and the fallback that the database and device parsing use
        /// for unrecognized protocol text.
        /// </summary>
        public ControlType CommProtal { get; set; } = ControlType.Unknown;
        public string FunctionType { get; set; } = string.Empty;
        public string ControlCode { get; set; } = string.Empty;
        public string SerialPortCfg { get; set; } = string.Empty;
        /// <summary>
        /// Not stored in the database. It comes from a row checkbox, or is set true for records
        /// decoded from the device.
        /// </summary>
        public bool IsUsed { get; set; }
        public bool IsUserDefined { get; set; }

        public KeySetItem()
        {
        }

        /// <summary>
        /// Every member is a value type or an immutable string, so changing the copy never affects
        /// the source.
        /// </summary>
        public KeySetItem(KeySetItem item)
        {
            Id = item.Id;
            DeviceType = item.DeviceType;
            BrandName = item.BrandName;
            ModelName = item.ModelName;
            CommProtal = item.CommProtal;
            FunctionType = item.FunctionType;
            ControlCode = item.ControlCode;
            SerialPortCfg = item.SerialPortCfg;
            IsUsed = item.IsUsed;
            IsUserDefined = item.IsUserDefined;
        }

        public override string ToString()
        {
            // For example, Id 5, TV/B1/M1, RS232, Power, code 01 02, config 9600 and used give "5
            // TV/B1/M1 RS232 Power: 01 02 [9600] used".
            return string.Format("{0} {1}/{2}/{3} {4} {5}: {6} [{7}]{8}", Id, DeviceType, BrandName, ModelName,
                CommProtal, FunctionType, ControlCode, SerialPortCfg, IsUsed ? " used" : string.Empty);
        }
    }
}
