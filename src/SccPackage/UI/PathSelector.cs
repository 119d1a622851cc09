using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.VisualStudio.Shell.Interop;

namespace SysaVia.PlasticVSPackage.SccPackage.UI
{
    /// <summary>
    /// Lets the user narrow a multiple selection before an operation that works on one file at a
    /// time. Every path starts ticked, so OK alone keeps the whole selection.
    /// </summary>
    public class PathSelector : VSDialogForm
    {
        public PathSelector(SccProvider sccProvider)
        {
            mSccProvider = sccProvider;
            InitializeComponent();
        }

        public void SetNodes(IList<VSITEMSELECTION> nodes)
        {
            clbPaths.Items.Clear();
            foreach (VSITEMSELECTION node in nodes)
            {
                foreach (string path in GetNodePaths(node))
                {
                    // A project and a file inside it can both be selected; list each path once.
                    if (path != null && !clbPaths.Items.Contains(path))
                    {
                        clbPaths.Items.Add(path, true);
                    }
                }
            }
        }

        public IList<string> GetFilteredPaths()
        {
            IList<string> paths = new List<string>();
            foreach (string path in clbPaths.CheckedItems)
            {
                paths.Add(path);
            }
            return paths;
        }

        /// <summary>
        /// Reads the paths the same way the provider does for the selection, so the dialog lists
        /// exactly the files the operation would otherwise take.
        /// </summary>
        private IList<string> GetNodePaths(VSITEMSELECTION node)
        {
            IVsSccProject2 sccProject = node.pHier as IVsSccProject2;
            if (sccProject != null)
            {
                return mSccProvider.GetProjectFiles(sccProject, node.itemid);
            }

            // A node outside any project is the solution node, which stands for the solution file.
            IList<string> paths = new List<string>();
            paths.Add(mSccProvider.GetSolutionFileName());
            return paths;
        }

        private void InitializeComponent()
        {
            this.clbPaths = new System.Windows.Forms.CheckedListBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // clbPaths
            // 
            this.clbPaths.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.clbPaths.CheckOnClick = true;
            this.clbPaths.HorizontalScrollbar = true;
            this.clbPaths.IntegralHeight = false;
            this.clbPaths.Location = new Point(12, 12);
            this.clbPaths.Name = "clbPaths";
            this.clbPaths.Size = new Size(476, 247);
            this.clbPaths.TabIndex = 0;
            // 
            // bOk
            // 
            this.bOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bOk.DialogResult = DialogResult.OK;
            this.bOk.Location = new Point(332, 265);
            this.bOk.Name = "bOk";
            this.bOk.Size = new Size(75, 23);
            this.bOk.TabIndex = 1;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(413, 265);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 23);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // PathSelector
            // 
            this.AcceptButton = this.bOk;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(500, 300);
            this.Controls.Add(this.clbPaths);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.MinimumSize = new Size(300, 200);
            this.Name = "PathSelector";
            this.Text = "Select Items";
            this.ResumeLayout(false);
        }

        private SccProvider mSccProvider;

        private System.Windows.Forms.CheckedListBox clbPaths;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;
    }
}
