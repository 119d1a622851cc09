// Stand-in for the IDE's managed package framework (MPF): the VSConstants class of the IDE's SDK,
// holding only the constants the package and this stand-in use, with the SDK's values.
using System;

namespace Microsoft.VisualStudio
{
    public static class VSConstants
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_INVALIDARG = unchecked((int)0x80070057);

        // Returned by IOleCommandTarget for a command the target does not know.
        public const int OLECMDERR_E_NOTSUPPORTED = unchecked((int)0x80040100);

        // Item ids of a hierarchy: no item, the root node, and "several items, ask the
        // multi-select object".
        public const uint VSITEMID_NIL = 0xFFFFFFFF;
        public const uint VSITEMID_ROOT = 0xFFFFFFFE;
        public const uint VSITEMID_SELECTION = 0xFFFFFFFD;

        public static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
    }
}
