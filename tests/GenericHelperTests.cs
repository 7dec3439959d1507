/*
 * Checks GenericHelper against fixed expectations. The password hash is compared with a known HMAC
 * test result, and the epoch time with clock readings taken just before and after the call.
 */
using System;
using LoginMicroContext.Helper;
using Xunit;

namespace LoginMicroContext.Tests
{
    public class GenericHelperTests
    {
        [Fact]
        public void HashedPasswordIsBase64HmacSha512OfRfc4231Case2()
        {
            string Hash = GenericHelper.GetHashedPassword("Jefe", "what do ya want for nothing?");
            Assert.Equal("Fkt6e/z4GeLjlfvnO1bgo4e9ZCIugx/WECcM1+olBVSXWL91wFqZSm0DT2X48Ob9yuqxo01Ka0tjbgcKOLznNw==", Hash);
            // The two passwords differ only in a non-ASCII letter. Different hashes therefore show
            // that the text is not reduced to ASCII before hashing, where both letters would
            // become "?".
            Assert.NotEqual(GenericHelper.GetHashedPassword("Jefe", "Grüße"), GenericHelper.GetHashedPassword("Jefe", "Gräße"));
        }

        [Fact]
        public void EpochTimeIsUnixMilliseconds()
        {
            long Before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long EpochTime = GenericHelper.GetEpochTime();
            long After = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // InRange includes both bounds, so the test passes when all three readings fall in the
            // same millisecond.
            Assert.InRange(EpochTime, Before, After);
        }
    }
}
