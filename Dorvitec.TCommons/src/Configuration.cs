/*
 * Keeps process-wide settings in static fields and offers two keyed character-substitution
 * routines plus a builder that assembles a connection string from registry values. Encrypt and
 * EncryptEx run the same substitution over different character tables, and GetConnectionString
 * passes a stored password through EncryptEx. Util reads AppName for its ini path and hands
 * ConnectionString and DatabaseType to every new data-access object, so these must be set before
 * those calls. GetConnectionString returns its string without assigning ConnectionString.
 */
using System;
using Microsoft.Win32;

namespace Dorvitec.TCommons
{
    public class Configuration
    {
        private static string connectionString;

        /// <summary>
        /// mstext => ex:((public int;) string)
        /// CodeWord => ex:([5??\*4#]#/)
        /// </summary>
        /// <param name="mstext"></param>
        /// <param name="CodeWord"></param>
        /// <returns></returns>
        public static string Encrypt(string mstext, string CodeWord)
        {
            string result = "";
            // With the three characters appended below, the table holds 97 entries. A text
            // character outside it makes IndexOf return -1, and the Substring in the match loop
            // then throws.
            string chars = "8x3p5BeabcdfghijklmnoqrstuvwyzACDEFGHIJKLMNOPQRSTUVWXYZ 1246790-.#/\\!@$<>&*()[]{}';:,?=+~`^|%_";

            chars = chars + "\r";
            chars = chars + "\n";
            chars = chars + "\"";

            int count = 0;
            int length = chars.Length;

            string[] rotations = new string[98];
            rotations[0] = chars;

            for (int i = 1; i < length; i++)
            {
                string left = rotations[count].Substring(0, 1);
                string right = rotations[count].Substring(1);
                rotations[i] = right + left;
                count++;
            }

            int textLength = mstext.Length;
            int codeLength = CodeWord.Length;
            int codeIndex = 0;

            // rotations[j] is the table shifted left j places, so rotations[j][k] = chars[(k + j)
            // mod 97]. The inner loop finds the j where text position p lands on the code
            // character's position c and emits chars[j], that is chars[(c - p) mod 97]. Example: p
            // = 2, c = 5 gives chars[3]; p = 5, c = 2 gives chars[94]. The mapping is its own
            // inverse, so feeding the output back in with the same code word returns the input.
            for (int i = 0; i < textLength; i++)
            {
                string ch = mstext.Substring(i, 1);
                int index = chars.IndexOf(ch, 0);
                // An empty code word throws here whenever the text is non-empty. A code character
                // outside the table matches no rotation, so that position adds nothing and the
                // result comes out shorter than the input.
                string codeChar = CodeWord.Substring(codeIndex, 1);

                for (int j = 0; j < length; j++)
                {
                    if (rotations[j].Substring(index, 1) == codeChar)
                    {
                        result = result + rotations[j].Substring(0, 1);
                        break;
                    }
                }

                codeIndex++;

                if (codeIndex >= codeLength)
                {
                    codeIndex = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// mstext => ex:((public int;) string)
        /// CodeWord => ex:([5??\*4#]#/)
        /// </summary>
        /// <param name="mstext"></param>
        /// <param name="CodeWord"></param>
        /// <returns></returns>
        public static string EncryptEx(string mstext, string CodeWord)
        {
            // Applies the same mapping over a 92-character table without space, single quote,
            // carriage return, line feed or double quote. It uses slots 1 to 92, so
            // rotations[j][k] = chars[(k + j - 1) mod 92], and its results differ from Encrypt's.
            string chars = "8x3p5BeabcdfghijklmnoqrstuvwyzACDEFGHIJKLMNOPQRSTUVWXYZ1246790-.#/\\!@$<>&*()[]{};:,?=+~`^|%_";
            int count = 1;
            int length = chars.Length;
            string[] rotations = new string[93];
            rotations[1] = chars;

            for (int i = 2; i <= length; i++)
            {
                string left = rotations[count].Substring(0, 1);
                string right = rotations[count].Substring(1);
                rotations[i] = right + left;
                count++;
            }

            int textLength = mstext.Length;
            int codeLength = CodeWord.Length;
            string result = string.Empty;
            int codeIndex = 0;

            for (int i = 0; i < textLength; i++)
            {
                string ch = mstext.Substring(i, 1);
                int index = chars.IndexOf(ch, 0);
                string codeChar = CodeWord.Substring(codeIndex, 1);

                for (int j = 1; j <= length; j++)
                {
                    if (rotations[j].Substring(index, 1) == codeChar)
                    {
                        result = result + rotations[j].Substring(0, 1);
                        break;
                    }
                }

                codeIndex++;

                if (codeIndex >= codeLength)
                {
                    codeIndex = 0;
                }
            }

            return result;
        }

        public static string GetConnectionString()
        {
            string sConn = "";
            try
            {
                bool bIs64bit = (System.IntPtr.Size == 8);
                string sRegPath = @"SOFTWARE\MCS\CNString";
                if (bIs64bit)
                {
                    sRegPath = @"SOFTWARE\wow6432node\MCS\CNString";
                }

                RegistryKey oRsg;
                // A missing key leaves oRsg null, and a missing DataSource, Catalog, LoginMode or
                // UserId value fails at ToString. Either exception reaches the caller through the
                // catch below.
                oRsg = Registry.LocalMachine.OpenSubKey(sRegPath);

                //加入驗證
                sConn = "server=";
                sConn += oRsg.GetValue("DataSource").ToString();
                sConn += ";database=";
                sConn += oRsg.GetValue("Catalog").ToString();

                if (oRsg.GetValue("LoginMode").ToString().ToLower() == "windows")
                {
                    sConn += ";Integrated Security=SSPI";
                }
                else
                {
                    sConn += ";uid=" + oRsg.GetValue("UserId").ToString();
                    object pwd1 = oRsg.GetValue("PassWord1", null);
                    object pwd = oRsg.GetValue("PassWord", null);
                    // PassWord1 wins when present and goes through the self-inverse EncryptEx with
                    // a fixed code word, so a value stored as EncryptEx output yields its input.
                    // Otherwise PassWord is used as is, and with neither value the pwd part is
                    // empty.
                    sConn += ";pwd=" + (pwd1 != null ? EncryptEx(pwd1.ToString(), "TorvoZa") : (pwd == null ? "" : pwd.ToString()));
                }
                oRsg.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return sConn;
        }

        private static string databaseType = "SQLServer";
        public static string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                connectionString = value;
            }
        }

        public static string DatabaseType
        {
            get
            {
                return databaseType;
            }
            set
            {
                databaseType = value;
            }
        }

        private static string appName = "TApplication";
        public static string AppName
        {
            get
            {
                return appName;
            }
            set
            {
                appName = value;
            }
        }
    }
}
