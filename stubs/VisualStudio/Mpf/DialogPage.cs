// Stand-in for the IDE's managed package framework (MPF): DialogPage, the base of a page in the
// IDE's options dialog.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// The IDE shows the page by the handle of its window (IWin32Window), which is the window the
    /// subclass builds in Window.
    /// </summary>
    public class DialogPage : Component, IWin32Window
    {
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected virtual IWin32Window Window
        {
            get { return null; }
        }

        IntPtr IWin32Window.Handle
        {
            get
            {
                IWin32Window window = Window;
                if (window == null)
                    return IntPtr.Zero;

                return window.Handle;
            }
        }
    }
}
