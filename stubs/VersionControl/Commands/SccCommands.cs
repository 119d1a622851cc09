// Working replacement for the version-control client: the commands object the package drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Codice.CM.Common;
using Codice.Client.Commands;

namespace PlasticSCM.PlasticVSExtensibility.Commands
{
    /// <summary>
    /// Does the client's work on disk. Repositories live in the store folder that the
    /// VERSIONCONTROL_STORE environment variable names (default ~/.versioncontrol-store, which
    /// CreateWorkspace makes); the store also lists its workspaces in workspaces.txt. A workspace
    /// is a folder holding a .vcworkspace marker. The commands that change something leave
    /// alone the paths that are not controlled.
    /// </summary>
    public class SccCommands
    {
        const string WorkspacesFile = "workspaces.txt";

        /// <summary>
        /// Throws when the store cannot be reached: the folder the setting names does not exist,
        /// or the store path is not a folder. A missing default folder is no failure, since the
        /// first workspace creates it.
        /// </summary>
        public void CheckConnection()
        {
            string store = Repository.GetStorePath();
            if (File.Exists(store))
                throw new IOException(String.Format("The store {0} is a file, not a folder.", store));
            if (!Directory.Exists(store) && Repository.IsStoreSetExplicitly())
                throw new DirectoryNotFoundException(String.Format("The store {0} does not exist.", store));
        }

        /// <summary>
        /// The deepest folder holding every path (a folder counts as holding itself), or null
        /// when the list is empty or the paths share no root.
        /// </summary>
        public string GetRootFolderFromFileListOnDisk(IList paths)
        {
            if (paths == null)
                return null;

            string root = null;
            foreach (object entry in paths)
            {
                string path = entry as string;
                if (String.IsNullOrEmpty(path))
                    continue;

                string fullPath = GetFullPath(path);
                string folder = Directory.Exists(fullPath) ? fullPath : Path.GetDirectoryName(fullPath);
                if (folder == null)
                    return null;

                root = (root == null) ? folder : GetCommonFolder(root, folder);
                if (root == null)
                    return null;
            }
            return root;
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            if (String.IsNullOrEmpty(path))
                return null;

            string root = WorkspaceMarker.FindRoot(GetFullPath(path));
            if (root == null)
                return null;

            return WorkspaceMarker.Load(root).GetInfo();
        }

        /// <summary>
        /// Makes the folder a workspace of the repository with the given name. An existing
        /// repository is reused, which is how a second workspace of the same repository is made;
        /// it loads the items on its first update. A folder that already is a workspace is kept.
        /// </summary>
        public WorkspaceInfo CreateWorkspace(string name, string path)
        {
            if (String.IsNullOrEmpty(path))
                throw new ArgumentException("A workspace needs a folder.");

            string root = GetFullPath(path);
            string existingRoot = WorkspaceMarker.FindRoot(root);
            if (existingRoot == root)
                return WorkspaceMarker.Load(root).GetInfo();
            if (existingRoot != null)
                throw new InvalidOperationException(String.Format(
                    "{0} is inside the workspace {1}.", root, existingRoot));

            Repository repository = Repository.OpenOrCreate(name);

            Directory.CreateDirectory(root);
            WorkspaceMarker marker = WorkspaceMarker.Create(root, name, repository.Name);
            marker.SetItem(Repository.RootItem, repository.GetLastRevision(Repository.RootItem),
                EnumRevisionType.Directory, false);
            marker.Save();

            File.AppendAllLines(Path.Combine(repository.Store, WorkspacesFile),
                new string[] { name + "\t" + repository.Name + "\t" + root });

            return marker.GetInfo();
        }

        /// <summary>
        /// One of the workspaces the store knows: the only one without asking, else the one
        /// picked in a list dialog. Null when there is none or the dialog is cancelled.
        /// </summary>
        public WorkspaceInfo SelectWorkspace()
        {
            CheckConnection();

            List<WorkspaceInfo> workspaces = GetKnownWorkspaces();
            if (workspaces.Count == 0)
                return null;
            if (workspaces.Count == 1)
                return workspaces[0];

            using (WorkspaceListDialog dialog = new WorkspaceListDialog(workspaces))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return null;
                return dialog.SelectedWorkspace;
            }
        }

