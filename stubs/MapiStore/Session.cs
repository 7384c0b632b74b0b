/*
 * Stand-in for the MAPI subsystem: the session (IMAPISession) and the profiles (IProfAdmin). A
 * profile names the folder of its store: one set by the host with Profiles.SetStorePath, else
 * $MAPISTORE_PATH for every profile, else ~/.local/share/MapiStore/<profile>. Logging on with no
 * profile name or with "@SHARED" uses the default profile (the one the host is running).
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MapiStore
{
    public static class Profiles
    {
        static readonly Dictionary<string, string> s_paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static string s_defaultProfile = "Outlook";

        public static string DefaultProfile
        {
            get { return s_defaultProfile; }
            set { s_defaultProfile = value; }
        }

        /// <summary>Points a profile at the folder of its store.</summary>
        public static void SetStorePath(string profile, string directory)
        {
            lock (s_paths)
            {
                s_paths[profile] = Path.GetFullPath(directory);
            }
        }

        public static string GetStorePath(string profile)
        {
            lock (s_paths)
            {
                string path;
                if (s_paths.TryGetValue(profile, out path))
                {
                    return path;
                }
            }
            string fromEnvironment = Environment.GetEnvironmentVariable("MAPISTORE_PATH");
            if (!string.IsNullOrEmpty(fromEnvironment))
            {
                return Path.GetFullPath(fromEnvironment);
            }
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MapiStore"), profile);
        }

        public static string[] Names
        {
            get
            {
                lock (s_paths)
                {
                    List<string> names = new List<string>(s_paths.Keys);
                    if (!s_paths.ContainsKey(s_defaultProfile))
                    {
                        names.Insert(0, s_defaultProfile);
                    }
                    return names.ToArray();
                }
            }
        }

        /// <summary>Rows: PR_DISPLAY_NAME, PR_DEFAULT_PROFILE.</summary>
        public static Table GetProfileTable()
        {
            List<IPropertySource> rows = new List<IPropertySource>();
            foreach (string name in Names)
            {
                rows.Add(new PropertyRow().Set(PropTag.PR_DISPLAY_NAME, name)
                    .Set(PropTag.PR_DEFAULT_PROFILE, string.Equals(name, s_defaultProfile, StringComparison.OrdinalIgnoreCase)));
            }
            return new Table(rows);
        }
    }

    public sealed class Session : IDisposable
    {
        readonly string m_profile;

        Session(string profile)
        {
            m_profile = profile;
        }

        public static Session Logon(string profileName)
        {
            if (string.IsNullOrEmpty(profileName) || profileName == "@SHARED")
            {
                profileName = Profiles.DefaultProfile;
            }
            return new Session(profileName);
        }

        public string ProfileName
        {
            get { return m_profile; }
        }

        public Store OpenDefaultStore()
        {
            return Store.Open(Profiles.GetStorePath(m_profile));
        }

        /// <summary>The profile's store when the entry id names it; otherwise null.</summary>
        public Store OpenStore(byte[] storeEntryId)
        {
            Store store = OpenDefaultStore();
            return Store.CompareEntryIds(store.EntryId, storeEntryId) ? store : null;
        }

        /// <summary>Rows: PR_ENTRYID, PR_DISPLAY_NAME, PR_DEFAULT_STORE, PR_RECORD_KEY.</summary>
        public Table GetMsgStoresTable()
        {
            Store store = OpenDefaultStore();
            return new Table(new IPropertySource[]
            {
                new PropertyRow().Set(PropTag.PR_ENTRYID, store.EntryId).Set(PropTag.PR_DISPLAY_NAME, store.DisplayName)
                    .Set(PropTag.PR_DEFAULT_STORE, true).Set(PropTag.PR_RECORD_KEY, store.StoreGuid.ToByteArray()),
            });
        }

        /// <summary>Rows: PR_RESOURCE_TYPE, PR_DISPLAY_NAME (the subsystem row names the profile).</summary>
        public Table GetStatusTable()
        {
            Store store = OpenDefaultStore();
            return new Table(new IPropertySource[]
            {
                new PropertyRow().Set(PropTag.PR_RESOURCE_TYPE, PropTag.MAPI_SUBSYSTEM).Set(PropTag.PR_DISPLAY_NAME, m_profile),
                new PropertyRow().Set(PropTag.PR_RESOURCE_TYPE, PropTag.MAPI_STORE_PROVIDER).Set(PropTag.PR_DISPLAY_NAME, store.DisplayName),
            });
        }

        public void Dispose()
        {
        }
    }
}
