// Stand-in for the IDE's managed package framework (MPF): ErrorHandler, which turns the HRESULTs
// the interop interfaces return into exceptions.
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio
{
    public static class ErrorHandler
    {
        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        public static bool Failed(int hr)
        {
            return hr < 0;
        }

        // Success codes, S_FALSE among them, pass through unchanged so the caller can still tell
        // them apart.
        public static int ThrowOnFailure(int hr)
        {
            if (Failed(hr))
                Marshal.ThrowExceptionForHR(hr);

            return hr;
        }
    }
}
