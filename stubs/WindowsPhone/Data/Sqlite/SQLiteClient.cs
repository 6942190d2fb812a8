// Stand-in of the C# SQLite client classes (SQLiteConnection, SQLiteCommand, SQLiteException) over Microsoft.Data.Sqlite, the file in the isolated store.
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SQLiteClient
{
    /// <summary>
    /// Wraps Microsoft.Data.Sqlite in a connection and command pair. SQLiteConnection resolves the
    /// file name in the isolated store and opens an unpooled connection. Each SQLiteCommand
    /// execution creates a fresh SqliteCommand on that connection through Run, which refuses to run
    /// before Open and rethrows SqliteException as SQLiteException. Parameters are bound from an
    /// object's public properties of the same name, and query columns fill properties of the same
    /// name, both ignoring case, with values converted by DbValue.
    /// </summary>
    public class SQLiteException : Exception
    {
        public SQLiteException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class SQLiteConnection
    {
        private readonly string path;
        internal SqliteConnection Connection;

        /// <summary>The file name is a path in the isolated store, e.g. "NAME.db".</summary>
        public SQLiteConnection(string fileName)
        {
            path = IsolatedStoragePath.Combine(fileName);
        }

        public void Open()
        {
            try
            {
                SqliteConnection c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
                c.Open();
                Connection = c;
            }
            catch (SqliteException e)
            {
                throw new SQLiteException(e.Message, e);
            }
        }

        public SQLiteCommand CreateCommand(string sql)
        {
            return new SQLiteCommand(this, sql);
        }
    }

    public class SQLiteCommand
    {
        private readonly SQLiteConnection connection;

        internal SQLiteCommand(SQLiteConnection connection, string sql)
        {
            this.connection = connection;
            CommandText = sql;
        }

        public string CommandText { get; set; }

        public int ExecuteNonQuery()
        {
            return Run(cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>Each @name in the text is bound to the object's property of that name (any case); a name with no property binds NULL.</summary>
        public int ExecuteNonQuery<T>(T item)
        {
            return Run(cmd =>
            {
                foreach (string name in Regex.Matches(CommandText, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct())
                {
                    PropertyInfo p = typeof(T).GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                    cmd.Parameters.AddWithValue("@" + name, p == null ? DBNull.Value : DbValue.ToDb(p.GetValue(item)));
                }
                return cmd.ExecuteNonQuery();
            });
        }

        /// <summary>The first column of the first row, converted to T.</summary>
        public T ExecuteScalar<T>()
        {
            return Run(cmd => (T)DbValue.FromDb(cmd.ExecuteScalar(), typeof(T)));
        }

        /// <summary>Each row becomes a new T; a column fills the property of that name (any case).</summary>
        public IEnumerable<T> ExecuteQuery<T>() where T : new()
        {
            return Run(cmd =>
            {
                List<T> list = new List<T>();
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        T item = new T();
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            PropertyInfo p = typeof(T).GetProperty(r.GetName(i), BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                            if (p != null && p.CanWrite)
                            {
                                p.SetValue(item, DbValue.FromDb(r.GetValue(i), p.PropertyType));
                            }
                        }
                        list.Add(item);
                    }
                }
                return list;
            });
        }

        private TResult Run<TResult>(Func<SqliteCommand, TResult> action)
        {
            if (connection.Connection == null)
            {
                throw new SQLiteException("Database is not open.", null);
            }
            try
            {
                using (SqliteCommand cmd = connection.Connection.CreateCommand())
                {
                    cmd.CommandText = CommandText;
                    return action(cmd);
                }
            }
            catch (SqliteException e)
            {
                throw new SQLiteException(e.Message, e);
            }
        }
    }
}

namespace Community.CsharpSqlite.SQLiteClient { internal class NamespaceHolder { } }
namespace Community.CsharpSqlite.WP.SQLiteClient { internal class NamespaceHolder { } }
