// Stand-in for the IDE (Visual Studio): the IDE's own COM objects that the package releases with
// Marshal.ReleaseComObject, the solution persistence it saves and loads user options through and
// the streams they travel in. Mono refuses that call for a managed object but makes a runtime
// callable wrapper for a native one, so each of these is a block of native memory whose vtable
// points at the thunks below; a thunk hands the call to a managed object and, as a COM boundary
// does, turns an exception into its HRESULT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

using STATSTG = Microsoft.VisualStudio.OLE.Interop.STATSTG;

namespace VisualStudio.Ide
{
    static class NativeObject
    {
        delegate int QueryInterfaceThunk(IntPtr self, ref Guid iid, out IntPtr result);
        delegate uint CountThunk(IntPtr self);
        delegate int UnusedThunk(IntPtr self);
        delegate int UserOptsThunk(IntPtr self, IntPtr pPSO, IntPtr pszKey);
        delegate int BytesThunk(IntPtr self, IntPtr pv, uint cb, IntPtr pcb);
        delegate int StatThunk(IntPtr self, IntPtr pstatstg, uint grfStatFlag);

        /// <summary>
        /// A new IVsSolutionPersistence over the target, as an IUnknown pointer with one
        /// reference.
        /// </summary>
        internal static IntPtr NewPersistence(IVsSolutionPersistence target)
        {
            return Create(target, typeof(IVsSolutionPersistence).GUID, mPersistenceTable);
        }

        // A new OLE IStream over the memory stream, as an IUnknown pointer with one reference.
        internal static IntPtr NewStream(MemoryStream target)
        {
            return Create(target, typeof(IStream).GUID, mStreamTable);
        }

        // The wrapper the package is handed, which then holds the only reference.
        internal static object Wrapper(IntPtr unknown)
        {
            try
            {
                return Marshal.GetObjectForIUnknown(unknown);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        /// <summary>
        /// What a native object points at besides its vtable. The memory goes when the count
        /// reaches 0, so a new object is made for every call that releases one.
        /// </summary>
        class Entry
        {
            internal object Target;
            internal Guid Iid;
            internal int Count;
        }

        static IntPtr Create(object target, Guid iid, IntPtr vtable)
        {
            Entry entry = new Entry();
            entry.Target = target;
            entry.Iid = iid;
            entry.Count = 1;

            IntPtr self = Marshal.AllocHGlobal(2 * IntPtr.Size);
            Marshal.WriteIntPtr(self, vtable);
            Marshal.WriteIntPtr(self, IntPtr.Size, GCHandle.ToIntPtr(GCHandle.Alloc(entry)));
            return self;
        }

        static Entry EntryOf(IntPtr self)
        {
            return (Entry)GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, IntPtr.Size)).Target;
        }

        static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr result)
        {
            Entry entry = EntryOf(self);
            if (iid == VSConstants.IID_IUnknown || iid == entry.Iid)
            {
                entry.Count++;
                result = self;
                return VSConstants.S_OK;
            }
            result = IntPtr.Zero;
            return VSConstants.E_NOINTERFACE;
        }

        static uint AddRef(IntPtr self)
        {
            return (uint)++EntryOf(self).Count;
        }

        static uint Release(IntPtr self)
        {
            Entry entry = EntryOf(self);
            if (--entry.Count == 0)
            {
                GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, IntPtr.Size)).Free();
                Marshal.FreeHGlobal(self);
            }
            return (uint)entry.Count;
        }

        // Every slot the package does not call.
        static int Unused(IntPtr self)
        {
            return VSConstants.E_NOTIMPL;
        }

        static int Call(IntPtr self, Func<object, int> call)
        {
            try
            {
                return call(EntryOf(self).Target);
            }
            catch (Exception ex)
            {
                return ex.HResult;
            }
        }

        static int SavePackageUserOpts(IntPtr self, IntPtr pPSO, IntPtr pszKey)
        {
            return Call(self, target => ((IVsSolutionPersistence)target).SavePackageUserOpts(
                (IVsPersistSolutionOpts)Marshal.GetObjectForIUnknown(pPSO), Marshal.PtrToStringUni(pszKey)));
        }

        static int LoadPackageUserOpts(IntPtr self, IntPtr pPSO, IntPtr pszKey)
        {
            return Call(self, target => ((IVsSolutionPersistence)target).LoadPackageUserOpts(
                (IVsPersistSolutionOpts)Marshal.GetObjectForIUnknown(pPSO), Marshal.PtrToStringUni(pszKey)));
        }

        static int Read(IntPtr self, IntPtr pv, uint cb, IntPtr pcbRead)
        {
            return Call(self, target =>
            {
                byte[] data = new byte[cb];
                int read = ((MemoryStream)target).Read(data, 0, data.Length);
                Marshal.Copy(data, 0, pv, read);
                if (pcbRead != IntPtr.Zero)
                    Marshal.WriteInt32(pcbRead, read);
                return VSConstants.S_OK;
            });
        }

        static int Write(IntPtr self, IntPtr pv, uint cb, IntPtr pcbWritten)
        {
            return Call(self, target =>
            {
                byte[] data = new byte[cb];
                Marshal.Copy(pv, data, 0, data.Length);
                ((MemoryStream)target).Write(data, 0, data.Length);
                if (pcbWritten != IntPtr.Zero)
                    Marshal.WriteInt32(pcbWritten, data.Length);
                return VSConstants.S_OK;
            });
        }

        // Only the size: the package asks without the name.
        static int Stat(IntPtr self, IntPtr pstatstg, uint grfStatFlag)
        {
            return Call(self, target =>
            {
                STATSTG stat = new STATSTG();
                stat.type = (uint)STGTY.STGTY_STREAM;
                stat.cbSize.QuadPart = (ulong)((MemoryStream)target).Length;
                Marshal.StructureToPtr(stat, pstatstg, false);
                return VSConstants.S_OK;
            });
        }

        // The thunks stay referenced here for as long as native code may call them.
        static readonly List<Delegate> mThunks = new List<Delegate>();

        static readonly Delegate[] mUnknownSlots =
        {
            new QueryInterfaceThunk(QueryInterface), new CountThunk(AddRef), new CountThunk(Release),
        };

        // Slots after IUnknown's three; null answers E_NOTIMPL.
        static readonly IntPtr mPersistenceTable = Table(
            null, new UserOptsThunk(SavePackageUserOpts), new UserOptsThunk(LoadPackageUserOpts));

        // Read, Write, Seek, SetSize, CopyTo, Commit, Revert, LockRegion, UnlockRegion, Stat,
        // Clone.
        static readonly IntPtr mStreamTable = Table(
            new BytesThunk(Read), new BytesThunk(Write), null, null, null, null, null, null, null,
            new StatThunk(Stat), null);

        static IntPtr Table(params Delegate[] slots)
        {
            List<Delegate> all = new List<Delegate>(mUnknownSlots);
            foreach (Delegate slot in slots)
                all.Add(slot ?? new UnusedThunk(Unused));

            IntPtr table = Marshal.AllocHGlobal(all.Count * IntPtr.Size);
            for (int i = 0; i < all.Count; i++)
            {
                mThunks.Add(all[i]);
                Marshal.WriteIntPtr(table, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(all[i]));
            }
            return table;
        }
    }
}
