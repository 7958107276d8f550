using System.Collections.Generic;
using System.Security.Cryptography;
using ICAL.Framework.Database;
using ICAL.Invoices;
using ICAL.Invoices.Custom;
using ICAL.Invoices.Util;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// What the hosts set up around the project context: a customer's initializer, the password
    /// decrypter, and message translation.
    /// </summary>
    public class SolutionTests
    {
        readonly ConfigDb db = new ConfigDb();

        public class CustomerInitializer : ICustomInitializer
        {
            public void Initialize(ProjectContext ctx) => ctx.UserExits.SetTolerance = (tolerance, doc) => tolerance.TaxTolerance = 2;
        }

        [Fact]
        public void ACustomersInitializerIsLoadedByNameAndSetsUpTheContext()
        {
            var solution = new InvoicesSolution();

            solution.CustomInitialize("ICAL.Tests", typeof(CustomerInitializer).FullName);

            Assert.NotNull(solution.UserExits.SetTolerance);
            // A class that can't be loaded leaves the context as it is.
            new CustomInitialization("ICAL.Tests", "NoSuchInitializer", new ICAL.Framework.Logger.NullLogger()).Initialize(new ProjectContext());
        }

        [Fact]
        public void PasswordsAreDecryptedWithThePrivateKeyAndPlaceholderKeysFailOver()
        {
            string privateKey, publicKey;
            using (RSA rsa = RSA.Create(1024))
            {
                privateKey = rsa.ToXmlString(true);
                publicKey = rsa.ToXmlString(false);
            }
            var decrypter = new CedarCryptPasswordDecrypter(privateKey, publicKey);
            Assert.Equal("s3cret", decrypter.DecryptPassword(decrypter.Encrypt("s3cret", false)));

            // With the placeholder keys decryption fails, so the connection gets the password as
            // stored; the stand-in ignores it and connects.
            var ctx = new ProjectContext();
            ctx.ReplacePasswordDecrypter(new CedarCryptPasswordDecrypter("PRIVATE_RSA_KEY_PLACEHOLDER", "PUBLIC_RSA_KEY_PLACEHOLDER"));
            Assert.Throws<CryptographicException>(() => ctx.PasswordDecrypter.DecryptPassword("c2VjcmV0"));
            using (IDatabaseConnection connection = ctx.DatabaseConnectionFactory.GetDatabaseConnection(db.ConnectionString + ";User Id=sa;Password=x", "c2VjcmV0"))
            {
                Assert.Equal(2L, connection.ExecuteScalarFunction("SELECT COUNT(*) FROM BRWCLIENT", null));
            }
        }

        [Fact]
        public void AnInfoMessageIsTranslatedWithItsParameters()
        {
            db.Exec("INSERT INTO BRWINFType (MessageID, LanguageID, Message) VALUES (1, 'EN', 'Invoice [NUM] not found'), (1, 'DE', 'Rechnung [NUM] nicht gefunden')");
            var translator = new TextMessageTranslator(db.Context(1));

            Assert.Equal("Rechnung [NUM] nicht gefunden", translator.TranslateInfoMessage("Invoice [NUM] not found", "DE"));
            // Close enough to the English text: its words but the number.
            Assert.Equal("Rechnung 4711 nicht gefunden", translator.TranslateInfoMessage("Invoice 4711 not found", "DE"));
            Assert.Equal("Vendor 12 blocked", translator.TranslateInfoMessage("Vendor 12 blocked", "DE"));
        }
    }
}
