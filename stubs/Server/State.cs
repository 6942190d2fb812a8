// Stand-in's memory: what the servers were told (accounts and tokens, posts, reminders and switches, tiles, feedback, play and favourite counts, the Weibo site), kept in a file read at the start and written on each change.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Server
{
    public sealed class ServerState
    {
        public List<string> Feedback { get; set; } = new List<string>();
        public List<TileRegistration> Tiles { get; set; } = new List<TileRegistration>();
        public Dictionary<string, List<Reminder>> Reminders { get; set; } = new Dictionary<string, List<Reminder>>();
        public Dictionary<string, string> Switches { get; set; } = new Dictionary<string, string>();
        public List<SocialPost> Posts { get; set; } = new List<SocialPost>();
        public List<StandInServer.Account> Accounts { get; set; } = new List<StandInServer.Account>();
        /// <summary>Token (or refresh token, or service|client) to the account's id.</summary>
        public Dictionary<string, long> Tokens { get; set; } = new Dictionary<string, long>();
        public Dictionary<string, long> Refresh { get; set; } = new Dictionary<string, long>();
        public Dictionary<string, long> Clients { get; set; } = new Dictionary<string, long>();
        /// <summary>Video id to its play and favourite counts.</summary>
        public Dictionary<ulong, ulong[]> Counts { get; set; } = new Dictionary<ulong, ulong[]>();
        public WeiboSite Weibo { get; set; } = new WeiboSite();
    }

    public sealed partial class StandInServer
    {
        private static readonly JsonSerializerOptions s_StateJson = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        private ServerState m_State = new ServerState();
        private string m_StateFile;
        private string m_Saved;

        private List<string> m_Feedback { get { return m_State.Feedback; } }
        private List<TileRegistration> m_Tiles { get { return m_State.Tiles; } }
        private Dictionary<string, List<Reminder>> m_Reminders { get { return m_State.Reminders; } }
        private Dictionary<string, string> m_Switches { get { return m_State.Switches; } }
        private List<SocialPost> m_Posts { get { return m_State.Posts; } }
        private List<Account> m_Accounts { get { return m_State.Accounts; } }
        private WeiboSite Weibo { get { return m_State.Weibo; } }

        /// <summary>Reads what an earlier run kept in the file, if any; from then on each change is written there.</summary>
        private void LoadState(string file)
        {
            m_StateFile = file;
            if (file == null || !File.Exists(file))
            {
                return;
            }
            m_Saved = File.ReadAllText(file);
            m_State = JsonSerializer.Deserialize<ServerState>(m_Saved, s_StateJson);
            foreach (KeyValuePair<ulong, ulong[]> c in m_State.Counts)
            {
                Video v = Catalogue.Video(c.Key);
                if (v != null)
                {
                    v.PlayCount = c.Value[0];
                    v.SaveCount = c.Value[1];
                }
            }
        }

        /// <summary>Writes the state when it differs from what the file holds.</summary>
        private void SaveState()
        {
            if (m_StateFile == null)
            {
                return;
            }
            lock (m_Gate)
            {
                m_State.Counts = Catalogue.Videos.ToDictionary(v => v.Id, v => new[] { v.PlayCount, v.SaveCount });
                string text = JsonSerializer.Serialize(m_State, s_StateJson);
                if (text != m_Saved)
                {
                    File.WriteAllText(m_StateFile, text);
                    m_Saved = text;
                }
            }
        }
    }
}
