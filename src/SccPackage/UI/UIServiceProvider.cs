using System;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace SysaVia.PlasticVSPackage.SccPackage.UI
{
    /// <summary>
    /// Gives the package's message boxes and dialogs the IDE's window as owner, so they stay in
    /// front of the IDE and modal to it. One instance for the package, set up in its Initialize.
    /// </summary>
    public class UIServiceProvider
    {
        public static UIServiceProvider Get()
        {
            return mInstance;
        }

        public void Initialize(PlasticVSPackage package)
        {
            mPackage = package;
        }

        /// <summary>
        /// Null before Initialize or when the IDE has no window to offer; MessageBox and
        /// ShowDialog take a null owner as "no owner".
        /// </summary>
        public IWin32Window GetDialogOwner()
        {
            if (mPackage == null)
                return null;

            IVsUIShell uiShell = mPackage.GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (uiShell == null)
                return null;

            IntPtr hwnd;
            if (!ErrorHandler.Succeeded(uiShell.GetDialogOwnerHwnd(out hwnd)) || hwnd == IntPtr.Zero)
                return null;

            return new DialogOwner(hwnd);
        }

        /// <summary>
        /// The IDE hands out a bare window handle, and the forms API wants an IWin32Window.
        /// </summary>
        class DialogOwner : IWin32Window
        {
            internal DialogOwner(IntPtr handle)
            {
                mHandle = handle;
            }

            public IntPtr Handle
            {
                get { return mHandle; }
            }

            IntPtr mHandle;
        }

        static readonly UIServiceProvider mInstance = new UIServiceProvider();

        PlasticVSPackage mPackage;
    }
}
