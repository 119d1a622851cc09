// Working replacement for the version-control client: one line of an annotated file.
using System;

namespace Codice.Client.Commands
{
    /// <summary>
    /// Who last changed a line and when. Revision 0 stands for a change on disk that is not
    /// checked in yet.
    /// </summary>
    public class AnnotatedLine
    {
        public AnnotatedLine(int revision, string author, DateTime date, string text)
        {
            mRevision = revision;
            mAuthor = author;
            mDate = date;
            mText = text;
        }

        public int Revision
        {
            get
            {
                return mRevision;
            }
        }

        public string Author
        {
            get
            {
                return mAuthor;
            }
        }

        public DateTime Date
        {
            get
            {
                return mDate;
            }
        }

        public string Text
        {
            get
            {
                return mText;
            }
        }

        int mRevision;
        string mAuthor;
        DateTime mDate;
        string mText;
    }
}
