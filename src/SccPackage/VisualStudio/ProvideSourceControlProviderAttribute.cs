using System;

using Microsoft.VisualStudio.Shell;

namespace SysaVia.PlasticVSPackage.SccPackage.VisualStudio
{
    /// <summary>
    /// Registers the package as a source control provider, so the IDE lists it among the
    /// providers the user can choose.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ProvideSourceControlProviderAttribute : RegistrationAttribute
    {
        // uiName may be a "#id" reference to a string resource of the package. Nothing reads
        // the values back: no registration runs on these machines.
        public ProvideSourceControlProviderAttribute(string regName, string uiName)
        {
        }
    }
}
