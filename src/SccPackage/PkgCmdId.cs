namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// Ids of the source-control commands handled by SccProvider. They share the command set of
    /// PkgCmdIDList, so no id may appear in both lists.
    /// </summary>
    public static class PkgCmdId
    {
        public const uint cmdidOpenFromPlastic = 0x0200;
        public const uint cmdidAddToSourceControl = 0x0201;
        public const uint cmdidCheckout = 0x0202;
        public const uint cmdidCheckin = 0x0203;
        public const uint cmdidUndoCheckout = 0x0204;
        public const uint cmdidUpdate = 0x0205;
        public const uint cmdidDiffWithPrevious = 0x0206;
        public const uint cmdidDiff = 0x0207;
        public const uint cmdidAnnotate = 0x0208;
        public const uint cmdidHistory = 0x0209;
        public const uint cmdidHistory3D = 0x020A;
        public const uint cmdidRefreshStatus = 0x020B;
        public const uint cmdidChangeSourceControl = 0x020C;
        public const uint cmdidPermissions = 0x020D;
        public const uint cmdidChangeToBinaryType = 0x020E;
        public const uint cmdidChangeToTextType = 0x020F;
        public const uint cmdidMethodHistory = 0x0210;
    }
}
