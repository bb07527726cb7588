/*
 * Static helpers that convert loosely typed values, usually database cells, into CLR types, DbType
 * values or SQL type names. The To-converters map null and DBNull to a default value: 0, false, an
 * empty string, Guid.Empty, DateTime.MinValue or default(T). Most of them also turn text they
 * cannot parse into that default, but ConvertToGuid and ConvertToEnum throw instead. The two type
 * mappers switch on the lowercased full type name.
 */
using System;
using System.Data;

namespace Torvoza.Core
{
    public class ConvertService
    {
        /// <summary>
        /// 把Type转换为DbType
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DbType ConvertDbType(Type type)
        {
            // Any type not listed throws, including char and nullable types, whose full name
            // starts with System.Nullable.
            switch (type.FullName.ToLower())
            {
                case "system.int16":
                    return DbType.Int16;
                case "system.int64":
                    return DbType.Int64;
                case "system.boolean":
                    return DbType.Boolean;
                case "system.datetime":
                    return DbType.DateTime;
                case "system.decimal":
                    return DbType.Decimal;
                case "system.double":
                    return DbType.Double;
                case "system.int32":
                    return DbType.Int32;
                case "system.single":
                    return DbType.Single;
                case "system.byte":
                    return DbType.Byte;
                case "system.guid":
                    return DbType.Guid;
                case "system.byte[]":
                    return DbType.Binary;
                case "system.string":
                    return DbType.String;
                case "system.object":
                    return DbType.Object;
                default:
                    throw new ArgumentOutOfRangeException();

            }
        }

        /// <summary>
        /// 把type转换为sql类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ConvertToSqlType(Type type)
        {
            // Types not listed, including string, Guid, short and byte, become NVARCHAR(1000).
            // Decimal and double both map to FLOAT.
            switch (type.FullName.ToLower())
            {
                case "system.int32":
                    return "INT";
                case "system.int64":
                    return "BIGINT";
                case "system.boolean":
                    return "BIT";
                case "system.datetime":
                    return "DATETIME";
                case "system.decimal":
                case "system.double":
                    return "FLOAT";
                case "system.byte[]":
                    return "Image";
                default:
                    return "NVARCHAR(1000)";
            }
        }

        /// <summary>
        /// 转换为bool
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool ConvertToBool(object obj)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return false;
            }

            string str = obj.ToString().Trim();

            // "1" counts as true even with spaces around it. Otherwise bool.TryParse accepts
            // "true" in any case, and text such as "0", "yes" or "2" gives false.
            if (str == "1")
            {
                return true;
            }
            bool b = false;
            bool.TryParse(obj.ToString(), out b);
            return b;
        }

        /// <summary>
        /// 转换为Guid
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Guid ConvertToGuid(object obj)
        {
            string str = string.Empty;

            if (obj == null || obj == DBNull.Value)
            {
                return Guid.Empty;
            }
            if (!string.IsNullOrEmpty(obj.ToString()))
            {
                str = obj.ToString();
            }

            // An empty string gives Guid.Empty, as null and DBNull do.
            return str.Length == 0 ? Guid.Empty : new Guid(str);
        }

        /// <summary>
        /// 转换为字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ConvertToString(object obj)
        {
            // DBNull becomes an empty string here rather than "", the text ToString gives for
            // DBNull.
            if (obj == null || obj == DBNull.Value)
            {
                return string.Empty;
            }
            return obj.ToString();
        }

        /// <summary>
        /// 转换为int
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int ConvertToInt(object obj)
        {
            try
            {
                // Whitespace-only text gives 0. Convert.ToInt32 rounds a double half to even, so
                // 2.5 gives 2 and 3.5 gives 4. A string such as "12.5", or any value that
                // overflows, throws and is caught, giving 0.
                if (obj == null || obj == DBNull.Value || obj.ToString().Trim() == "")
                {
                    return 0;
                }
                return Convert.ToInt32(obj);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 转换为int
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int ConvertToInt(object obj, int start, int count)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return 0;
            }
            string s = obj.ToString();

            // When start is out of range the whole string is parsed. An in-range start with count
            // running past the end takes the rest of the string.
            if (s.Length >= start && start >= 0)
            {
                // A count of -1 or less takes everything from start to the end.
                if (count <= -1)
                {
                    s = s.Substring(start);
                }
                else
                {
                    // Example: "AB1234" with start 2 and count 2 gives "12" and so 12. With count
                    // 10 the length becomes Math.Min(10, 4), so the slice is "1234".
                    s = s.Substring(start, Math.Min(count, s.Length - start));
                }
            }

            int i = 0;
            // A slice that is not numeric, such as "AB", gives 0.
            int.TryParse(s, out i);
            return i;
        }

        /// <summary>
        /// 将数据库的值转换为枚举类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T ConvertToEnum<T>(object obj)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return default(T);
            }

            // Enum.Parse accepts member names or numeric text and throws on an unknown name. A
            // number with no matching member still parses to that value.
            return (T)Enum.Parse(typeof(T), obj.ToString());
        }

        /// <summary>
        /// 转换为DateTime
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static DateTime ConvertToDateTime(object obj)
        {
            DateTime dt = DateTime.MinValue;
            if (obj == null || obj == DBNull.Value)
            {
                return dt;
            }

            // On a failed parse TryParse sets dt to DateTime.MinValue. Parsing uses the current
            // culture.
            DateTime.TryParse(obj.ToString(), out dt);
            return dt;
        }

        public static void ParseTime(string time, out int hour, out int minute)
        {
            // Example: "08:30" gives 8 and 30, "9" gives 9 and 0, and "x:15" gives 0 and 15. A
            // null time throws at Split.
            string[] strArr = time.Split(':');
            hour = 0;
            minute = 0;
            if (strArr.Length >= 1)
            {
                int.TryParse(strArr[0], out hour);
            }
            if (strArr.Length >= 2)
            {
                int.TryParse(strArr[1], out minute);
            }
        }

        /// <summary>
        /// 转换为Decimal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static decimal ConvertToDecimal(object obj)
        {
            try
            {
                // Same rules as ConvertToInt: blank text, text that is not a number, or a value
                // that overflows gives 0. Strings are read with the current culture.
                if (obj == null || obj == DBNull.Value || obj.ToString().Trim() == "")
                {
                    return 0m;
                }
                return Convert.ToDecimal(obj);
            }
            catch
            {
                return 0m;
            }
        }

        /// <summary>
        /// 转换为Decimal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static decimal ConvertToDecimal(object obj, int start, int count)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return 0m;
            }
            string s = obj.ToString();

            // Same slicing rules as the ConvertToInt overload. Example: "12.50kg" with start 0 and
            // count 5 gives "12.50" and so 12.50m.
            if (s.Length >= start && start >= 0)
            {
                if (count <= -1)
                {
                    s = s.Substring(start);
                }
                else
                {
                    s = s.Substring(start, Math.Min(count, s.Length - start));
                }
            }

            decimal i = 0.0m;
            decimal.TryParse(s, out i);
            return i;
        }

    }
}
