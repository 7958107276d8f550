/*
 * Checks three framework utilities: the file logger's level filter with the text-to-level mapping,
 * loading of numbered dictionary entries from an INI file, and an AES encrypt and decrypt round
 * trip. The INI loader and both cipher methods are non-public, so they are reached by reflection,
 * and each test works on its own temp file.
 */
using System;
using System.IO;
using System.Reflection;
using ICAL.Framework.Logger;
using ICAL.Framework.Util;
using Xunit;

namespace ICAL.Tests.Framework
{
    public class SettingsAndLoggingTests
    {
        [Fact]
        public void FileLoggerDropsMessagesAboveItsLevel()
        {
            string file = Path.GetTempFileName();
            // The level is set in the initializer before any message is written, and the file is
            // read only after the using block has disposed the logger.
            using (var logger = new SimpleFileLogger(file) { LoggingLevel = LogUtils.ToLoggingLevel("warn") })
            {
                logger.Error("disk full");
                logger.Warn("slow disk");
                logger.Info("started");
                logger.Debug("details");
            }
            string[] lines = File.ReadAllLines(file);

            // At level warn the error and the warning are kept and info and debug are dropped, so
            // there are exactly two lines, in call order, each ending in a tab and the message.
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("\tdisk full", lines[0]);
            Assert.EndsWith("\tslow disk", lines[1]);
            // The mapping does not follow the names one to one: ERROR gives Critical and verbose
            // gives Info.
            Assert.Equal(LoggingLevel.Critical, LogUtils.ToLoggingLevel("ERROR"));
            Assert.Equal(LoggingLevel.Info, LogUtils.ToLoggingLevel("verbose"));
        }

        [Fact]
        public void AnIniDictionaryNumberedFromZeroKeepsItsFirstEntry()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "EXP_ST_0_PATH=/in", "EXP_ST_1_PATH=/out" });
            var store = new ICAL.Framework.Settings.SettingStore();

            // LoadSettingsFromIni is a private instance method, so it is invoked by reflection
            // with the file path as its only argument.
            typeof(ICAL.Framework.Settings.SettingStore).GetMethod("LoadSettingsFromIni", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(store, new object[] { file });

            // EXP_ST_0_PATH and EXP_ST_1_PATH land in dictionary EXP, setting PATH, under the keys
            // "0" and "1", and entry 0 must survive.
            Assert.Equal("/in", store.GetDictionarySetting("EXP", "PATH")["0"].GetStringValue());
            Assert.Equal("/out", store.GetDictionarySetting("EXP", "PATH")["1"].GetStringValue());
        }

        [Fact]
        public void AesEncryptionRoundTrips()
        {
            // Fixed seeds give the same 32-byte key and 16-byte IV on every run, so a failure can
            // be repeated.
            byte[] key = new byte[32], iv = new byte[16];
            new Random(1).NextBytes(key);
            new Random(2).NextBytes(iv);
            MethodInfo encrypt = typeof(AesCryptoProvider).GetMethod("Encrypt", BindingFlags.NonPublic | BindingFlags.Static);
            MethodInfo decrypt = typeof(AesCryptoProvider).GetMethod("Decrypt", BindingFlags.NonPublic | BindingFlags.Static);

            string cipher = (string)encrypt.Invoke(null, new object[] { "Server=db;Password=secret", key, iv });

            Assert.NotEqual("Server=db;Password=secret", cipher);
            Assert.Equal("Server=db;Password=secret", (string)decrypt.Invoke(null, new object[] { cipher, key, iv }));
        }
    }
}
