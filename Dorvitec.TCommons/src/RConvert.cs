/*
 * Static helpers that turn database or UI values into typed results. Null and DBNull become a
 * fixed default (false, Guid.Empty, empty string, 0, default(T) or DateTime.MinValue). For numbers
 * and dates, unparseable text also becomes that default instead of throwing.
 */
using System;

namespace Dorvitec.TCommons 
{
    public class RConvert
    {
        public static bool ConvertToBool(object obj)
        {
            if (obj == System.DBNull.Value || obj == null)
            {
                return false;
            }
            string str = obj.ToString().Trim();
            // Only the trimmed text 1 counts as a number. Values such as 0, 2 or yes go to
            // bool.TryParse, which accepts true or false and leaves b false otherwise.
            if(str == "1")
            {
                return true;
            }
            else
            {
                bool b = false;
                bool.TryParse(obj.ToString(), out b);
                return b;
            }
        }

        public static Guid ConvertToGuid(object obj)
        {
            string sguid = string.Empty;

            if (obj == System.DBNull.Value || obj == null)
            {
                return Guid.Empty;
            }
            if (!string.IsNullOrEmpty(obj.ToString()))
            {
                sguid = obj.ToString();
            }
            // A non-empty string that is not in a Guid format makes the constructor throw
            // FormatException.
            return sguid.Length == 0 ? Guid.Empty : new Guid(sguid);
        }

        public static string ConvertToString(object obj)
        {
            if (obj == System.DBNull.Value || obj == null)
            {
                return string.Empty;
            }
            return obj.ToString();
        }

        public static int ConvertToInt(object obj)
        {
            return ConvertToInt(obj, -1, -1);
        }

        public static int ConvertToInt(object obj, int start, int count)
        {
            if (obj == System.DBNull.Value || obj == null)
            {
                return 0;
            }
            string str = obj.ToString();
            // The substring is taken only when 0 <= start <= length; a negative start, as from the
            // one-argument overload, parses the whole text. Example: ABC12345 with start 3 and
            // count 10 takes min(10, 5) = 5 characters, 12345. The same rule applies in
            // ConvertToDecimal.
            if (str.Length >= start && start >= 0)
            {
                if (count <= -1)
                {
                    str = str.Substring(start);
                }
                else
                {
                    str = str.Substring(start, Math.Min(count, str.Length - start));
                }
            }
            int i = 0;
            int.TryParse(str, out i);
            return i;
        }

        public static T ConvertToEnum<T>(object obj)
        {
            if (obj == System.DBNull.Value || obj == null)
            {
                return default(T);
            }
            // Enum.Parse is case-sensitive here and throws on a name that is not a member of T.
            return (T)Enum.Parse(typeof(T), obj.ToString());
        }

        public static DateTime ConvertToDateTime(object obj)
        {
            DateTime date = DateTime.MinValue;

            if(obj == System.DBNull.Value || obj == null)
            {
                return date;
            }
            DateTime.TryParse(obj.ToString(), out date);
            return date;
        }

        public static void ParseTime(string time, out int hour, out int minute)
        {
            // Split always yields at least one part, so hour comes from the text before the first
            // colon. For example, 8:30 gives 8 and 30, 8 gives 8 and 0, and a null time throws.
            string[] h = time.Split(':');
            hour = 0;
            minute = 0;
            if (h.Length >= 1)
            {
                int.TryParse(h[0], out hour);
            }
            if (h.Length >= 2)
            {
                int.TryParse(h[1], out minute);
            }
        }

        public static decimal ConvertToDecimal(object obj)
        {
            return ConvertToDecimal(obj, -1, -1);
        }

        public static decimal ConvertToDecimal(object obj, int start, int count)
        {
            if (obj == System.DBNull.Value || obj == null)
            {
                return 0;
            }
            string str = obj.ToString();
            if (str.Length >= start && start >= 0)
            {
                if (count <= -1)
                {
                    str = str.Substring(start);
                }
                else
                {
                    str = str.Substring(start, Math.Min(count, str.Length - start));
                }
            }
            decimal d = 0.0M;
            decimal.TryParse(str, out d);
            return d;
        }
    }
}
