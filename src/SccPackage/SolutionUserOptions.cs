namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// What the package keeps per user and solution: the online state and the files checked out
    /// while offline, still to be checked out in the repository.
    /// </summary>
    public class SolutionUserOptions
    {
        public bool isConnected;
        // Null and empty are told apart in the stored options.
        public string[] offlineCheckouts;
    }
}
