/*
 * Encrypts and decrypts short strings with AES-128 in CBC mode and PKCS7 padding, producing and
 * accepting Base64 text. Both directions build their provider through GetProvider. The key
 * therefore comes from the passphrase alone and the IV is fixed, so a given passphrase and text
 * always encrypt to the same output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

public class EncryptedString
{
    public static string EncryptString(string plainSourceStringToEncrypt, string passPhrase)
    {
        using (AesCryptoServiceProvider provider = GetProvider(Encoding.Default.GetBytes(passPhrase)))
        {
            byte[] sourceBytes = Encoding.UTF8.GetBytes(plainSourceStringToEncrypt);

            ICryptoTransform transform = provider.CreateEncryptor();

            MemoryStream memStream = new MemoryStream();

            using (transform)
            using (CryptoStream cryptStream = new CryptoStream(memStream, transform, CryptoStreamMode.Write))
            {
                cryptStream.Write(sourceBytes, 0, sourceBytes.Length);
                cryptStream.FlushFinalBlock();
                byte[] destBytes = memStream.ToArray();
                return Convert.ToBase64String(destBytes);
            }

        }
    }

    public static string DecryptString(string base64StringToDecrypt, string passphrase)
    {
        using (AesCryptoServiceProvider provider = GetProvider(Encoding.Default.GetBytes(passphrase)))
        {
            //encrypted string to byte array
            byte[] sourceBytes = Convert.FromBase64String(base64StringToDecrypt);
            ICryptoTransform transform = provider.CreateDecryptor();
            MemoryStream memStream = new MemoryStream(sourceBytes, 0, sourceBytes.Length);
            //to do decryption
            CryptoStream cryptStream = new CryptoStream(memStream, transform, CryptoStreamMode.Read);
            //save byte into string..StreamReader
            using (transform)
            using (StreamReader reader = new StreamReader(cryptStream))
                return reader.ReadToEnd();
        }
    }

    //create provider to encrypt
    // byte key[] to key to encrypt
    private static AesCryptoServiceProvider GetProvider(byte[] key)
    {
        AesCryptoServiceProvider result = new AesCryptoServiceProvider();
        result.BlockSize = 128;
        //the number of bits 128
        result.KeySize = 128;
        //encrypt in cipher block chanining mode
        result.Mode = CipherMode.CBC;
        result.Padding = PaddingMode.PKCS7;
        result.GenerateIV();
        // The random value from GenerateIV is replaced by 16 zero bytes, so decryption rebuilds
        // the same IV without it being stored with the ciphertext.
        result.IV = new byte[16];
        result.Key = GetKey(key, result);
        return result;
    }
    /// <summary>
    /// Builds a key of the algorithm's smallest legal size, 16 bytes for AES, by repeating the
    /// passphrase bytes. A 5-byte passphrase fills positions 0 to 15 with bytes 0,1,2,3,4,0,1,…,
    /// and a longer one is cut off at 16. An empty passphrase makes the modulo divide by zero.
    /// </summary>
    private static byte[] GetKey(byte[] suggestedKey, SymmetricAlgorithm p)
    {
        List<byte> kList = new List<byte>();

        for (int i = 0; i < p.LegalKeySizes[0].MinSize; i += 8)
        {
            kList.Add(suggestedKey[(i / 8) % suggestedKey.Length]);
        }
        return kList.ToArray();
    }

}
