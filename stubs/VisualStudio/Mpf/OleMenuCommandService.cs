// Stand-in for the IDE's managed package framework (MPF): OleMenuCommandService, the menu
// command service that also answers the IDE's IOleCommandTarget calls.
using System;
using System.ComponentModel.Design;

using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Commands are looked up by command set GUID and id, as the IDE names them in its calls.
    /// </summary>
    public class OleMenuCommandService : MenuCommandService, IOleCommandTarget
    {
        public OleMenuCommandService(System.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            MenuCommand command = FindCommand(new CommandID(pguidCmdGroup, (int)nCmdID));
            if (command == null)
                return VSConstants.OLECMDERR_E_NOTSUPPORTED;

            // An exception from the handler goes to the caller, as nothing here can report it
            // better.
            command.Invoke();
            return VSConstants.S_OK;
        }

        // Every command asked about must be known, or the whole call is unsupported and the IDE
        // asks the next command target.
        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (prgCmds == null)
                return VSConstants.E_INVALIDARG;

            for (int i = 0; i < cCmds; i++)
            {
                MenuCommand command = FindCommand(new CommandID(pguidCmdGroup, (int)prgCmds[i].cmdID));
                if (command == null)
                    return VSConstants.OLECMDERR_E_NOTSUPPORTED;

                prgCmds[i].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);
            }

            return VSConstants.S_OK;
        }
    }
}
