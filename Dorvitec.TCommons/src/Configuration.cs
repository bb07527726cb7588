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
            string text = "";
            string str2 = "8x3p5BeabcdfghijklmnoqrstuvwyzACDEFGHIJKLMNOPQRSTUVWXYZ 1246790-.#/\\!@$<>&*()[]{}';:,?=+~`^|%_";

            str2 = str2 + "\r";
            str2 = str2 + "\n";
            str2 = str2 + "\"";

            int num = 0;
            int length = str2.Length;

            string[] strArray = new string[98];
            strArray[0] = str2;

            for (int num3 = 1; num3 < length; num3++)
            {
                string str3 = strArray[num].Substring(0, 1);
                string str4 = strArray[num].Substring(1);
                strArray[num3] = str4 + str3;
                num++;
            }

            string text2 = mstext;
            int num4 = mstext.Length;
            int num5 = CodeWord.Length;
            string str5 = "";
            int num6 = 0;

            for (int num7 = 0; num7 < num4; num7++)
            {
                string str6 = text2.Substring(num7, 1);
                int index = str2.IndexOf(str6, 0);
                string str7 = CodeWord.Substring(num6, 1);

                for (int num9 = 0; num9 < length; num9++)
                {
                    if (strArray[num9].Substring(index, 1) == str7)
                    {
                        str5 = strArray[num9].Substring(0, 1);
                        text = text + str5;
                        break;
                    }
                }

                num6++;

                if (num6 >= num5)
                {
                    num6 = 0;
                }
            }

            return text;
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
            string s = "8x3p5BeabcdfghijklmnoqrstuvwyzACDEFGHIJKLMNOPQRSTUVWXYZ1246790-.#/\\!@$<>&*()[]{};:,?=+~`^|%_";
            int count = 1;
            int n = s.Length;
            string[] a = new string[93];
            a[1] = s;

            for (int i = 2; i <= n; i++)
            {
                string left = a[count].Substring(0, 1);
                string right = a[count].Substring(1);
                a[i] = right + left;
                count++;
            }

            string str = mstext;
            int n1 = mstext.Length;
            int n2 = CodeWord.Length;
            string encoded = null;
            string temp = string.Empty;
            int k = 0;

            for (int i = 0; i < n1; i++)
            {
                string ch = str.Substring(i, 1);
                int index = s.IndexOf(ch, 0);
                string s2 = CodeWord.Substring(k, 1);

                for (int j = 1; j <= n; j++)
                {
                    if (a[j].Substring(index, 1) == s2)
                    {
                        encoded = a[j].Substring(0, 1);
                        temp = temp + encoded;
                        break;
                    }
                }

                k++;

                if (k >= n2)
                {
                    k = 0;
                }
            }

            return temp;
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
