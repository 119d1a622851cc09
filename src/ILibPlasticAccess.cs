using System;

namespace SysaVia.PlasticVSPackage
{
    /// <summary>
    /// Called by the GUI library when one of its views wants a file opened in the IDE.
    /// </summary>
    public delegate void OpenFileHandler(string path);

    /// <summary>
    /// What the package asks of the client's GUI library, which ClassLoader loads at run time.
    /// </summary>
    public interface ILibPlasticAccess : IDisposable
    {
        void InitializePackage(PlasticVSPackage package);

        // The arguments depend on the view: a path, a path and a line, or a commit options
        // provider.
        void ShowView(ViewTypes type, params object[] args);

        void ChangeSelector();

        void ConfigurePlastic();

        void SetCurrentWorkspace(string path);

        void EnsureCurrentWorkspacePath(string path);

        void RegisterOpenFileHandler(OpenFileHandler handler);

        void RefreshItemsView();
    }
}
