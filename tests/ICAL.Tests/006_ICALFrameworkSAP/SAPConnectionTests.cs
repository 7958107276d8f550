/*
 * Tests SAPConnectionFactory, with settings in the "SAP" section of a SettingStore and an
 * IPasswordDecrypter. One test runs an RFC function through the connection and checks the
 * destination name, the decrypted password, connection reuse, the result, and commit and rollback.
 * The others check the message that names missing mandatory settings, and the exceptions for a
 * failed call, an unknown function and a system that cannot be reached.
 */
using System;
using System.IO;
using ICAL.Framework.SAP;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using SAP.Middleware.Connector;
using Xunit;

namespace ICAL.Tests.FrameworkSAP
{
    /// <summary>
    /// 006's connection over the stand-in SAP system of PRD.json beside this file: the SAP settings
    /// name its folder (ApplicationServer) and the system (SystemName).
    /// </summary>
    [Collection("SAP connector")]
    public class SAPConnectionTests
    {
        /// <summary>
        /// Base values are written first and the extra pairs after them, so an extra pair overrides
        /// a base key, for example Client 200 or an empty SystemName.
        /// </summary>
        private class SapSettings : SettingStore
        {
            public SapSettings(string folder, params string[] keysAndValues)
            {
                string[] all = { "ApplicationServer", folder, "SystemName", "PRD", "Client", "100", "UserID", "BATCH" };
                foreach (string[] pairs in new[] { all, keysAndValues })
                {
                    for (int i = 0; i < pairs.Length; i += 2)
                    {
                        // keysAndValues must alternate key and value; an odd count would index
                        // past the end of the array.
                        Set("SAP", pairs[i], new SettingSimple(pairs[i + 1]));
                    }
                }
            }
        }

        private class ReversingDecrypter : IPasswordDecrypter
        {
            /// <summary>
            /// Reverses the characters; the factory runs the EncryptedPassword setting through this
            /// to get the password it puts into the config.
            /// </summary>
            public string DecryptPassword(string password)
            {
                char[] chars = password.ToCharArray();
                Array.Reverse(chars);
                return new string(chars);
            }
        }

        private static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "006_ICALFrameworkSAP");

        [Fact]
        public void AFunctionRunsThroughTheConnectionMadeFromSettings()
        {
            var factory = new SAPConnectionFactory(new SapSettings(Folder, "EncryptedPassword", "terces"), new ReversingDecrypter());

            ISAPConnection connection = factory.GetSAPConnection();
            IRfcFunction detail = connection.GetRFCFunction("BAPI_COMPANYCODE_GETDETAIL");
            detail.SetValue("COMPANYCODEID", "1000");
            detail.Invoke(connection.SAPDestination);

            // The name joins SystemName, then "Client" and Client, then "User" and UserID: PRD,
            // 100 and BATCH give the asserted string.
            Assert.Equal("PRDClient100UserBATCH", connection.DestinationName);
            Assert.Equal("secret", connection.SAPConfigInfo[RfcConfigParameters.Password]);
            // A second request to the same factory returns the same connection object.
            Assert.Same(connection, factory.GetSAPConnection());
            Assert.Equal("Cedar Works", detail.GetStructure("COMPANYCODE_DETAIL").GetString("COMP_NAME"));
            Assert.True(connection.CommitWork());
            Assert.True(connection.RollbackWork());
        }

        [Fact]
        public void MissingSettingsAreNamed()
        {
            // An empty value counts as missing, just like an absent one.
            var settings = new SapSettings(Folder, "SystemName", "", "UserID", "");

            var e = Assert.Throws<SAPConfigurationParameterMissingException>(() => new SAPConnectionFactory(settings, null).GetSAPConnection());

            // Each missing setting appears as its RFC parameter in brackets, a colon and the
            // setting name, followed by a space.
            Assert.Equal("Missing mandatory parameters: [SYSID] : SystemName [USER] : UserID ", e.Message);
        }

        [Fact]
        public void AnUnreachableSystemOrAFailedCallThrows()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.Copy(Path.Combine(Folder, "PRD.json"), Path.Combine(folder, "PRD.json"));
            // A temporary folder with its own copy of PRD.json, so deleting that copy later leaves
            // the shared file in place.
            var factory = new SAPConnectionFactory(new SapSettings(folder, "Client", "200"), null);
            ISAPConnection connection = factory.GetSAPConnection();
            IRfcFunction detail = connection.GetRFCFunction("BAPI_COMPANYCODE_GETDETAIL");
            detail.SetValue("COMPANYCODEID", "9999");

            Assert.Equal("COMPANY_CODE_NOT_FOUND", Assert.Throws<RfcBaseException>(() => detail.Invoke(connection.SAPDestination)).Message);
            Assert.Throws<RfcBaseException>(() => connection.GetRFCFunction("Z_UNKNOWN"));
            File.Delete(Path.Combine(folder, "PRD.json"));
            // Once the system's file is gone, asking the factory for a connection again throws
            // RfcCommunicationException.
            Assert.Throws<RfcCommunicationException>(() => factory.GetSAPConnection());
        }
    }
}
