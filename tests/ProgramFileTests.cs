/*
 * Checks that a TorbetorConfig survives BinarySerialize to a file and back, comparing keys and
 * schedules through their text form. It also checks that reading a missing file gives null. The
 * OperateINI test confirms that a missing file reads as empty and that later writes to the same
 * key replace earlier ones.
 */
using System;
using System.IO;
using Torbetor.Common;
using Torbetor.Model;
using Torbetor.Update;
using Xunit;

namespace Torbetor.Tests
{
    public class ProgramFileTests
    {
        /// <summary>
        /// A unique path in the temp folder, not yet created.
        /// </summary>
        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), "torbetor-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void ProgramFileKeepsKeysAndSchedules()
        {
            // The flag is set to false and checked after reading, to see that it survives the
            // file.
            var config = new TorbetorConfig { bIsMasterSaveLocal = false };
            var key = new AllKeyDetails { KeyName = 3, TranMode = TransmitMode.Sequential };
            key.SubKeySets.Add(new KeySetItem { Id = 7, DeviceType = "TV", BrandName = "Sony", ModelName = "KDL-40", CommProtal = ControlType.IR, FunctionType = "Power", ControlCode = "11 22", IsUsed = true });
            // The second code fills the serial setting and user flag that the first leaves unset,
            // so both variants pass through the file.
            key.SubKeySets.Add(new KeySetItem { Id = 9, DeviceType = "Projector", BrandName = "Epson", ModelName = "EB-X05", CommProtal = ControlType.RS232, FunctionType = "Power On", ControlCode = "50 57 52", SerialPortCfg = "9600,0,1,8", IsUsed = true, IsUserDefined = true });
            config.KeySets.CurKeySets.Add(key);
            // The schedule refers to the same code object as the key; after reading, it only has
            // to match by text.
            config.Schedules.Schdules.Add(new SchduleItem { schduleTime = new DateTime(1900, 1, 1, 7, 30, 0), iAlarmDays = 17, keySetInfo = key.SubKeySets[0] });

            string file = TempFile();
            try
            {
                BinarySerialize.Serialize(config, file);
                TorbetorConfig read = BinarySerialize.DeSerialize<TorbetorConfig>(file);

                Assert.False(read.bIsMasterSaveLocal);
                AllKeyDetails readKey = Assert.Single(read.KeySets.CurKeySets);
                Assert.Equal(key.ToString(), readKey.ToString());
                SchduleItem schdule = Assert.Single(read.Schedules.Schdules);
                Assert.Equal(new DateTime(1900, 1, 1, 7, 30, 0), schdule.schduleTime);
                Assert.Equal(17, schdule.iAlarmDays);
                Assert.Equal(key.SubKeySets[0].ToString(), schdule.keySetInfo.ToString());
            }
            finally
            {
                File.Delete(file);
            }
            // Once the file is gone, deserializing returns null rather than throwing.
            Assert.Null(BinarySerialize.DeSerialize<TorbetorConfig>(file));
        }

        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            string file = TempFile();
            try
            {
                // Before any write the file does not exist, and any key reads as an empty string.
                Assert.False(new OperateINI(file).ExistINIFile());
                Assert.Equal("", new OperateINI(file).IniReadValue("first", "first"));

                var ini = new OperateINI(file);
                ini.IniWriteValue("first", "first", "1");
                ini.IniWriteValue("url", "updateurl", "http://localhost/update");
                // Rewriting first/first replaces the earlier value 1.
                ini.IniWriteValue("first", "first", "0");

                var reread = new OperateINI(file);
                Assert.True(reread.ExistINIFile());
                Assert.Equal("0", reread.IniReadValue("first", "first"));
                Assert.Equal("http://localhost/update", reread.IniReadValue("url", "updateurl"));
                // A missing key in an existing section and a missing section both read as an empty
                // string.
                Assert.Equal("", reread.IniReadValue("url", "version"));
                Assert.Equal("", reread.IniReadValue("ver", "version"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
