namespace SysaVia.PlasticVSPackage
{
    /// <summary>
    /// Ids of the package's own commands: the client's views, the selector and the configuration.
    /// They share the command set of PkgCmdId, so no id may appear in both lists.
    /// </summary>
    public static class PkgCmdIDList
    {
        public const uint itemsCommandId = 0x0100;
        public const uint branchesCommandId = 0x0101;
        public const uint labelsCommandId = 0x0102;
        public const uint brExCommandId = 0x0103;
        public const uint changesetsCommandId = 0x0104;
        public const uint pendingChangesCommandId = 0x0105;
        public const uint repositoriesCommandId = 0x0106;
        public const uint workspaceWorkingInfoCommandId = 0x0107;
        public const uint selectorCommandId = 0x0108;
        public const uint configurePlastic = 0x0109;
        public const uint guideCommandId = 0x010A;

        /// <summary>
        /// The menu text of one of the commands above, or null for any other id, in which case
        /// the text of the command table stays.
        /// </summary>
        public static string GetTextMenuLocalized(uint commandId)
        {
            switch (commandId)
            {
                case itemsCommandId:
                    return Resources.MenuItems;
                case branchesCommandId:
                    return Resources.MenuBranches;
                case labelsCommandId:
                    return Resources.MenuLabels;
                case brExCommandId:
                    return Resources.MenuBranchExplorer;
                case changesetsCommandId:
                    return Resources.MenuChangesets;
                case pendingChangesCommandId:
                    return Resources.MenuPendingChanges;
                case repositoriesCommandId:
                    return Resources.MenuRepositories;
                case workspaceWorkingInfoCommandId:
                    return Resources.MenuWorkspaceWorkingInfo;
                case selectorCommandId:
                    return Resources.MenuSelector;
                case configurePlastic:
                    return Resources.MenuConfigure;
                case guideCommandId:
                    return Resources.MenuGuide;
            }
            return null;
        }
    }
}
