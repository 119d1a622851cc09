// Stand-in for the IDE (Visual Studio): IVsTrackProjectDocuments2, through which the IDE asks
// before a project's file is added, removed or renamed and tells after it was.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudio.Ide
{
    class ProjectDocuments
    {
        internal ProjectDocuments()
        {
            Com = ComObject.Create(this, typeof(IVsTrackProjectDocuments2));
        }

        internal readonly object Com;

        /// <summary>
        /// Each returns false when an advised sink refused the change; the file is then left
        /// as it was.
        /// </summary>
        internal bool AddFile(Project project, string path)
        {
            IVsProject vsProject = (IVsProject)project.Com;
            string[] files = { path };
            VSQUERYADDFILERESULTS[] summary = new VSQUERYADDFILERESULTS[1];
            VSQUERYADDFILERESULTS[] results = new VSQUERYADDFILERESULTS[1];
            foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks)
            {
                sink.OnQueryAddFiles(vsProject, 1, files, new VSQUERYADDFILEFLAGS[1], summary, results);
                if (summary[0] == VSQUERYADDFILERESULTS.VSQUERYADDFILERESULTS_AddNotOK)
                    return false;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!File.Exists(path))
                File.WriteAllText(path, string.Empty);
            project.Scan();

            foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks)
                sink.OnAfterAddFilesEx(1, 1, new IVsProject[] { vsProject }, new int[] { 0 }, files, new VSADDFILEFLAGS[1]);
            return true;
        }

        internal bool RemoveFile(Project project, string path)
        {
            IVsProject vsProject = (IVsProject)project.Com;
            string[] files = { path };
            VSQUERYREMOVEFILERESULTS[] summary = new VSQUERYREMOVEFILERESULTS[1];
            VSQUERYREMOVEFILERESULTS[] results = new VSQUERYREMOVEFILERESULTS[1];
            foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks)
            {
                sink.OnQueryRemoveFiles(vsProject, 1, files, new VSQUERYREMOVEFILEFLAGS[1], summary, results);
                if (summary[0] == VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK)
                    return false;
            }

            File.Delete(path);
            project.Scan();

            foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks)
                sink.OnAfterRemoveFiles(1, 1, new IVsProject[] { vsProject }, new int[] { 0 }, files, new VSREMOVEFILEFLAGS[1]);
            return true;
        }

        internal bool RenameFile(Project project, string oldPath, string newPath)
        {
            IVsProject vsProject = (IVsProject)project.Com;
            string[] oldNames = { oldPath };
            string[] newNames = { newPath };
            VSQUERYRENAMEFILERESULTS[] summary = new VSQUERYRENAMEFILERESULTS[1];
            VSQUERYRENAMEFILERESULTS[] results = new VSQUERYRENAMEFILERESULTS[1];
            foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks)
            {
                sink.OnQueryRenameFiles(vsProject, 1, oldNames, newNames, new VSQUERYRENAMEFILEFLAGS[1], summary, results);
                if (summary[0] == VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK)
                    return false;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(newPath));
            File.Move(oldPath, newPath);
            project.Scan();

            foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks)
                sink.OnAfterRenameFiles(1, 1, new IVsProject[] { vsProject }, new int[] { 0 }, oldNames, newNames, new VSRENAMEFILEFLAGS[1]);
            return true;
        }

        IList<IVsTrackProjectDocumentsEvents2> Sinks
        {
            get { return mSinks.Values.ToList(); }
        }

        #region IVsTrackProjectDocuments2

        public int AdviseTrackProjectDocumentsEvents(IVsTrackProjectDocumentsEvents2 pEventSink, out uint pdwCookie)
        {
            pdwCookie = ++mLastCookie;
            mSinks[pdwCookie] = pEventSink;
            return VSConstants.S_OK;
        }

        public int UnadviseTrackProjectDocumentsEvents(uint dwCookie)
        {
            mSinks.Remove(dwCookie);
            return VSConstants.S_OK;
        }

        #endregion

        Dictionary<uint, IVsTrackProjectDocumentsEvents2> mSinks = new Dictionary<uint, IVsTrackProjectDocumentsEvents2>();
        uint mLastCookie;
    }
}