        /// <summary>
        /// The solution file of the workspace's repository as a '/'-led item path, the one
        /// nearest the root when there are several; null when the repository holds none. The
        /// repository is asked rather than the disk, as the caller updates the workspace next.
        /// </summary>
        public string OpenVSProject(WorkspaceInfo wkInfo)
        {
            Repository repository = Repository.Open(wkInfo.Repository);

            string solution = null;
            foreach (string itemPath in repository.GetItemPaths())
            {
                if (!itemPath.EndsWith(".sln", StringComparison.OrdinalIgnoreCase) ||
                    repository.GetItemType(itemPath) == EnumRevisionType.Directory)
                    continue;

                if (solution == null || GetDepth(itemPath) < GetDepth(solution))
                    solution = itemPath;
            }
            return solution;
        }

        /// <summary>
        /// Each line of the file with the revision that last changed it, its author and date.
        /// An empty revision annotates the loaded revision plus the edits on disk, which show as
        /// revision 0, so the lines match the file the editor shows; otherwise the given revision
        /// number. The encoding name reads the contents (empty for UTF-8). Null for a file that is
        /// not a controlled text file.
        /// </summary>
        public IList<AnnotatedLine> Annotate(string file, string revision, string encoding)
        {
            string fullPath = GetFullPath(file);
            string root = WorkspaceMarker.FindRoot(fullPath);
            if (root == null)
                return null;

            WorkspaceMarker marker = WorkspaceMarker.Load(root);
            string itemPath = marker.GetItemPath(fullPath);
            LoadedItem loaded = marker.GetItem(itemPath);
            if (loaded == null)
                return null;

            Repository repository = Repository.Open(marker.RepositoryName);
            if (!repository.Exists(itemPath) ||
                repository.GetItemType(itemPath) != EnumRevisionType.Text)
                return null;

            Encoding textEncoding = String.IsNullOrEmpty(encoding) ?
                Encoding.UTF8 : Encoding.GetEncoding(encoding);
            int lastRevision = String.IsNullOrEmpty(revision) ?
                loaded.Revision : int.Parse(revision, CultureInfo.InvariantCulture);

            AnnotatedLine[] lines = new AnnotatedLine[0];
            foreach (RevisionEntry entry in repository.GetRevisions(itemPath))
            {
                if (entry.Number > lastRevision)
                    break;

                lines = LineAnnotator.Apply(lines,
                    File.ReadAllLines(repository.GetContentPath(itemPath, entry.Number), textEncoding),
                    entry.Number, entry.Author, entry.Date.ToLocalTime());
            }

            if (String.IsNullOrEmpty(revision) && File.Exists(fullPath))
                lines = LineAnnotator.Apply(lines, File.ReadAllLines(fullPath, textEncoding),
                    0, Repository.GetAuthor(), File.GetLastWriteTime(fullPath));

            return lines;
        }

