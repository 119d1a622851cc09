// Stand-in for the IDE's managed package framework (MPF): the registration attributes a package
// class carries, with the constructors and named properties the package uses.
using System;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Holds the registration attributes a package class carries, kept to what it uses. Each
    /// constructor takes its arguments and drops them, while named properties keep their values in
    /// fields, so reflection can read back only those. The two enums give the dock style and
    /// orientation values the tool window attribute is set with.
    /// </summary>
    public enum VsDockStyle
    {
        MDI = 1,
        Tabbed = 4
    }

    public enum ToolWindowOrientation
    {
        Left = 2,
        Bottom = 4
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class PackageRegistrationAttribute : RegistrationAttribute
    {
        public bool UseManagedResourcesOnly
        {
            get { return mUseManagedResourcesOnly; }
            set { mUseManagedResourcesOnly = value; }
        }

        bool mUseManagedResourcesOnly;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class DefaultRegistryRootAttribute : RegistrationAttribute
    {
        /// <summary>
        /// The root is dropped in this stub, unlike the library's attribute, which keeps it for
        /// registration.
        /// </summary>
        public DefaultRegistryRootAttribute(string root)
        {
        }
    }

    // The GUID names the UI context in which the IDE loads the package unasked.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideAutoLoadAttribute : RegistrationAttribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid)
        {
        }
    }

    // Strings starting with '#' name string resources of the package.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class InstalledProductRegistrationAttribute : RegistrationAttribute
    {
        public InstalledProductRegistrationAttribute(bool useInterface, string productName,
            string productDetails, string productId)
        {
        }

        public short IconResourceID
        {
            get { return mIconResourceID; }
            set { mIconResourceID = value; }
        }

        short mIconResourceID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ProvideLoadKeyAttribute : RegistrationAttribute
    {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion,
            string productName, string companyName, short resourceId)
        {
        }
    }

    // The resource holds the package's compiled command table; the version makes the IDE
    // reread it when it changes.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ProvideMenuResourceAttribute : RegistrationAttribute
    {
        public ProvideMenuResourceAttribute(short resourceID, int version)
        {
        }
    }

    // Window is the GUID of the IDE window the tool window docks to.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideToolWindowAttribute : RegistrationAttribute
    {
        public ProvideToolWindowAttribute(Type toolType)
        {
        }

        public VsDockStyle Style
        {
            get { return mStyle; }
            set { mStyle = value; }
        }

        public string Window
        {
            get { return mWindow; }
            set { mWindow = value; }
        }

        public ToolWindowOrientation Orientation
        {
            get { return mOrientation; }
            set { mOrientation = value; }
        }

        public bool Transient
        {
            get { return mTransient; }
            set { mTransient = value; }
        }

        public bool MultiInstances
        {
            get { return mMultiInstances; }
            set { mMultiInstances = value; }
        }

        public int PositionX
        {
            get { return mPositionX; }
            set { mPositionX = value; }
        }

        public int PositionY
        {
            get { return mPositionY; }
            set { mPositionY = value; }
        }

        public int Width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public int Height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        VsDockStyle mStyle;
        string mWindow;
        ToolWindowOrientation mOrientation;
        bool mTransient;
        bool mMultiInstances;
        int mPositionX;
        int mPositionY;
        int mWidth;
        int mHeight;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideServiceAttribute : RegistrationAttribute
    {
        public ProvideServiceAttribute(Type serviceType)
        {
        }

        public string ServiceName
        {
            get { return mServiceName; }
            set { mServiceName = value; }
        }

        string mServiceName;
    }

    // The resource id names the editor's display name among the package's string resources.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideEditorFactoryAttribute : RegistrationAttribute
    {
        public ProvideEditorFactoryAttribute(Type factoryType, short nameResourceID)
        {
        }
    }
}
