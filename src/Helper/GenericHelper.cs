/*
 * Hashes passwords and reads the clock for token expiry.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace LoginMicroContext.Helper
{
    public class GenericHelper
    {
        public static string GetHashedPassword(string Key, string Password)
        {
            using (var hmac = new HMACSHA512(System.Text.Encoding.ASCII.GetBytes(Key)))
            {
                Byte[] hash = hmac.ComputeHash(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Password)));
                // HMAC-SHA512 yields 64 bytes, so the Base64 string is always 88 characters.
                return Convert.ToBase64String(hash);
            }
        }
        public static long GetEpochTime()
        {
            // MinValue plus 1969 years is the Unix epoch, so this returns floored UTC milliseconds
            // since the epoch.
            return Convert.ToInt64(Math.Floor(DateTime.UtcNow.Subtract(DateTime.MinValue.AddYears(1969)).TotalMilliseconds));
        }
    }
}
