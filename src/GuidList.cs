using System;

namespace SysaVia.PlasticVSPackage
{
    /// <summary>
    /// GUIDs shared by the package, the provider and the command table.
    /// </summary>
    public static class GuidList
    {
        // Must stay equal to the Guid attribute of SccProviderService, so that the provider the
        // shell registers resolves to that service.
        public static readonly Guid guidSccProvider = new Guid("D758E9DB-FDC2-4244-912F-714EB3D694BB");
        // One command set holds the commands of both PkgCmdIDList and PkgCmdId.
        public static readonly Guid guidPlasticVSPackageCmdSet = new Guid("90553D7B-78B3-4448-969D-BB0A1C499A7A");
        // The item type the IDE reports for a physical folder of a project.
        public static readonly Guid PhysicalFolderGuid = new Guid("6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C");
    }
}
