using System.Text;
using DBCore;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace SMHelper
{
    /// <summary>SM4 (ECB, PKCS7, hex text) with the keys from the settings; SM3 digests.</summary>
    public static class SMCore
    {
        /// <summary>The key for passwords (setting SM4:t2, 32 hex digits).</summary>
        public static string _t2 => ConfigSetting.Configuration?["SM4:t2"];
        /// <summary>The key of the vendor's licences (setting SM4:t4): only the vendor's platform has it.</summary>
        public static string _t4 => ConfigSetting.Configuration?["SM4:t4"];

        public static string Encrypt(string key, string text)
        {
            return Hex.ToHexString(Run(true, key, Encoding.UTF8.GetBytes(text ?? string.Empty))).ToUpperInvariant();
        }

        public static string Decrypt(string key, string text)
        {
            return Encoding.UTF8.GetString(Run(false, key, Hex.Decode(text ?? string.Empty)));
        }

        public static string Digest(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            SM3Digest sm3 = new SM3Digest();
            sm3.BlockUpdate(data, 0, data.Length);
            byte[] hash = new byte[sm3.GetDigestSize()];
            sm3.DoFinal(hash, 0);
            return Hex.ToHexString(hash).ToUpperInvariant();
        }

        private static byte[] Run(bool encrypt, string key, byte[] data)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new Exception("SM4 key is not set");
            }
            var cipher = CipherUtilities.GetCipher("SM4/ECB/PKCS7Padding");
            cipher.Init(encrypt, new KeyParameter(Hex.Decode(key)));
            return cipher.DoFinal(data);
        }
    }
}
