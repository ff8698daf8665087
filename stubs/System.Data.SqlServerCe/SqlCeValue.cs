// Stand-in for System.Data.SqlServerCe (SQL Server Compact): reads SQLite's stored values back as the
// SQL Server Compact column types (uniqueidentifier, datetime, bit, smallint, int, float ...).
using System;
using System.Globalization;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeValue
    {
        public static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        public static Type FieldType(string declaredType)
        {
            switch (BaseType(declaredType))
            {
                case "uniqueidentifier": return typeof(Guid);
                case "datetime": return typeof(DateTime);
                case "bit": return typeof(bool);
                case "tinyint": return typeof(byte);
                case "smallint": return typeof(short);
                case "int":
                case "integer": return typeof(int);
                case "bigint": return typeof(long);
                case "float":
                case "real":
                case "double": return typeof(double);
                case "numeric":
                case "decimal":
                case "money": return typeof(decimal);
                case "image":
                case "binary":
                case "varbinary":
                case "blob": return typeof(byte[]);
                default: return typeof(string);
            }
        }

        public static object ToTyped(object value, string declaredType)
        {
            if (IsNull(value))
            {
                return DBNull.Value;
            }
            Type type = FieldType(declaredType);
            if (type == typeof(Guid)) return ToGuid(value);
            if (type == typeof(DateTime)) return ToDateTime(value);
            if (type == typeof(bool)) return ToBoolean(value);
            if (type == typeof(byte[])) return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static Guid ToGuid(object value)
        {
            switch (value)
            {
                case Guid guid: return guid;
                case byte[] bytes when bytes.Length == 16: return new Guid(bytes);
                case string text: return Guid.Parse(text);
                default: throw new InvalidCastException("The value is not a uniqueidentifier.");
            }
        }

        public static DateTime ToDateTime(object value)
        {
            switch (value)
            {
                case DateTime dateTime: return dateTime;
                case string text: return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None);
                default: return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }
        }

        public static bool ToBoolean(object value)
        {
            switch (value)
            {
                case bool flag: return flag;
                case string text: return text == "1" || bool.Parse(text);
                default: return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
        }

        private static string BaseType(string declaredType)
        {
            if (string.IsNullOrEmpty(declaredType))
            {
                return string.Empty;
            }
            int paren = declaredType.IndexOf('(');
            return (paren < 0 ? declaredType : declaredType.Substring(0, paren)).Trim().ToLowerInvariant();
        }
    }
}
