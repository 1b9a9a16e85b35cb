using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Independentsoft.Exchange;

namespace ContactsSync.Helper
{
    public static class Util
    {
        /// <summary>The resource id that a synced contact carries, which marks it as the sync's own.</summary>
        public static readonly PropertyName wbRessIdProp =
            new PropertyName("wbRessId", StandardPropertySet.PublicStrings, MapiPropertyType.Long);

        /// <summary>The resource's database time stamp as text, when the contact was last written.</summary>
        public static readonly PropertyName wbLastUpdated =
            new PropertyName("wbLastUpdated", StandardPropertySet.PublicStrings, MapiPropertyType.String);

        /// <summary>The resource id of a synced contact; 0 for a contact without one.</summary>
        public static int GetRessId(this Contact contact)
        {
            return Convert.ToInt32(contact.ExtendedProperties[wbRessIdProp]?.Value);
        }

        // Passwords are stored as Base64 of a 16-byte IV followed by the AES-256-CBC (PKCS7) cipher of
        // the UTF-8 text, under the SHA-256 hash of the UTF-8 key.

        public static string DecryptString(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (var aes = CreateAes(key))
            using (var decryptor = aes.CreateDecryptor(aes.Key, data.Take(16).ToArray()))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        /// <summary>The inverse of <see cref="DecryptString"/>, to write the stored passwords.</summary>
        public static string EncryptString(string plainText, string key)
        {
            using (var aes = CreateAes(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                byte[] text = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(text, 0, text.Length)).ToArray());
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
