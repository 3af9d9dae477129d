/*
 * Exercises the licence pieces that run without WPF. A License is serialised to JSON, encrypted to
 * a file with AesEncryption and read back. Server replies go through an encrypted-string round
 * trip. HexConvert encodes and formats machine codes, and relay commands answer CanExecute from
 * their predicate. Each test builds its own inputs and the file test deletes its temporary file,
 * so the tests share no state and can run in any order.
 */
using System.Security.Cryptography;
using System.Text.Json;
using StaticResource;
using Xunit;

namespace LicenseManager.Tests
{
    public class LicenseFileTests
    {
        [Fact]
        public void LicenseWrittenToFileReadsBackWithItsUuidAndDates()
        {
            License license = new License { uuid = "ABC", StartDateTime = DateTime.Now, EndDateTime = DateTime.Now.AddDays(30) };
            // GetTempFileName creates an empty file, and the finally block deletes it even when an
            // assertion throws.
            string path = Path.GetTempFileName();
            try
            {
                AesEncryption.EncryptToFile(JsonSerializer.SerializeToUtf8Bytes(license), path);
                License? read = JsonSerializer.Deserialize<License>(AesEncryption.DecryptFromFile(path));

                Assert.NotNull(read);
                Assert.Equal("ABC", read.uuid);
                // DateTime equality compares ticks, so the round trip must keep the full time of
                // day, not just the date.
                Assert.Equal(license.StartDateTime, read.StartDateTime);
                Assert.Equal(license.EndDateTime, read.EndDateTime);
                Assert.False(read.IsExpired);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LicenseEndingNowAsTheDialogStartsIsExpired()
        {
            // Start and end come from two calls to DateTime.Now, so the end is at or just after
            // the start, and the test expects that to already count as expired.
            License license = new License { uuid = "ABC", StartDateTime = DateTime.Now, EndDateTime = DateTime.Now };

            Assert.True(license.IsExpired);
        }
    }

    public class ServerReplyTests
    {
        [Fact]
        public void ReplyDecryptsToWhatWasEncrypted()
        {
            string reply = AesEncryption.EncryptToString("{\"uuid\":\"ABC\"}");

            Assert.Equal("{\"uuid\":\"ABC\"}", AesEncryption.DecryptFromString(reply));
        }

        [Fact]
        public void ReplyWithAnotherPasswordFailsToDecrypt()
        {
            string reply = AesEncryption.EncryptToString("{\"uuid\":\"ABC\"}", "another password");

            // ThrowsAny also passes for any subclass of CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => AesEncryption.DecryptFromString(reply));
        }
    }

    public class HexConvertTests
    {
        [Fact]
        public void HexToStringUndoesStringToHex()
        {
            string code = "4C4C4544-0042-3510-8052-B4C04F4B4E32|DESKTOP-01";

            Assert.Equal(code, HexConvert.HexToString(HexConvert.StringToHex(code)));
        }

        [Fact]
        public void FormatHexStringPadsOrCutsTo36AndGroupsBySix()
        {
            // Each character becomes two hex digits. "ABC" gives 414243, padded with zeros to 36
            // digits. The 26 letters give 52 digits, cut to 36 ending at R (52), and both results
            // are split into six groups of six.
            Assert.Equal("414243-000000-000000-000000-000000-000000", HexConvert.FormatHexString("ABC"));
            Assert.Equal("414243-444546-474849-4A4B4C-4D4E4F-505152", HexConvert.FormatHexString("ABCDEFGHIJKLMNOPQRSTUVWXYZ"));
        }
    }

    public class RelayCommandTests
    {
        // Execute and ExecuteAsync name MessageBox in their catch, and WPF does not load here: only CanExecute runs.
        [Fact]
        public void RelayCommandFollowsPredicateForItsParameterType()
        {
            RelayCommand<string> command = new RelayCommand<string>((p) => p == "yes", (p) => { });

            Assert.True(command.CanExecute("yes"));
            Assert.False(command.CanExecute("no"));
            // An int is not a string parameter, yet the test expects CanExecute to allow it.
            Assert.True(command.CanExecute(42));
        }

        [Fact]
        public void RelayCommandAsyncFollowsPredicateForItsParameterType()
        {
            RelayCommandAsync<string> command = new RelayCommandAsync<string>((p) => p == "yes", (p) => Task.CompletedTask);

            Assert.True(command.CanExecute("yes"));
            Assert.False(command.CanExecute("no"));
            Assert.True(command.CanExecute(42));
        }
    }
}
