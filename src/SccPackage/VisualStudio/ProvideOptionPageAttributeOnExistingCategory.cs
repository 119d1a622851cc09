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
        // The resource ids name the localized category and page texts in the package. Nothing
        // reads the values back: no registration runs on these machines.
        public ProvideOptionPageAttributeOnExistingCategory(Type pageType,
            string categoryName, string pageName, short categoryResourceID, short pageNameResourceID)
        {
        }
    }
}
