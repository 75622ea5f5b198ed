using System;
using System.Security.Cryptography;
using System.Text;

namespace MobileTimesheet.Services
{
    public class PasswordHelper
    {
        private const int Iterations = 100000;

        public static string HashPassword(string username, string password)
        {
            var original = username + password;
            // A random salt is stored in front of a slow PBKDF2 hash, so equal credentials are
            // stored differently and a leaked hash is costly to guess.
            var salt = RandomNumberGenerator.GetBytes(16);

            return Convert.ToHexString(salt).ToLower() + ":" + HashText(original, salt);
        }

        private static string HashText(string text, byte[] salt)
        {
            return Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(text), salt, Iterations, HashAlgorithmName.SHA256, 32)).ToLower();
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
            // A hash stored before salting has no salt part and is checked the way it was made.
            var parts = hashedPassword?.Split(':');
            var hashedOriginal = parts?.Length == 2 ? parts[0] + ":" + HashText(original, Convert.FromHexString(parts[0])) : HashText(original);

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
