/*
 * Registers a Plastic SCM source control package with Visual Studio and connects the shell to the
 * provider, its menu commands, tool windows, editor factory and idle-time work. Initialize builds
 * the SccProvider first, then the exception handler, UI services, editors, commands and the OLE
 * component registration. Most later calls reach the provider through mSccProvider or through
 * GetSccService. Solution-level bindings go to the solution file through a property bag:
 * WriteSolutionProps writes them and ReadSolutionProps reads them back. Per-user options go to the
 * user options stream as a small tagged binary record, built by WriteMap and parsed by ReadMap.
 * QueryStatus decides menu visibility for the view commands and hands every other command to the
 * provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using ServiceProvider = Microsoft.VisualStudio.Shell.ServiceProvider;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;
using Microsoft.Win32;
using Microsoft.VisualStudio.TextManager.Interop;
using SysaVia.PlasticVSPackage.SccPackage;
using SysaVia.PlasticVSPackage.SccPackage.UI.Options;
using SysaVia.PlasticVSPackage.SccPackage.VisualStudio;
using System.ComponentModel.Design;
using OLEInterop = Microsoft.VisualStudio.OLE.Interop;
using VsShell = Microsoft.VisualStudio.Shell.Interop;
using SysaVia.PlasticVSPackage.SccPackage.Editors;

namespace SysaVia.PlasticVSPackage
{
    // These attributes become registry entries when the package is registered. The same context
    // GUID string appears in ProvideToolsOptionsPageVisibility and ProvideAutoLoad, so the options
    // page visibility and the automatic package load follow one UI context. Every tool window
    // below is Transient, so the shell does not restore it at startup. Only BaseViewWindow sets
    // MultiInstances.
    [ProvideOptionPageAttributeOnExistingCategory(typeof(SccPackage.UI.Options.SccProviderOptions),
        "Source Control", "Plastic SCM settings", 106, 107)]
    // Declare that Source Control options page should be visible only when
    // a source control provider is actually active. When this attribute is not
    // declared the options page is visible even if provider is not active
    [ProvideToolsOptionsPageVisibility("Source Control", "Plastic SCM settings", "7AE50B33-1793-4a1f-9005-A70E8257B5C0")]
    // Register as Source Controll Provider
    [ProvideSourceControlProvider("Plastic SCM Source Control Package", "#100")]
    // Provide a service that will provide sccProvider and all PlasticSCM services
    [ProvideService(typeof(SccProviderService), ServiceName = "Plastic SCM Source Control Service")]
    // Creates editor window on a .annotate file.
    [ProvideEditorFactory(typeof(AnnotateEditorFactory), 303)]
    // The plugin identifiers on windows registry
    [ProvideSolutionProps(SolutionPersistanceKey)]
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\8.0")]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [Guid("774e58ba-f1b9-40a7-b676-834fa2c220fe")]
    [ProvideAutoLoad("7AE50B33-1793-4a1f-9005-A70E8257B5C0")]
    // Register product in help about dialog box
    [InstalledProductRegistration(false, "#110", "#112", 
        "1.0", IconResourceID = 400)]
    // Package load key
    [ProvideLoadKey("Standard", "1.0", "Plastic SCM", "Codice Software", 104)]
    // Register Menu Resources
    [ProvideMenuResource(1000, 1)]
    // Register Tool window classes
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.ItemViewWindow),
        Style = VsDockStyle.MDI,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.PendingChangesViewWindow),
        Style = VsDockStyle.MDI,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.WorkspaceWorkingInfoViewWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{B1E99781-AB81-11D0-B683-00AA00A3EE26}",
        Orientation = ToolWindowOrientation.Left,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.RepositoryViewWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}",
        Orientation = ToolWindowOrientation.Bottom,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.History3DViewWindow),
        Style = VsDockStyle.MDI,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.PopupViewWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}",
        Orientation = ToolWindowOrientation.Bottom,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.DiffViewWindow),
        Style = VsDockStyle.MDI,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.AnnotateViewWindow),
        Style = VsDockStyle.MDI,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.MethodHistoryViewWindow),
        Style = VsDockStyle.MDI,
        Transient = true,
        PositionX = 150, PositionY = 150,
        Width = 600, Height = 500
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.BaseViewWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}",
        Orientation = ToolWindowOrientation.Bottom,
        Transient = true,
        MultiInstances = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.BranchViewWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}",
        Orientation = ToolWindowOrientation.Bottom,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.BranchExplorerViewWindow),
        Style = VsDockStyle.MDI,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.ChangesetViewWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}",
        Orientation = ToolWindowOrientation.Bottom,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.HistoryViewWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}",
        Orientation = ToolWindowOrientation.Bottom,
        Transient = true
        )]
    [ProvideToolWindowAttribute(typeof(PlasticTool.Forms.LabelViewWindow),
        Style = VsDockStyle.Tabbed,
        Window = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}",
        Orientation = ToolWindowOrientation.Bottom,
        Transient = true
        )]

    public class PlasticVSPackage : Microsoft.VisualStudio.Shell.Package, 
        IServiceProvider, OLEInterop.IOleCommandTarget, OLEInterop.IOleComponent,
        IVsPersistSolutionProps, IVsPersistSolutionOpts
    {
        #region Interface methods implementation

        #region VS Persistence override methods

        // IPersistSolutionProps 

        const string SolutionPersistanceKey = "PlasticSccProperties";
        // Stream name for the per-user options. LoadUserOptions and SaveUserOptions pass it to the
        // shell, and the shell then hands a stream under this name to ReadUserOptions or
        // WriteUserOptions. SolutionPersistanceKey above names the solution file section and is
        // also given to ProvideSolutionProps.
        const string SolutionUserOptionsKey = "PlasticSccProvider";

        // Configure the values provider should save to the solution file
        public int LoadUserOptions(IVsSolutionPersistence pPersistence, uint grfLoadOpts)
        {
            // The finally block releases the runtime callable wrapper for pPersistence even when
            // loading throws, so the wrapper must not be used after this method returns.
            try
            {
                // Asks the shell to load the stored options for this key, which leads it to call
                // ReadUserOptions on this package.
                pPersistence.LoadPackageUserOpts(this, SolutionUserOptionsKey);
                return VSConstants.S_OK;
            }
            finally
            {
                Marshal.ReleaseComObject(pPersistence);
            }
        }

        // Property names inside the solution file section. WriteSolutionProps stores them and
        // ReadSolutionProps reads them back.
        const string SolutionControlledProperty = "ControlledByPlastic";
        const string ProviderProperty = "SccProvider";

        // A project that fails to load marks the solution properties dirty, so the next
        // QuerySaveSolutionProps reports QSP_HasDirtyProps and the section gets written again.
        public int OnProjectLoadFailure(IVsHierarchy pStubHierarchy, string pszProjectName, string pszProjectMk, string pszKey)
        {
            mSolutionHasDirtyProps = true;
            return VSConstants.S_OK;
        }

        // Determines whether there are persisted properties to save.
        // True if the solution is under source control (otherwise no properties need to be saved)
        public int QuerySaveSolutionProps(IVsHierarchy pHierarchy, VSQUERYSAVESLNPROPS[] pqsspSave)
        {
            // A null hierarchy checks the solution as a whole. When it is not controlled,
            // QSP_HasNoProps tells the shell there is no section to save for this package.
            SccProviderService sccService = (SccProviderService)mSccProvider.GetService(typeof(SccProviderService));
            if (!sccService.IsProjectControlled(null))
            {
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoProps;
                return VSConstants.S_OK;
            }

            // properties are not saved when solution is dismissed, so it has to be always resaved
            if (mSolutionHasDirtyProps)
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasDirtyProps;
            else
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoDirtyProps;
            return VSConstants.S_OK;
        }

        // Read settings when opening the soluiton
        // This method is called for every project in the solution, to reset project to custom persisted properties 
        public int ReadSolutionProps(IVsHierarchy pHierarchy, string pszProjectName, string pszProjectMk, string pszKey, int fPreLoad, OLEInterop.IPropertyBag pPropBag)
        {
            // Only the section stored under SolutionPersistanceKey is handled; any other key,
            // including null (string.CompareTo(null) returns 1), falls through to S_OK untouched.
            if (SolutionPersistanceKey.CompareTo(pszKey) == 0)
            {
                // The provider GUID is registered with the shell's source control registration
                // service as soon as a Plastic section is found, before the bindings themselves
                // are looked at.
                IVsRegisterScciProvider providerRegistration = (IVsRegisterScciProvider)GetService(typeof(IVsRegisterScciProvider));
                providerRegistration.RegisterSourceControlProvider(GuidList.guidSccProvider);

                object value;
                // The flag is compared as text against true.ToString(), "True", which is exactly
                // what WriteSolutionProps stores.
                pPropBag.Read(SolutionControlledProperty, out value, null, 0, null);

                if (value.ToString().CompareTo(true.ToString()) == 0)
                {
                    pPropBag.Read(ProviderProperty, out value, null, 0, null);
                    // store the location of the provider
                    // unfortunately there is no guarantee VisualStudio has the provider loaded, so it is not possible
                    // to invoke any of its methods
                    GetSccService().LoadingControlledSolutionLocation = value.ToString();
                }

                // Set whenever this section exists, whatever the flag held. As a result
                // WriteSolutionProps writes both properties back on the next save.
                mSccProvider.HasSccBindings = true;
            }

            return VSConstants.S_OK;
        }

        public int SaveSolutionProps(IVsHierarchy pHierarchy, IVsSolutionPersistence pPersistence)
        {
            // fPreLoad is 1 and the hierarchy is null, so the shell writes a solution-level
            // section under SolutionPersistanceKey through WriteSolutionProps. The dirty flag is
            // then cleared, so later queries report QSP_HasNoDirtyProps until a project load
            // failure or the SolutionHasDirtyProps setter raises it again.
            pPersistence.SavePackageSolutionProps(1, null, this, SolutionPersistanceKey);
            mSolutionHasDirtyProps = false;
            return VSConstants.S_OK;
        }

        public int SaveUserOptions(IVsSolutionPersistence pPersistence)
        {
            try
            {
                // The stream is saved only when at least one item is under source control. With
                // zero items nothing is written for this key, so no stale options are stored for
                // an uncontrolled solution.
                int projectsUnderSourceControl = 0;
                GetSccService().AnyItemsUnderSourceControl(out projectsUnderSourceControl);
                if (projectsUnderSourceControl > 0)
                {
                    pPersistence.SavePackageUserOpts(this, SolutionUserOptionsKey);
                }
                return VSConstants.S_OK;
            }
            finally
            {
                Marshal.ReleaseComObject(pPersistence);
            }
        }

        public int ReadUserOptions(Microsoft.VisualStudio.OLE.Interop.IStream pOptionsStream, string pszKey)
        {
            try
            {
                // The wrapper is handed to ReadMap, which takes a Stream. Its Length decides
                // whether anything was stored.
                DataStreamFromComStream reader = new DataStreamFromComStream(pOptionsStream);

                Hashtable map = null;
                // An empty stream leaves map null. ConvertToSolutionUserOptions then returns null,
                // and SetSolutionUserOptions is still called with that null.
                if (reader.Length > 0)
                {
                    map = ReadMap(reader);
                }

                SolutionUserOptions solutionUserOptions = ConvertToSolutionUserOptions(map);
                GetSccService().SetSolutionUserOptions(solutionUserOptions);
                return VSConstants.S_OK;
            }
            finally
            {
                Marshal.ReleaseComObject(pOptionsStream);
            }
        }

        // Hashtable keys that link ReadMap/WriteMap with the two Convert methods.
        // USER_OPTIONS_FORMAT is written as the first string of every stream, and ReadMap rejects
        // any stream that starts with a different tag.
        static readonly string PROJECT_CONNECTED = "ConnectedKey";
        static readonly string OFFLINE_CHECKOUTS = "OfflineCheckoutsKey";
        const string USER_OPTIONS_FORMAT = "PlasticSccUserOptions.1";

        // Inverse of ConvertToMap. A null map gives null options. The bool cast unboxes the stored
        // value, and a map built by ReadMap always holds both keys.
        private SolutionUserOptions ConvertToSolutionUserOptions(Hashtable readed)
        {
            if (readed == null)
                return null;

            SolutionUserOptions solutionUserOptions = new SolutionUserOptions();

            solutionUserOptions.isConnected = (bool)readed[PROJECT_CONNECTED];
            solutionUserOptions.offlineCheckouts = readed[OFFLINE_CHECKOUTS] as string[];

            return solutionUserOptions;
        }

        // Stream layout: a length-prefixed UTF-8 format tag, one bool byte, a four-byte count,
        // then that many length-prefixed strings. For example, connected with one checkout "a.cs"
        // reads as tag, true, 1, "a.cs".
        static Hashtable ReadMap(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            // An unknown tag gives null instead of an exception. The caller then passes null
            // options on, just as for an empty stream.
            if (reader.ReadString() != USER_OPTIONS_FORMAT)
                return null;

            Hashtable map = new Hashtable();
            map[PROJECT_CONNECTED] = reader.ReadBoolean();

            int count = reader.ReadInt32();
            // A count of -1, as written by WriteMap for a null array, gives a null array, and the
            // loop runs zero times. A count of 0 gives an empty array, so null and empty survive a
            // round trip as distinct values.
            string[] offlineCheckouts = count < 0 ? null : new string[count];
            for (int i = 0; i < count; i++)
                offlineCheckouts[i] = reader.ReadString();
            map[OFFLINE_CHECKOUTS] = offlineCheckouts;

            return map;
        }

        static void WriteMap(Stream stream, Hashtable map)
        {
            // Must produce exactly the layout ReadMap expects. Changing the order or types here
            // requires a new USER_OPTIONS_FORMAT tag, or older streams will be misread.
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(USER_OPTIONS_FORMAT);
            writer.Write((bool)map[PROJECT_CONNECTED]);

            string[] offlineCheckouts = map[OFFLINE_CHECKOUTS] as string[];
            // A null array is written as count -1. Null elements are written as empty strings, so
            // {"x", null} reads back as {"x", ""}.
            writer.Write(offlineCheckouts == null ? -1 : offlineCheckouts.Length);
            if (offlineCheckouts != null)
            {
                foreach (string checkout in offlineCheckouts)
                    writer.Write(checkout ?? string.Empty);
            }
            // The writer is flushed rather than disposed. Disposing a BinaryWriter would also
            // close the wrapped stream, which the caller releases in its own finally block.
            writer.Flush();
        }

        // pszKey is not checked here. Nothing is written unless bindings were seen, and when they
        // were the flag is stored as the string "True" so ReadSolutionProps can compare it as
        // text.
        public int WriteSolutionProps(IVsHierarchy pHierarchy, string pszKey, OLEInterop.IPropertyBag pPropBag)
        {
            if (mSccProvider.HasSccBindings)
            {
                object s = true.ToString();
                pPropBag.Write(SolutionControlledProperty, ref s);

                s = "Plastic SCM";
                pPropBag.Write(ProviderProperty, ref s);
            }

            return VSConstants.S_OK;
        }

        public int WriteUserOptions(Microsoft.VisualStudio.OLE.Interop.IStream pOptionsStream, string pszKey)
        {
            try
            {
                // When the service returns null options, ConvertToMap yields null and the stream
                // stays empty. ReadUserOptions later sees Length 0 and treats that as no options.
                DataStreamFromComStream writer = new DataStreamFromComStream(pOptionsStream);

                Hashtable map = ConvertToMap(GetSccService().GetSolutionUserOptions());

                if (map != null)
                    WriteMap(writer, map);

                return VSConstants.S_OK;
            }
            finally
            {
                Marshal.ReleaseComObject(pOptionsStream);
            }
        }

        // Packs the options under the same keys that WriteMap reads. The offline checkouts array
        // is stored by reference, and null input gives a null map.
        private Hashtable ConvertToMap(SolutionUserOptions solutionUserOptions)
        {
            if (solutionUserOptions == null)
                return null;

            Hashtable map = new Hashtable();

            map[PROJECT_CONNECTED] = solutionUserOptions.isConnected;
            map[OFFLINE_CHECKOUTS] = solutionUserOptions.offlineCheckouts;

            return map;
        }

        // The service is looked up through mSccProvider, so this works only after Initialize has
        // created the provider.
        private SccProviderService GetSccService()
        {
            return (SccProviderService)mSccProvider.GetService(typeof(SccProviderService));
        }

        // Lets code outside this class force a rewrite of the solution section on the next save
        // query.
        public bool SolutionHasDirtyProps
        {
            get { return mSolutionHasDirtyProps; }
            set { this.mSolutionHasDirtyProps = value; }
        }

        #endregion
        #endregion

        #region Helper Methods

        // Created in Initialize and used by nearly every member below. Dispose forwards to it.
        private SccProvider mSccProvider;
        private ExceptionHandler mExceptionHandler;
        // The two reloaders are created by StartRdtListener and disposed by EndRdtListener.
        private ProjectFilesReloader mProjectFilesReloader;
        private RdtFilesReloader mRdtReloader;
        // The id of the OLE component registration. Zero means not registered:
        // RegisterAsOleComponent skips registration when it is nonzero, and Dispose skips
        // revocation when it is zero.
        private uint mComponentId;
        private bool mSolutionHasDirtyProps;
        #endregion

        #region IVsPackage Methods
        // The order matters. base.Initialize makes services available, the provider must exist
        // before the ExceptionHandler that takes its service, and RegisterAsOleComponent runs
        // last. An exception at any step skips the steps after it. It goes to the handler when one
        // exists, and to a message box before that.
        protected override void Initialize()
        {
            try
            {
                base.Initialize();

                // Initialize the sccProvider
                mSccProvider = new SccProvider(this);
                mSccProvider.Initialize();

                mExceptionHandler = new ExceptionHandler(mSccProvider.SccProviderService);

                SccPackage.UI.UIServiceProvider.Get().Initialize(this);

                RegisterEditors();
                RegisterCommands();

                // The library accessor can be null. In that case package initialization in the
                // library is skipped, but the rest of startup continues.
                ILibPlasticAccess aux = ClassLoader.GetLibPlasticAccess();
                if (aux != null)
                {
                    aux.InitializePackage(this);
                }

                RegisterAsOleComponent();
            }
            catch (Exception ex)
            {
                if (mExceptionHandler != null)
                {
                    mExceptionHandler.HandleException(ex);
                }
                else
                {
                    ShowException(ex);
                }
            }
        }

        // Forwards a view type to the library accessor.
        private void ShowView(ViewTypes type)
        {
            ClassLoader.GetLibPlasticAccess().ShowView(type);
        }

        // Binds each command id in the package command set to its handler. If the menu command
        // service is unavailable, no command is added. Visibility and enabled state come from
        // QueryStatus, not from these MenuCommand objects.
        private void RegisterCommands()
        {
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Allow the user to display the original items window.
                CommandID cmdMyItems = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.itemsCommandId);
                MenuCommand itmMyItems = new MenuCommand(new EventHandler(ShowItemsWindow), cmdMyItems);
                mcs.AddCommand(itmMyItems);

                CommandID cmdBranches = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.branchesCommandId);
                MenuCommand itmBranches = new MenuCommand(new EventHandler(ShowBranchesWindow), cmdBranches);
                mcs.AddCommand(itmBranches);

                CommandID cmdLabels = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.labelsCommandId);
                MenuCommand itmLabels = new MenuCommand(new EventHandler(ShowLabelsWindow), cmdLabels);
                mcs.AddCommand(itmLabels);

                CommandID cmdBrEx = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.brExCommandId);
                MenuCommand itmBrEx = new MenuCommand(new EventHandler(ShowBrExWindow), cmdBrEx);
                mcs.AddCommand(itmBrEx);

                CommandID cmdChangesets = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.changesetsCommandId);
                MenuCommand itmChangesets = new MenuCommand(new EventHandler(ShowChangesetsWindow), cmdChangesets);
                mcs.AddCommand(itmChangesets);

                CommandID cmdPending = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.pendingChangesCommandId);
                MenuCommand itmPending = new MenuCommand(new EventHandler(ShowPendingChangesWindow), cmdPending);
                mcs.AddCommand(itmPending);

                CommandID cmdRepositories = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.repositoriesCommandId);
                MenuCommand itmRepositories = new MenuCommand(new EventHandler(ShowRepositoriesWindow), cmdRepositories);
                mcs.AddCommand(itmRepositories);

                CommandID cmdWorkspaceWorkingInfo = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.workspaceWorkingInfoCommandId);
                MenuCommand itmWorkspaceWorkingInfo = new MenuCommand(new EventHandler(ShowWorkspaceWorkingInfo), cmdWorkspaceWorkingInfo);
                mcs.AddCommand(itmWorkspaceWorkingInfo);

                CommandID cmdSelector = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.selectorCommandId);
                MenuCommand itmSelector = new MenuCommand(new EventHandler(ShowSelector), cmdSelector);
                mcs.AddCommand(itmSelector);

                CommandID cmdConfig = new CommandID(GuidList.guidPlasticVSPackageCmdSet, (int)PkgCmdIDList.configurePlastic);
                MenuCommand itmConfig = new MenuCommand(new EventHandler(ConfigurePlastic), cmdConfig);
                mcs.AddCommand(itmConfig);
            }
        }

        // Each Show handler below opens one view through the library's ShowView and passes the
        // matching ViewTypes value.
        private void ShowItemsWindow(object sender, EventArgs e)
        {
            ClassLoader.GetLibPlasticAccess().ShowView(ViewTypes.Items);
        }

        private void ShowBranchesWindow(object sender, EventArgs e)
        {
            ClassLoader.GetLibPlasticAccess().ShowView(ViewTypes.Branches);
        }

        private void ShowLabelsWindow(object sender, EventArgs e)
        {
            ClassLoader.GetLibPlasticAccess().ShowView(ViewTypes.Labels);
        }

        private void ShowBrExWindow(object sender, EventArgs e)
        {
            ClassLoader.GetLibPlasticAccess().ShowView(ViewTypes.BranchExplorer);
        }

        private void ShowChangesetsWindow(object sender, EventArgs e)
        {
            ClassLoader.GetLibPlasticAccess().ShowView(ViewTypes.Changesets);
        }

        private void ShowPendingChangesWindow(object sender, EventArgs e)
        {
            // The pending changes view also receives the solution-wide commit provider from
            // mSccProvider.
            ClassLoader.GetLibPlasticAccess().ShowView(ViewTypes.PendingChanges, mSccProvider.GetFullSolCommitProvider());
        }

        private void ShowRepositoriesWindow(object sender, EventArgs e)
        {
            ClassLoader.GetLibPlasticAccess().ShowView(ViewTypes.Repositories);
        }

        private void ShowWorkspaceWorkingInfo(object sender, EventArgs e)
        {
            ClassLoader.GetLibPlasticAccess().ShowView(ViewTypes.WorkspaceWorkingInfo);
        }

        private void ShowSelector(object sender, EventArgs e)
        {
            // The selector and configure commands call library operations directly instead of
            // opening a view.
            ClassLoader.GetLibPlasticAccess().ChangeSelector();
        }

        private void ConfigurePlastic(object sender, EventArgs e)
        {
            ClassLoader.GetLibPlasticAccess().ConfigurePlastic();
        }

        protected override void Dispose(bool disposing)
        {
            // The component is revoked first, so the manager calls the disposed package no more.
            if (mComponentId != 0)
            {
                OLEInterop.IOleComponentManager mgr = GetService(typeof(OLEInterop.SOleComponentManager)) as OLEInterop.IOleComponentManager;
                mgr.FRevokeComponent(mComponentId);
                // Resetting to zero keeps a repeated Dispose from revoking the same id twice.
                mComponentId = 0;
            }

            // The provider is disposed before base.Dispose releases the package's own resources.
            mSccProvider.Dispose(disposing);
            base.Dispose(disposing);
        }
        #endregion

        // Fallback used only during Initialize, before the ExceptionHandler exists. A null
        // exception shows nothing.
        void ShowException(Exception ex)
        {
            if (ex == null)
                return;

            MessageBox.Show(ex.Message, "Plastic SCM", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #region IServiceProvider Members

        // GetVisualStudioService, the explicit IServiceProvider implementation and the public
        // GetService all end in the same base Package lookup.
        public object GetVisualStudioService(Type typeOfService)
        {
            return GetService(typeOfService);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return base.GetService(serviceType);
        }

        public object GetService(Type serviceType)
        {
            return base.GetService(serviceType);
        }

        #endregion

        #region IOleCommandTarget Members

        // Only the first entry of prgCmds is examined; cCmds is passed on to the provider
        // unchanged. Localized text is written first, so it applies even to commands whose status
        // the provider decides later.
        public int QueryStatus(ref Guid guidCmdGroup, uint cCmds, OLEInterop.OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (prgCmds == null)
                return VSConstants.E_INVALIDARG;

            // When no localized text exists for the id, pCmdText is left as the shell supplied it.
            string menuTextToDisplay = PkgCmdIDList.GetTextMenuLocalized(prgCmds[0].cmdID);
            if (!string.IsNullOrEmpty(menuTextToDisplay))
                ReplaceUnmanagedString(pCmdText, menuTextToDisplay);

            // The guide command is always enabled, whatever the provider state.
            if (prgCmds[0].cmdID == PkgCmdIDList.guideCommandId)
            {
                prgCmds[0].cmdf = (uint)(OLEInterop.OLECMDF.OLECMDF_ENABLED | OLEInterop.OLECMDF.OLECMDF_SUPPORTED);
                return VSConstants.S_OK;
            }

            if (IsViewCommand(prgCmds[0].cmdID))
            {
                // View commands are reported supported but invisible when the provider is inactive
                // or has no bound projects, so they are hidden from the menus rather than shown
                // disabled.
                if (!mSccProvider.SccProviderService.Active
                    || !mSccProvider.SccProviderService.HasBindedProjects)
                {
                    prgCmds[0].cmdf = (uint)(
                        OLEInterop.OLECMDF.OLECMDF_SUPPORTED | OLEInterop.OLECMDF.OLECMDF_INVISIBLE);
                    return VSConstants.S_OK;
                }
                prgCmds[0].cmdf = (uint)(OLEInterop.OLECMDF.OLECMDF_ENABLED | OLEInterop.OLECMDF.OLECMDF_SUPPORTED);
                return VSConstants.S_OK;
            }

            // Every other command gets its status from the provider.
            return mSccProvider.QueryStatus(ref guidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        // Covers the same ten ids that RegisterCommands binds, including the selector and
        // configure commands, which are not views. All ten therefore share one visibility rule in
        // QueryStatus.
        private bool IsViewCommand(uint commandId)
        {
            return commandId == PkgCmdIDList.branchesCommandId
                || commandId == PkgCmdIDList.brExCommandId
                || commandId == PkgCmdIDList.labelsCommandId
                || commandId == PkgCmdIDList.changesetsCommandId
                || commandId == PkgCmdIDList.pendingChangesCommandId
                || commandId == PkgCmdIDList.repositoriesCommandId
                || commandId == PkgCmdIDList.itemsCommandId
                || commandId == PkgCmdIDList.workspaceWorkingInfoCommandId
                || commandId == PkgCmdIDList.selectorCommandId
                || commandId == PkgCmdIDList.configurePlastic;
        }

        // Writes text into the shell's OLECMDTEXT buffer. A null pointer means the shell did not
        // ask for text.
        private void ReplaceUnmanagedString(IntPtr pCmdTextInt, string text)
        {
            if (pCmdTextInt == IntPtr.Zero)
                return;

            char[] menuTextChars = text.ToCharArray();

            Type pCmdTextType = typeof(OLEInterop.OLECMDTEXT);
            // Field positions come from Marshal.OffsetOf on the interop struct, so no layout
            // offsets are hard-coded.
            int rgwzOffset = (int)Marshal.OffsetOf(pCmdTextType, "rgwz");
            int cwBufOffset = (int)Marshal.OffsetOf(pCmdTextType, "cwBuf");
            int cwActualOffset = (int)Marshal.OffsetOf(pCmdTextType, "cwActual");

            // cwBuf is the buffer capacity in characters, terminator included.
            uint cwBuf = (uint)Marshal.ReadInt32(pCmdTextInt, cwBufOffset);

            // bytesToCopy is actually a count of characters. With cwBuf 8 and a 17-character text,
            // 7 characters are copied; with cwBuf 256 and "Labels", all 6 are.
            int bytesToCopy = Math.Min((int)cwBuf - 1, menuTextChars.Length); //-1 since last char is automatically null

            //Copy text char[] into pCmdText
            Marshal.Copy(menuTextChars, 0, (IntPtr)((long)pCmdTextInt + rgwzOffset), bytesToCopy);
            // Each character takes two bytes, so the terminator goes at rgwzOffset + 2 * count. In
            // the 6-character case that is 12 bytes past rgwz, and cwActual becomes 7.
            Marshal.WriteInt16(pCmdTextInt, rgwzOffset + (bytesToCopy * 2), (short)0);

            //2 Bytes per char + 2 Bytes for the ending \0, so cwActual = bytesToCopy + 1
            Marshal.WriteInt32(pCmdTextInt, cwActualOffset, bytesToCopy + 1);
        }

        #endregion

        // Both reloaders get the provider and its controlled projects as they are at the time of
        // the call. EndRdtListener must be called to dispose them.
        public void StartRdtListener()
        {
            mProjectFilesReloader = new ProjectFilesReloader(
                 mSccProvider, mSccProvider.SccProviderService.ControlledProjects);
            mRdtReloader = new RdtFilesReloader(
                mSccProvider, mSccProvider.SccProviderService.ControlledProjects);
        }

        // Each reloader is disposed in its own try block, so an exception from the first does not
        // stop the second from being disposed. Exceptions are swallowed.
        public void EndRdtListener()
        {
            if (mProjectFilesReloader != null)
            {
                try
                {
                    mProjectFilesReloader.Dispose();
                }
                catch { }
            }

            if (mRdtReloader != null)
            {
                try
                {
                    mRdtReloader.Dispose();
                }
                catch { }
            }
        }

        // Errors go to a new ExceptionHandler built on the provider's service instead of reaching
        // the caller.
        public void RefreshSccStatuses()
        {
            try
            {
                mSccProvider.SccProviderService.RefreshGlyphsForControlledProjects();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(mSccProvider.SccProviderService);
                handler.HandleException(ex);
            }
        }

        // Same error routing as RefreshSccStatuses: failures are handled here and never thrown to
        // the caller.
        public void SaveSolution()
        {
            try
            {
                mSccProvider.SccProviderService.SaveSolution();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(mSccProvider.SccProviderService);
                handler.HandleException(ex);
            }
        }

        #region IOleComponent Members

        // Returns early when already registered, which also skips adding the command service a
        // second time.
        private void RegisterAsOleComponent()
        {
            if (mComponentId != 0)
                return;

            OLEInterop.IOleComponentManager mgr = GetService(typeof(OLEInterop.SOleComponentManager)) as OLEInterop.IOleComponentManager;
            OLEInterop.OLECRINFO[] crinfo = new OLEInterop.OLECRINFO[1];
            crinfo[0].cbSize = (uint)Marshal.SizeOf(typeof(OLEInterop.OLECRINFO));
            // Asks for idle calls, including periodic idle every uIdleTimeInterval milliseconds
            // (1000 here), so FDoIdle can run about once a second while idle.
            crinfo[0].grfcrf = (uint)OLEInterop._OLECRF.olecrfNeedIdleTime | (uint)OLEInterop._OLECRF.olecrfNeedPeriodicIdleTime;
            crinfo[0].grfcadvf = (uint)OLEInterop._OLECADVF.olecadvfModal;
            crinfo[0].uIdleTimeInterval = 1000;

            uint id;
            // If registration fails, mComponentId stays zero and Dispose skips revocation. The
            // command service below is added and hooked to idle processing either way.
            if (ErrorHandler.Succeeded(mgr.FRegisterComponent(this, crinfo, out id)))
            {
                mComponentId = id;
            }

            CommandService commandService = new CommandService();
            // Passing true promotes the service, making it reachable through the shell's global
            // service provider and not only through this package.
            AddService(typeof(SysaVia.PlasticVSPackage.SccPackage.VisualStudio.ICommandService), commandService, true);
            RegisterIdleProcessor(commandService);
        }

        // Static, so the list is shared by all instances of this class and outlives any one
        // package object. Processors run in registration order.
        private static List<IPlasticIdleProcessor> mIdleProcessors = new List<IPlasticIdleProcessor>();

        void OLEInterop.IOleComponent.OnEnterState(uint uStateID, int fEnter)
        {
        }

        // Null throws. Duplicates are kept, so a processor added twice runs twice per idle pass,
        // and UnregisterIdleProcessor removes only one occurrence each time. The list must not
        // change during a FDoIdle pass, because the foreach there would throw.
        public void RegisterIdleProcessor(IPlasticIdleProcessor processor)
        {
            if (processor == null)
            {
                throw new ArgumentNullException("processor");
            }
            mIdleProcessors.Add(processor);
        }

        public void UnregisterIdleProcessor(IPlasticIdleProcessor processor)
        {
            if (processor == null)
            {
                throw new ArgumentNullException("processor");
            }
            mIdleProcessors.Remove(processor);
        }

        // Every processor runs on each pass and shares one args object, with Done reset to true
        // before each call. If any processor leaves Done false, the method returns 1, telling the
        // component manager that more idle work is pending. For example, with two processors where
        // only the second clears Done, the result is 1; if all leave it true, the result is 0.
        int OLEInterop.IOleComponent.FDoIdle(uint grfidlef)
        {
            PlasticIdleArgs args = new PlasticIdleArgs(this, (int)grfidlef);
            bool continueProcessing = true;
            foreach (IPlasticIdleProcessor processor in mIdleProcessors)
            {
                args.Done = true;
                processor.OnIdle(args);
                continueProcessing = continueProcessing && args.Done;
            }
            if (!continueProcessing)
                return 1;
            return 0;
        }

        // Returning 1 lets any message loop continue. FPreTranslateMessage returns 0, so no
        // message is consumed.
        int OLEInterop.IOleComponent.FContinueMessageLoop(uint uReason, IntPtr pvLoopData, OLEInterop.MSG[] pMsgPeeked)
        {
            return 1;
        }

        int OLEInterop.IOleComponent.FPreTranslateMessage(OLEInterop.MSG[] pMsg)
        {
            return 0;
        }

        // Always agrees to termination without prompting. The remaining members are empty or
        // return defaults, because the component exists only for idle processing.
        int OLEInterop.IOleComponent.FQueryTerminate(int fPromptUser)
        {
            return 1;
        }

        int OLEInterop.IOleComponent.FReserved1(uint dwReserved, uint message, IntPtr wParam, IntPtr lParam)
        {
            return VSConstants.E_NOTIMPL;
        }

        IntPtr OLEInterop.IOleComponent.HwndGetWindow(uint dwWhich, uint dwReserved)
        {
            return IntPtr.Zero;
        }

        void OLEInterop.IOleComponent.OnActivationChange(OLEInterop.IOleComponent pic, int fSameComponent, OLEInterop.OLECRINFO[] pcrinfo, int fHostIsActivating, OLEInterop.OLECHOSTINFO[] pchostinfo, uint dwReserved)
        {
        }

        void OLEInterop.IOleComponent.OnAppActivate(int fActive, uint dwOtherThreadID)
        {
        }

        void OLEInterop.IOleComponent.OnLoseActivation()
        {
        }

        void OLEInterop.IOleComponent.Terminate()
        {
        }

        #endregion

        // The same factory instance is registered with the shell and also added as the
        // IPlasticEditorFactory service, so other code can reach it by that interface.
        private void RegisterEditors()
        {
            PlasticEditorFactory annotateFactory = new AnnotateEditorFactory(this);
            this.RegisterEditorFactory(annotateFactory);
            AddService(typeof(IPlasticEditorFactory), annotateFactory);

            // This lets the library open files in the IDE through OpenEditor, when it is there.
            ILibPlasticAccess aux = ClassLoader.GetLibPlasticAccess();
            if (aux != null)
            {
                aux.RegisterOpenFileHandler(OpenEditor);
            }
        }

        // vsViewKindAny lets the IDE choose the view for the file. The path goes to DTE unchanged.
        private void OpenEditor(string path)
        {
            EnvDTE.DTE dte = (EnvDTE.DTE)GetService(typeof(EnvDTE.DTE));
            dte.ItemOperations.OpenFile(path, EnvDTE.Constants.vsViewKindAny);
        }
    }
}
