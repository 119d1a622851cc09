// Stand-in for the IDE's managed package framework (MPF): the registration attributes a package
// class carries, with the constructors and named properties the package uses.
using System;

namespace Microsoft.VisualStudio.Shell
{
    public enum VsDockStyle
    {
        none = 0,
        MDI = 1,
        Float = 2,
        Linked = 3,
        Tabbed = 4,
        AlwaysFloat = 5
    }

    public enum ToolWindowOrientation
    {
        none = 0,
        Top = 1,
        Left = 2,
        Right = 3,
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
        public DefaultRegistryRootAttribute(string root)
        {
            mRoot = root;
        }

        public string Root
        {
            get { return mRoot; }
        }

        string mRoot;
    }

    // The GUID names the UI context in which the IDE loads the package unasked.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideAutoLoadAttribute : RegistrationAttribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid)
        {
            mLoadGuid = new Guid(cmdUiContextGuid);
        }

        public Guid LoadGuid
        {
            get { return mLoadGuid; }
        }

        Guid mLoadGuid;
    }

    // Strings starting with '#' name string resources of the package.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class InstalledProductRegistrationAttribute : RegistrationAttribute
    {
        public InstalledProductRegistrationAttribute(bool useInterface, string productName,
            string productDetails, string productId)
        {
            mUseInterface = useInterface;
            mProductName = productName;
            mProductDetails = productDetails;
            mProductId = productId;
        }

        public bool UseInterface
        {
            get { return mUseInterface; }
        }

        public string ProductName
        {
            get { return mProductName; }
        }

        public string ProductDetails
        {
            get { return mProductDetails; }
        }

        public string ProductId
        {
            get { return mProductId; }
        }

        public short IconResourceID
        {
            get { return mIconResourceID; }
            set { mIconResourceID = value; }
        }

        bool mUseInterface;
        string mProductName;
        string mProductDetails;
        string mProductId;
        short mIconResourceID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ProvideLoadKeyAttribute : RegistrationAttribute
    {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion,
            string productName, string companyName, short resourceId)
        {
            mMinimumEdition = minimumEdition;
            mProductVersion = productVersion;
            mProductName = productName;
            mCompanyName = companyName;
            mResourceId = resourceId;
        }

        public string MinimumEdition
        {
            get { return mMinimumEdition; }
        }

        public string ProductVersion
        {
            get { return mProductVersion; }
        }

        public string ProductName
        {
            get { return mProductName; }
        }

        public string CompanyName
        {
            get { return mCompanyName; }
        }

        public short ResourceId
        {
            get { return mResourceId; }
        }

        string mMinimumEdition;
        string mProductVersion;
        string mProductName;
        string mCompanyName;
        short mResourceId;
    }

    // The resource holds the package's compiled command table; the version makes the IDE
    // reread it when it changes.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ProvideMenuResourceAttribute : RegistrationAttribute
    {
        public ProvideMenuResourceAttribute(short resourceID, int version)
        {
            mResourceID = resourceID;
            mVersion = version;
        }

        public short ResourceID
        {
            get { return mResourceID; }
        }

        public int Version
        {
            get { return mVersion; }
        }

        short mResourceID;
        int mVersion;
    }

    // Window is the GUID of the IDE window the tool window docks to.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideToolWindowAttribute : RegistrationAttribute
    {
        public ProvideToolWindowAttribute(Type toolType)
        {
            mToolType = toolType;
        }

        public Type ToolType
        {
            get { return mToolType; }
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

        Type mToolType;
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
            mServiceType = serviceType;
        }

        public Type ServiceType
        {
            get { return mServiceType; }
        }

        public string ServiceName
        {
            get { return mServiceName; }
            set { mServiceName = value; }
        }

        Type mServiceType;
        string mServiceName;
    }

    // The resource id names the editor's display name among the package's string resources.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideEditorFactoryAttribute : RegistrationAttribute
    {
        public ProvideEditorFactoryAttribute(Type factoryType, short nameResourceID)
        {
            mFactoryType = factoryType;
            mNameResourceID = nameResourceID;
        }

        public Type FactoryType
        {
            get { return mFactoryType; }
        }

        public short NameResourceID
        {
            get { return mNameResourceID; }
        }

        Type mFactoryType;
        short mNameResourceID;
    }
}
