// Stand-in of the phone's IsolatedStorageSettings: a dictionary written to a file in the isolated store on every change.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : IEnumerable<KeyValuePair<string, object>>
    {
        static IsolatedStorageSettings application;
        static readonly JsonSerializerSettings json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
        readonly Dictionary<string, object> values;
        readonly string path;

        IsolatedStorageSettings(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path), json) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (application == null) application = new IsolatedStorageSettings(IsolatedStoragePath.Combine("__ApplicationSettings.json"));
                return application;
            }
        }

        /// <summary>Forgets the loaded values; the next ApplicationSettings reads the file again (as a new process would).</summary>
        internal static void ResetCache() { application = null; }

        public object this[string key]
        {
            get { return values[key]; }
            // Each change is written to the file at once in this stub; the phone's class keeps
            // changes in memory until Save is called or the app closes.
            set { values[key] = value; Save(); }
        }

        public int Count { get { return values.Count; } }
        public ICollection Keys { get { return values.Keys; } }
        public ICollection Values { get { return values.Values; } }

        public bool Contains(string key) { return values.ContainsKey(key); }

        public void Add(string key, object value)
        {
            values.Add(key, value);
            Save();
        }

        public bool Remove(string key)
        {
            bool removed = values.Remove(key);
            if (removed) Save();
            return removed;
        }

        public void Clear()
        {
            values.Clear();
            Save();
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object v;
            if (values.TryGetValue(key, out v) && (v is T || v == null && default(T) == null))
            {
                value = (T)v;
                return true;
            }
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                value = (T)Convert.ChangeType(v, typeof(T));
                return true;
            }
            value = default(T);
            return false;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(values, json));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }
    }
}
