/*
 * Holds one in-memory list of users behind a lazily built single instance; each entry has an
 * open-API part, an internal part, or both. The constructor loads the list from the isolated store
 * and makes the last stored user current. SaveJsonLoginUser adds or updates entries and moves the
 * current user. SaveJsonAccount writes the list back with the current user placed last, so the
 * next load picks it again. In memory the tokens and password are plain; the _Aes fields are
 * filled only while saving and read only while loading.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using TalbeVo.Model.JObjectDefine;

namespace TalbeVo
{
    /// <summary>
    /// Keeps the signed-in users and their tokens. The account is held in memory and written to
    /// the isolated store by SaveJsonAccount; the tokens and password are stored only
    /// AES-encrypted with a key drawn from the device id.
    /// </summary>
    public class DataMgr
    {
        const string AccountFile = "JsonAccount.dat";
        const string CacheFolder = "Caches";
        /// <summary>
        /// Built on the first call to getInstance; every caller then shares this one list and one
        /// current user.
        /// </summary>
        static DataMgr instance;

        JAccount account;
        /// <summary>
        /// Empty means there is no current user. Find treats an empty name as no match, so the
        /// Current* getters then return empty strings.
        /// </summary>
        string currentUsername = "";

        public static DataMgr getInstance()
        {
            if (instance == null)
            {
                instance = new DataMgr();
            }
            return instance;
        }

        private DataMgr()
        {
            account = LoadAccount();
            // The last stored entry is the one SaveJsonAccount wrote last, which is the user that
            // was current when it ran.
            JUserInfor last = account.Users.LastOrDefault();
            if (last != null)
            {
                currentUsername = last.OpenUser != null ? last.OpenUser.LID : last.InnerUser.LID;
            }
        }

        public string CurrentUsername
        {
            get { return currentUsername; }
        }

        public string CurrentUserID
        {
            get
            {
                JUserInfor info = Find(currentUsername);
                if (info == null)
                {
                    return "";
                }
                // The open-API id wins when it is present and not empty. Otherwise the internal
                // Uid is used, and "" when neither is set.
                if (info.OpenUser != null && !string.IsNullOrEmpty(info.OpenUser.Id))
                {
                    return info.OpenUser.Id;
                }
                return info.InnerUser != null && info.InnerUser.Uid != null ? info.InnerUser.Uid : "";
            }
        }

        public string CurrentGSID
        {
            get
            {
                JUserInfor info = Find(currentUsername);
                return info != null && info.InnerUser != null && info.InnerUser.Gsid != null ? info.InnerUser.Gsid : "";
            }
        }

        public void GetCurrentTokenInfo(out string accessToken, out string accessTokenSecret)
        {
            JUserInfor info = Find(currentUsername);
            accessToken = info != null && info.OpenUser != null && info.OpenUser.accessToken != null ? info.OpenUser.accessToken : "";
            accessTokenSecret = info != null && info.OpenUser != null && info.OpenUser.accessTokenSecrect != null ? info.OpenUser.accessTokenSecrect : "";
        }

        /// <summary>
        /// The stored entry of a user; an empty one (with an empty OpenUser) when none is stored.
        /// </summary>
        public JUserInfor GetJsonUserInfo(string username)
        {
            JUserInfor info = Find(username);
            if (info == null)
            {
                // With no stored entry, the placeholder's LID is "" rather than the given
                // username. It is not added to the list, so nothing is kept.
                info = new JUserInfor() { OpenUser = new JUser() { LID = "", accessToken = "", accessTokenSecrect = "" } };
            }
            if (info.OpenUser == null)
            {
                // A stored entry that has only an internal user gets an OpenUser attached here,
                // and that change stays in the list.
                info.OpenUser = new JUser() { LID = username, accessToken = "", accessTokenSecrect = "" };
            }
            return info;
        }

        /// <summary>
        /// Keeps the open-API user as the current one; with onlyIfStored true, only an already
        /// stored user is updated.
        /// </summary>
        public void SaveJsonLoginUser(JUser user, bool onlyIfStored)
        {
            // The lookup matches the LID of either part. An open-API user whose LID equals a
            // stored internal user's LID therefore joins that entry instead of adding a second
            // one.
            JUserInfor info = Find(user.LID);
            if (info == null)
            {
                if (onlyIfStored)
                {
                    return;
                }
                info = new JUserInfor();
                account.Users.Add(info);
            }
            info.OpenUser = user;
            // The current user moves only when the entry was updated or added; the early return
            // leaves it as it was.
            currentUsername = user.LID;
        }

        public void SaveJsonLoginUser(NetDefine.InnerUser user, bool onlyIfStored)
        {
            JUserInfor info = Find(user.LID);
            if (info == null)
            {
                if (onlyIfStored)
                {
                    return;
                }
                info = new JUserInfor();
                account.Users.Add(info);
            }
            // Only these six fields are copied into the stored form. The lookup and the early
            // return work as in the open-API overload.
            info.InnerUser = new JInnerUser() { LID = user.LID, Gsid = user.Gsid, Sid = user.Sid, Status = user.Status, Uid = user.Uid, Nick = user.Nick };
            currentUsername = user.LID;
        }

        /// <summary>
        /// Writes the users marked AutoSave to the isolated store, tokens and password encrypted; the current user last, so the next start picks it.
        /// </summary>
        public void SaveJsonAccount()
        {
            JAccount stored = new JAccount();
            // Entries without an OpenUser are always written; others only when AutoSave is set.
            // Ordering by the bool puts false before true, and OrderBy keeps the original order
            // among equal keys, so only the current user moves to the end. For example, users A, B
            // and C with B current are written as A, C, B.
            foreach (JUserInfor info in account.Users.Where(u => u.OpenUser == null || u.OpenUser.AutoSave).OrderBy(u => u == Find(currentUsername)))
            {
                if (info.OpenUser != null)
                {
                    // The encrypted copies are set on the in-memory objects themselves before they
                    // are serialized.
                    info.OpenUser.accessToken_Aes = Encrypt(info.OpenUser.accessToken);
                    info.OpenUser.accessTokenSecrect_Aes = Encrypt(info.OpenUser.accessTokenSecrect);
                    info.OpenUser.LPW_Aes = Encrypt(info.OpenUser.LPW);
                }
                if (info.InnerUser != null)
                {
                    info.InnerUser.Gsid_Aes = Encrypt(info.InnerUser.Gsid);
                }
                stored.Users.Add(info);
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(AccountFile)))
            {
                writer.Write(JsonConvert.SerializeObject(stored));
            }
        }

        /// <summary>
        /// Deletes the cached replies of a request type; key narrows them to one owner, "" means all.
        /// </summary>
        public void DeleteCaches(NetDefine.ServiceType type, string key)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(CacheFolder))
                {
                    return;
                }
                // The pattern is folder/Type_key*. For example, FRIENDS_TIMELINE with key 42
                // matches Caches/FRIENDS_TIMELINE_42 followed by anything, and an empty key
                // matches every file of that type. GetFileNames returns bare names, hence the
                // folder prefix on delete.
                foreach (string name in store.GetFileNames(CacheFolder + "/" + type + "_" + key + "*"))
                {
                    store.DeleteFile(CacheFolder + "/" + name);
                }
            }
        }

        /// <summary>
        /// Forgets the current user of this session; stored users stay.
        /// </summary>
        public void ClearTempData()
        {
            currentUsername = "";
        }

        /// <summary>
        /// Drops the users that were signed in without AutoSave.
        /// </summary>
        public void ClearTempUsers()
        {
            // Only entries that have an OpenUser are tested, so entries holding just an internal
            // user stay. Nothing is written to the store here.
            account.Users.RemoveAll(u => u.OpenUser != null && !u.OpenUser.AutoSave);
        }

        private JUserInfor Find(string username)
        {
            // Null and empty names never match, even when a stored entry has an empty LID.
            if (string.IsNullOrEmpty(username))
            {
                return null;
            }
            return account.Users.FirstOrDefault(u => (u.OpenUser != null && u.OpenUser.LID == username) || (u.InnerUser != null && u.InnerUser.LID == username));
        }

        private JAccount LoadAccount()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(AccountFile))
                {
                    return new JAccount();
                }
                using (StreamReader reader = new StreamReader(store.OpenFile(AccountFile, FileMode.Open)))
                {
                    // A file that deserializes to null gives an empty account. Each stored user
                    // then gets its plain fields back from the _Aes copies; a missing copy
                    // decrypts to "".
                    JAccount stored = JsonConvert.DeserializeObject<JAccount>(reader.ReadToEnd()) ?? new JAccount();
                    foreach (JUserInfor info in stored.Users)
                    {
                        if (info.OpenUser != null)
                        {
                            info.OpenUser.accessToken = Decrypt(info.OpenUser.accessToken_Aes);
                            info.OpenUser.accessTokenSecrect = Decrypt(info.OpenUser.accessTokenSecrect_Aes);
                            info.OpenUser.LPW = Decrypt(info.OpenUser.LPW_Aes);
                        }
                        if (info.InnerUser != null)
                        {
                            info.InnerUser.Gsid = Decrypt(info.InnerUser.Gsid_Aes);
                        }
                    }
                    return stored;
                }
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // The key is the SHA-256 of the device id, so it is 32 bytes (AES-256) and the stored
            // file depends on the id read here. When the property is not a byte array, an empty
            // array is hashed instead.
            byte[] device = Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[] ?? new byte[0];
            byte[] key = SHA256.HashData(device);
            aes.Key = key;
            // The IV is the first 16 of the key's 32 bytes. Encrypt and Decrypt rebuild it the
            // same way, which they need in order to agree.
            aes.IV = key.Take(16).ToArray();
            return aes;
        }

        private static byte[] Encrypt(string plain)
        {
            using (Aes aes = CreateAes())
            {
                // Null is encrypted as the empty string. EncryptCbc pads with PKCS7 by default, so
                // the cipher text is a whole number of 16-byte blocks: 16 bytes even for empty
                // input.
                return aes.EncryptCbc(Encoding.UTF8.GetBytes(plain ?? ""), aes.IV);
            }
        }

        private static string Decrypt(byte[] cipher)
        {
            // An entry with no stored copy decrypts to "", the same as an empty value.
            if (cipher == null)
            {
                return "";
            }
            using (Aes aes = CreateAes())
            {
                return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, aes.IV));
            }
        }
    }
}