        public void BeginLongOperation()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public void EndLongOperation()
        {
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// The item as this workspace loaded it; a node without revision info for a private item
        /// on disk; null for a path outside any workspace, missing, or gone from the repository.
        /// The repository has the last word when it can be reached, so a removal or a type change
        /// made from another workspace shows here; when it cannot, the workspace's own record
        /// answers, so work can go on offline.
        /// </summary>
        public WorkspaceTreeNode GetWorkspaceTreeNode(string path)
        {
            if (String.IsNullOrEmpty(path))
                return null;

            string fullPath = GetFullPath(path);
            string root = WorkspaceMarker.FindRoot(fullPath);
            if (root == null)
                return null;

            WorkspaceMarker marker = WorkspaceMarker.Load(root);
            string itemPath = marker.GetItemPath(fullPath);
            LoadedItem loaded = marker.GetItem(itemPath);
            RepSpec repSpec = new RepSpec(marker.RepositoryName, Repository.GetStorePath());
            if (loaded == null)
            {
                if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
                    return null;
                return new WorkspaceTreeNode(fullPath, null, repSpec, false);
            }

            EnumRevisionType type = loaded.Type;
            Repository repository = Repository.TryOpen(marker.RepositoryName);
            if (repository != null)
            {
                if (!repository.Exists(itemPath))
                    return null;
                type = repository.GetItemType(itemPath);
            }

            return new WorkspaceTreeNode(fullPath,
                new RevInfo(loaded.Revision, type), repSpec, loaded.CheckedOut);
        }

        /// <summary>
        /// Puts the files and folders in the repository, with the folders between them and the
        /// workspace root, and records them checked in. Paths missing on disk are skipped, as a
        /// project may name a file that is not there.
        /// </summary>
        public void Add(IList<string> paths)
        {
            // Every path is checked before anything is added, so a bad list adds nothing.
            foreach (string path in paths)
            {
                if (WorkspaceMarker.FindRoot(GetFullPath(path)) == null)
                    throw new InvalidOperationException(String.Format(
                        "{0} is not inside a workspace.", GetFullPath(path)));
            }

            ForEachPath(paths, delegate(WorkspaceMarker marker, string itemPath, string fullPath)
            {
                if (File.Exists(fullPath) || Directory.Exists(fullPath))
                    AddItem(marker, Repository.Open(marker.RepositoryName), itemPath);
            });
        }

        public void Checkout(IList<string> paths)
        {
            ForEachPath(paths, delegate(WorkspaceMarker marker, string itemPath, string fullPath)
            {
                LoadedItem loaded = marker.GetItem(itemPath);
                if (loaded == null)
                    return;

                // The repository is asked, so a checkout fails while the store is out of reach,
                // as a checkout on a server would.
                if (!Repository.Open(marker.RepositoryName).Exists(itemPath))
                    throw new InvalidOperationException(String.Format(
                        "{0} is no longer in the repository.", fullPath));

                loaded.CheckedOut = true;
            });
        }

        /// <summary>
        /// Stores a new revision of each checked-out file that changed, adds the private files
        /// named (they show as pending for add), and records them all checked in. A folder stands
        /// for everything loaded under it. An item changed in the repository since it was loaded
        /// refuses the whole check-in before anything is stored, so no change is lost.
        /// </summary>
        public void Checkin(IList<string> paths)
        {
            Dictionary<string, WorkspaceMarker> markers = new Dictionary<string, WorkspaceMarker>();
            List<KeyValuePair<WorkspaceMarker, string>> targets =
                new List<KeyValuePair<WorkspaceMarker, string>>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);

            foreach (string path in paths)
            {
                string fullPath = GetFullPath(path);
                WorkspaceMarker marker = GetMarker(markers, fullPath);
                if (marker == null)
                    continue;

                string itemPath = marker.GetItemPath(fullPath);
                List<string> items = marker.GetItemsAtOrUnder(itemPath);
                if (items.Count == 0 && File.Exists(fullPath) && seen.Add(fullPath))
                    targets.Add(new KeyValuePair<WorkspaceMarker, string>(marker, itemPath));

                foreach (string item in items)
                {
                    if (marker.GetItem(item).CheckedOut && seen.Add(marker.GetFullPath(item)))
                        targets.Add(new KeyValuePair<WorkspaceMarker, string>(marker, item));
                }
            }

            foreach (KeyValuePair<WorkspaceMarker, string> target in targets)
            {
                LoadedItem loaded = target.Key.GetItem(target.Value);
                if (loaded == null)
                    continue;

                Repository repository = Repository.Open(target.Key.RepositoryName);
                if (repository.Exists(target.Value) &&
                    repository.GetLastRevision(target.Value) > loaded.Revision)
                    throw new InvalidOperationException(String.Format(
                        "{0} has a newer revision in the repository than the one checked out. " +
                        "Keep a copy of it, undo the checkout, update and check it out again.",
                        target.Key.GetFullPath(target.Value)));
            }

            try
            {
                foreach (KeyValuePair<WorkspaceMarker, string> target in targets)
                {
                    WorkspaceMarker marker = target.Key;
                    string itemPath = target.Value;
                    string fullPath = marker.GetFullPath(itemPath);
                    Repository repository = Repository.Open(marker.RepositoryName);
                    LoadedItem loaded = marker.GetItem(itemPath);

                    if (loaded == null)
                    {
                        AddItem(marker, repository, itemPath);
                        continue;
                    }

                    if (!File.Exists(fullPath))
                    {
                        // A checked-out folder has nothing to store.
                        if (Directory.Exists(fullPath))
                            loaded.CheckedOut = false;
                        continue;
                    }

                    int revision = loaded.Revision;
                    if (!repository.Exists(itemPath) ||
                        !HaveSameContent(repository.GetContentPath(itemPath, revision), fullPath))
                        revision = repository.AddRevision(itemPath, loaded.Type, fullPath);

                    marker.SetItem(itemPath, revision, repository.GetItemType(itemPath), false);
                }
            }
            finally
            {
                SaveMarkers(markers);
            }
        }

