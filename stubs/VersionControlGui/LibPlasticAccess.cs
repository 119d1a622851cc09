// Stand-in for the version-control client's GUI library (its views and its configuration and
// selector dialogs). It shows nothing: each request of the package is printed as one line
// "gui: <Member> <args>", and a view's request to open a file goes through OpenFile.
using System;
using System.Collections.Generic;

using SysaVia.PlasticVSPackage;
using SysaVia.PlasticVSPackage.SccPackage.UI;

namespace VersionControlGui
{
    public class LibPlasticAccess : ILibPlasticAccess
    {
        public void InitializePackage(PlasticVSPackage package)
        {
            Print("InitializePackage");
        }

        public void ShowView(ViewTypes type, params object[] args)
        {
            List<object> all = new List<object>();
            all.Add(type);
            if (args != null)
                all.AddRange(args);
            Print("ShowView", all.ToArray());
        }

        public void ChangeSelector()
        {
            Print("ChangeSelector");
        }

        public void ConfigurePlastic()
        {
            Print("ConfigurePlastic");
        }

        public void SetCurrentWorkspace(string path)
        {
            Print("SetCurrentWorkspace", path);
        }

        public void EnsureCurrentWorkspacePath(string path)
        {
            Print("EnsureCurrentWorkspacePath", path);
        }

        public void RegisterOpenFileHandler(OpenFileHandler handler)
        {
            mOpenFileHandler = handler;
            Print("RegisterOpenFileHandler");
        }

        public void RefreshItemsView()
        {
            Print("RefreshItemsView");
        }

        public void Dispose()
        {
            Print("Dispose");
        }

        /// <summary>
        /// Opens a file in the IDE as a view of the real library does on a double click: through
        /// the handler the package registered. Nothing happens before one is registered.
        /// </summary>
        public void OpenFile(string path)
        {
            if (mOpenFileHandler != null)
                mOpenFileHandler(path);
        }

        static void Print(string member, params object[] args)
        {
            List<string> parts = new List<string>();
            parts.Add("gui: " + member);
            foreach (object arg in args)
            {
                // A commit options provider stands for the paths it would commit.
                ICommitOptionsProvider provider = arg as ICommitOptionsProvider;
                if (provider != null)
                    parts.AddRange(provider.Paths);
                else
                    parts.Add(Convert.ToString(arg));
            }
            Console.Out.WriteLine(string.Join(" ", parts.ToArray()));
        }

        OpenFileHandler mOpenFileHandler;
    }
}
