namespace SysaVia.PlasticVSPackage.SccPackage.VisualStudio
{
    /// <summary>
    /// Gets a share of the idle time the IDE gives the package.
    /// </summary>
    public interface IPlasticIdleProcessor
    {
        // Leave args.Done false to ask for more idle time.
        void OnIdle(PlasticIdleArgs args);
    }
}
