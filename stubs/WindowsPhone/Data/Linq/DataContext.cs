// Stand-in of LINQ to SQL (System.Data.Linq): DataContext and Table<T> over a SQLite file in the isolated store; queries run as LINQ to objects.
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace System.Data.Linq
{
    /// <summary>
    /// Maps attributed entity classes to SQLite tables through reflection. Each entity type gets a
    /// Table&lt;T&gt; that caches loaded objects by key, keeps a snapshot of their stored values
    /// and queues inserts and deletes. SubmitChanges runs every table's deletes, inserts and
    /// changed-value updates in one transaction. Only after the commit does it record generated
    /// keys, versions and new snapshots. Every read or write opens its own unpooled connection.
    /// </summary>
    public class DataContext : IDisposable
    {
        private readonly string path;
        private readonly Dictionary<Type, ITableState> tables = new Dictionary<Type, ITableState>();

        /// <summary>"isostore:/NAME.sdf" or "Data Source=isostore:/NAME.sdf"; fills the context's Table&lt;T&gt; fields and properties.</summary>
        public DataContext(string connectionString)
        {
            path = IsolatedStoragePath.Combine(connectionString);
            MethodInfo getTable = typeof(DataContext).GetMethod("GetTable");
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                {
                    f.SetValue(this, getTable.MakeGenericMethod(f.FieldType.GetGenericArguments()[0]).Invoke(this, null));
                }
            }
            foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (p.CanWrite && p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(Table<>))
                {
                    p.SetValue(this, getTable.MakeGenericMethod(p.PropertyType.GetGenericArguments()[0]).Invoke(this, null));
                }
            }
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            ITableState t;
            if (!tables.TryGetValue(typeof(TEntity), out t))
            {
                t = new Table<TEntity>(this);
                tables[typeof(TEntity)] = t;
            }
            return (Table<TEntity>)t;
        }

        public bool DatabaseExists()
        {
            return File.Exists(path);
        }

        public void CreateDatabase()
        {
            if (File.Exists(path))
            {
                throw new IOException("Database already exists: " + path);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (SqliteConnection c = Open(SqliteOpenMode.ReadWriteCreate))
            {
                foreach (ITableState t in tables.Values)
                {
                    Execute(c, null, t.Meta.CreateSql());
                }
            }
        }

        public void DeleteDatabase()
        {
            foreach (ITableState t in tables.Values)
            {
                t.Clear();
            }
            File.Delete(path);
        }

        /// <summary>Deletes, inserts and updates in one transaction; objects learn their generated keys after it commits.</summary>
        public void SubmitChanges()
        {
            List<Action> done = new List<Action>();
            using (SqliteConnection c = Open(SqliteOpenMode.ReadWrite))
            using (SqliteTransaction tx = c.BeginTransaction())
            {
                foreach (ITableState t in tables.Values)
                {
                    t.Submit(c, tx, done);
                }
                tx.Commit();
            }
            foreach (Action a in done)
            {
                a();
            }
        }

        /// <summary>
        /// Releases nothing, since every operation opens and closes its own connection, so a
        /// disposed context keeps working here, whereas LINQ to SQL throws ObjectDisposedException
        /// when a disposed context is used.
        /// </summary>
        public void Dispose()
        {
        }

        internal SqliteConnection Open(SqliteOpenMode mode)
        {
            SqliteConnectionStringBuilder b = new SqliteConnectionStringBuilder { DataSource = path, Mode = mode, Pooling = false };
            SqliteConnection c = new SqliteConnection(b.ToString());
            c.Open();
            return c;
        }

        internal static SqliteCommand Command(SqliteConnection c, SqliteTransaction tx, string sql, IList<object> args)
        {
            SqliteCommand cmd = c.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = sql;
            for (int i = 0; args != null && i < args.Count; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            }
            return cmd;
        }

        internal static int Execute(SqliteConnection c, SqliteTransaction tx, string sql, IList<object> args = null)
        {
            using (SqliteCommand cmd = Command(c, tx, sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }
    }

    internal interface ITableState
    {
        MetaTable Meta { get; }
        void Submit(SqliteConnection c, SqliteTransaction tx, List<Action> done);
        void Clear();
    }

    public sealed class Table<TEntity> : IQueryable<TEntity>, ITableState where TEntity : class
    {
        private readonly DataContext context;
        private readonly MetaTable meta = new MetaTable(typeof(TEntity));
        private readonly IQueryable<TEntity> query;
        private readonly Dictionary<string, TEntity> identity = new Dictionary<string, TEntity>();
        private readonly Dictionary<TEntity, object[]> originals = new Dictionary<TEntity, object[]>(ReferenceEqualityComparer.Instance);
        private readonly List<TEntity> inserts = new List<TEntity>();
        private readonly List<TEntity> deletes = new List<TEntity>();

        internal Table(DataContext context)
        {
            this.context = context;
            // Every enumeration of the table or of a query over it reads all rows with SELECT *
            // and filters them in memory, whereas LINQ to SQL translates the query expression into
            // SQL that runs in the database.
            query = new EnumerableQuery<TEntity>(new Rows(this));
        }

        MetaTable ITableState.Meta { get { return meta; } }
        public Type ElementType { get { return typeof(TEntity); } }
        public Expression Expression { get { return query.Expression; } }
        public IQueryProvider Provider { get { return query.Provider; } }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return Load().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Load().GetEnumerator();
        }

        public void InsertOnSubmit(TEntity entity)
        {
            // A null entity is queued here as it is, whereas LINQ to SQL throws
            // ArgumentNullException.
            deletes.Remove(entity);
            if (!inserts.Contains(entity))
            {
                inserts.Add(entity);
            }
        }

        public void InsertAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            foreach (TSubEntity e in entities.ToList())
            {
                InsertOnSubmit(e);
            }
        }

        /// <summary>An entity still waiting to be inserted is just dropped from the inserts.</summary>
        public void DeleteOnSubmit(TEntity entity)
        {
            // An entity that this table never loaded or inserted is silently ignored, whereas LINQ
            // to SQL throws InvalidOperationException for an entity that is not attached.
            if (!inserts.Remove(entity) && originals.ContainsKey(entity) && !deletes.Contains(entity))
            {
                deletes.Add(entity);
            }
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            foreach (TSubEntity e in entities.ToList())
            {
                DeleteOnSubmit(e);
            }
        }

        /// <summary>Reads every row; rows already read by this context come back as the same objects.</summary>
        private List<TEntity> Load()
        {
            List<TEntity> list = new List<TEntity>();
            using (SqliteConnection c = context.Open(SqliteOpenMode.ReadWrite))
            using (SqliteCommand cmd = DataContext.Command(c, null, "SELECT * FROM [" + meta.Name + "]", null))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        row[r.GetName(i)] = r.GetValue(i);
                    }
                    string key = MetaTable.KeyOf(meta.Keys.Select(k => row[k.Name]));
                    TEntity e;
                    if (!identity.TryGetValue(key, out e))
                    {
                        e = (TEntity)meta.Materialize(row);
                        identity[key] = e;
                        originals[e] = meta.Values(e);
                    }
                    list.Add(e);
                }
            }
            return list;
        }

        void ITableState.Submit(SqliteConnection c, SqliteTransaction tx, List<Action> done)
        {
            foreach (TEntity e in deletes.ToList())
            {
                object[] old = originals[e];
                // A delete that matches no row passes silently, whereas LINQ to SQL throws
                // ChangeConflictException.
                DataContext.Execute(c, tx, "DELETE FROM [" + meta.Name + "] WHERE " + meta.KeyWhere(0), meta.Keys.Select(k => old[k.Index]).ToList());
                done.Add(() => { deletes.Remove(e); Forget(e); });
            }
            foreach (TEntity e in inserts.ToList())
            {
                meta.SetDiscriminator(e);
                List<MetaColumn> cols = meta.Columns.Where(k => k.AppliesTo(e.GetType()) && !k.Attr.IsDbGenerated).ToList();
                object version = meta.NewVersion();
                List<object> args = cols.Select(k => k.Attr.IsVersion ? version : DbValue.ToDb(k.Get(e))).ToList();
                DataContext.Execute(c, tx, "INSERT INTO [" + meta.Name + "] (" + string.Join(",", cols.Select(k => "[" + k.Name + "]"))
                    + ") VALUES (" + string.Join(",", cols.Select((k, i) => "@p" + i)) + ")", args);
                object id = null;
                if (meta.Generated != null)
                {
                    using (SqliteCommand cmd = DataContext.Command(c, tx, "SELECT last_insert_rowid()", null))
                    {
                        id = cmd.ExecuteScalar();
                    }
                }
                done.Add(() =>
                {
                    inserts.Remove(e);
                    if (meta.Generated != null)
                    {
                        meta.Generated.Set(e, DbValue.FromDb(id, meta.Generated.Type));
                    }
                    meta.SetVersion(e, version);
                    Track(e);
                });
            }
            foreach (KeyValuePair<TEntity, object[]> t in originals.ToList())
            {
                TEntity e = t.Key;
                object[] now = meta.Values(e);
                List<MetaColumn> changed = meta.Columns.Where(k => k.AppliesTo(e.GetType()) && !MetaTable.Same(now[k.Index], t.Value[k.Index])).ToList();
                if (changed.Count == 0 || deletes.Contains(e))
                {
                    continue;
                }
                object version = meta.NewVersion();
                List<MetaColumn> set = changed.Where(k => !k.Attr.IsVersion).Concat(meta.Columns.Where(k => k.Attr.IsVersion)).ToList();
                List<object> args = set.Select(k => k.Attr.IsVersion ? version : now[k.Index]).ToList();
                args.AddRange(meta.Keys.Select(k => t.Value[k.Index]));
                // The WHERE clause holds only the old keys, never the old version, and the
                // affected-row count is not checked. A row changed elsewhere is overwritten and a
                // missing row is skipped without error, whereas LINQ to SQL throws
                // ChangeConflictException.
                DataContext.Execute(c, tx, "UPDATE [" + meta.Name + "] SET " + string.Join(",", set.Select((k, i) => "[" + k.Name + "]=@p" + i))
                    + " WHERE " + meta.KeyWhere(set.Count), args);
                done.Add(() => { meta.SetVersion(e, version); Forget(e); Track(e); });
            }
        }

        void ITableState.Clear()
        {
            identity.Clear();
            originals.Clear();
            inserts.Clear();
            deletes.Clear();
        }

        private void Track(TEntity e)
        {
            object[] values = meta.Values(e);
            identity[MetaTable.KeyOf(meta.Keys.Select(k => values[k.Index]))] = e;
            originals[e] = values;
        }

        private void Forget(TEntity e)
        {
            object[] old = originals[e];
            identity.Remove(MetaTable.KeyOf(meta.Keys.Select(k => old[k.Index])));
            originals.Remove(e);
        }

        private class Rows : IEnumerable<TEntity>
        {
            private readonly Table<TEntity> table;

            public Rows(Table<TEntity> table)
            {
                this.table = table;
            }

            public IEnumerator<TEntity> GetEnumerator()
            {
                return table.Load().GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }

    internal class MetaColumn
    {
        public string Name;
        public int Index;
        public Type Type;
        public Type DeclaringType;
        public ColumnAttribute Attr;
        public MemberInfo Member;

        public bool AppliesTo(Type t)
        {
            return DeclaringType.IsAssignableFrom(t);
        }

        public object Get(object e)
        {
            return Member is FieldInfo ? ((FieldInfo)Member).GetValue(e) : ((PropertyInfo)Member).GetValue(e);
        }

        public void Set(object e, object value)
        {
            if (Member is FieldInfo)
            {
                ((FieldInfo)Member).SetValue(e, value);
            }
            else
            {
                ((PropertyInfo)Member).SetValue(e, value);
            }
        }
    }

    /// <summary>Mapping of one entity hierarchy to one table: the root's [Table], the [Column]s of the root and of every mapped subclass.</summary>
    internal class MetaTable
    {
        private static long versionCounter = DateTime.UtcNow.Ticks;

        public Type Root;
        public string Name;
        public List<MetaColumn> Columns = new List<MetaColumn>();
        public List<MetaColumn> Keys;
        public MetaColumn Generated;
        public MetaColumn Discriminator;
        public List<InheritanceMappingAttribute> Mappings;

        public MetaTable(Type root)
        {
            Root = root;
            TableAttribute table = root.GetCustomAttribute<TableAttribute>();
            Name = table != null && table.Name != null ? table.Name : root.Name;
            Mappings = root.GetCustomAttributes<InheritanceMappingAttribute>().ToList();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type type in new[] { root }.Concat(Mappings.Select(m => m.Type)))
            {
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MemberInfo m in t.GetFields(flags).Cast<MemberInfo>().Concat(t.GetProperties(flags)))
                    {
                        ColumnAttribute a = m.GetCustomAttribute<ColumnAttribute>();
                        string name = a == null ? null : a.Name ?? m.Name;
                        if (a == null || Columns.Any(k => k.Name == name))
                        {
                            continue;
                        }
                        MemberInfo access = a.Storage != null ? (MemberInfo)t.GetField(a.Storage, flags) : m;
                        Columns.Add(new MetaColumn
                        {
                            Name = name, Index = Columns.Count, Attr = a, Member = access, DeclaringType = t,
                            Type = m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType
                        });
                    }
                }
            }
            Generated = Columns.FirstOrDefault(k => k.Attr.IsDbGenerated && DbValue.SqlType(k.Type) == "INTEGER");
            Discriminator = Columns.FirstOrDefault(k => k.Attr.IsDiscriminator);
            Keys = Columns.Where(k => k.Attr.IsPrimaryKey).ToList();
            if (Keys.Count == 0)
            {
                Keys = Generated != null ? new List<MetaColumn> { Generated } : Columns;
            }
        }

        public string CreateSql()
        {
            List<string> defs = Columns.Select(k => "[" + k.Name + "] " + DbValue.SqlType(k.Type)
                + (k == Generated ? " PRIMARY KEY AUTOINCREMENT" : k.Attr.CanBeNull ? "" : " NOT NULL")).ToList();
            List<MetaColumn> pk = Columns.Where(k => k.Attr.IsPrimaryKey).ToList();
            if (Generated == null && pk.Count > 0)
            {
                defs.Add("PRIMARY KEY (" + string.Join(",", pk.Select(k => "[" + k.Name + "]")) + ")");
            }
            return "CREATE TABLE [" + Name + "] (" + string.Join(", ", defs) + ")";
        }

        public string KeyWhere(int firstArg)
        {
            return string.Join(" AND ", Keys.Select((k, i) => "[" + k.Name + "]=@p" + (firstArg + i)));
        }

        /// <summary>The row's discriminator picks the class; an unknown code gives the default mapping.</summary>
        public object Materialize(Dictionary<string, object> row)
        {
            InheritanceMappingAttribute def = Mappings.FirstOrDefault(m => m.IsDefault);
            Type type = def != null ? def.Type : Root;
            if (Discriminator != null)
            {
                string code = Convert.ToString(row[Discriminator.Name], Globalization.CultureInfo.InvariantCulture);
                InheritanceMappingAttribute hit = Mappings.FirstOrDefault(m => Convert.ToString(m.Code, Globalization.CultureInfo.InvariantCulture) == code);
                if (hit != null)
                {
                    type = hit.Type;
                }
            }
            object e = Activator.CreateInstance(type, true);
            foreach (MetaColumn k in Columns.Where(k => k.AppliesTo(type)))
            {
                object v;
                if (row.TryGetValue(k.Name, out v))
                {
                    k.Set(e, DbValue.FromDb(v, k.Type));
                }
            }
            return e;
        }

        /// <summary>An inserted object's discriminator is the code of its class.</summary>
        public void SetDiscriminator(object e)
        {
            InheritanceMappingAttribute hit = Mappings.FirstOrDefault(m => m.Type == e.GetType());
            if (Discriminator != null && hit != null)
            {
                Discriminator.Set(e, DbValue.FromDb(DbValue.ToDb(hit.Code), Discriminator.Type));
            }
        }

        public object NewVersion()
        {
            return BitConverter.GetBytes(Interlocked.Increment(ref versionCounter));
        }

        public void SetVersion(object e, object version)
        {
            foreach (MetaColumn k in Columns.Where(k => k.Attr.IsVersion))
            {
                k.Set(e, DbValue.FromDb(version, k.Type));
            }
        }

        /// <summary>Stored form of every column (DBNull for columns the object's class does not have).</summary>
        public object[] Values(object e)
        {
            return Columns.Select(k => k.AppliesTo(e.GetType()) ? DbValue.ToDb(k.Get(e)) : DBNull.Value).ToArray();
        }

        public static bool Same(object a, object b)
        {
            return a is byte[] && b is byte[] ? ((byte[])a).SequenceEqual((byte[])b) : Equals(a, b);
        }

        public static string KeyOf(IEnumerable<object> values)
        {
            return string.Join("\u0001", values.Select(v => v is byte[] ? Convert.ToBase64String((byte[])v) : Convert.ToString(v, Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
