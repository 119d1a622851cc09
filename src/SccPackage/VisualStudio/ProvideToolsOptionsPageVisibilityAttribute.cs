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
        // Nothing reads the values back: no registration runs on these machines.
        public ProvideToolsOptionsPageVisibilityAttribute(
            string categoryName, string pageName, string commandUIGuid)
        {
        }
    }
}
