// Stand-in for the IDE's managed package framework (MPF): Package, the base class of a package
// the IDE loads. It keeps the package's own services, asks the IDE for the rest, and routes
// menu commands to its OleMenuCommandService.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IServiceProvider = System.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class Package : IVsPackage, IServiceContainer, IServiceProvider, IOleCommandTarget
    {
        /// <summary>
        /// A service of the IDE, asked through the site of the package sited last, for code that
        /// holds no service provider of its own.
        /// </summary>
        public static object GetGlobalService(Type serviceType)
        {
            if (mGlobalProvider == null)
                return null;

            return mGlobalProvider.GetService(serviceType);
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Proffers and editor registrations are taken back while the site can still be
            // reached.
            if (mEditorFactoryCookies.Count > 0)
            {
                IVsRegisterEditors registerEditors = GetService(typeof(SVsRegisterEditors)) as IVsRegisterEditors;
                if (registerEditors != null)
                {
                    foreach (uint cookie in mEditorFactoryCookies)
                        registerEditors.UnregisterEditor(cookie);
                }
                mEditorFactoryCookies.Clear();
            }

            foreach (Type serviceType in new List<Type>(mProfferCookies.Keys))
                RevokeService(serviceType);

            mServices.Clear();

            if (mMenuService != null)
            {
                mMenuService.Dispose();
                mMenuService = null;
            }

            ReleaseSite();
        }

        /// <summary>
        /// The package's own services first, then the IDE's through the site. The menu command
        /// service is made on first request, so a package that never asks for it has none.
        /// </summary>
        protected virtual object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            if (serviceType == typeof(IMenuCommandService))
            {
                if (mMenuService == null)
                    mMenuService = new OleMenuCommandService(this);

                return mMenuService;
            }

            object service;
            if (mServices.TryGetValue(serviceType, out service))
                return service;

            if (mServiceProvider == null)
                return null;

            return mServiceProvider.GetService(serviceType);
        }

        public void AddService(Type serviceType, object serviceInstance)
        {
            AddService(serviceType, serviceInstance, false);
        }

        /// <summary>
        /// With promote the IDE is also offered the service (through SProfferService), so other
        /// packages and the IDE itself reach it by the type's GUID.
        /// </summary>
        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");
            if (serviceInstance == null)
                throw new ArgumentNullException("serviceInstance");

            if (mServices.ContainsKey(serviceType))
                throw new ArgumentException("The service " + serviceType.FullName + " is already added.");

            mServices[serviceType] = serviceInstance;

            if (!promote)
                return;

            // The IDE names services by GUID only. Under Mono a type without a Guid attribute has
            // Guid.Empty, which would name no service, so such a service stays the package's own;
            // so does every service when the IDE takes no proffers.
            Guid service = serviceType.GUID;
            if (service == Guid.Empty)
                return;

            IProfferService proffer = GetService(typeof(SProfferService)) as IProfferService;
            if (proffer == null)
                return;

            uint cookie;
            ErrorHandler.ThrowOnFailure(proffer.ProfferService(
                ref service, new ProfferedService(service, serviceInstance), out cookie));
            mProfferCookies[serviceType] = cookie;
        }

        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            throw new NotSupportedException("Only service instances can be added to the package.");
        }

        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            throw new NotSupportedException("Only service instances can be added to the package.");
        }

        void IServiceContainer.RemoveService(Type serviceType)
        {
            throw new NotSupportedException("The package removes no services.");
        }

        void IServiceContainer.RemoveService(Type serviceType, bool promote)
        {
            throw new NotSupportedException("The package removes no services.");
        }

        protected void RegisterEditorFactory(IVsEditorFactory factory)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            IVsRegisterEditors registerEditors = GetService(typeof(SVsRegisterEditors)) as IVsRegisterEditors;
            if (registerEditors == null)
                throw new InvalidOperationException("The IDE offers no SVsRegisterEditors service.");

            // The IDE knows the editor by the GUID of the factory's type.
            Guid editor = factory.GetType().GUID;
            uint cookie;
            ErrorHandler.ThrowOnFailure(registerEditors.RegisterEditor(ref editor, factory, out cookie));
            mEditorFactoryCookies.Add(cookie);
        }

        void RevokeService(Type serviceType)
        {
            uint cookie;
            if (!mProfferCookies.TryGetValue(serviceType, out cookie))
                return;

            mProfferCookies.Remove(serviceType);

            IProfferService proffer = GetService(typeof(SProfferService)) as IProfferService;
            if (proffer != null)
                proffer.RevokeService(cookie);
        }

        void ReleaseSite()
        {
            if (mServiceProvider == null)
                return;

            if (mGlobalProvider == mServiceProvider)
                mGlobalProvider = null;

            mServiceProvider.Dispose();
            mServiceProvider = null;
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        #region IVsPackage Members

        int IVsPackage.SetSite(IOleServiceProvider psp)
        {
            // A null site comes only when the IDE lets go of the package.
            if (psp == null)
            {
                ReleaseSite();
                return VSConstants.S_OK;
            }

            mServiceProvider = new ServiceProvider(psp);
            mGlobalProvider = mServiceProvider;

            Initialize();
            return VSConstants.S_OK;
        }

        int IVsPackage.Close()
        {
            Dispose(true);
            return VSConstants.S_OK;
        }

        int IVsPackage.QueryClose(out int pfCanClose)
        {
            pfCanClose = 1;
            return VSConstants.S_OK;
        }

        int IVsPackage.CreateTool(ref Guid rguidPersistenceSlot)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsPackage.GetAutomationObject(string pszPropName, out object ppDisp)
        {
            ppDisp = null;
            return VSConstants.E_NOTIMPL;
        }

        int IVsPackage.GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsPackage.ResetDefaults(uint grfFlags)
        {
            return VSConstants.S_OK;
        }

        #endregion

        #region IOleCommandTarget Members

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            OleMenuCommandService menuService = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            return menuService.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }

        // Explicit, so a package that answers status itself declares its own public QueryStatus
        // without hiding this one.
        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            OleMenuCommandService menuService = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            return menuService.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        #endregion

        /// <summary>
        /// What the IDE is given for a promoted service: it hands out the one instance, as an
        /// IUnknown pointer, to whoever asks for its GUID.
        /// </summary>
        class ProfferedService : IOleServiceProvider
        {
            internal ProfferedService(Guid service, object instance)
            {
                mService = service;
                mInstance = instance;
            }

            public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
            {
                ppvObject = IntPtr.Zero;

                if (guidService != mService)
                    return VSConstants.E_NOINTERFACE;

                // The pointer is the object's IUnknown whatever riid asks for; the receiving
                // side turns it back into the object and casts it.
                ppvObject = Marshal.GetIUnknownForObject(mInstance);
                return VSConstants.S_OK;
            }

            Guid mService;
            object mInstance;
        }

        static ServiceProvider mGlobalProvider;

        ServiceProvider mServiceProvider;
        OleMenuCommandService mMenuService;
        Dictionary<Type, object> mServices = new Dictionary<Type, object>();
        Dictionary<Type, uint> mProfferCookies = new Dictionary<Type, uint>();
        List<uint> mEditorFactoryCookies = new List<uint>();
    }
}
