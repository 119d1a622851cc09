// Stand-in for the IDE's managed package framework (MPF): VsShellUtilities, helpers over the
// IDE's open documents and their windows.
using System;

using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Microsoft.VisualStudio.Shell
{
    public static class VsShellUtilities
    {
        /// <summary>
        /// Asks the IDE (SVsUIShellOpenDocument) whether the file is open. Guid.Empty as the
        /// logical view matches the document in any view.
        /// </summary>
        public static bool IsDocumentOpen(IServiceProvider provider, string fullPath, Guid logicalView,
            out IVsUIHierarchy hierarchy, out uint itemID, out IVsWindowFrame windowFrame)
        {
            hierarchy = null;
            itemID = VSConstants.VSITEMID_NIL;
            windowFrame = null;

            IVsUIShellOpenDocument openDocument =
                provider.GetService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            if (openDocument == null)
                return false;

            uint flags = logicalView == Guid.Empty ? (uint)__VSIDOFLAGS.IDO_IgnoreLogicalView : 0;
            uint[] itemIds = new uint[1];
            int open;
            ErrorHandler.ThrowOnFailure(openDocument.IsDocumentOpen(
                null, VSConstants.VSITEMID_NIL, fullPath, ref logicalView, flags,
                out hierarchy, itemIds, out windowFrame, out open));

            itemID = itemIds[0];
            return open != 0;
        }

        /// <summary>
        /// The text view shown in the frame: its document view itself, or the primary view of a
        /// code window. Null for a frame that shows no text.
        /// </summary>
        public static IVsTextView GetTextView(IVsWindowFrame windowFrame)
        {
            if (windowFrame == null)
                return null;

            object docView;
            if (ErrorHandler.Failed(windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out docView)))
                return null;

            IVsTextView textView = docView as IVsTextView;
            if (textView != null)
                return textView;

            IVsCodeWindow codeWindow = docView as IVsCodeWindow;
            if (codeWindow == null)
                return null;

            if (ErrorHandler.Failed(codeWindow.GetPrimaryView(out textView)))
                return null;

            return textView;
        }
    }
}
