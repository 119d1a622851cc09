// Working replacement for the version-control client: one repository of the store on disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Codice.CM.Common;

namespace PlasticSCM.PlasticVSExtensibility.Commands
{
    /// <summary>
    /// A repository is a folder of the store with one subfolder per item. An item's folder is
    /// named after its '/'-led path (with '%' and '/' escaped, so all items sit side by side and
    /// no item name can clash with the store's own files). It holds item.txt ("type=Text"),
    /// revisions.txt (one "number, date, author" line per revision, tab separated) and a content
    /// file per revision named by its number. Directories have revisions but no content.
    /// </summary>
    internal class Repository
    {
        const string StoreVariable = "VERSIONCONTROL_STORE";
        const string ItemFile = "item.txt";
        const string RevisionsFile = "revisions.txt";
        internal const string RootItem = "/";

        Repository(string store, string name)
        {
            mStore = store;
            mName = name;
            mFolder = Path.Combine(store, name);
        }

        /// <summary>
        /// The setting is read on every use, so a host or a test may point the client at
        /// another store while it runs.
        /// </summary>
        internal static string GetStorePath()
        {
            string path = Environment.GetEnvironmentVariable(StoreVariable);
            if (!String.IsNullOrEmpty(path))
                return Path.GetFullPath(path);

            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".versioncontrol-store");
        }

        internal static bool IsStoreSetExplicitly()
        {
            return !String.IsNullOrEmpty(Environment.GetEnvironmentVariable(StoreVariable));
        }

        internal static Repository Open(string name)
        {
            Repository repository = TryOpen(name);
            if (repository == null)
                throw new DirectoryNotFoundException(String.Format(
                    "The repository '{0}' cannot be reached in the store {1}.",
                    name, GetStorePath()));
            return repository;
        }

        /// <summary>
        /// Null when the store or the repository is missing, for callers that can do without it.
        /// </summary>
        internal static Repository TryOpen(string name)
        {
            Repository repository = new Repository(GetStorePath(), name);
            if (!Directory.Exists(repository.mFolder))
                return null;
            return repository;
        }

        /// <summary>
        /// Creates the store folder and the repository when missing. A new repository starts
        /// with its root directory, so every workspace has a controlled root to update.
        /// </summary>
        internal static Repository OpenOrCreate(string name)
        {
            if (String.IsNullOrEmpty(name) || name == "." || name == ".." ||
                name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException(String.Format("'{0}' is not a valid repository name.", name));

            Repository repository = new Repository(GetStorePath(), name);
            Directory.CreateDirectory(repository.mFolder);
            if (!repository.Exists(RootItem))
                repository.AddRevision(RootItem, EnumRevisionType.Directory, null);
            return repository;
        }

        internal string Name
        {
            get
            {
                return mName;
            }
        }

        internal string Store
        {
            get
            {
                return mStore;
            }
        }

        internal bool Exists(string itemPath)
        {
            return Directory.Exists(GetItemFolder(itemPath));
        }

        /// <summary>
        /// Every item path, sorted, so a directory always comes before what it holds.
        /// </summary>
        internal List<string> GetItemPaths()
        {
            List<string> result = new List<string>();
            foreach (string folder in Directory.GetDirectories(mFolder))
                result.Add(Uri.UnescapeDataString(Path.GetFileName(folder)));
            result.Sort(StringComparer.Ordinal);
            return result;
        }

        internal static bool IsAtOrUnder(string itemPath, string parentItemPath)
        {
            if (itemPath == parentItemPath || parentItemPath == RootItem)
                return true;
            return itemPath.StartsWith(parentItemPath + "/", StringComparison.Ordinal);
        }

        internal EnumRevisionType GetItemType(string itemPath)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(GetItemFolder(itemPath), ItemFile)))
            {
                if (line.StartsWith("type=", StringComparison.Ordinal))
                    return (EnumRevisionType)Enum.Parse(typeof(EnumRevisionType), line.Substring(5));
            }
            return EnumRevisionType.Text;
        }

        internal void SetItemType(string itemPath, EnumRevisionType type)
        {
            File.WriteAllText(Path.Combine(GetItemFolder(itemPath), ItemFile), "type=" + type + "\n");
        }

        internal List<RevisionEntry> GetRevisions(string itemPath)
        {
            List<RevisionEntry> result = new List<RevisionEntry>();
            foreach (string line in File.ReadAllLines(Path.Combine(GetItemFolder(itemPath), RevisionsFile)))
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 3)
                    continue;
                result.Add(new RevisionEntry(
                    int.Parse(fields[0], CultureInfo.InvariantCulture),
                    DateTime.Parse(fields[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                    fields[2]));
            }
            return result;
        }

        internal int GetLastRevision(string itemPath)
        {
            List<RevisionEntry> revisions = GetRevisions(itemPath);
            return revisions.Count == 0 ? 0 : revisions[revisions.Count - 1].Number;
        }

        internal string GetContentPath(string itemPath, int revision)
        {
            return Path.Combine(GetItemFolder(itemPath), revision.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores a new revision of the item, creating the item when it is new, and gives its
        /// number. The content is copied before the revision is listed, so an interrupted
        /// check-in never lists a revision without content.
        /// </summary>
        internal int AddRevision(string itemPath, EnumRevisionType type, string contentFile)
        {
            string folder = GetItemFolder(itemPath);
            bool isNew = !Directory.Exists(folder);

            Directory.CreateDirectory(folder);
            if (isNew)
                SetItemType(itemPath, type);

            int number = isNew ? 1 : GetLastRevision(itemPath) + 1;

            if (contentFile != null)
                File.Copy(contentFile, GetContentPath(itemPath, number), true);

            string line = String.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}",
                number, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture), GetAuthor());
            File.AppendAllLines(Path.Combine(folder, RevisionsFile), new string[] { line });

            return number;
        }

        /// <summary>
        /// Removes the item and, for a directory, everything under it, with their history.
        /// </summary>
        internal void RemoveItem(string itemPath)
        {
            foreach (string path in GetItemPaths())
            {
                if (IsAtOrUnder(path, itemPath))
                    Directory.Delete(GetItemFolder(path), true);
            }
        }

        /// <summary>
        /// Moves the item and everything under it to the new path, history included.
        /// </summary>
        internal void MoveItem(string itemPath, string newItemPath)
        {
            if (Exists(newItemPath))
                throw new IOException(String.Format(
                    "The repository '{0}' already holds {1}.", mName, newItemPath));

            foreach (string path in GetItemPaths())
            {
                if (IsAtOrUnder(path, itemPath))
                    Directory.Move(GetItemFolder(path),
                        GetItemFolder(newItemPath + path.Substring(itemPath.Length)));
            }
        }

        internal static string GetAuthor()
        {
            string user = Environment.GetEnvironmentVariable("VERSIONCONTROL_USER");
            if (!String.IsNullOrEmpty(user))
                return user;
            return Environment.UserName;
        }

        string GetItemFolder(string itemPath)
        {
            return Path.Combine(mFolder, itemPath.Replace("%", "%25").Replace("/", "%2F"));
        }

        string mStore;
        string mName;
        string mFolder;
    }

    internal class RevisionEntry
    {
        internal RevisionEntry(int number, DateTime date, string author)
        {
            Number = number;
            Date = date;
            Author = author;
        }

        internal readonly int Number;
        internal readonly DateTime Date;
        internal readonly string Author;
    }
}
