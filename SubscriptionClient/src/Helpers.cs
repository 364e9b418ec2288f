/*
 * Provides the folder the running assembly lives in, plus two string extensions that turn text
 * into Base64 ciphertext and back with Rijndael, using a key and IV derived from a password.
 * Encrypt and Decrypt derive their key material the same way, so text round-trips only when
 * Decrypt gets the password used to encrypt it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace SubscriptionClient
{
    public static class Helpers
    {
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so it is parsed and its path unescaped (for example %20
                // becomes a space) before the file name is stripped off.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static string Encrypt(this string str, string password)
        {
            // The derivation salt is the password's length written as decimal text; a 12-character
            // password, for example, gives the UTF-8 bytes of "12".
            byte[] iv = Encoding.UTF8.GetBytes(password.Length.ToString());
            byte[] encrypted;
            byte[] inputBuffer = Encoding.UTF8.GetBytes(str);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, iv);
            // The 32 key bytes are taken before the 16 IV bytes from the same derivation stream,
            // and Decrypt repeats this order; swapping the two calls would give different keys.
            using (RijndaelManaged algorithm = new RijndaelManaged())
            using (ICryptoTransform encryptor = algorithm.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16)))
            using (MemoryStream ms = new MemoryStream())
            using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            {
                cs.Write(inputBuffer, 0, inputBuffer.Length);
                cs.FlushFinalBlock();
                encrypted = ms.ToArray();
            }

            return Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(this string str, string password)
        {
            byte[] iv = Encoding.UTF8.GetBytes(password.Length.ToString());
            byte[] inputBuffer = Convert.FromBase64String(str);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, iv);
            int readbytes = 0;
            using (RijndaelManaged algorithm = new RijndaelManaged())
            using (ICryptoTransform decryptor = algorithm.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16)))
            using (MemoryStream ms = new MemoryStream(inputBuffer))
            using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
            {
                // With the default padding the plaintext is never longer than the ciphertext, so a
                // buffer of the ciphertext's length can hold it; only the count returned by Read
                // is decoded below.
                inputBuffer = new byte[inputBuffer.Length];
                readbytes = cs.Read(inputBuffer, 0, inputBuffer.Length);
            }
                
            return Encoding.UTF8.GetString(inputBuffer, 0, readbytes);
        }
    }
}
