using System;

using Microsoft.VisualStudio.Shell;

namespace SysaVia.PlasticVSPackage.SccPackage.VisualStudio
{
    /// <summary>
    /// Registers the key of the package's section in the solution file, so the IDE hands that
    /// section to the package when a solution opens.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideSolutionPropsAttribute : RegistrationAttribute
    {
        public ProvideSolutionPropsAttribute(string propName)
        {
            mPropName = propName;
        }

        public string PropName
        {
            get { return mPropName; }
        }

        string mPropName;
    }
}
