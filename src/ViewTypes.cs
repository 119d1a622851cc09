namespace SysaVia.PlasticVSPackage
{
    /// <summary>
    /// The client's views the package asks the GUI library to show.
    /// </summary>
    public enum ViewTypes
    {
        Items,
        Branches,
        Labels,
        BranchExplorer,
        Changesets,
        PendingChanges,
        Repositories,
        WorkspaceWorkingInfo,
        DiffWithPrevious,
        Diff,
        History,
        History3D,
        Permissions,
        MethodHistory
    }
}
