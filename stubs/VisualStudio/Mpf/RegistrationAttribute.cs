// Stand-in for the IDE's managed package framework (MPF): RegistrationAttribute, the base of the
// attributes that describe a package to the IDE's registration tool.
using System;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Nothing registers packages on these machines, so the attributes only carry their values
    /// for whoever reads them by reflection.
    /// </summary>
    public abstract class RegistrationAttribute : Attribute
    {
    }
}
