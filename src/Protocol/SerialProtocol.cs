/*
 * Talks to the controller through one static SerialComm using frames built by BuildFrame and
 * parsed by TakeFrame. Status calls send an empty request and read a text reply. LearnIRCode polls
 * until a learn frame arrives. WriteToDevice sends a begin frame, 60 key-slot frames, 30 alarm and
 * 30 alarm-code frames, then an end frame with a checksum of the payloads in between.
 * ReadFromDevice decodes one burst of frames and merges them on the UI thread. A static cancel
 * flag is cleared when learn, write or read starts and is checked between frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Torbetor.Common;
using Torbetor.Model;

namespace Torbetor.Protocol
{
    /// <summary>
    /// CTL3 通讯协议. 握手之外的请求都是一帧: AA cmd lenHi lenLo payload crcHi crcLo
    /// </summary>
    public class SerialProtocol
    {
        private const byte CMD_VERSION = 0x10;
        private const byte CMD_STATUS = 0x11;
        private const byte CMD_TIME = 0x12;
        private const byte CMD_LEARN = 0x20;
        private const byte CMD_WRITE_BEGIN = 0x30;
        private const byte CMD_KEY = 0x31;
        private const byte CMD_ALARM = 0x32;
        private const byte CMD_ALARM_CODE = 0x33;
        private const byte CMD_WRITE_END = 0x3F;
        private const byte CMD_READ = 0x40;

        /// <summary>
        /// Created only by IsSerialPortOk. Learn, write, read and ReadText use it directly, so that
        /// property must be read first.
        /// </summary>
        private static SerialComm m_Comm;
        /// <summary>
        /// Marked volatile so that a cancel set from another thread is seen by a running loop.
        /// </summary>
        private static volatile bool m_bCancel;

        /// <summary>
        /// 写入开始后设备已确认的帧数: 60 个按键项, 30 个闹钟, 30 个闹钟指令和结束帧, 共 121
        /// </summary>
        public static int m_iCountOfCode = 0;

        /// <summary>
        /// 第一次使用时查找设备, 之后没有打开的串口时重新查找
        /// </summary>
        public static bool IsSerialPortOk
        {
            get
            {
                // The first call constructs SerialComm, and later calls retry opening only when
                // the port is closed. The result is whether the port is open now.
                if (m_Comm == null)
                    m_Comm = new SerialComm();
                else if (!m_Comm.IsOpen())
                    m_Comm.TryOpen();
                return m_Comm.IsOpen();
            }
        }

        /// <summary>
        /// 正在进行的学习, 写入或读取在下一帧停止
        /// </summary>
        public static void ProtocolCancel()
        {
            m_bCancel = true;
        }

        public static void ReadFirmWareVer()
        {
            var main = ConstValue.CurrentLocator.Main;
            // The connection state is refreshed on every call. When it fails, the version fields
            // keep their previous values.
            main.bIsConnectCom = IsSerialPortOk;
            if (!main.bIsConnectCom) return;
            // The reply is split on commas: "1.2,3.4" gives A = 1.2 and B = 3.4, and a reply
            // without a comma leaves B empty.
            string[] ver = ReadText(CMD_VERSION, "ReadFirmWareVer").Split(',');
            main.FirmWareVerA = ver[0];
            main.FirmWareVerB = ver.Length > 1 ? ver[1] : string.Empty;
        }

        public static void ReadDeviceStatus()
        {
            var main = ConstValue.CurrentLocator.Main;
            main.bIsConnectCom = IsSerialPortOk;
            // Any trimmed reply other than "S", an empty one included, sets bIsMaster true.
            if (main.bIsConnectCom)
                main.bIsMaster = ReadText(CMD_STATUS, "ReadDeviceStatus").Trim() != "S";
        }

        public static string ReadCurrentTime()
        {
            return IsSerialPortOk ? ReadText(CMD_TIME, "ReadCurrentTime") : string.Empty;
        }

        /// <summary>
        /// 学习红外码: 等待约 10 秒, 返回 "XX XX ..." 形式的信号, 没有收到时为空
        /// </summary>
        public static string LearnIRCode()
        {
            m_bCancel = false;
            // A failed send returns empty at once, without reading.
            if (!m_Comm.SendData(BuildFrame(CMD_LEARN, new byte[0]), "LearnIRCode"))
                return string.Empty;

            // Bytes are gathered across reads because a frame can arrive split over several
            // ReadData calls.
            var received = new MemoryStream();
            // ReadData 每次在 0.5 秒没有数据后返回
            for (int i = 0; i < 20 && !m_bCancel; i++)
            {
                byte[] part = m_Comm.ReadData().ToArray();
                received.Write(part, 0, part.Length);

                byte[] data = received.ToArray();
                // Each pass parses from offset 0 of everything received so far, so only the first
                // frame in the buffer is examined.
                int offset = 0;
                byte cmd;
                byte[] payload;
                // Result 1 with CMD_LEARN returns the payload as hex pairs, for example bytes 1F
                // 0A give "1F 0A". Result 0 waits for more bytes, and result 2 stops. Any other
                // complete frame is never returned.
                int result = TakeFrame(data, ref offset, out cmd, out payload);
                if (result == 1 && cmd == CMD_LEARN)
                    return BitConverter.ToString(payload).Replace("-", " ");
                if (result == 2)
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// 把当前配置写入设备, 返回校验和; 设备没有应答或取消时为 -1
        /// </summary>
        public static int WriteToDevice()
        {
            return WriteToDevice(ConstValue.CurrentLocator.Main.AppConfigs);
        }

        internal static int WriteToDevice(TorbetorConfig config)
        {
            m_bCancel = false;
            // The begin frame is neither recorded nor counted, because the counter is reset after
            // it.
            if (!SendFrame(CMD_WRITE_BEGIN, new byte[0], "WriteBegin", null))
                return -1;
            m_iCountOfCode = 0;

            // Collects only key and alarm payloads, in sending order; the end-frame checksum
            // covers exactly these bytes.
            var sent = new MemoryStream();
            // Always sends 12 keys × 5 slots = 60 frames, whatever the config holds. A missing key
            // or a slot past SubKeySets goes out unused, with mode UnKnown.
            for (int key = 1; key <= 12; key++)
            {
                AllKeyDetails details = config.KeySets.CurKeySets.FirstOrDefault(v => v.KeyName == key);
                TransmitMode mode = details != null ? details.TranMode : TransmitMode.UnKnown;
                for (int slot = 0; slot < 5; slot++)
                {
                    KeySetItem item = details != null && slot < details.SubKeySets.Count ? details.SubKeySets[slot] : null;
                    bool used = item != null && item.IsUsed;
                    // Four header bytes: the key 1..12, the slot 0..4, the transmit mode as a
                    // byte, and the used flag. An item with IsUsed false is sent with no record.
                    byte[] head = { (byte)key, (byte)slot, (byte)mode, (byte)(used ? 1 : 0) };
                    if (!SendFrame(CMD_KEY, head.Concat(EncodeRecord(used ? item : null)).ToArray(), "KeySlot", sent))
                        return -1;
                }
            }

            // 30 slots, each sending an alarm frame and then a code frame. Slots past
            // Schdules.Count go out with enabled flag 0 and an empty record.
            for (int slot = 0; slot < 30; slot++)
            {
                SchduleItem schdule = slot < config.Schedules.Schdules.Count ? config.Schedules.Schdules[slot] : null;
                var alarm = new AlarmDate();
                if (schdule != null)
                {
                    alarm.alarmHour = (byte)schdule.schduleTime.Hour;
                    alarm.alarmMinure = (byte)schdule.schduleTime.Minute;
                    alarm.alarmDate = (byte)schdule.iAlarmDays;
                    alarm.ID = schdule.keySetInfo.Id;
                }
                // Nine bytes: the slot, hour, minute, days byte, the ID as four big-endian bytes,
                // then the enabled flag. For example, ID 258 gives 00 00 01 02.
                byte[] alarmPayload = { (byte)slot, alarm.alarmHour, alarm.alarmMinure, alarm.alarmDate,
                    (byte)(alarm.ID >> 24), (byte)(alarm.ID >> 16), (byte)(alarm.ID >> 8), (byte)alarm.ID, (byte)(schdule != null ? 1 : 0) };
                if (!SendFrame(CMD_ALARM, alarmPayload, "Alarm", sent))
                    return -1;
                byte[] codePayload = new[] { (byte)slot }.Concat(EncodeRecord(schdule != null ? schdule.keySetInfo : null)).ToArray();
                if (!SendFrame(CMD_ALARM_CODE, codePayload, "AlarmCode", sent))
                    return -1;
            }

            byte[] all = sent.ToArray();
            // The first byte of XORChksum.ComputerChkSum over the recorded payloads goes into the
            // end frame. It is also returned, so success gives 0..255 and failure gives -1.
            byte checksum = XORChksum.ComputerChkSum(all, 0, all.Length)[0];
            if (!SendFrame(CMD_WRITE_END, new[] { checksum }, "WriteEnd", null))
                return -1;
            return checksum;
        }

        /// <summary>
        /// 读取设备中的程序: 1 读到, 0 设备没有数据, 2 有校验错的帧
        /// </summary>
        public static int ReadFromDevice()
        {
            var read = new TorbetorConfig();
            // Frames are decoded into a fresh config first, then appended to whatever AppConfigs
            // already holds.
            int result = ReadFromDevice(read);
            // 调试窗口的表格绑定了这些集合, 只能在界面线程中添加
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TorbetorConfig config = ConstValue.CurrentLocator.Main.AppConfigs;
                // The merge runs for result 0 or 2 as well, adding whatever was decoded before
                // parsing stopped.
                foreach (var details in read.KeySets.CurKeySets)
                    config.KeySets.CurKeySets.Add(details);
                foreach (var schdule in read.Schedules.Schdules)
                    config.Schedules.Schdules.Add(schdule);
            }));
            return result;
        }

        internal static int ReadFromDevice(TorbetorConfig config)
        {
            m_bCancel = false;
            // The reply must arrive within the single ReadData call that follows; no further reads
            // are made.
            m_Comm.SendDataValue(BuildFrame(CMD_READ, new byte[0]), "ReadFromDevice");
            byte[] data = m_Comm.ReadData().ToArray();
            // Receiving no bytes at all gives result 0.
            if (data.Length == 0)
                return 0;

            var alarms = new Dictionary<int, SchduleItem>();
            int offset = 0;
            while (offset < data.Length)
            {
                byte cmd;
                byte[] payload;
                // A cancel during parsing returns 0, with the frames decoded so far already added
                // to config.
                if (m_bCancel)
                    return 0;
                // An incomplete trailing frame is reported as 2, just like a bad marker or CRC.
                if (TakeFrame(data, ref offset, out cmd, out payload) != 1)
                    return 2;

                // Only used key slots, those with byte 3 equal to 1, are kept. Slots are appended
                // in arrival order, and the transmit mode comes from each key's first used slot.
                if (cmd == CMD_KEY && payload[3] == 1)
                {
                    AllKeyDetails details = config.KeySets.CurKeySets.FirstOrDefault(v => v.KeyName == payload[0]);
                    if (details == null)
                    {
                        details = new AllKeyDetails { KeyName = payload[0], TranMode = (TransmitMode)payload[2] };
                        config.KeySets.CurKeySets.Add(details);
                    }
                    details.SubKeySets.Add(DecodeRecord(payload, 4));
                }
                else if (cmd == CMD_ALARM && payload[8] == 1)
                {
                    // The slot number keys the dictionary, so the later code frame with the same
                    // slot can attach its record. Only hour and minute are taken from the frame.
                    alarms[payload[0]] = new SchduleItem { schduleTime = new DateTime(1900, 1, 1, payload[1], payload[2], 0), iAlarmDays = payload[3] };
                    config.Schedules.Schdules.Add(alarms[payload[0]]);
                }
                else if (cmd == CMD_ALARM_CODE && alarms.ContainsKey(payload[0]))
                {
                    // Code frames for disabled or unseen alarm slots are skipped.
                    alarms[payload[0]].keySetInfo = DecodeRecord(payload, 1);
                }
            }
            return 1;
        }

        /// <summary>
        /// Sends an empty-payload request and returns ReadStringData's text; the reply is not
        /// passed through TakeFrame.
        /// </summary>
        internal static string ReadText(byte cmd, string comment)
        {
            m_Comm.SendDataValue(BuildFrame(cmd, new byte[0]), comment);
            return m_Comm.ReadStringData();
        }

        /// <summary>
        /// 发送一帧并等待 ok; 取消后不再发送
        /// </summary>
        private static bool SendFrame(byte cmd, byte[] payload, string comment, MemoryStream sent)
        {
            // The payload is recorded and the count raised only after SendData succeeds, so a
            // failed frame is neither checksummed nor counted.
            if (m_bCancel || !m_Comm.SendData(BuildFrame(cmd, payload), comment))
                return false;
            if (sent != null)
                sent.Write(payload, 0, payload.Length);
            m_iCountOfCode++;
            return true;
        }

        private static byte[] BuildFrame(byte cmd, byte[] payload)
        {
            // Adds six framing bytes: the marker, the command, a big-endian 16-bit length and the
            // two CRC bytes. For example, a 300-byte payload gives length bytes 01 2C.
            byte[] frame = new byte[payload.Length + 6];
            frame[0] = 0xAA;
            frame[1] = cmd;
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            payload.CopyTo(frame, 4);
            using (CRC16 crc = new CRC16())
            {
                // The CRC covers the first length+4 bytes (marker, command, length and payload),
                // and its two bytes are placed right after them.
                crc.ComputeHash(frame, 0, payload.Length + 4).CopyTo(frame, payload.Length + 4);
            }
            return frame;
        }

        /// <summary>
        /// 从 offset 处取出一帧: 1 取到, 0 数据不完整, 2 不是帧或校验错
        /// </summary>
        private static int TakeFrame(byte[] data, ref int offset, out byte cmd, out byte[] payload)
        {
            cmd = 0;
            payload = null;
            // A partial frame, shorter than 6 or than length+6, returns 0 before any check and
            // leaves offset unchanged.
            if (data.Length - offset < 6)
                return 0;
            int len = (data[offset + 2] << 8) | data[offset + 3];
            if (data.Length - offset < len + 6)
                return 0;
            byte[] crc;
            using (CRC16 hash = new CRC16())
            {
                crc = hash.ComputeHash(data, offset, len + 4);
            }
            // Offset is not advanced on 2 either, so both callers stop instead of retrying.
            if (data[offset] != 0xAA || crc[0] != data[offset + len + 4] || crc[1] != data[offset + len + 5])
                return 2;

            cmd = data[offset + 1];
            payload = new byte[len];
            Array.Copy(data, offset + 4, payload, 0, len);
            // Moves past this frame, so the next call reads the one after it.
            offset += len + 6;
            return 1;
        }

        /// <summary>
        /// 控制码项记录: 各字段的 UTF-8 文本, 以 Tab 分隔; 未使用的项为空
        /// </summary>
        private static byte[] EncodeRecord(KeySetItem item)
        {
            if (item == null)
                return new byte[0];
            // Field order is the Id, the three names, the protocol name, the function, the serial
            // config, the control code and the user flag. DecodeRecord reads the same positions,
            // so text fields must not contain a Tab.
            return Encoding.UTF8.GetBytes(string.Join("\t", item.Id, item.DeviceType, item.BrandName, item.ModelName,
                item.CommProtal, item.FunctionType, item.SerialPortCfg, item.ControlCode, item.IsUserDefined ? 1 : 0));
        }

        private static KeySetItem DecodeRecord(byte[] payload, int start)
        {
            // Fewer than nine fields, or a non-numeric Id, throws. Every decoded record is marked
            // as used.
            string[] fields = Encoding.UTF8.GetString(payload, start, payload.Length - start).Split('\t');
            ControlType type;
            return new KeySetItem
            {
                Id = int.Parse(fields[0]),
                DeviceType = fields[1],
                BrandName = fields[2],
                ModelName = fields[3],
                CommProtal = Enum.TryParse(fields[4], out type) ? type : ControlType.Unknown,
                FunctionType = fields[5],
                SerialPortCfg = fields[6],
                ControlCode = fields[7],
                IsUserDefined = fields[8] == "1",
                IsUsed = true
            };
        }
    }
}
