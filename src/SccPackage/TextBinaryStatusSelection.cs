/*
 * Classifies a selection of files by revision type from their workspace tree nodes. Each type is
 * merged in as a flag, so a mixed selection keeps every kind. The status is computed once in the
 * constructor, so later changes to the files are not reflected. The queries either test a single
 * flag ("contains") or require the status to equal one value ("exclusive").
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace SysaVia.PlasticVSPackage.SccPackage
{
    class TextBinaryStatusSelection
    {
        /// <summary>
        /// The selection and service must be assigned before GetFromSelection runs, because it
        /// reads both.
        /// </summary>
        public TextBinaryStatusSelection(IList<string> selectedFiles, SccProviderService service)
        {
            mSelectedFiles = selectedFiles;
            mSccService = service;
            mStatus = GetFromSelection();
        }

        /// <summary>
        /// Combines the type flags of all files, and an empty list yields None. Any file without a
        /// workspace node or revision info returns Private at once, dropping the flags from
        /// earlier files.
        /// </summary>
        private TextBinaryStatus GetFromSelection()
        {
            TextBinaryStatus status = TextBinaryStatus.None;

            foreach (string fileName in mSelectedFiles)
            {
                WorkspaceTreeNode wkFileInfo = mSccService.GetWorkspaceTreeNode(fileName);

                if ((wkFileInfo == null) || (wkFileInfo.RevInfo == null))
                    return TextBinaryStatus.Private;

                // A selection with one text and one binary file gives Text|Binary: IsText and
                // IsBinary are both true, and both exclusive checks are false.
                if (wkFileInfo.RevInfo.Type == EnumRevisionType.Binary)
                    status |= TextBinaryStatus.Binary;

                if (wkFileInfo.RevInfo.Type == EnumRevisionType.Text)
                    status |= TextBinaryStatus.Text;

                if (wkFileInfo.RevInfo.Type == EnumRevisionType.Directory)
                    status |= TextBinaryStatus.Directory;
            }

            return status;
        }

        public bool IsText()
        {
            return ((mStatus & TextBinaryStatus.Text) == TextBinaryStatus.Text);
        }

        public bool IsExclusiveText()
        {
            return (mStatus == TextBinaryStatus.Text);
        }

        public bool IsBinary()
        {
            return ((mStatus & TextBinaryStatus.Binary) == TextBinaryStatus.Binary);
        }

        public bool IsExclusiveBinary()
        {
            return (mStatus == TextBinaryStatus.Binary);
        }

        /// <summary>
        /// True only when some file lacked a workspace node or revision info, because that early
        /// return yields Private by itself.
        /// </summary>
        public bool IsPrivate()
        {
            return (mStatus == TextBinaryStatus.Private);
        }

        /// <summary>
        /// Checks the list itself rather than mStatus, because an empty list and a list of
        /// unrecognised types both give None.
        /// </summary>
        public bool IsEmpty()
        {
            return (mSelectedFiles == null || mSelectedFiles.Count == 0);
        }

        public bool IsDirectory()
        {
            return ((mStatus & TextBinaryStatus.Directory) == TextBinaryStatus.Directory);
        }

        IList<string> mSelectedFiles;
        SccProviderService mSccService;
        TextBinaryStatus mStatus;
    }
}