        /// <summary>
        /// Puts back the loaded revision's content of each checked-out file and records it
        /// checked in. A folder stands for everything loaded under it.
        /// </summary>
        public void UndoCheckout(IList<string> paths)
        {
            ForEachPath(paths, delegate(WorkspaceMarker marker, string itemPath, string fullPath)
            {
                foreach (string item in marker.GetItemsAtOrUnder(itemPath))
                {
                    LoadedItem loaded = marker.GetItem(item);
                    if (!loaded.CheckedOut)
                        continue;

                    Repository repository = Repository.Open(marker.RepositoryName);
                    if (File.Exists(repository.GetContentPath(item, loaded.Revision)))
                        WriteContent(repository, item, loaded.Revision, marker.GetFullPath(item));

                    loaded.CheckedOut = false;
                }
            });
        }

        /// <summary>
        /// Brings the newest revision of every repository item at or under each path into the
        /// workspace, new items included, and takes out the items the repository no longer
        /// holds. Checked-out items stay as they are, and a private file is never overwritten
        /// by a new item of the same name.
        /// </summary>
        public void Update(IList<string> paths)
        {
            ForEachPath(paths, delegate(WorkspaceMarker marker, string itemPath, string fullPath)
            {
                Repository repository = Repository.Open(marker.RepositoryName);

                foreach (string item in repository.GetItemPaths())
                {
                    if (Repository.IsAtOrUnder(item, itemPath))
                        UpdateItem(marker, repository, item);
                }

                // Children go before their folders, so a folder is empty when its turn comes.
                List<string> loadedItems = marker.GetItemsAtOrUnder(itemPath);
                for (int i = loadedItems.Count - 1; i >= 0; i--)
                {
                    string item = loadedItems[i];
                    if (repository.Exists(item))
                        continue;

                    // A checked-out item stays on disk as a private one.
                    if (!marker.GetItem(item).CheckedOut)
                        DeleteFromDisk(marker.GetFullPath(item));
                    marker.RemoveItem(item);
                }
            });
        }

        /// <summary>
        /// Takes the items, and for a folder everything under it, out of the repository and the
        /// workspace. The disk is left alone: the IDE has already deleted the files.
        /// </summary>
        public void Remove(IList<string> paths)
        {
            ForEachPath(paths, delegate(WorkspaceMarker marker, string itemPath, string fullPath)
            {
                if (marker.GetItem(itemPath) == null)
                    return;
                if (itemPath == Repository.RootItem)
                    throw new InvalidOperationException("The workspace root cannot be removed.");

                Repository repository = Repository.Open(marker.RepositoryName);
                if (repository.Exists(itemPath))
                    repository.RemoveItem(itemPath);

                foreach (string item in marker.GetItemsAtOrUnder(itemPath))
                    marker.RemoveItem(item);
            });
        }

        /// <summary>
        /// Moves the item, history included, to its new path in the same workspace; the IDE has
        /// already moved it on disk. A new parent folder is added on the way.
        /// </summary>
        public void Move(string srcPath, string dstPath)
        {
            string srcFullPath = GetFullPath(srcPath);
            string dstFullPath = GetFullPath(dstPath);

            string root = WorkspaceMarker.FindRoot(srcFullPath);
            if (root == null)
                return;
            if (WorkspaceMarker.FindRoot(dstFullPath) != root)
                throw new InvalidOperationException(String.Format(
                    "{0} cannot be moved out of the workspace {1}.", srcFullPath, root));

            WorkspaceMarker marker = WorkspaceMarker.Load(root);
            string srcItem = marker.GetItemPath(srcFullPath);
            string dstItem = marker.GetItemPath(dstFullPath);
            if (marker.GetItem(srcItem) == null)
                return;

            Repository repository = Repository.Open(marker.RepositoryName);
            try
            {
                if (repository.Exists(srcItem))
                    repository.MoveItem(srcItem, dstItem);

                foreach (string item in marker.GetItemsAtOrUnder(srcItem))
                {
                    LoadedItem loaded = marker.GetItem(item);
                    marker.RemoveItem(item);
                    marker.SetItem(dstItem + item.Substring(srcItem.Length),
                        loaded.Revision, loaded.Type, loaded.CheckedOut);
                }

                AddItem(marker, repository, GetParentItemPath(dstItem));
            }
            finally
            {
                marker.Save();
            }
        }

