// Stand-in for the IDE (Visual Studio): the IDE as the package sees it, an OLE IServiceProvider
// that answers by service GUID, and what a user does in the IDE (open a solution, select, run a
// command, edit a file...) as methods the example host and the tests call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudio.Ide
{
    /// <summary>
    /// One IDE with one package. Relative paths given to the methods are taken from the
    /// solution's folder.
    /// </summary>
    public class IdeHost : IOleServiceProvider
    {
        public IdeHost()
        {
            mOutput = Console.Out;
            mDialogs = new DialogDriver();
            mSolution = new Solution(this);
            mDocuments = new Documents(this);
            mShell = new Shell(this);
            mSelection = new Selection();
            mProjectDocuments = new ProjectDocuments();
            mDte = new Dte(this);

            // A service type and its interface share one GUID for most services; both are
            // listed where they differ.
            Offer(mSolution.Com, typeof(SVsSolution), typeof(IVsSolution));
            Offer(mDocuments.Com, typeof(SVsRunningDocumentTable), typeof(IVsRunningDocumentTable),
                typeof(SVsUIShellOpenDocument), typeof(IVsUIShellOpenDocument));
            Offer(mShell.Com, typeof(SVsShell), typeof(IVsShell), typeof(SVsUIShell), typeof(IVsUIShell),
                typeof(SVsRegisterEditors), typeof(IVsRegisterEditors),
                typeof(IVsRegisterScciProvider),
                typeof(SProfferService), typeof(IProfferService),
                typeof(SOleComponentManager), typeof(IOleComponentManager));
            Offer(mSelection.Com, typeof(SVsShellMonitorSelection), typeof(IVsMonitorSelection));
            Offer(mProjectDocuments.Com, typeof(SVsTrackProjectDocuments), typeof(IVsTrackProjectDocuments2));
            Offer(mDte.Com, typeof(SDTE), typeof(DTE));
        }

        // Where the IDE itself reports: windows the package opened, reloaded files.
        public TextWriter Output
        {
            get { return mOutput; }
            set { mOutput = value; }
        }

        public DialogDriver Dialogs
        {
            get { return mDialogs; }
        }

        public object Package
        {
            get { return mPackage; }
        }

        // Null while no solution is open.
        public string SolutionFile
        {
            get { return mSolution.FilePath; }
        }

        public IList<string> ProjectNames
        {
            get { return mSolution.Projects.Select(p => p.Name).ToList(); }
        }

        internal Solution Solution
        {
            get { return mSolution; }
        }

        internal Documents Documents
        {
            get { return mDocuments; }
        }

        // The key the package registered for its solution section (ProvideSolutionProps).
        internal string SolutionPropsKey
        {
            get { return mSolutionPropsKey; }
        }

        /// <summary>
        /// Loads the package as the IDE does: IVsPackage.SetSite with this IDE as the site. The
        /// command names and the solution section key are read from the package's own types.
        /// </summary>
        public void SitePackage(object package)
        {
            mPackage = package;
            Assembly assembly = package.GetType().Assembly;

            foreach (object attribute in package.GetType().GetCustomAttributes(true))
            {
                if (attribute.GetType().Name == "ProvideSolutionPropsAttribute")
                    mSolutionPropsKey = (string)attribute.GetType().GetProperty("PropName").GetValue(attribute, null);
            }

            foreach (Type type in assembly.GetTypes().Where(t => t.Name == "PkgCmdIDList" || t.Name == "PkgCmdId"))
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    string name = field.Name;
                    if (name.StartsWith("cmdid", StringComparison.OrdinalIgnoreCase))
                        name = name.Substring(5);
                    if (name.EndsWith("CommandId", StringComparison.OrdinalIgnoreCase))
                        name = name.Substring(0, name.Length - 9);
                    mCommands[name.ToLowerInvariant()] = Convert.ToUInt32(field.GetValue(null));
                }
            }

            Type guids = assembly.GetTypes().First(t => t.Name == "GuidList");
            mCommandSet = (Guid)guids.GetField("guidPlasticVSPackageCmdSet").GetValue(null);

            Command(() => ErrorHandler.ThrowOnFailure(((IVsPackage)package).SetSite(this)));
        }

        // The names "query" and "run" take: PkgCmdIDList and PkgCmdId fields without "cmdid"
        // and "CommandId".
        public IList<string> CommandNames
        {
            get { return mCommands.Keys.OrderBy(k => k).ToList(); }
        }

        public void OpenSolution(string path)
        {
            // The package builds paths with backslashes; on this platform they mean separators.
            if (Path.DirectorySeparatorChar == '/')
                path = path.Replace('\\', '/');
            path = FullPath(path);
            if (!File.Exists(path))
                throw new FileNotFoundException("No solution file " + path, path);

            Command(() =>
            {
                if (mSolution.FilePath != null && !CloseOpenSolution())
                    return;
                mSolution.Open(path);
            });
        }

        public void CloseSolution()
        {
            Command(() => CloseOpenSolution());
        }

        bool CloseOpenSolution()
        {
            if (!mSolution.Close())
                return false;
            mDocuments.CloseAll();
            mSelection.Set(new VSITEMSELECTION[0]);
            return true;
        }

        /// <summary>
        /// Writes the package's solution section, then its user options; the values of the
        /// section, or null when the section was removed.
        /// </summary>
        public IList<KeyValuePair<string, string>> SaveAll()
        {
            return Command(() =>
            {
                IList<KeyValuePair<string, string>> values = mSolution.SaveProps();
                mSolution.SaveUserOptions();
                return values;
            });
        }

        /// <summary>
        /// Makes the registered provider the active one. The IDE first asks an activated
        /// provider for its custom glyphs, which then follow the IDE's own.
        /// </summary>
        public int Activate()
        {
            return Command(() =>
            {
                IVsSccProvider provider = RequireProvider() as IVsSccProvider;
                IVsSccGlyphs glyphs = provider as IVsSccGlyphs;
                if (glyphs != null && mCustomGlyphBase == 0)
                {
                    IntPtr imageList;
                    ErrorHandler.ThrowOnFailure(glyphs.GetCustomGlyphList(CustomGlyphBase, out imageList));
                    mCustomGlyphBase = CustomGlyphBase;
                }
                return provider.SetActive();
            });
        }

        public int Deactivate()
        {
            return Command(() => ((IVsSccProvider)RequireProvider()).SetInactive());
        }

        /// <summary>
        /// Selects items as in the solution explorer: "solution", a project's name, or the path
        /// of the solution file, a project file, a project's file or folder.
        /// </summary>
        public void Select(params string[] items)
        {
            List<VSITEMSELECTION> selection = new List<VSITEMSELECTION>();
            foreach (string item in items)
            {
                VSITEMSELECTION node = new VSITEMSELECTION();
                node.itemid = VSConstants.VSITEMID_ROOT;
                Project project = mSolution.Projects.FirstOrDefault(p => string.Equals(p.Name, item, StringComparison.OrdinalIgnoreCase));
                string path = FullPath(item);

                if (item == "solution" || path == mSolution.FilePath)
                    node.pHier = (IVsHierarchy)mSolution.Com;
                else if (project != null)
                    node.pHier = (IVsHierarchy)project.Com;
                else
                {
                    project = mSolution.Projects.FirstOrDefault(p => p.FindItem(path) != VSConstants.VSITEMID_NIL);
                    if (project == null)
                        throw new ArgumentException("Not in the solution: " + item);
                    node.pHier = (IVsHierarchy)project.Com;
                    node.itemid = project.FindItem(path);
                }
                selection.Add(node);
            }
            mSelection.Set(selection);
        }

        /// <summary>
        /// The command's OLECMDF flags, and its menu text when the package gives one.
        /// </summary>
        public uint QueryStatus(string command, out string menuText)
        {
            const int textChars = 256;
            OLECMD[] commands = new OLECMD[1];
            commands[0].cmdID = CommandId(command);

            Type textType = typeof(OLECMDTEXT);
            IntPtr text = Marshal.AllocHGlobal(Marshal.SizeOf(textType) + 2 * textChars);
            try
            {
                Marshal.WriteInt32(text, (int)Marshal.OffsetOf(textType, "cmdtextf"), (int)OLECMDTEXTF.OLECMDTEXTF_NAME);
                Marshal.WriteInt32(text, (int)Marshal.OffsetOf(textType, "cwActual"), 0);
                Marshal.WriteInt32(text, (int)Marshal.OffsetOf(textType, "cwBuf"), textChars);

                Guid group = mCommandSet;
                int hr = Command(() => ((IOleCommandTarget)mPackage).QueryStatus(ref group, 1, commands, text));
                ErrorHandler.ThrowOnFailure(hr);

                int actual = Marshal.ReadInt32(text, (int)Marshal.OffsetOf(textType, "cwActual"));
                menuText = actual > 0
                    ? Marshal.PtrToStringUni(new IntPtr(text.ToInt64() + (int)Marshal.OffsetOf(textType, "rgwz")))
                    : null;
                return commands[0].cmdf;
            }
            finally
            {
                Marshal.FreeHGlobal(text);
            }
        }

        // The HRESULT of IOleCommandTarget.Exec.
        public int Run(string command)
        {
            Guid group = mCommandSet;
            uint id = CommandId(command);
            return Command(() => ((IOleCommandTarget)mPackage).Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero));
        }

        uint CommandId(string command)
        {
            uint id;
            if (!mCommands.TryGetValue(command.ToLowerInvariant(), out id))
                throw new ArgumentException("No command " + command);
            return id;
        }

        /// <summary>
        /// One line a file of the solution (the solution file, each project file and item):
        /// "path: glyph=G status=S shown=G tip=..." with the path relative to the solution's
        /// folder. Glyph, status and tip come from the provider; shown is what the package last
        /// set in the tree.
        /// </summary>
        public IList<string> Glyphs()
        {
            object provider = RequireProvider();
            IVsSccManager2 manager = (IVsSccManager2)provider;
            IVsSccManagerTooltip tooltips = provider as IVsSccManagerTooltip;
            List<string> lines = new List<string>();

            Command(() =>
            {
                if (mSolution.FilePath == null)
                    return;

                lines.Add(GlyphLine(manager, tooltips, mSolution.FilePath, (IVsHierarchy)mSolution.Com,
                    VSConstants.VSITEMID_ROOT, mSolution.ShownGlyph));
                foreach (Project project in mSolution.Projects)
                {
                    foreach (string file in project.Files)
                        lines.Add(GlyphLine(manager, tooltips, file, (IVsHierarchy)project.Com,
                            project.FindItem(file), project.ShownGlyph(file)));
                }
            });
            return lines;
        }

        string GlyphLine(IVsSccManager2 manager, IVsSccManagerTooltip tooltips, string file,
            IVsHierarchy hierarchy, uint itemid, string shown)
        {
            VsStateIcon[] glyphs = new VsStateIcon[1];
            uint[] statuses = new uint[1];
            ErrorHandler.ThrowOnFailure(manager.GetSccGlyph(1, new string[] { file }, glyphs, statuses));

            string tip = null;
            if (tooltips != null)
                tooltips.GetGlyphTipText(hierarchy, itemid, out tip);

            string folder = Path.GetDirectoryName(mSolution.FilePath) + Path.DirectorySeparatorChar;
            string name = file.StartsWith(folder) ? file.Substring(folder.Length) : file;
            return name + ": glyph=" + GlyphName(glyphs[0])
                + " status=" + Names(typeof(__SccStatus), statuses[0]).Replace("SCC_STATUS_", "")
                + " shown=" + (shown ?? "-") + " tip=" + tip;
        }

        /// <summary>
        /// Asks the provider (IVsQueryEditQuerySave2) whether the files may be edited, as the
        /// IDE does before the first change; report-only asks without checking anything out.
        /// Returns the verdict (tagVSQueryEditResult) and its more-info flags.
        /// </summary>
        public uint Edit(bool reportOnly, out uint moreInfo, params string[] files)
        {
            IVsQueryEditQuerySave2 queryEdit = (IVsQueryEditQuerySave2)RequireProvider();
            string[] paths = files.Select(f => FullPath(f)).ToArray();
            uint flags = reportOnly ? (uint)tagVSQueryEditFlags.QEF_ReportOnly : 0;
            uint verdict = 0;
            uint info = 0;
            Command(() => ErrorHandler.ThrowOnFailure(queryEdit.QueryEditFiles(
                flags, paths.Length, paths, null, null, out verdict, out info)));
            moreInfo = info;
            return verdict;
        }

        // As the IDE asks before saving the files; the result is a tagVSQuerySaveResult.
        public uint Save(params string[] files)
        {
            IVsQueryEditQuerySave2 querySave = (IVsQueryEditQuerySave2)RequireProvider();
            string[] paths = files.Select(f => FullPath(f)).ToArray();
            uint result = 0;
            Command(() => ErrorHandler.ThrowOnFailure(querySave.QuerySaveFiles(
                0, paths.Length, paths, null, null, out result)));
            return result;
        }

        /// <summary>
        /// Adds an empty file to the project whose folder holds it. False when the package
        /// refused (the file is then not made).
        /// </summary>
        public bool NewFile(string path)
        {
            path = FullPath(path);
            return Command(() => mProjectDocuments.AddFile(ProjectHolding(path), path));
        }

        public bool Delete(string path)
        {
            path = FullPath(path);
            return Command(() => mProjectDocuments.RemoveFile(ProjectHolding(path), path));
        }

        public bool Rename(string oldPath, string newPath)
        {
            oldPath = FullPath(oldPath);
            newPath = FullPath(newPath);
            return Command(() => mProjectDocuments.RenameFile(ProjectHolding(oldPath), oldPath, newPath));
        }

        Project ProjectHolding(string path)
        {
            Project project = mSolution.Projects.Where(p => p.Contains(path))
                .OrderByDescending(p => p.Folder.Length).FirstOrDefault();
            if (project == null)
                throw new ArgumentException("No project holds " + path);
            return project;
        }

        /// <summary>
        /// Opens a file as the client's views do on a double click: the GUI library is asked
        /// and calls the handler the package registered, which opens it in the IDE. The caret
        /// then goes to the line (from 1). False when the file did not open.
        /// </summary>
        public bool OpenFile(string path, int line)
        {
            path = FullPath(path);
            Type loader = mPackage.GetType().Assembly.GetTypes().First(t => t.Name == "ClassLoader");
            object gui = loader.GetMethod("GetLibPlasticAccess").Invoke(null, null);
            if (gui == null)
                throw new InvalidOperationException("The client's GUI library is missing.");

            Command(() =>
            {
                try
                {
                    gui.GetType().GetMethod("OpenFile", new Type[] { typeof(string) }).Invoke(gui, new object[] { path });
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            });

            Document document = mDocuments.Find(path);
            if (document == null)
                return false;

            IVsTextView view = document.View as IVsTextView;
            if (view != null && line > 0)
                view.SetCaretPos(line - 1, 0);
            return true;
        }

        /// <summary>
        /// Shows the package's options page (its DialogPage) in a modal options dialog, with OK
        /// and Cancel, as Tools - Options does.
        /// </summary>
        public DialogResult ShowOptions()
        {
            Type pageType = mPackage.GetType().Assembly.GetTypes()
                .First(t => typeof(DialogPage).IsAssignableFrom(t) && !t.IsAbstract);
            DialogPage page = (DialogPage)Activator.CreateInstance(pageType, true);
            Control window = (Control)pageType.GetProperty("Window", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(page, null);

            using (Form form = new Form())
            {
                form.Text = "Options";
                form.ClientSize = new System.Drawing.Size(Math.Max(window.Width, 300), window.Height + 40);
                form.Controls.Add(window);
                form.AcceptButton = AddButton(form, "OK", DialogResult.OK, 170);
                form.CancelButton = AddButton(form, "Cancel", DialogResult.Cancel, 90);
                return Command(() => form.ShowDialog());
            }
        }

        static Button AddButton(Form form, string text, DialogResult result, int right)
        {
            Button button = new Button();
            button.Text = text;
            button.DialogResult = result;
            button.Size = new System.Drawing.Size(75, 25);
            button.Location = new System.Drawing.Point(form.ClientSize.Width - right, form.ClientSize.Height - 32);
            form.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Gives each registered component idle time (FDoIdle); 1 when one of them has more
        /// work left.
        /// </summary>
        public int Idle()
        {
            uint flags = (uint)_OLEIDLEF.oleidlefPeriodic | (uint)_OLEIDLEF.oleidlefNonPeriodic;
            return Command(() =>
            {
                int more = 0;
                foreach (IOleComponent component in mShell.Components.ToList())
                    more |= component.FDoIdle(flags);
                return more;
            });
        }

        // As the IDE ends: the solution closes, then the package.
        public void Quit()
        {
            Command(() =>
            {
                if (mSolution.FilePath != null)
                    CloseOpenSolution();
                if (mPackage != null)
                    ((IVsPackage)mPackage).Close();
            });
        }

        #region IServiceProvider

        int IOleServiceProvider.QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            // The package releases the persistence it asks for, so each request gets a new one.
            if (guidService == typeof(SVsSolutionPersistence).GUID)
            {
                ppvObject = mSolution.NewPersistence();
                return VSConstants.S_OK;
            }

            object service;
            if (mServices.TryGetValue(guidService, out service))
            {
                ppvObject = Marshal.GetIUnknownForObject(service);
                return VSConstants.S_OK;
            }

            // Then the services packages proffered.
            IOleServiceProvider proffered = mShell.FindProffered(guidService);
            if (proffered != null)
                return proffered.QueryService(ref guidService, ref riid, out ppvObject);

            ppvObject = IntPtr.Zero;
            return VSConstants.E_NOINTERFACE;
        }

        #endregion

        void Offer(object service, params Type[] types)
        {
            foreach (Type type in types)
                mServices[type.GUID] = service;
        }

        // The service object of the registered source-control provider, or null.
        internal object GetProviderService()
        {
            if (mShell.ProviderGuid == Guid.Empty)
                return null;

            Guid service = mShell.ProviderGuid;
            Guid iid = VSConstants.IID_IUnknown;
            IntPtr unknown;
            if (((IOleServiceProvider)this).QueryService(ref service, ref iid, out unknown) != VSConstants.S_OK
                || unknown == IntPtr.Zero)
                return null;

            try
            {
                return Marshal.GetObjectForIUnknown(unknown);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        object RequireProvider()
        {
            object provider = GetProviderService();
            if (provider == null)
                throw new InvalidOperationException("No source-control provider is registered.");
            return provider;
        }

        // A glyph's name without its prefix; the provider's own glyphs count from the base the
        // IDE gave it.
        internal string GlyphName(VsStateIcon glyph)
        {
            if (mCustomGlyphBase != 0 && (uint)glyph >= mCustomGlyphBase)
                return "CUSTOM" + ((uint)glyph - mCustomGlyphBase);
            return Names(typeof(VsStateIcon), (uint)glyph).Replace("STATEICON_", "");
        }

        /// <summary>
        /// An enum value by name: its own name when it has one, else the names of its flags
        /// joined by "|". Of two names for one value the first declared is given.
        /// </summary>
        public static string Names(Type enumType, uint value)
        {
            List<KeyValuePair<string, uint>> known = new List<KeyValuePair<string, uint>>();
            foreach (string name in Enum.GetNames(enumType))
            {
                uint number = (uint)(Convert.ToInt64(Enum.Parse(enumType, name)) & 0xFFFFFFFF);
                if (!known.Any(k => k.Value == number))
                    known.Add(new KeyValuePair<string, uint>(name, number));
            }

            foreach (KeyValuePair<string, uint> exact in known.Where(k => k.Value == value))
                return exact.Key;

            List<string> names = new List<string>();
            uint rest = value;
            foreach (KeyValuePair<string, uint> flag in known)
            {
                if (flag.Value != 0 && (value & flag.Value) == flag.Value && (flag.Value & (flag.Value - 1)) == 0)
                {
                    names.Add(flag.Key);
                    rest &= ~flag.Value;
                }
            }
            if (rest != 0 || names.Count == 0)
                names.Add("0x" + rest.ToString("X"));
            return string.Join("|", names);
        }

        internal void WindowShown(Form window)
        {
            mShownWindows.Add(window);
        }

        /// <summary>
        /// Everything the user does runs here: modal dialogs go to the dialog driver meanwhile,
        /// and the windows the command opened are printed when it ends.
        /// </summary>
        T Command<T>(Func<T> action)
        {
            Dialogs.Start();
            mCommandDepth++;
            try
            {
                T result = action();
                Exception failure = mCommandDepth == 1 ? Dialogs.TakeFailure() : null;
                if (failure != null)
                    throw new InvalidOperationException("The dialog handler failed: " + failure.Message, failure);
                return result;
            }
            finally
            {
                Dialogs.Stop();
                if (--mCommandDepth == 0)
                {
                    Application.DoEvents();
                    foreach (Form window in mShownWindows)
                        Output.WriteLine(DialogDriver.Describe(window, "window"));
                    mShownWindows.Clear();
                }
            }
        }

        void Command(Action action)
        {
            Command<object>(() =>
            {
                action();
                return null;
            });
        }

        string FullPath(string path)
        {
            string folder = mSolution.FilePath != null
                ? Path.GetDirectoryName(mSolution.FilePath)
                : Environment.CurrentDirectory;
            return Path.GetFullPath(Path.Combine(folder, path)).TrimEnd(Path.DirectorySeparatorChar);
        }

        // The first index after the IDE's own state icons.
        const uint CustomGlyphBase = (uint)VsStateIcon.STATEICON_MAXINDEX;

        TextWriter mOutput;
        DialogDriver mDialogs;
        Solution mSolution;
        Documents mDocuments;
        Shell mShell;
        Selection mSelection;
        ProjectDocuments mProjectDocuments;
        Dte mDte;
        object mPackage;
        string mSolutionPropsKey;
        Guid mCommandSet;
        uint mCustomGlyphBase;
        int mCommandDepth;
        Dictionary<Guid, object> mServices = new Dictionary<Guid, object>();
        Dictionary<string, uint> mCommands = new Dictionary<string, uint>();
        List<Form> mShownWindows = new List<Form>();
    }

    // HRESULTs the stand-in returns beyond those VSConstants holds.
    static class HResult
    {
        public const int DISP_E_MEMBERNOTFOUND = unchecked((int)0x80020003);
    }
}
