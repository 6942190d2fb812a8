// Stand-in helper for LINQ to SQL and SQLiteClient: converts .NET values to and from what SQLite stores.
using System.Globalization;

namespace System.Data.Linq
{
    /// <summary>
    /// Maps .NET types to SQLite column types and converts values in both directions. SqlType names
    /// the column type. ToDb reduces a value to null, long, double, string or a byte array. FromDb
    /// turns a stored value back into the requested type, and gives the type's default for a
    /// non-nullable value type when the stored value is null.
    /// </summary>
    internal static class DbValue
    {
        public static string SqlType(Type t)
        {
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (u == typeof(bool) || u.IsEnum || u == typeof(long) || u == typeof(ulong) || u == typeof(int) || u == typeof(uint)
                || u == typeof(short) || u == typeof(ushort) || u == typeof(byte) || u == typeof(sbyte))
            {
                return "INTEGER";
            }
            if (u == typeof(double) || u == typeof(float))
            {
                return "REAL";
            }
            if (u == typeof(byte[]) || u == typeof(Binary))
            {
                return "BLOB";
            }
            return "TEXT";
        }

        public static object ToDb(object v)
        {
            if (v == null)
            {
                return DBNull.Value;
            }
            if (v is string || v is long || v is double || v is byte[])
            {
                return v;
            }
            if (v is bool)
            {
                return (bool)v ? 1L : 0L;
            }
            if (v is ulong)
            {
                return unchecked((long)(ulong)v);
            }
            if (v is Enum || v is int || v is uint || v is short || v is ushort || v is byte || v is sbyte)
            {
                return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            }
            if (v is float)
            {
                return (double)(float)v;
            }
            if (v is DateTime)
            {
                return ((DateTime)v).ToString("O", CultureInfo.InvariantCulture);
            }
            if (v is Binary)
            {
                return ((Binary)v).ToArray();
            }
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public static object FromDb(object v, Type t)
        {
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || v is DBNull)
            {
                return t.IsValueType && u == t ? Activator.CreateInstance(t) : null;
            }
            if (u == typeof(string))
            {
                return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
            if (u.IsEnum)
            {
                return Enum.ToObject(u, Convert.ToInt64(v, CultureInfo.InvariantCulture));
            }
            if (u == typeof(ulong))
            {
                return unchecked((ulong)Convert.ToInt64(v, CultureInfo.InvariantCulture));
            }
            if (u == typeof(bool))
            {
                return Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
            }
            if (u == typeof(DateTime))
            {
                return DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (u == typeof(Guid))
            {
                return Guid.Parse(Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            if (u == typeof(TimeSpan))
            {
                return TimeSpan.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            if (u == typeof(Binary))
            {
                return new Binary((byte[])v);
            }
            if (u == typeof(byte[]))
            {
                return v;
            }
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }
    }
}
