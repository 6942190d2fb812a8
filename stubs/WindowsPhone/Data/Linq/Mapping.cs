// Stand-in of LINQ to SQL's mapping attributes (System.Data.Linq.Mapping) and Binary.
using System;

namespace System.Data.Linq.Mapping
{
    public enum AutoSync { Default, Always, Never, OnInsert, OnUpdate }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute()
        {
            CanBeNull = true;
        }

        public string Name { get; set; }
        public string Storage { get; set; }
        public string DbType { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public bool CanBeNull { get; set; }
        public AutoSync AutoSync { get; set; }
        public bool IsDiscriminator { get; set; }
        public bool IsVersion { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class InheritanceMappingAttribute : Attribute
    {
        public object Code { get; set; }
        public Type Type { get; set; }
        public bool IsDefault { get; set; }
    }
}

namespace System.Data.Linq
{
    /// <summary>
    /// This Binary has no Equals or GetHashCode override, so equal bytes do not make two instances
    /// equal, unlike LINQ to SQL's Binary, which compares contents.
    /// </summary>
    public sealed class Binary
    {
        private readonly byte[] bytes;

        public Binary(byte[] value)
        {
            bytes = value == null ? new byte[0] : (byte[])value.Clone();
        }

        public int Length { get { return bytes.Length; } }

        public byte[] ToArray()
        {
            return (byte[])bytes.Clone();
        }

        public static implicit operator Binary(byte[] value)
        {
            return value == null ? null : new Binary(value);
        }
    }
}
