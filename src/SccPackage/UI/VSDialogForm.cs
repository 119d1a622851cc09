using System.Windows.Forms;

namespace SysaVia.PlasticVSPackage.SccPackage.UI
{
    /// <summary>
    /// Base of the package's modal dialogs. They open over the IDE's window and stay out of the
    /// taskbar, like the IDE's own dialogs.
    /// </summary>
    public class VSDialogForm : Form
    {
        public VSDialogForm()
        {
            ShowInTaskbar = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Hides Form.ShowDialog so that the callers' plain ShowDialog() gets the IDE's window as
        /// owner instead of whatever window happens to be active.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            IWin32Window owner = UIServiceProvider.Get().GetDialogOwner();
            // Without an owner there is no parent to centre on.
            if (owner == null)
            {
                StartPosition = FormStartPosition.CenterScreen;
            }
            return ShowDialog(owner);
        }
    }
}
