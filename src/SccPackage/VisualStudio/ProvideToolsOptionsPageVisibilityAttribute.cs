using System;

using Microsoft.VisualStudio.Shell;

namespace SysaVia.PlasticVSPackage.SccPackage.VisualStudio
{
    /// <summary>
    /// Shows an options page only while the given UI context is active, so the page of an
    /// inactive provider stays hidden.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideToolsOptionsPageVisibilityAttribute : RegistrationAttribute
    {
        public ProvideToolsOptionsPageVisibilityAttribute(
            string categoryName, string pageName, string commandUIGuid)
        {
            mCategoryName = categoryName;
            mPageName = pageName;
            mCommandUIGuid = new Guid(commandUIGuid);
        }

        public string CategoryName
        {
            get { return mCategoryName; }
        }

        public string PageName
        {
            get { return mPageName; }
        }

        public Guid CommandUIGuid
        {
            get { return mCommandUIGuid; }
        }

        string mCategoryName;
        string mPageName;
        Guid mCommandUIGuid;
    }
}
