using System.Security.Cryptography;
using System.Text;

namespace WelvaZa.EnviroCom.Common
{
    public class PasswordHasher
    {
        public static string EncodePassword(string password)
        {
            byte[] data = Encoding.UTF8.GetBytes(password);
            using (SHA512 sha = SHA512.Create())
            {
                byte[] hash = sha.ComputeHash(data);
                var builder = new StringBuilder(128);
                foreach (byte b in hash)
                {
                    builder.Append(b.ToString("X2"));
                }
                return builder.ToString();
            }
        }

        public static bool ValidatePassword(string password, string hashedPassword)
        {
            if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(hashedPassword))
            {
                string encoded = EncodePassword(password);
                return encoded == hashedPassword;
            }
            return false;
        }

        public static bool CheckPasswordMatch(string password, string reTypedPassword)
        {
            return password == reTypedPassword;
        }

        public static bool ValidateSuperUser(string login, string password)
        {
            return SuperUser.IsActive && SuperUser.Login == login && SuperUser.Password == password;
        }
    }
}
