/*
 * Tests Crypto's AES round trip and FileManager writing, reading and erasing a file in a fresh
 * temp folder. The file is tested encrypted, as plain whole text, and as plain text returned as a
 * list of lines. A further test checks that empty arguments throw while a missing file only fails
 * the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MagicCrypto;
using MagicFile;
using MagicResponse;
using Xunit;

namespace Backend.Tests
{
    public class FileTests
    {
        // FileManager joins path and name with a backslash: on Mono it is part of the file name.
        readonly string cartella = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        [Fact]
        public void CryptoGivesTheTextBackOnlyWithTheSameSecret()
        {
            ICrypto crypto = new Crypto();
            string cifrato = crypto.EncryptStringAES("testo segreto", "chiave");
            // The plaintext must not show up in the decoded ciphertext bytes.
            Assert.DoesNotContain("testo", Encoding.UTF8.GetString(Convert.FromBase64String(cifrato)));
            Assert.Equal("testo segreto", crypto.DecryptStringAES(cifrato, "chiave"));
            string altro = null;
            // A wrong key may either throw CryptographicException or decrypt to other text; both
            // cases pass.
            try
            {
                altro = crypto.DecryptStringAES(cifrato, "altra chiave");
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual("testo segreto", altro);
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(false, true)]
        public void WritesReadsAndErasesAFile(bool cifrato, bool testo)
        {
            // The first flag turns on encryption, the second returns the content split into lines.
            IFileManager fm = new FileManager(cifrato, testo);
            string corpo = "prima riga" + Environment.NewLine + "seconda riga";
            Assert.True(fm.write(cartella, "prova", "dat", corpo).success());
            // The path is built by the same backslash join that FileManager uses, so the test
            // finds the file FileManager wrote.
            string suDisco = File.ReadAllText(cartella + @"\prova.dat");
            // The second line is readable on disk only when the file is not encrypted.
            Assert.Equal(!cifrato, suDisco.Contains("seconda riga"));
            IResponse letto = fm.read(cartella, "prova", "dat");
            Assert.True(letto.success());
            if (testo)
            {
                // In text mode the two lines come back as separate strings, without the newline.
                Assert.Equal(new[] { "prima riga", "seconda riga" }, (IList<string>)letto.data());
            }
            else
            {
                Assert.Equal(corpo, letto.data());
            }
            Assert.True(fm.erase(cartella, "prova", "dat").success());
            Assert.False(File.Exists(cartella + @"\prova.dat"));
        }

        [Fact]
        public void RefusesEmptyArgumentsAndFailsOnAMissingFile()
        {
            IFileManager fm = new FileManager();
            // Empty name, content or extension throws ArgumentNullException rather than returning
            // a failed response.
            Assert.Throws<ArgumentNullException>(() => fm.write(cartella, "", "dat", "x"));
            Assert.Throws<ArgumentNullException>(() => fm.write(cartella, "prova", "dat", ""));
            Assert.Throws<ArgumentNullException>(() => fm.erase(cartella, "prova", ""));
            // A missing file is reported as a failed response, not as an exception.
            IResponse r = fm.read(cartella, "manca", "dat");
            Assert.True(r.fail());
            Assert.StartsWith("error reading file:", r.message());
            // Text mode reports a missing file the same way.
            Assert.True(new FileManager(false, true).read(cartella, "manca", "dat").fail());
        }
    }
}
