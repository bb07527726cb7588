/*
 * Helpers that map .NET types to DbType values or SQL column type names, and turn loosely typed
 * values such as DataRow cells into strings, numbers, dates, GUIDs and enums, giving a default for
 * null or DBNull instead of failing where the method allows.
 */
using System;
using System.Data;

namespace Torvoza.Core
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public class ConvertService
    {
		/// <summary>
		/// .net类型转换成Db数据类型
		/// </summary>
		/// <param name="type">.net类型</param>
		/// <returns>DbType枚举类型</returns>
		/// <exception cref="ArgumentOutOfRangeException"/>
		public static DbType ConvertDbType(Type type)
		{
			// Matching is on the lower-cased full type name; unlisted types such as Char, UInt32
			// or nullable types throw ArgumentOutOfRangeException.
			switch (type.FullName.ToLower())
			{
				case "system.int16": return DbType.Int16; 
				case "system.int64": return DbType.Int64; 
				case "system.boolean": return DbType.Boolean; 
				case "system.datetime": return DbType.DateTime;
				case "system.decimal": return DbType.Decimal; 
				case "system.double": return DbType.Double; 
				case "system.int32": return DbType.Int32; 
				case "system.single": return DbType.Single; 
				case "system.byte": return DbType.Byte; 
				case "system.guid": return DbType.Guid; 
				case "system.byte[]": return DbType.Binary; 
				case "system.string": return DbType.String;
				case "system.object": return DbType.Object;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

        /// <summary>
        /// .net类型转换成Sql数据类型
        /// </summary>
        /// <param name="type">.net类型</param>
        /// <returns>Sql的数据类型</returns>
        public static string ConvertToSqlType(Type type)
        {
            // Decimal and Double both become FLOAT; Int16, Byte, Guid, String and any other type
            // fall to NVARCHAR(1000).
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
        /// 转换成bool型
        /// </summary>
        public static bool ConvertToBool(Object obj)
        {
            if (obj == DBNull.Value || obj == null)
            {
                return false;
            }
            string val = obj.ToString().Trim();
            // The trimmed text 1 counts as true; otherwise bool.TryParse decides, so True or false
            // in any case parse and 0 or yes give false.
            if (val == "1")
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

        /// <summary>
        /// 转换成Guid类型
        /// </summary>
        public static Guid ConvertToGuid(Object obj)
        {
            string val = string.Empty;
            if (obj == DBNull.Value || obj == null)
            {
                return Guid.Empty;
            }
            if (!string.IsNullOrEmpty(obj.ToString()))
            {
                val = obj.ToString();
            }
            // Null, DBNull and an empty string give Guid.Empty; a badly formed string makes the
            // Guid constructor throw.
            return val.Length == 0 ? Guid.Empty : new Guid(val);
        }

        /// <summary>
        /// 转换成字符串型
        /// </summary>
        public static string ConvertToString(Object obj)
        {
            if (obj == DBNull.Value || obj == null)
            {
                return string.Empty;
            }
            // The text is not trimmed here; callers trim when they need to.
            return obj.ToString();
        }


        /// <summary>
        /// 转换成整型
        /// </summary>
        public static int ConvertToInt(Object obj)
        {
            try
            {
                if (obj == null || obj == DBNull.Value || obj.ToString().Trim() == "")
                {
                    return 0;
                }
                // Convert.ToInt32 rounds a double to the nearest even number, so 2.5 gives 2; a
                // string such as 12.5 or a value out of range throws and is turned into 0 below.
                return Convert.ToInt32(obj);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// 截取字符串再转换成整型
        /// </summary>
        /// <param name="obj">字符串</param>
        /// <param name="start">开始截取的位置</param>
        /// <param name="count">截取的长度，-1表示截取到最末尾</param>
        /// <returns>整型</returns>
        public static int ConvertToInt(Object obj, int start, int count)
        {
            if (obj == DBNull.Value || obj == null)
            {
                return 0;
            }
            string str = obj.ToString();
            // When start is negative or past the end, the whole string is parsed unchanged.
            if (str.Length >= start && start >= 0)
            {
                if (count <= -1)
                {
                    str = str.Substring(start);
                }
                else
                {
                    // A count running past the end of the string takes the rest of it.
                    str = str.Substring(start, Math.Min(count, str.Length - start));
                }
            }
            int i = 0;
            // A failed parse leaves 0. For AB123 with start 2 and count 3 the slice is 123, giving
            // 123; start 0 parses AB123 and gives 0.
            int.TryParse(str, out i);
            return i;
        }

        /// <summary>
        /// 转换成枚举类型
        /// </summary>
        public static T ConvertToEnum<T>(Object obj)
        {
            if (obj == DBNull.Value || obj == null)
            {
                return default(T);
            }
            // Enum.Parse takes a member name, case-sensitive, or a number; an unknown name throws
            // ArgumentException.
            return (T)Enum.Parse(typeof(T), obj.ToString());
        }


        /// <summary>
        /// 转换成日期型
        /// </summary>
        public static DateTime ConvertToDateTime(Object obj)
        {
            DateTime returnValue = DateTime.MinValue;
            if (obj == DBNull.Value || obj == null)
            {
                return returnValue;
            }
            // Parsing follows the current culture, and text that does not parse yields
            // DateTime.MinValue.
            DateTime.TryParse(obj.ToString(), out returnValue);
            return returnValue;
        }

        /// <summary>
        /// 拆分时间
        /// </summary>
        public static void ParseTime(string time, out int hour, out int minute)
        {
            // 8:30 gives 8 and 30, 8 alone gives 8 and 0, extra parts such as seconds are ignored,
            // and a non-numeric part gives 0.
            string[] times = time.Split(':');
            hour = 0;
            minute = 0;
            if (times.Length >= 1)
            {
                int.TryParse(times[0], out hour);
            }
            if (times.Length >= 2)
            {
                int.TryParse(times[1], out minute);
            }
        }


        /// <summary>
        /// 转换成decimal类型
        /// </summary>
        public static decimal ConvertToDecimal(Object obj)
        {
            try
            {
                if (obj == null || obj == DBNull.Value || obj.ToString().Trim() == "")
                {
                    return 0;
                }
                // A string is parsed with the current culture; a failure or overflow is caught and
                // gives 0.
                return Convert.ToDecimal(obj);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 截取字符串然后转换成decimal类型
        /// </summary>
        /// <param name="obj">字符串</param>
        /// <param name="start">开始截取的位置</param>
        /// <param name="count">截取的长度，-1表示截取到最末尾</param>
        /// <returns>decimal类型</returns>
        public static decimal ConvertToDecimal(Object obj, int start, int count)
        {
            if (obj == DBNull.Value || obj == null)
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
                    // For X12.50 with start 1 and count 10 the length becomes Min(10, 5) = 5, so
                    // 12.50 is parsed.
                    str = str.Substring(start, Math.Min(count, str.Length - start));
                }
            }
            decimal i = 0.0m;
            // Text that does not parse leaves the result at 0.
            decimal.TryParse(str, out i);
            return i;
        }

    }
}
