/*
 * Exercises KeyValidator's serial-number check and the static state it leaves behind,
 * SymmetricCypher's password round trip, and KeyfileManager's save, load and delete of an
 * encrypted key file. ValidateSerialNumber reports both through its return value and through the
 * static ValidationError and kfm members, so each test reads those right after the call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Allies.Security;
using Enterprise.Tests;
using Xunit;

namespace Registration.Tests
{
    /// <summary>
    /// The Allies.Security rules that the registration dialog rests on, through the calls the
    /// dialog makes. The keyfile test uses its own password, company and product.
    /// </summary>
    public class AlliesSecurityTests
    {
        /// <summary>
        /// Lower case is accepted. One character short gives the length message. A wrong first or
        /// fourth character, or a separator other than '-', gives Invalid Product Code.
        /// </summary>
        [Theory]
        [InlineData("b05q-1234-5678", "")]
        [InlineData("B05Q-1234-567", "Number of characters incorrect\nDid you forget the '-'?")]
        [InlineData("X05Q-1234-5678", "Invalid Product Code")]
        [InlineData("B05X-1234-5678", "Invalid Product Code")]
        [InlineData("B05Q-1234+5678", "Invalid Product Code")]
        public void ProductCodeFormat(string code_, string error_)
        {
            // The call should return true exactly when no error text is expected.
            Assert.Equal(error_ == "", KeyValidator.ValidateSerialNumber(code_));
            Assert.Equal(error_, KeyValidator.ValidationError);
        }

        [Fact]
        public void ValidProductCodeSetsTheExportCount()
        {
            Assert.True(KeyValidator.ValidateSerialNumber("c12o-abcd-efgh"));
            // Lowercase input is stored upper-cased.
            Assert.Equal("C12O-ABCD-EFGH", KeyValidator.kfm.serialNumber);
            Assert.Equal(12, KeyValidator.kfm.exportsAllowed);
            Assert.Equal(5, KeyValidator.kfm.patiendRecords);
        }

        [Fact]
        public void NoRequestIdAndNoKeyWithoutTheHardwareId()
        {
            // The request id shown to the user and the key check both rest on the hardware id
            // read through WMI, which Mono does not provide: both fail instead of passing.
            Assert.Throws<NotImplementedException>(() => KeyValidator.CreateRegistrationRequest());
            // Both calls should throw rather than pass.
            Assert.Throws<NotImplementedException>(() => KeyValidator.ValidateRegistrationKey("ABCD-EFGH-IJKL-MNOPQRST"));
        }

        [Fact]
        public void SymmetricCypherRoundTrip()
        {
            string cipher = SymmetricCypher.Encrypt("serial B05Q-1234-5678", "test password one");
            Assert.NotEqual("serial B05Q-1234-5678", cipher);
            Assert.Equal("serial B05Q-1234-5678", SymmetricCypher.Decrypt(cipher, "test password one"));
            // A wrong password throws CryptographicException instead of returning altered text.
            Assert.Throws<CryptographicException>(() => SymmetricCypher.Decrypt(cipher, "test password two"));
        }

        [Fact]
        public void KeyfileRoundTrip()
        {
            // The random suffix keeps repeated runs from sharing a key directory.
            string company = "KfmTest" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var saved = new KeyfileManager(company, "Prod6")
            {
                encryptionKey = "test keyfile password",
                serialNumber = "B05Q-1234-5678",
                registrationId = "REQ-ID",
                registrationKey = "KEY-TEXT",
                exportsAllowed = 5,
                exportsLeft = 3,
                registeredOnline = true
            };
            saved.SaveKey();
            // The finally block runs DeleteKey even when an assertion fails.
            try
            {
                string file = Path.Combine(TestUtil.CommonAppData, company, "Prod6", "application.key");
                // The file is decoded as UTF-16 to show the serial number is not stored as
                // readable text.
                Assert.DoesNotContain("B05Q", System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(file)));

                var loaded = new KeyfileManager(company, "Prod6") { encryptionKey = "test keyfile password" };
                loaded.LoadKey();
                Assert.Equal("B05Q-1234-5678", loaded.serialNumber);
                Assert.Equal("REQ-ID", loaded.registrationId);
                Assert.Equal("KEY-TEXT", loaded.registrationKey);
                Assert.Equal(5, loaded.exportsAllowed);
                Assert.Equal(3, loaded.exportsLeft);
                Assert.True(loaded.registeredOnline);

                var wrong = new KeyfileManager(company, "Prod6") { encryptionKey = "another password" };
                Assert.Throws<CryptographicException>(() => wrong.LoadKey());
            }
            finally
            {
                saved.DeleteKey();
            }
            // DeleteKey removes the whole company folder, not just the key file.
            Assert.False(Directory.Exists(Path.Combine(TestUtil.CommonAppData, company)));
        }
    }
}
