// Stand-in for the IDE's managed package framework (MPF): DialogPage, the base of a page in the
// IDE's options dialog.
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// The IDE shows the window the subclass builds in Window.
    /// </summary>
    public class DialogPage : Component
    {
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected virtual IWin32Window Window
        {
            get { return null; }
        }
    }
}
