// Stand-in for the IDE (Visual Studio): a loaded project as the package sees it (IVsHierarchy,
// IVsSccProject2, IVsProject2). Its items are the files under the project's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudio.Ide
{
    /// <summary>
    /// Item ids stay with their paths while the project lives, so a selection made before a file
    /// was added still names the same items. Folders are items too (physical folders, as the IDE
    /// shows them); bin, obj and dot-folders are left out, as is the project file itself, which
    /// is the root's document.
    /// </summary>
    class Project
    {
        internal Project(IdeHost host, string name, string file, Guid typeGuid)
        {
            mHost = host;
            Name = name;
            FilePath = file;
            mTypeGuid = typeGuid;
            Com = ComObject.Create(this, typeof(IVsHierarchy), typeof(IVsUIHierarchy),
                typeof(IVsSccProject2), typeof(IVsProject), typeof(IVsProject2), typeof(IVsPersistHierarchyItem2));
            Scan();
            mBindings = ReadBindings();
        }

        internal readonly object Com;
        internal readonly string Name;
        internal readonly string FilePath;

        internal Guid TypeGuid
        {
            get { return mTypeGuid; }
        }

        internal string Folder
        {
            get { return Path.GetDirectoryName(FilePath); }
        }

        // The four strings SetSccLocation was given, or null when the project is not bound.
        internal string[] Bindings
        {
            get { return mBindings; }
        }

        internal IEnumerable<string> Files
        {
            get
            {
                yield return FilePath;
                foreach (Item item in mItems.Values)
                {
                    if (!item.IsFolder && item.Id != VSConstants.VSITEMID_ROOT)
                        yield return item.Path;
                }
            }
        }

        internal uint FindItem(string path)
        {
            if (SamePath(path, FilePath))
                return VSConstants.VSITEMID_ROOT;

            foreach (Item item in mItems.Values)
            {
                if (SamePath(item.Path, path))
                    return item.Id;
            }
            return VSConstants.VSITEMID_NIL;
        }

        internal bool Contains(string path)
        {
            string folder = Folder + Path.DirectorySeparatorChar;
            return path.StartsWith(folder, StringComparison.Ordinal);
        }

        // What the tree shows for a file, as the package last told it through SccGlyphChanged.
        internal string ShownGlyph(string path)
        {
            string glyph;
            return mShownGlyphs.TryGetValue(path, out glyph) ? glyph : null;
        }

        /// <summary>
        /// Reads the folder again; the host calls it after it changed the project's files.
        /// </summary>
        internal void Scan()
        {
            Dictionary<uint, Item> items = new Dictionary<uint, Item>();
            Item root = new Item(VSConstants.VSITEMID_ROOT, FilePath, true, VSConstants.VSITEMID_NIL);
            items[root.Id] = root;
            ScanFolder(Folder, root, items);
            mItems = items;
        }

        void ScanFolder(string folder, Item parent, Dictionary<uint, Item> items)
        {
            foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(dir);
                if (name.StartsWith(".") || name.Equals("bin", StringComparison.OrdinalIgnoreCase)
                    || name.Equals("obj", StringComparison.OrdinalIgnoreCase))
                    continue;

                Item item = AddItem(dir, true, parent, items);
                ScanFolder(dir, item, items);
            }

            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (!SamePath(file, FilePath))
                    AddItem(file, false, parent, items);
            }
        }

        Item AddItem(string path, bool isFolder, Item parent, Dictionary<uint, Item> items)
        {
            uint id;
            if (!mIds.TryGetValue(path, out id))
            {
                id = mNextId++;
                mIds[path] = id;
            }

            Item item = new Item(id, path, isFolder, parent.Id);
            items[id] = item;
            parent.Children.Add(id);
            return item;
        }

        static bool SamePath(string a, string b)
        {
            return string.Equals(a, b, StringComparison.Ordinal);
        }

        #region IVsHierarchy

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            Item item;
            if (!mItems.TryGetValue(itemid, out item))
                return VSConstants.E_INVALIDARG;

            // Item ids travel boxed as int, as the IDE hands them out.
            switch (propid)
            {
                case (int)__VSHPROPID.VSHPROPID_Parent:
                    pvar = unchecked((int)item.Parent);
                    return VSConstants.S_OK;
                case (int)__VSHPROPID.VSHPROPID_FirstChild:
                    pvar = unchecked((int)(item.Children.Count > 0 ? item.Children[0] : VSConstants.VSITEMID_NIL));
                    return VSConstants.S_OK;
                case (int)__VSHPROPID.VSHPROPID_NextSibling:
                    pvar = unchecked((int)NextSibling(item));
                    return VSConstants.S_OK;
                case (int)__VSHPROPID.VSHPROPID_Expandable:
                case (int)__VSHPROPID2.VSHPROPID_Container:
                    pvar = item.IsFolder;
                    return VSConstants.S_OK;
                case (int)__VSHPROPID.VSHPROPID_Name:
                    pvar = itemid == VSConstants.VSITEMID_ROOT ? Name : Path.GetFileName(item.Path);
                    return VSConstants.S_OK;
            }
            return HResult.DISP_E_MEMBERNOTFOUND;
        }

        uint NextSibling(Item item)
        {
            Item parent;
            if (!mItems.TryGetValue(item.Parent, out parent))
                return VSConstants.VSITEMID_NIL;

            int index = parent.Children.IndexOf(item.Id);
            return index + 1 < parent.Children.Count ? parent.Children[index + 1] : VSConstants.VSITEMID_NIL;
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            pguid = Guid.Empty;
            Item item;
            if (propid != (int)__VSHPROPID.VSHPROPID_TypeGuid || !mItems.TryGetValue(itemid, out item))
                return HResult.DISP_E_MEMBERNOTFOUND;

            if (itemid == VSConstants.VSITEMID_ROOT)
                pguid = mTypeGuid;
            else
                pguid = item.IsFolder ? PhysicalFolderGuid : PhysicalFileGuid;
            return VSConstants.S_OK;
        }

        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            return GetMkDocument(itemid, out pbstrName);
        }

        #endregion

        #region IVsProject2

        public int GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            pbstrMkDocument = null;
            Item item;
            if (!mItems.TryGetValue(itemid, out item))
                return VSConstants.E_INVALIDARG;

            // A folder's moniker ends with a separator, as in the IDE.
            pbstrMkDocument = item.IsFolder && itemid != VSConstants.VSITEMID_ROOT
                ? item.Path + Path.DirectorySeparatorChar
                : item.Path;
            return VSConstants.S_OK;
        }

        public int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            pitemid = FindItem(pszMkDocument);
            pfFound = pitemid == VSConstants.VSITEMID_NIL ? 0 : 1;
            if (pdwPriority != null && pdwPriority.Length > 0)
                pdwPriority[0] = pfFound != 0 ? VSDOCUMENTPRIORITY.DP_Standard : VSDOCUMENTPRIORITY.DP_Unsupported;
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsSccProject2

        /// <summary>
        /// The strings and the array are COM task memory the caller frees. The root's file is the
        /// project file; a folder has none. No file has companion files, so no flags are given.
        /// </summary>
        public int GetSccFiles(uint itemid, CALPOLESTR[] pCaStringsOut, CADWORD[] pCaFlagsOut)
        {
            Item item;
            if (!mItems.TryGetValue(itemid, out item))
                return VSConstants.E_INVALIDARG;

            List<string> files = new List<string>();
            if (itemid == VSConstants.VSITEMID_ROOT || !item.IsFolder)
                files.Add(item.Path);

            pCaStringsOut[0].cElems = (uint)files.Count;
            pCaStringsOut[0].pElems = IntPtr.Zero;
            if (files.Count > 0)
            {
                pCaStringsOut[0].pElems = Marshal.AllocCoTaskMem(IntPtr.Size * files.Count);
                for (int i = 0; i < files.Count; i++)
                    Marshal.WriteIntPtr(pCaStringsOut[0].pElems, i * IntPtr.Size, Marshal.StringToCoTaskMemAuto(files[i]));
            }

            if (pCaFlagsOut != null && pCaFlagsOut.Length > 0)
            {
                pCaFlagsOut[0].cElems = 0;
                pCaFlagsOut[0].pElems = IntPtr.Zero;
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// No nodes (a count of 0) means "ask the provider again for every node", which the IDE
        /// does through the provider's GetSccGlyph.
        /// </summary>
        public int SccGlyphChanged(int cAffectedNodes, uint[] rgitemidAffectedNodes, VsStateIcon[] rgsiNewGlyphs, uint[] rgdwNewSccStatus)
        {
            if (cAffectedNodes == 0)
            {
                RefreshGlyphs();
                return VSConstants.S_OK;
            }

            for (int i = 0; i < cAffectedNodes; i++)
            {
                Item item;
                if (mItems.TryGetValue(rgitemidAffectedNodes[i], out item))
                    mShownGlyphs[item.Path] = mHost.GlyphName(rgsiNewGlyphs[i]);
            }
            return VSConstants.S_OK;
        }

        // Asks the provider for the glyph of every file, as the IDE draws a project's nodes.
        internal void RefreshGlyphs()
        {
            IVsSccManager2 provider = mHost.GetProviderService() as IVsSccManager2;
            if (provider == null)
                return;

            string[] files = Files.ToArray();
            VsStateIcon[] glyphs = new VsStateIcon[files.Length];
            uint[] statuses = new uint[files.Length];
            provider.GetSccGlyph(files.Length, files, glyphs, statuses);
            for (int i = 0; i < files.Length; i++)
                mShownGlyphs[files[i]] = mHost.GlyphName(glyphs[i]);
        }

        /// <summary>
        /// The IDE keeps the binding strings in the project file; here they are the Scc*
        /// properties of its first property group, and empty strings remove them.
        /// </summary>
        public int SetSccLocation(string pszSccProjectName, string pszSccAuxPath, string pszSccLocalPath, string pszSccProvider)
        {
            string[] values = { pszSccProjectName, pszSccAuxPath, pszSccLocalPath, pszSccProvider };
            bool bound = values.Any(v => !string.IsNullOrEmpty(v));

            XDocument doc = XDocument.Load(FilePath);
            XNamespace ns = doc.Root.Name.Namespace;
            foreach (string name in BindingNames)
                doc.Root.Descendants(ns + name).Remove();

            if (bound)
            {
                XElement group = doc.Root.Element(ns + "PropertyGroup");
                if (group == null)
                {
                    group = new XElement(ns + "PropertyGroup");
                    doc.Root.AddFirst(group);
                }
                for (int i = 0; i < BindingNames.Length; i++)
                    group.Add(new XElement(ns + BindingNames[i], values[i] ?? string.Empty));
            }

            // Written back as it was read: no declaration or byte order mark added.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = doc.Declaration == null;
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(FilePath, settings))
                doc.Save(writer);
            mBindings = bound ? values : null;
            return VSConstants.S_OK;
        }

        string[] ReadBindings()
        {
            XDocument doc;
            try
            {
                doc = XDocument.Load(FilePath);
            }
            catch (Exception)
            {
                // A project file that is no XML has no bindings the stand-in can read.
                return null;
            }

            XNamespace ns = doc.Root.Name.Namespace;
            string[] values = new string[BindingNames.Length];
            for (int i = 0; i < BindingNames.Length; i++)
            {
                XElement element = doc.Root.Descendants(ns + BindingNames[i]).FirstOrDefault();
                values[i] = element == null ? string.Empty : element.Value;
            }
            return values.Any(v => v.Length > 0) ? values : null;
        }

        #endregion

        #region IVsPersistHierarchyItem2

        /// <summary>
        /// The project file changed on disk: read its items and bindings again, as the IDE
        /// reloads a project.
        /// </summary>
        public int ReloadItem(uint itemid, uint dwReserved)
        {
            Scan();
            mBindings = ReadBindings();
            mHost.Output.WriteLine("reload: " + Name);
            return VSConstants.S_OK;
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        class Item
        {
            internal Item(uint id, string path, bool isFolder, uint parent)
            {
                Id = id;
                Path = path;
                IsFolder = isFolder;
                Parent = parent;
            }

            internal readonly uint Id;
            internal readonly string Path;
            internal readonly bool IsFolder;
            internal readonly uint Parent;
            internal readonly List<uint> Children = new List<uint>();
        }

        // The item types the IDE gives physical files and folders.
        static readonly Guid PhysicalFileGuid = new Guid("6BB5F8EE-4483-11D3-8BCF-00C04F8EC28C");
        static readonly Guid PhysicalFolderGuid = new Guid("6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C");

        static readonly string[] BindingNames = { "SccProjectName", "SccAuxPath", "SccLocalPath", "SccProvider" };

        IdeHost mHost;
        Guid mTypeGuid;
        string[] mBindings;
        Dictionary<uint, Item> mItems;
        Dictionary<string, uint> mIds = new Dictionary<string, uint>();
        uint mNextId = 1;
        Dictionary<string, string> mShownGlyphs = new Dictionary<string, string>();
    }
}
