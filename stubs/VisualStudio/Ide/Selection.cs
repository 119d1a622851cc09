// Stand-in for the IDE (Visual Studio): what is selected in the solution explorer, as
// IVsMonitorSelection and IVsMultiItemSelect give it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudio.Ide
{
    class Selection
    {
        internal Selection()
        {
            Com = ComObject.Create(this, typeof(IVsMonitorSelection), typeof(IVsMultiItemSelect));
        }

        internal readonly object Com;

        internal void Set(IList<VSITEMSELECTION> items)
        {
            mItems = new List<VSITEMSELECTION>(items);
        }

        #region IVsMonitorSelection

        /// <summary>
        /// One item comes as its hierarchy (a counted reference the caller releases) and item id;
        /// several as VSITEMID_SELECTION and the multi-select object; none as VSITEMID_NIL.
        /// </summary>
        public int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC)
        {
            ppHier = IntPtr.Zero;
            pitemid = VSConstants.VSITEMID_NIL;
            ppMIS = null;
            ppSC = IntPtr.Zero;

            if (mItems.Count == 1)
            {
                ppHier = Marshal.GetIUnknownForObject(mItems[0].pHier);
                pitemid = mItems[0].itemid;
            }
            else if (mItems.Count > 1)
            {
                pitemid = VSConstants.VSITEMID_SELECTION;
                ppMIS = (IVsMultiItemSelect)Com;
            }
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsMultiItemSelect

        public int GetSelectionInfo(out uint pcItems, out int pfSingleHierarchy)
        {
            pcItems = (uint)mItems.Count;
            pfSingleHierarchy = 1;
            foreach (VSITEMSELECTION item in mItems)
            {
                if (!ReferenceEquals(item.pHier, mItems[0].pHier))
                    pfSingleHierarchy = 0;
            }
            return VSConstants.S_OK;
        }

        public int GetSelectedItems(uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel)
        {
            for (int i = 0; i < cItems && i < mItems.Count; i++)
                rgItemSel[i] = mItems[i];
            return VSConstants.S_OK;
        }

        #endregion

        List<VSITEMSELECTION> mItems = new List<VSITEMSELECTION>();
    }
}
