// Stand-in helper of the phone's isolated store: the folder on this machine that holds it, shared by every stand-in that stores files.
using System.Reflection;

namespace System.IO.IsolatedStorage
{
    public static class IsolatedStoragePath
    {
        private static string root;

        /// <summary>Defaults to the folder behind IsolatedStorageFile.GetUserStoreForApplication(); created if missing.</summary>
        public static string Root
        {
            get
            {
                if (root == null)
                {
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        PropertyInfo p = typeof(IsolatedStorageFile).GetProperty("RootDirectory", BindingFlags.Instance | BindingFlags.NonPublic);
                        root = (string)p.GetValue(store);
                    }
                }
                Directory.CreateDirectory(root);
                return root;
            }
            set { root = value; }
        }

        /// <summary>"isostore:/X.sdf", "Data Source=isostore:/X.sdf;..." or "X.db" to a full path under Root.</summary>
        public static string Combine(string name)
        {
            string s = name.Trim();
            int ds = s.IndexOf("Data Source=", StringComparison.OrdinalIgnoreCase);
            if (ds >= 0)
            {
                s = s.Substring(ds + "Data Source=".Length);
                int semi = s.IndexOf(';');
                if (semi >= 0)
                {
                    s = s.Substring(0, semi);
                }
                s = s.Trim();
            }
            if (s.StartsWith("isostore:", StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring("isostore:".Length);
            }
            return Path.Combine(Root, s.TrimStart('/', '\\'));
        }
    }
}
