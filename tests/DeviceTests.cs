/*
 * Exercises SerialProtocol against a Python script that plays the device on a serial port.
 * DeviceFixture starts the script once, and every test in DeviceTests shares it. The tests write a
 * program of keys and schedules, read it back and compare the two through a text form. They also
 * feed learned infrared signals through a file the script reads, query the device's texts and
 * clock, and cancel a write midway. SerialProtocol is used only through static members, so its
 * code counter carries over between calls and between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Torbetor.Common;
using Torbetor.Model;
using Torbetor.Protocol;
using Xunit;

namespace Torbetor.Tests
{
    /// <summary>
    /// Runs the CTL3 stand-in (stubs/ctl3/ctl3.py) on a free /dev/ttyUSB name, where SerialComm finds it.
    /// </summary>
    public class DeviceFixture : IDisposable
    {
        /// <summary>
        /// Path the script is told to read learned signals from; tests write hex into it or delete
        /// it to give no signal, and Dispose removes it.
        /// </summary>
        public readonly string IrFile = Path.Combine(Path.GetTempPath(), "torbetor-ir-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_Device;
        private readonly string m_Port;

        public DeviceFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binary's folder one parent at a time until it reaches the
            // folder holding stubs/ctl3/ctl3.py.
            while (!File.Exists(Path.Combine(dir, "stubs", "ctl3", "ctl3.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            // Picks the first of /dev/ttyUSB40 to /dev/ttyUSB89 that no file occupies, so the
            // script's port does not clash with an existing one.
            m_Port = Enumerable.Range(40, 50).Select(i => "/dev/ttyUSB" + i).First(p => !File.Exists(p));
            m_Device = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" --port {1} --version 1.2,1.0 --status S --ir \"{2}\"", Path.Combine(dir, "stubs", "ctl3", "ctl3.py"), m_Port, IrFile))
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the script prints its first line, which must be "ready" plus the port,
            // so no test talks to the port before it exists.
            Assert.Equal("ready " + m_Port, m_Device.StandardOutput.ReadLine());
            // Checks that SerialProtocol finds a working serial port once the script has opened
            // it.
            Assert.True(SerialProtocol.IsSerialPortOk);
        }

        public void Dispose()
        {
            // Ends the script with the kill command and waits up to five seconds for it to exit
            // before deleting the signal file; File.Delete does nothing if a test already removed
            // it.
            Process.Start("kill", m_Device.Id.ToString()).WaitForExit();
            m_Device.WaitForExit(5000);
            File.Delete(IrFile);
        }
    }

    public class DeviceTests : IClassFixture<DeviceFixture>
    {
        private readonly DeviceFixture m_Device;

        public DeviceTests(DeviceFixture device)
        {
            m_Device = device;
        }

        /// <summary>
        /// Builds a library code entry for one Sony TV function, with a fixed serial setting and
        /// marked as used.
        /// </summary>
        private static KeySetItem Code(int id, ControlType protocol, string function, string code)
        {
            return new KeySetItem { Id = id, DeviceType = "TV", BrandName = "Sony", ModelName = "KDL-40", CommProtal = protocol, FunctionType = function, ControlCode = code, SerialPortCfg = "9600,0,1,8", IsUsed = true };
        }

        /// <summary>
        /// Two keys, one sending an IR and an RS232 code in sequence and one repeating a single IR
        /// code, plus two schedules that reuse the codes of key 2.
        /// </summary>
        private static TorbetorConfig Program()
        {
            var config = new TorbetorConfig();
            var key2 = new AllKeyDetails { KeyName = 2, TranMode = TransmitMode.Sequential };
            key2.SubKeySets.Add(Code(4, ControlType.IR, "Power", "00 11 22 33"));
            key2.SubKeySets.Add(Code(5, ControlType.RS232, "Volume Up", "50 57 52 0D"));
            var key5 = new AllKeyDetails { KeyName = 5, TranMode = TransmitMode.Repeat };
            key5.SubKeySets.Add(Code(6, ControlType.IR, "Mute", "AA BB"));
            config.KeySets.CurKeySets.Add(key2);
            config.KeySets.CurKeySets.Add(key5);
            config.Schedules.Schdules.Add(new SchduleItem { schduleTime = new DateTime(1900, 1, 1, 7, 30, 0), iAlarmDays = 17, keySetInfo = Code(4, ControlType.IR, "Power", "00 11 22 33") });
            config.Schedules.Schdules.Add(new SchduleItem { schduleTime = new DateTime(1900, 1, 1, 22, 5, 0), iAlarmDays = 127, keySetInfo = Code(5, ControlType.RS232, "Volume Up", "50 57 52 0D") });
            return config;
        }

        /// <summary>
        /// Text form for comparing configs: keys sorted by KeyName so their stored order does not
        /// matter, then each schedule's time as HH:mm, its day value and its code, in list order.
        /// </summary>
        private static string Describe(TorbetorConfig config)
        {
            return string.Concat(config.KeySets.CurKeySets.OrderBy(v => v.KeyName).Select(v => v.ToString()))
                + string.Concat(config.Schedules.Schdules.Select(v => v.schduleTime.ToString("HH:mm") + " " + v.iAlarmDays + " " + v.keySetInfo + "\n"));
        }

        [Fact]
        public void CopyToDeviceThenOpenOnDevice()
        {
            TorbetorConfig program = Program();
            Assert.True(SerialProtocol.WriteToDevice(program) >= 0);
            // A full write of this program counts 121 codes in m_iCountOfCode; CancelStopsAWrite
            // compares against that total.
            Assert.Equal(121, SerialProtocol.m_iCountOfCode);

            var read = new TorbetorConfig();
            // Reading fills a fresh config and returns 1 on success.
            Assert.Equal(1, SerialProtocol.ReadFromDevice(read));
            Assert.Equal(Describe(program), Describe(read));

            // The write's checksum fed in pieces is the checksum of the whole.
            byte[] payloads = { 0x12, 0x34, 0x56 };
            using (var xor = new XORChksum())
            {
                // XOR of 0x12 and 0x34 is 0x26, and with 0x56 it gives 0x70, which lands in the
                // first of the four hash bytes.
                xor.TransformBlock(payloads, 0, 2, null, 0);
                xor.TransformFinalBlock(payloads, 2, 1);
                Assert.Equal(new byte[] { 0x70, 0, 0, 0 }, xor.Hash);
            }
        }

        [Fact]
        public void LearnGivesTheSignalAsHex()
        {
            // 200 bytes where i*7 wraps past 255, written as hex without separators for the script
            // to send as the signal.
            byte[] signal = Enumerable.Range(0, 200).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllText(m_Device.IrFile, BitConverter.ToString(signal).Replace("-", ""));
            string learned = SerialProtocol.LearnIRCode();
            // The learned code comes back as the same bytes in upper-case hex pairs joined by
            // spaces, 599 characters here.
            Assert.Equal(BitConverter.ToString(signal).Replace("-", " "), learned);
            Assert.True(learned.Length >= 512);

            // With no signal file the learn call yields an empty string.
            File.Delete(m_Device.IrFile);
            Assert.Equal("", SerialProtocol.LearnIRCode());
        }

        [Fact]
        public void DeviceTextsAreRead()
        {
            // These two texts are the --version and --status values the fixture passed to the
            // script.
            Assert.Equal("1.2,1.0", SerialProtocol.ReadText(0x10, "version"));
            Assert.Equal("S", SerialProtocol.ReadText(0x11, "status"));
            // The device clock text must parse in this format and lie within a minute of the
            // machine's clock.
            DateTime time = DateTime.ParseExact(SerialProtocol.ReadCurrentTime(), "yyyy-MM-dd HH:mm:ss", null);
            Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void CancelStopsAWrite()
        {
            int result = 0;
            // Reset so the loop below sees only the codes counted by this write.
            SerialProtocol.m_iCountOfCode = 0;
            var writer = new Thread(() => result = SerialProtocol.WriteToDevice(Program()));
            writer.Start();
            // Polls every 10 ms until three codes have gone out, or stops early if the writer
            // thread has already ended.
            while (SerialProtocol.m_iCountOfCode < 3 && writer.IsAlive)
                Thread.Sleep(10);
            SerialProtocol.ProtocolCancel();
            writer.Join();
            // A cancelled write returns -1 and stops after at least three but fewer than the 121
            // codes of a full write.
            Assert.Equal(-1, result);
            Assert.InRange(SerialProtocol.m_iCountOfCode, 3, 120);
        }
    }
}