        /// <summary>
        /// Sets the type of the controlled files; folders keep theirs. The type belongs to the
        /// item, so every workspace sees the change.
        /// </summary>
        public void ChangeRevisionType(IList<string> paths, EnumRevisionType type)
        {
            ForEachPath(paths, delegate(WorkspaceMarker marker, string itemPath, string fullPath)
            {
                LoadedItem loaded = marker.GetItem(itemPath);
                if (loaded == null || loaded.Type == EnumRevisionType.Directory)
                    return;

                Repository repository = Repository.Open(marker.RepositoryName);
                if (!repository.Exists(itemPath))
                    return;

                repository.SetItemType(itemPath, type);
                loaded.Type = type;
            });
        }

        void AddItem(WorkspaceMarker marker, Repository repository, string itemPath)
        {
            if (marker.GetItem(itemPath) != null && repository.Exists(itemPath))
                return;

            // Parents first, so the repository never holds an item without its folder.
            string parent = GetParentItemPath(itemPath);
            if (parent != null)
                AddItem(marker, repository, parent);

            string fullPath = marker.GetFullPath(itemPath);
            bool isDirectory = Directory.Exists(fullPath);
            EnumRevisionType type = isDirectory ? EnumRevisionType.Directory :
                (IsBinaryFile(fullPath) ? EnumRevisionType.Binary : EnumRevisionType.Text);

            // An item another workspace added already is loaded as it is when the disk holds
            // the same; otherwise the disk's content becomes its newest revision.
            int revision;
            if (repository.Exists(itemPath) && (isDirectory || HaveSameContent(
                repository.GetContentPath(itemPath, repository.GetLastRevision(itemPath)), fullPath)))
                revision = repository.GetLastRevision(itemPath);
            else
                revision = repository.AddRevision(itemPath, type, isDirectory ? null : fullPath);

            marker.SetItem(itemPath, revision, repository.GetItemType(itemPath), false);
        }

        void UpdateItem(WorkspaceMarker marker, Repository repository, string itemPath)
        {
            LoadedItem loaded = marker.GetItem(itemPath);
            if (loaded != null && loaded.CheckedOut)
                return;

            int lastRevision = repository.GetLastRevision(itemPath);
            EnumRevisionType type = repository.GetItemType(itemPath);
            string fullPath = marker.GetFullPath(itemPath);

            if (type == EnumRevisionType.Directory)
            {
                Directory.CreateDirectory(fullPath);
            }
            else if (loaded == null && File.Exists(fullPath))
            {
                if (!HaveSameContent(repository.GetContentPath(itemPath, lastRevision), fullPath))
                    return;
            }
            else if (loaded == null || loaded.Revision != lastRevision || !File.Exists(fullPath))
            {
                WriteContent(repository, itemPath, lastRevision, fullPath);
            }

            marker.SetItem(itemPath, lastRevision, type, false);
        }

        static void WriteContent(Repository repository, string itemPath, int revision, string fullPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            if (File.Exists(fullPath))
                File.SetAttributes(fullPath, File.GetAttributes(fullPath) & ~FileAttributes.ReadOnly);
            File.Copy(repository.GetContentPath(itemPath, revision), fullPath, true);
        }

