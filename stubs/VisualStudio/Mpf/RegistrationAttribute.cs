// Stand-in for the IDE's managed package framework (MPF): RegistrationAttribute, the base of the
// attributes that describe a package to the IDE's registration tool.
using System;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Nothing registers packages on these machines, so an attribute keeps a value only where it
    /// is read back by reflection or set through a named property.
    /// </summary>
    public abstract class RegistrationAttribute : Attribute
    {
    }
}
