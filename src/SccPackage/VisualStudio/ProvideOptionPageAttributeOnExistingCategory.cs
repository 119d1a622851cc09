using System;

using Microsoft.VisualStudio.Shell;

namespace SysaVia.PlasticVSPackage.SccPackage.VisualStudio
{
    /// <summary>
    /// Registers an options page under a category the IDE already has, such as "Source
    /// Control", instead of a category of the package's own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideOptionPageAttributeOnExistingCategory : RegistrationAttribute
    {
        // The resource ids name the localized category and page texts in the package.
        public ProvideOptionPageAttributeOnExistingCategory(Type pageType,
            string categoryName, string pageName, short categoryResourceID, short pageNameResourceID)
        {
            mPageType = pageType;
            mCategoryName = categoryName;
            mPageName = pageName;
            mCategoryResourceID = categoryResourceID;
            mPageNameResourceID = pageNameResourceID;
        }

        public Type PageType
        {
            get { return mPageType; }
        }

        public string CategoryName
        {
            get { return mCategoryName; }
        }

        public string PageName
        {
            get { return mPageName; }
        }

        public short CategoryResourceID
        {
            get { return mCategoryResourceID; }
        }

        public short PageNameResourceID
        {
            get { return mPageNameResourceID; }
        }

        Type mPageType;
        string mCategoryName;
        string mPageName;
        short mCategoryResourceID;
        short mPageNameResourceID;
    }
}
