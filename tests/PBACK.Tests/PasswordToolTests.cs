/*
 * Runs the password tool under Mono to encrypt a text and decrypt the result. The encrypted form
 * must differ from the input, parse as Base64 and decrypt back to the same text.
 */
using System;
using System.IO;
using Xunit;

namespace PBACK.Tests
{
    public class PasswordToolTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            string exe = Path.Combine(TestPaths.Output("saSimpleLocalPassword"), "saSimpleLocalPassword.exe");
            string encrypted = TestPaths.RunMono(exe, "-Encrypt パスワード1");
            Assert.NotEqual("パスワード1", encrypted);
            Convert.FromBase64String(encrypted);
            Assert.Equal("パスワード1", TestPaths.RunMono(exe, "-Decrypt " + encrypted));
        }
    }
}
