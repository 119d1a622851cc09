// Working replacement for the version-control client: the marker folder that makes a folder a
// workspace.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Codice.CM.Common;

namespace PlasticSCM.PlasticVSExtensibility.Commands
{
    /// <summary>
    /// The marker folder holds workspace.txt ("name=", "repository=") and items.txt, one line
    /// per loaded item: its '/'-led path, the loaded revision, its type and "checkedout" or
    /// "checkedin", tab separated. The type is kept here too, so the workspace can still answer
    /// while the store is out of reach.
    /// </summary>
    internal class WorkspaceMarker
    {
        internal const string MarkerFolder = ".vcworkspace";
        const string WorkspaceFile = "workspace.txt";
        const string ItemsFile = "items.txt";
        const string CheckedOutState = "checkedout";
        const string CheckedInState = "checkedin";

        WorkspaceMarker(string root)
        {
            mRoot = root;
        }

        /// <summary>
        /// The folder at or above the path that holds a marker, or null outside any workspace.
        /// </summary>
        internal static string FindRoot(string fullPath)
        {
            string folder = fullPath;
            while (!String.IsNullOrEmpty(folder))
            {
                if (Directory.Exists(Path.Combine(folder, MarkerFolder)))
                    return folder;
                folder = Path.GetDirectoryName(folder);
            }
            return null;
        }

        internal static WorkspaceMarker Load(string root)
        {
            WorkspaceMarker marker = new WorkspaceMarker(root);
            string folder = Path.Combine(root, MarkerFolder);

            foreach (string line in File.ReadAllLines(Path.Combine(folder, WorkspaceFile)))
            {
                if (line.StartsWith("name=", StringComparison.Ordinal))
                    marker.mName = line.Substring(5);
                if (line.StartsWith("repository=", StringComparison.Ordinal))
                    marker.mRepository = line.Substring(11);
            }

            foreach (string line in File.ReadAllLines(Path.Combine(folder, ItemsFile)))
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 4)
                    continue;
                LoadedItem item = new LoadedItem();
                item.Revision = int.Parse(fields[1], CultureInfo.InvariantCulture);
                item.Type = (EnumRevisionType)Enum.Parse(typeof(EnumRevisionType), fields[2]);
                item.CheckedOut = (fields[3] == CheckedOutState);
                marker.mItems[fields[0]] = item;
            }
            return marker;
        }

        internal static WorkspaceMarker Create(string root, string name, string repository)
        {
            Directory.CreateDirectory(Path.Combine(root, MarkerFolder));
            File.WriteAllLines(Path.Combine(root, MarkerFolder, WorkspaceFile),
                new string[] { "name=" + name, "repository=" + repository });

            WorkspaceMarker marker = new WorkspaceMarker(root);
            marker.mName = name;
            marker.mRepository = repository;
            marker.Save();
            return marker;
        }

        internal void Save()
        {
            List<string> paths = new List<string>(mItems.Keys);
            paths.Sort(StringComparer.Ordinal);

            List<string> lines = new List<string>();
            foreach (string path in paths)
            {
                LoadedItem item = mItems[path];
                lines.Add(String.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}",
                    path, item.Revision, item.Type,
                    item.CheckedOut ? CheckedOutState : CheckedInState));
            }
            File.WriteAllLines(Path.Combine(mRoot, MarkerFolder, ItemsFile), lines.ToArray());
        }

        internal WorkspaceInfo GetInfo()
        {
            return new WorkspaceInfo(mName, mRoot, mRepository);
        }

        internal string Root
        {
            get
            {
                return mRoot;
            }
        }

        internal string RepositoryName
        {
            get
            {
                return mRepository;
            }
        }

        internal string GetItemPath(string fullPath)
        {
            if (fullPath == mRoot)
                return Repository.RootItem;
            string relative = fullPath.Substring(mRoot.TrimEnd(Path.DirectorySeparatorChar).Length);
            return relative.Replace(Path.DirectorySeparatorChar, '/');
        }

        internal string GetFullPath(string itemPath)
        {
            if (itemPath == Repository.RootItem)
                return mRoot;
            return mRoot.TrimEnd(Path.DirectorySeparatorChar) +
                itemPath.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Null when the workspace has not loaded the item.
        /// </summary>
        internal LoadedItem GetItem(string itemPath)
        {
            LoadedItem item;
            if (mItems.TryGetValue(itemPath, out item))
                return item;
            return null;
        }

        internal void SetItem(string itemPath, int revision, EnumRevisionType type, bool checkedOut)
        {
            LoadedItem item = new LoadedItem();
            item.Revision = revision;
            item.Type = type;
            item.CheckedOut = checkedOut;
            mItems[itemPath] = item;
        }

        internal void RemoveItem(string itemPath)
        {
            mItems.Remove(itemPath);
        }

        /// <summary>
        /// The loaded items at or under the path, sorted so a directory comes before its content.
        /// </summary>
        internal List<string> GetItemsAtOrUnder(string itemPath)
        {
            List<string> result = new List<string>();
            foreach (string path in mItems.Keys)
            {
                if (Repository.IsAtOrUnder(path, itemPath))
                    result.Add(path);
            }
            result.Sort(StringComparer.Ordinal);
            return result;
        }

        string mRoot;
        string mName;
        string mRepository;
        Dictionary<string, LoadedItem> mItems = new Dictionary<string, LoadedItem>(StringComparer.Ordinal);
    }

    internal class LoadedItem
    {
        internal int Revision;
        internal EnumRevisionType Type;
        internal bool CheckedOut;
    }
}
