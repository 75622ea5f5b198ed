using System;
using System.Security.Cryptography;
using System.Text;

namespace MobileTimesheet.Services
{
    public class PasswordHelper
    {
        public static string HashPassword(string username, string password)
        {
            var original = username + password;

            return HashText(original);
        }

        private static string HashText(string text)
        {
            using (var sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty).ToLower();
            }
        }

        public static bool VerifyPassword(string username, string password, string hashedPassword)
        {
            var original = username + password;
            var hashedOriginal = HashText(original);

            return FixedTimeEquals(hashedOriginal, hashedPassword);
        }

        private static bool FixedTimeEquals(string left, string right)
        {
            if (left == null || right == null)
            {
                return left == right;
            }

            var diff = left.Length ^ right.Length;
            for (var i = 0; i < left.Length && i < right.Length; i++)
            {
                diff |= left[i] ^ right[i];
            }

            return diff == 0;
        }
    }
}
