/*
 * Encode and Decode are a matching pair around DES with the fixed key and IV below. Encode turns
 * UTF-8 bytes into Base64 ciphertext, and Decode reverses it.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Data;


namespace Dorvitec.TCommons
{
    public class TSecurity
    {
        private static byte[] K_KEY = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
        private static byte[] K_IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

        public static string Encode(string data)
        {
            DES des = DES.Create();
            des.Key = K_KEY;
            des.IV = K_IV;

            MemoryStream memStream = new MemoryStream();
            CryptoStream crpStream = new CryptoStream(memStream, des.CreateEncryptor(), CryptoStreamMode.Write);
            byte[] buf = Encoding.UTF8.GetBytes(data);
            crpStream.Write(buf, 0, buf.Length);
            crpStream.FlushFinalBlock();
            byte[] result = memStream.ToArray();
            crpStream.Close();
            memStream.Close();
            return Convert.ToBase64String(result);
        }
        public static string Decode(string data)
        {
            byte[] buf = Convert.FromBase64String(data);
            MemoryStream memStream = new MemoryStream(buf);
            DES des = DES.Create();
            des.Key = K_KEY;
            des.IV = K_IV;

            CryptoStream crpStream = new CryptoStream(memStream, des.CreateDecryptor(), CryptoStreamMode.Read);


            // The buffer is sized by the Base64 length, which always exceeds the plaintext byte
            // count, so the unused tail stays zero and the Trim removes it. For example, 3 bytes
            // pad to one 8-byte block, or 12 Base64 characters, leaving 9 zero bytes.
            byte[] result = new byte[data.Length];
            crpStream.Read(result, 0, result.Length);
            return Encoding.UTF8.GetString(result).Trim(new char[] { '\0' });
        }
    }
}
