using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// Wraps an operation that may rewrite project files on disk (update, undo checkout): notes
    /// each controlled project's file and its last write time on creation, and on Dispose reloads
    /// the projects whose file changed meanwhile, so the IDE does not keep a stale project.
    /// </summary>
    public class ProjectFilesReloader : IDisposable
    {
        public ProjectFilesReloader(SccProvider sccProvider, IEnumerable<IVsHierarchy> controlledProjects)
        {
            // The projects are copied now because the service's collection may change during the
            // operation.
            foreach (IVsHierarchy hier in controlledProjects)
            {
                // The solution is among the controlled hierarchies but is no project to reload.
                IVsSccProject2 project = hier as IVsSccProject2;
                if (project == null)
                    continue;

                string file = sccProvider.GetProjectFileName(project);
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                    continue;

                mProjects.Add(new ProjectFile(hier, file, File.GetLastWriteTimeUtc(file)));
            }
        }

        public void Dispose()
        {
            foreach (ProjectFile project in mProjects)
            {
                if (!File.Exists(project.Path)
                    || File.GetLastWriteTimeUtc(project.Path) == project.LastWriteTime)
                    continue;

                IVsPersistHierarchyItem2 persist = project.Hierarchy as IVsPersistHierarchyItem2;
                if (persist != null)
                    persist.ReloadItem(VSConstants.VSITEMID_ROOT, 0);
            }
            mProjects.Clear();
        }

        class ProjectFile
        {
            internal ProjectFile(IVsHierarchy hierarchy, string path, DateTime lastWriteTime)
            {
                Hierarchy = hierarchy;
                Path = path;
                LastWriteTime = lastWriteTime;
            }

            internal IVsHierarchy Hierarchy;
            internal string Path;
            internal DateTime LastWriteTime;
        }

        List<ProjectFile> mProjects = new List<ProjectFile>();
    }
}
