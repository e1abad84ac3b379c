/*
 * Unit tests for the static key helpers. Sanitize strips spaces and hyphens and uppercases, with
 * null giving an empty string. FormatKey splits sixteen characters into hyphenated groups of four
 * and leaves shorter input unchanged. ValidateLicenseKey must refuse malformed input.
 */
using Xunit;

namespace DomainRegister.Tests
{
    public class HardwareFingerprintTests
    {
        [Fact]
        public void Sanitize_DropsSeparatorsAndUppercases()
        {
            Assert.Equal("AB12CD", HardwareFingerprint.Sanitize(" ab-12 cd "));
            Assert.Equal(string.Empty, HardwareFingerprint.Sanitize(null));
        }

        [Fact]
        public void FormatKey_GroupsSixteenCharactersAndLeavesShortInput()
        {
            Assert.Equal("ABCD-1234-EFGH-5678", HardwareFingerprint.FormatKey("ABCD1234EFGH5678"));
            Assert.Equal("ABCD123", HardwareFingerprint.FormatKey("ABCD123"));
        }

        /// <summary>
        /// The rows pass a blank machine id, a key of only a space, a key that sanitizes to
        /// fourteen characters and a 65-character key, and each must give false.
        /// </summary>
        [Theory]
        [InlineData("", "ABCD-1234-EFGH-5678")]
        [InlineData("1234-5678-9ABC-DEF0", " ")]
        [InlineData("1234-5678-9ABC-DEF0", "ABCD-1234-EFGH-56")]
        [InlineData("1234-5678-9ABC-DEF0", "ABCD1234EFGH5678ABCD1234EFGH5678ABCD1234EFGH5678ABCD1234EFGH5678A")]
        public void ValidateLicenseKey_RefusesBlankShortAndLongInput(string machineId, string key)
        {
            Assert.False(HardwareFingerprint.ValidateLicenseKey(machineId, key));
        }
    }
}
