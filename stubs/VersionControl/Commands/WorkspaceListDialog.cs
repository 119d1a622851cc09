// Working replacement for the version-control client: the dialog that picks one of the store's
// workspaces.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Codice.CM.Common;

namespace PlasticSCM.PlasticVSExtensibility.Commands
{
    /// <summary>
    /// A list of the workspaces, the first one selected, with OK and Cancel. The controls are
    /// named, so whatever drives the dialog in place of a person can find them.
    /// </summary>
    internal class WorkspaceListDialog : Form
    {
        internal WorkspaceListDialog(IList<WorkspaceInfo> workspaces)
        {
            mWorkspaces = workspaces;

            Text = "Select a workspace";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 240);

            mList = new ListBox();
            mList.Name = "workspaces";
            mList.SetBounds(12, 12, 396, 180);
            foreach (WorkspaceInfo workspace in workspaces)
                mList.Items.Add(workspace.Name + "  " + workspace.ClientPath);
            mList.SelectedIndex = 0;

            Button okButton = new Button();
            okButton.Name = "ok";
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(252, 204, 75, 24);

            Button cancelButton = new Button();
            cancelButton.Name = "cancel";
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(333, 204, 75, 24);

            Controls.Add(mList);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        internal WorkspaceInfo SelectedWorkspace
        {
            get
            {
                if (mList.SelectedIndex < 0)
                    return null;
                return mWorkspaces[mList.SelectedIndex];
            }
        }

        IList<WorkspaceInfo> mWorkspaces;
        ListBox mList;
    }
}