        static void DeleteFromDisk(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                File.SetAttributes(fullPath, File.GetAttributes(fullPath) & ~FileAttributes.ReadOnly);
                File.Delete(fullPath);
            }
            else if (Directory.Exists(fullPath) && Directory.GetFileSystemEntries(fullPath).Length == 0)
            {
                // A folder still holding private files stays.
                Directory.Delete(fullPath);
            }
        }

        List<WorkspaceInfo> GetKnownWorkspaces()
        {
            List<WorkspaceInfo> result = new List<WorkspaceInfo>();
            HashSet<string> roots = new HashSet<string>(StringComparer.Ordinal);

            string file = Path.Combine(Repository.GetStorePath(), WorkspacesFile);
            if (!File.Exists(file))
                return result;

            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 3 || !roots.Add(fields[2]))
                    continue;

                // A workspace whose folder or marker was deleted since is left out.
                if (!Directory.Exists(Path.Combine(fields[2], WorkspaceMarker.MarkerFolder)))
                    continue;

                result.Add(WorkspaceMarker.Load(fields[2]).GetInfo());
            }
            return result;
        }

        static WorkspaceMarker GetMarker(Dictionary<string, WorkspaceMarker> markers, string fullPath)
        {
            string root = WorkspaceMarker.FindRoot(fullPath);
            if (root == null)
                return null;

            // One marker object per workspace for the whole command, so the changes to its
            // record add up and are saved once.
            WorkspaceMarker marker;
            if (!markers.TryGetValue(root, out marker))
            {
                marker = WorkspaceMarker.Load(root);
                markers[root] = marker;
            }
            return marker;
        }

        static void SaveMarkers(Dictionary<string, WorkspaceMarker> markers)
        {
            foreach (WorkspaceMarker marker in markers.Values)
                marker.Save();
        }

        delegate void PathAction(WorkspaceMarker marker, string itemPath, string fullPath);

        /// <summary>
        /// Runs the action on each path inside a workspace. The records are saved even when the
        /// action throws, as they tell what was done by then.
        /// </summary>
        static void ForEachPath(IList<string> paths, PathAction action)
        {
            Dictionary<string, WorkspaceMarker> markers = new Dictionary<string, WorkspaceMarker>();
            try
            {
                foreach (string path in paths)
                {
                    string fullPath = GetFullPath(path);
                    WorkspaceMarker marker = GetMarker(markers, fullPath);
                    if (marker != null)
                        action(marker, marker.GetItemPath(fullPath), fullPath);
                }
            }
            finally
            {
                SaveMarkers(markers);
            }
        }

        static string GetFullPath(string path)
        {
            // The IDE's paths may use backslashes; where the separator is '/', the file system
            // would take them for part of a name.
            if (Path.DirectorySeparatorChar == '/')
                path = path.Replace('\\', '/');

            string fullPath = Path.GetFullPath(path);
            if (fullPath != Path.GetPathRoot(fullPath))
                fullPath = fullPath.TrimEnd(Path.DirectorySeparatorChar);
            return fullPath;
        }

        static string GetCommonFolder(string folder, string otherFolder)
        {
            while (folder != null)
            {
                string prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ?
                    folder : folder + Path.DirectorySeparatorChar;
                if (otherFolder == folder || otherFolder.StartsWith(prefix, StringComparison.Ordinal))
                    return folder;
                folder = Path.GetDirectoryName(folder);
            }
            return null;
        }

        static string GetParentItemPath(string itemPath)
        {
            if (itemPath == Repository.RootItem)
                return null;

            int index = itemPath.LastIndexOf('/');
            return index == 0 ? Repository.RootItem : itemPath.Substring(0, index);
        }

        static int GetDepth(string itemPath)
        {
            return itemPath.Split('/').Length;
        }

        /// <summary>
        /// A NUL byte near the start marks a binary file, as text files do not hold one.
        /// </summary>
        static bool IsBinaryFile(string fullPath)
        {
            byte[] buffer = new byte[8000];
            int count;
            using (FileStream stream = File.OpenRead(fullPath))
                count = stream.Read(buffer, 0, buffer.Length);
            return Array.IndexOf(buffer, (byte)0, 0, count) >= 0;
        }

        static bool HaveSameContent(string file, string otherFile)
        {
            if (!File.Exists(file) || !File.Exists(otherFile))
                return false;

            byte[] content = File.ReadAllBytes(file);
            byte[] otherContent = File.ReadAllBytes(otherFile);
            if (content.Length != otherContent.Length)
                return false;

            for (int i = 0; i < content.Length; i++)
            {
                if (content[i] != otherContent[i])
                    return false;
            }
            return true;
        }
    }
}
