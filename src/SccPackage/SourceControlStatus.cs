namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// The status of a path as the provider shows it.
    /// </summary>
    public enum SourceControlStatus
    {
        scsUncontrolled,
        scsCheckedIn,
        scsCheckedOut
    }
}
