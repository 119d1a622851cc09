using System.Collections.Generic;

namespace SysaVia.PlasticVSPackage.SccPackage.UI
{
    /// <summary>
    /// Gives the paths a check-in commits. The paths are asked for when the check-in runs, so a
    /// provider may compute them late.
    /// </summary>
    public interface ICommitOptionsProvider
    {
        IList<string> Paths { get; }
    }
}
