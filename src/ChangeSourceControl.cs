/*
 * Shows a dialog that lists the open solution and its loaded projects, lets the user bind or
 * unbind them to source control, and switches the provider between online and offline. Each grid
 * row keeps a ProjectRow in its Tag, which holds the hierarchy, the IVsSccProject2 interface and
 * the bound flag. Bind, refresh and glyph updates all read their data back from that Tag.
 * Connection state is read from SccProviderService.IsOnlineStatus, and after every change
 * ShowConnectedStatus and UpdateConnectButtonState re-read it to repaint the label and button.
 * Going online checks the server first, asks about recorded offline checkouts, toggles the mode,
 * and then checks those files out and clears the list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using System.IO;
using System.Drawing;
using SysaVia.PlasticVSPackage;

using Codice.CM.Common;

using PlasticSCM.PlasticVSExtensibility.Commands;

using SysaVia.PlasticVSPackage.SccPackage.UI;
using SysaVia.PlasticVSPackage.SccPackage;

namespace SysaVia.PlasticVSPackage
{
    /// <summary>
    /// Modal form shown on the package's VSDialogForm base. All provider calls go through the two
    /// service fields set in the constructor.
    /// </summary>
    public class ChangeSourceControl : VSDialogForm
    {       
        /// <summary>
        /// The controls are built first and the service is resolved next, because LoadProjects
        /// needs both the grid and mSccProviderService.
        /// </summary>
        public ChangeSourceControl(SccProvider sccProv)
        {
            InitializeComponent();
            mSccProvider = sccProv;
            mSccProviderService = (SccProviderService)mSccProvider.GetService(typeof(SccProviderService));
            LoadProjects();
        }

        #region private methods
        /// <summary>
        /// Rebuilds the grid from scratch: the solution row first, then one row per boundable
        /// project, each with name, bound text and path cells in column order. The finally block
        /// updates the status label even when building a row throws.
        /// </summary>
        private void LoadProjects()
        {
            dGBProjects.Rows.Clear();
            try
            {
                ProjectRow pr = BuildSolutionRow();
                
                DataGridViewRow r = new DataGridViewRow();
                
                DataGridViewCell dc = new DataGridViewTextBoxCell();
                // The resource prefix sets the solution row apart from project rows that have the
                // same name.
                dc.Value = Resources.Solution + pr.Name;
                r.Cells.Add(dc);
                
                dc = new DataGridViewTextBoxCell();
                dc.Value = (pr.Bound)? BOUND : NOT_BOUND;
                r.Cells.Add(dc);

                dc = new DataGridViewTextBoxCell();
                dc.Value = pr.WorkspacePath;
                r.Cells.Add(dc);
                // Every other method gets the row's ProjectRow back from Tag instead of parsing
                // the cell text.
                r.Tag = pr;
                
                dGBProjects.Rows.Add(r);
        
                // add rest of projects
                foreach (IVsHierarchy pHier in GetBoundableProjects())
                {
                    ProjectRow row = BuildProjectRow(pHier);          
                    r = new DataGridViewRow();
                    dc = new DataGridViewTextBoxCell();
                    dc.Value = row.Name;
                    r.Cells.Add(dc);
                    dc = new DataGridViewTextBoxCell();
                    dc.Value = (row.Bound) ? BOUND : NOT_BOUND;
                    r.Cells.Add(dc);
                    dc = new DataGridViewTextBoxCell();
                    dc.Value = row.WorkspacePath;
                    r.Cells.Add(dc);
                    r.Tag = row;
                    dGBProjects.Rows.Add(r);
                }
                
                // Rows are sorted by the name column only after all of them have been added.
                dGBProjects.Sort(dGBProjects.Columns[0], ListSortDirection.Ascending);
            }
            finally
            {
                ShowConnectedStatus();
            }
        }

        /// <summary>
        /// The label is the resource prefix plus Connected (green) or Disconnected (red). The
        /// connect button is then synced to the same state.
        /// </summary>
        private void ShowConnectedStatus()
        {
            lConnectedStatus.Text = Resources.PlasticSCMPluginStatusMessage;
            String status = string.Empty;
            //Get status
            if (mSccProviderService.IsOnlineStatus)
            {
                status = Resources.Connected;
                lConnectedStatus.ForeColor = System.Drawing.Color.Green;
            }
            else
            {
                status = Resources.Disconnected;
                lConnectedStatus.ForeColor = System.Drawing.Color.Red;
            }

            lConnectedStatus.Text += status;
            UpdateConnectButtonState();
        }

        /// <summary>
        /// Updates only the Status cell and the Bound flag; names, paths and the set of rows are
        /// left as they are. Row 0 is read as the solution, and each later row is matched by
        /// position to the next project from GetBoundableProjects.
        /// </summary>
        private void RefreshProjects()
        {
            try
            {
                // refresh solution
                ProjectRow pr = (ProjectRow)dGBProjects.Rows[0].Tag;
                // pr is the object stored in Tag, so setting Bound here already changes the tagged
                // row. Reassigning Tag below keeps the same reference.
                pr.Bound = mSccProviderService.HasProjectSccBindings(pr.Hierarchy);
                dGBProjects.Rows[0].Cells[1].Value = (pr.Bound) ? BOUND : NOT_BOUND;
                dGBProjects.Rows[0].Tag = pr;

                int i = 1;
                // refresh rest of projects
                foreach (IVsHierarchy pHier in GetBoundableProjects())
                {
                    pr = (ProjectRow)dGBProjects.Rows[i].Tag;
                    pr.Bound = mSccProviderService.HasProjectSccBindings(pr.Hierarchy);
                    dGBProjects.Rows[i].Cells[1].Value = (pr.Bound) ? BOUND : NOT_BOUND;
                    dGBProjects.Rows[i].Tag = pr;
                    i++;
                }
            }
            finally
            {
                ShowConnectedStatus();
            }
        }

        /// <summary>
        /// Takes the keys of the provider's loaded-projects table and drops solution folders, which
        /// cannot be bound. The order follows Hashtable key enumeration, which is not specified.
        /// </summary>
        private IList<IVsHierarchy> GetBoundableProjects()
        {
            IList<IVsHierarchy> projects = new List<IVsHierarchy>();

            Hashtable loadedProjects = mSccProvider.GetLoadedProjectsEnum();
            foreach (IVsHierarchy pHier in loadedProjects.Keys)
            {
                if (!mSccProvider.IsSolutionFolderProject(pHier))
                {
                    projects.Add(pHier);
                }
            }
            return projects;
        }

        /// <summary>
        /// The button also has DialogResult Cancel and is the form's CancelButton, so Esc closes
        /// the dialog the same way.
        /// </summary>
        private void bAccept_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Toggles each selected row on its own: unbound rows are bound and bound rows are unbound,
        /// so a mixed selection flips in both directions. The finally block refreshes statuses,
        /// Solution Explorer glyphs and the button text even if one bind fails partway.
        /// </summary>
        private void bBind_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (ProjectRow pr in SelectedProjects)
                {
                    if (!pr.Bound)
                        Bind(pr);
                    else
                        Unbind(pr);
                }
            }
            finally
            {
                RefreshProjects();
                RefreshNodesGlyphs(SelectedProjects);
                UpdateBindButtonState();
            }
        }

        /// <summary>
        /// Asks the provider to redraw glyphs starting from each hierarchy's root item
        /// (VSITEMID_ROOT).
        /// </summary>
        private void RefreshNodesGlyphs(IList<ProjectRow> selectedProjects)
        {
            VSITEMSELECTION vsItemSelection;
            foreach (ProjectRow pr in selectedProjects)
            {
                vsItemSelection = new VSITEMSELECTION();
                vsItemSelection.pHier = pr.Hierarchy;
                vsItemSelection.itemid = VSConstants.VSITEMID_ROOT;
                mSccProvider.RefreshNodeGlyphs(vsItemSelection);
            }
        }

        /// <summary>
        /// Flips the connection state. Solution user options are saved afterwards in every case,
        /// including when Connect returns early.
        /// </summary>
        private void bConnect_Click(object sender, EventArgs e)
        {
            if (mSccProviderService.IsOnlineStatus)
            {
                Disconnect();
            }
            else
            {
                Connect();
            }

            mSccProviderService.SaveSolutionUserOptions();
        }

        /// <summary>
        /// Steps run in a fixed order: server check, confirmation when offline checkouts exist,
        /// switch to online, replay the checkouts, then update the UI.
        /// </summary>
        private void Connect()
        {
            try
            {
                // If this throws, a message box is shown and the method returns, so the mode stays
                // offline and no checkouts run.
                ClassLoader.GetSccCommands().CheckConnection();
            }
            catch (Exception e)
            {
                MessageBox.Show(
                    SysaVia.PlasticVSPackage.SccPackage.UI.UIServiceProvider.Get().GetDialogOwner(),
                    Resources.CannotConnectToServerTryLater + "\n\n" + e.Message,
                    "Plastic SCM",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            
            // These are files recorded for checkout while disconnected.
            SolutionUserOptions solutionUserOptions = mSccProviderService.GetSolutionUserOptions();
            if (solutionUserOptions != null
                && solutionUserOptions.offlineCheckouts != null
                && solutionUserOptions.offlineCheckouts.Length > 0)
            {

                // The prompt appears only when at least one offline checkout is recorded. A null
                // or empty list skips it.
                DialogResult dRes = MessageBox.Show(SysaVia.PlasticVSPackage.SccPackage.UI.UIServiceProvider.Get().GetDialogOwner(),
                    Resources.CheckoutItemsOfflineMessage,
                    "Plastic SCM",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                // Answering No leaves the provider offline and the recorded checkouts untouched.
                if (dRes == DialogResult.No)
                {
                    return;
                }
            }
            
            //change to Online mode
            mSccProviderService.ToggleOfflineStatus();

            //do the solution offline checkouts
            if (solutionUserOptions != null
                    && solutionUserOptions.offlineCheckouts != null)
            {
                // The recorded files are checked out only after the mode is online. If
                // CheckoutFiles throws, ClearOfflineCheckouts is not reached and the list is kept.
                DoCheckout(solutionUserOptions.offlineCheckouts);
                mSccProviderService.ClearOfflineCheckouts();
            }

            UpdateConnectButtonState();
            ShowConnectedStatus();
        }

        /// <summary>
        /// Copies the array into a List because CheckoutFiles takes an IList&lt;string&gt;.
        /// </summary>
        private void DoCheckout(string[] files)
        {
            IList<string> filesCheckout = new List<string>(files);
            mSccProviderService.CheckoutFiles(filesCheckout);
        }

        /// <summary>
        /// Unlike Connect, this switches modes with no server check and no prompt.
        /// </summary>
        private void Disconnect()
        {
            mSccProviderService.ToggleOfflineStatus();
            UpdateConnectButtonState();
            ShowConnectedStatus();
        }

        private void bRefresh_Click(object sender, EventArgs e)
        {
            RefreshProjects();
        }

        private void dGBProjects_SelectionChanged(object sender, EventArgs e)
        {
            UpdateBindButtonState();
        }

        /// <summary>
        /// Image index 1 goes with the online state (Disconnect text) and index 0 with the offline
        /// state (Connect text).
        /// </summary>
        private void UpdateConnectButtonState()
        {
            if (mSccProviderService.IsOnlineStatus)
            {
                bConnect.Text = Resources.Disconnect;
                bConnect.Image = imageList1.Images[1];
            }
            else
            {
                bConnect.Text = Resources.Connect;
                bConnect.Image = imageList1.Images[0];
            }
        }

        /// <summary>
        /// The text follows only the first selected row. With an empty selection the button keeps
        /// its previous text.
        /// </summary>
        private void UpdateBindButtonState()
        {
            IList<ProjectRow> selectedProjects = SelectedProjects;
            // if empty selection, there is nothing to update
            if (selectedProjects.Count == 0)
                return;

            // get the first selected project
            ProjectRow pr = selectedProjects[0];

            // change Text depending which row is selected and if it is binded or no
            bool bBound = pr.Bound;
            bBind.Text = (bBound) ? UNBIND : BIND;
        }

        /// <summary>
        /// Builds a new list on every read, in the order of the grid's SelectedRows collection.
        /// </summary>
        private IList<ProjectRow> SelectedProjects
        {
            get
            {
                IList<ProjectRow> projects = new List<ProjectRow>();
                foreach (DataGridViewRow drv in dGBProjects.SelectedRows)
                {
                    ProjectRow pr = (ProjectRow)drv.Tag;
                    projects.Add(pr);
                }
                return projects;
            }
        }

        /// <summary>
        /// The solution service is cast to IVsHierarchy to stand for the solution. The row has no
        /// IVsSccProject2 (null), IsSolution is true, and its path is the solution file name.
        /// </summary>
        private ProjectRow BuildSolutionRow()
        {
            IVsHierarchy pHier = (IVsHierarchy)mSccProvider.GetService(typeof(SVsSolution));
            return new ProjectRow(
                mSccProvider.GetSolutionName(), mSccProviderService.HasProjectSccBindings(pHier),
                mSccProvider.GetSolutionFileName(), null, pHier, true);
        }

        /// <summary>
        /// Requires the hierarchy to implement IVsSccProject2; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        private ProjectRow BuildProjectRow(IVsHierarchy pHier)
        {
            IVsSccProject2 p2 = (IVsSccProject2)pHier;
            return new ProjectRow(
                mSccProviderService.GetHierarchyName(pHier), mSccProviderService.HasProjectSccBindings(pHier),
                mSccProvider.GetProjectFileName(pHier), p2, pHier, false);
        }

        /// <summary>
        /// A solution is bound through the service and registered with a null project. A project
        /// gets its SCC location strings set and is then registered with its IVsSccProject2. Both
        /// pass the row's WorkspacePath for both path arguments.
        /// </summary>
        private void Bind(ProjectRow pr)
        {
            // First of all, we call the function related to solution when it's a solution
		    if (pr.IsSolution) 
            {
                mSccProviderService.SccBindSolution(pr.Hierarchy);
                mSccProviderService.RegisterSccProject(null, pr.Name, pr.WorkspacePath,
                    pr.WorkspacePath, mSccProvider.ProviderName);
            }
            else
            {
                pr.SccProject2.SetSccLocation("PlasticSCM", "PlasticSCM", "PlasticSCM", mSccProvider.ProviderName);
                mSccProviderService.RegisterSccProject(pr.SccProject2, pr.Name, pr.WorkspacePath,
                    pr.WorkspacePath, mSccProvider.ProviderName);
            }
        }

        /// <summary>
        /// Clears the read-only attribute on the solution or project file first, then removes the
        /// binding and unregisters it (null for the solution).
        /// </summary>
        private void Unbind(ProjectRow pr)
        {
		    if (pr.IsSolution) 
            {
                EnsureWritable(mSccProvider.GetSolutionFileName());
                mSccProviderService.SccUnbindSolution(pr.Hierarchy);
                mSccProviderService.UnregisterSccProject(null);

            }
            else
            {
                EnsureWritable(mSccProvider.GetProjectFileName(pr.SccProject2));
                // Empty strings clear the project's stored SCC location.
                pr.SccProject2.SetSccLocation("", "", "", "");
                mSccProviderService.UnregisterSccProject(pr.SccProject2);
            }
        }

        /// <summary>
        /// Does nothing if the file does not exist. Only the ReadOnly bit is cleared, so for
        /// example ReadOnly|Archive becomes Archive.
        /// </summary>
        private void EnsureWritable(string file)
        {
            if (!File.Exists(file))
                return;

            FileAttributes originalAttributes = File.GetAttributes(file);
            File.SetAttributes(file,
                originalAttributes & (~FileAttributes.ReadOnly));
        }
        #endregion
        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds designer-created items such as imageList1, so disposing it releases
            // them with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region buttonlist form generated code
        /// <summary>
        /// Designer layout. The grid is read-only with full-row selection, and SelectionChanged
        /// keeps the bind button text in step with the selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeSourceControl));
            this.dGBProjects = new System.Windows.Forms.DataGridView();
            this.SP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BindingPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tsOptions = new System.Windows.Forms.ToolStrip();
            this.bConnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.bBind = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.bRefresh = new System.Windows.Forms.ToolStripButton();
            this.bAccept = new System.Windows.Forms.Button();
            this.lConnectedStatus = new System.Windows.Forms.Label();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dGBProjects)).BeginInit();
            this.tsOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // dGBProjects
            // 
            this.dGBProjects.AccessibleDescription = null;
            this.dGBProjects.AccessibleName = null;
            resources.ApplyResources(this.dGBProjects, "dGBProjects");
            this.dGBProjects.AllowUserToAddRows = false;
            this.dGBProjects.AllowUserToDeleteRows = false;
            this.dGBProjects.AllowUserToOrderColumns = true;
            this.dGBProjects.AllowUserToResizeRows = false;
            this.dGBProjects.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dGBProjects.BackgroundColor = System.Drawing.Color.White;
            this.dGBProjects.BackgroundImage = null;
            this.dGBProjects.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dGBProjects.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.dGBProjects.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SP,
            this.Status,
            this.BindingPath});
            this.dGBProjects.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dGBProjects.Font = null;
            this.dGBProjects.Name = "dGBProjects";
            this.dGBProjects.ReadOnly = true;
            this.dGBProjects.RowHeadersVisible = false;
            this.dGBProjects.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dGBProjects.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dGBProjects.ShowEditingIcon = false;
            this.dGBProjects.StandardTab = true;
            this.dGBProjects.SelectionChanged += new System.EventHandler(this.dGBProjects_SelectionChanged);
            // 
            // SP
            // 
            this.SP.FillWeight = 114.0004F;
            resources.ApplyResources(this.SP, "SP");
            this.SP.Name = "SP";
            this.SP.ReadOnly = true;
            // 
            // Status
            // 
            this.Status.FillWeight = 43.19083F;
            resources.ApplyResources(this.Status, "Status");
            this.Status.Name = "Status";
            this.Status.ReadOnly = true;
            this.Status.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // BindingPath
            // 
            this.BindingPath.FillWeight = 183.1525F;
            resources.ApplyResources(this.BindingPath, "BindingPath");
            this.BindingPath.Name = "BindingPath";
            this.BindingPath.ReadOnly = true;
            // 
            // tsOptions
            // 
            this.tsOptions.AccessibleDescription = null;
            this.tsOptions.AccessibleName = null;
            resources.ApplyResources(this.tsOptions, "tsOptions");
            this.tsOptions.BackgroundImage = null;
            this.tsOptions.Font = null;
            this.tsOptions.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bConnect,
            this.toolStripSeparator1,
            this.bBind,
            this.toolStripSeparator2,
            this.bRefresh});
            this.tsOptions.Name = "tsOptions";
            this.tsOptions.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            // 
            // bConnect
            // 
            this.bConnect.AccessibleDescription = null;
            this.bConnect.AccessibleName = null;
            resources.ApplyResources(this.bConnect, "bConnect");
            this.bConnect.BackgroundImage = null;
            this.bConnect.Name = "bConnect";
            this.bConnect.Click += new System.EventHandler(this.bConnect_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.AccessibleDescription = null;
            this.toolStripSeparator1.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // bBind
            // 
            this.bBind.AccessibleDescription = null;
            this.bBind.AccessibleName = null;
            resources.ApplyResources(this.bBind, "bBind");
            this.bBind.BackgroundImage = null;
            this.bBind.Name = "bBind";
            this.bBind.Click += new System.EventHandler(this.bBind_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.AccessibleDescription = null;
            this.toolStripSeparator2.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // bRefresh
            // 
            this.bRefresh.AccessibleDescription = null;
            this.bRefresh.AccessibleName = null;
            resources.ApplyResources(this.bRefresh, "bRefresh");
            this.bRefresh.BackgroundImage = null;
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Click += new System.EventHandler(this.bRefresh_Click);
            // 
            // bAccept
            // 
            this.bAccept.AccessibleDescription = null;
            this.bAccept.AccessibleName = null;
            resources.ApplyResources(this.bAccept, "bAccept");
            this.bAccept.BackgroundImage = null;
            this.bAccept.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bAccept.Font = null;
            this.bAccept.Name = "bAccept";
            this.bAccept.UseVisualStyleBackColor = true;
            this.bAccept.Click += new System.EventHandler(this.bAccept_Click);
            // 
            // lConnectedStatus
            // 
            this.lConnectedStatus.AccessibleDescription = null;
            this.lConnectedStatus.AccessibleName = null;
            resources.ApplyResources(this.lConnectedStatus, "lConnectedStatus");
            this.lConnectedStatus.Name = "lConnectedStatus";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "1.png");
            this.imageList1.Images.SetKeyName(1, "2.png");
            // 
            // ChangeSourceControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this.bAccept;
            this.Controls.Add(this.lConnectedStatus);
            this.Controls.Add(this.bAccept);
            this.Controls.Add(this.dGBProjects);
            this.Controls.Add(this.tsOptions);
            this.Font = null;
            this.Name = "ChangeSourceControl";
            ((System.ComponentModel.ISupportInitialize)(this.dGBProjects)).EndInit();
            this.tsOptions.ResumeLayout(false);
            this.tsOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion        
        #region private fields
        /// <summary>
        /// These display strings are read from resources once, when the form instance is created.
        /// </summary>
        private readonly string BIND = Resources.Bind;
        private readonly string UNBIND = Resources.UnBind;
        private readonly string BOUND = Resources.Bound;
        private readonly string NOT_BOUND = Resources.NotBound;
                     
        /// <summary>
        /// Set once in the constructor and used by every action. mSccProviderService is fetched
        /// from mSccProvider as a service.
        /// </summary>
        private SccProvider mSccProvider;
        private SccProviderService mSccProviderService;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dGBProjects;
        private System.Windows.Forms.ToolStrip tsOptions;
        private System.Windows.Forms.ToolStripButton bConnect;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton bBind;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.Button bAccept;
        private System.Windows.Forms.ToolStripButton bRefresh;
        private System.Windows.Forms.Label lConnectedStatus;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.DataGridViewTextBoxColumn SP;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewTextBoxColumn BindingPath;
        #endregion
    }
    #region helper objects
    /// <summary>
    /// Per-row data behind the grid. Name and WorkspacePath are fixed when the row is built, Bound
    /// is rewritten on refresh, and SccProject2 is null for the solution row.
    /// </summary>
    internal class ProjectRow
    {
        public ProjectRow(string proj, bool Bound, string wkpath, 
            IVsSccProject2 sccProj, IVsHierarchy pHier, bool bSol)
        {
            mName = proj;
            mBound = Bound;
            mWorkspacePath = wkpath;
            mSccProject = sccProj;
            mHierarchy = pHier;
            mSolution = bSol;
        }

        public string Name
        {
            get { return mName; }
        }

        public bool Bound
        {
            get { return mBound; }
            set { mBound = value; }
        }

        public string WorkspacePath
        {
            get { return mWorkspacePath; }
        }

        public IVsSccProject2 SccProject2
        {
            get { return mSccProject; }
            set { mSccProject = value; }
        }

        public IVsHierarchy Hierarchy
        {
            get { return mHierarchy; }
            set { mHierarchy = value; }
        }

        public bool IsSolution
        {
            get { return mSolution; }
            set { mSolution = value; }
        }

        private string mName;
        private bool mBound;
        private string mWorkspacePath;
        private IVsSccProject2 mSccProject;
        private IVsHierarchy mHierarchy;
        private bool mSolution;
    }
    #endregion
}
