using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Codice.Client.Commands;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

using SysaVia.PlasticVSPackage.SccPackage.Editors;

namespace SysaVia.PlasticVSPackage.SccPackage.UI.Annotate
{
    /// <summary>
    /// Read-only view of a file with, beside each line, the revision that last changed it, its
    /// author and date. It opens in an IDE document window so it sits with the file's editor.
    /// </summary>
    public class AnnotateEditorControl : UserControl
    {
        public const string Caption = "Annotate";

        public AnnotateEditorControl(PlasticVSPackage package)
        {
            mPackage = package;
            InitializeComponent();
        }

        /// <summary>
        /// Opens the document window before the lines are loaded; the IDE shows the window
        /// without waiting, so LoadFile and AddLines fill a window the user already sees.
        /// </summary>
        public void Create(string file)
        {
            IVsUIShell uiShell = (IVsUIShell)mPackage.GetService(typeof(SVsUIShell));

            // The moniker is the one AnnotateEditorFactory opens, so the window belongs to that
            // editor and not to the file's own.
            Guid editorType = typeof(AnnotateEditorFactory).GUID;
            Guid cmdUI = Guid.Empty;
            IVsWindowFrame frame;
            IntPtr view = Marshal.GetIUnknownForObject(this);
            try
            {
                ErrorHandler.ThrowOnFailure(uiShell.CreateDocumentWindow(
                    0, file + AnnotateEditorFactory.Extension, null, VSConstants.VSITEMID_NIL,
                    view, view, ref editorType, null, ref cmdUI, null,
                    Path.GetFileName(file), Caption, null, out frame));
            }
            finally
            {
                Marshal.Release(view);
            }
            ErrorHandler.ThrowOnFailure(frame.Show());
        }

        public void LoadFile(string file)
        {
            lvLines.BeginUpdate();
            try
            {
                lvLines.Items.Clear();
                string[] lines = File.ReadAllLines(file);
                for (int i = 0; i < lines.Length; i++)
                {
                    // The annotation columns stay empty until AddLines fills them.
                    lvLines.Items.Add(new ListViewItem(new string[] {
                        string.Empty, string.Empty, string.Empty,
                        (i + 1).ToString(CultureInfo.InvariantCulture), lines[i] }));
                }
            }
            finally
            {
                lvLines.EndUpdate();
            }
        }

        /// <summary>
        /// The client annotates the lines in file order. A line it did not return (the file
        /// changed in between) keeps its annotation columns empty.
        /// </summary>
        public void AddLines(IList<AnnotatedLine> annotations)
        {
            int count = Math.Min(annotations.Count, lvLines.Items.Count);
            for (int i = 0; i < count; i++)
            {
                AnnotatedLine annotation = annotations[i];
                ListViewItem item = lvLines.Items[i];
                // Revision 0 is a change on disk that is not checked in yet.
                item.SubItems[0].Text = (annotation.Revision == 0) ?
                    "local" : annotation.Revision.ToString(CultureInfo.InvariantCulture);
                item.SubItems[1].Text = annotation.Author;
                item.SubItems[2].Text = annotation.Date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            }
        }

        private void InitializeComponent()
        {
            this.lvLines = new System.Windows.Forms.ListView();
            this.chRevision = new System.Windows.Forms.ColumnHeader();
            this.chAuthor = new System.Windows.Forms.ColumnHeader();
            this.chDate = new System.Windows.Forms.ColumnHeader();
            this.chLine = new System.Windows.Forms.ColumnHeader();
            this.chText = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // lvLines
            // 
            this.lvLines.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chRevision,
            this.chAuthor,
            this.chDate,
            this.chLine,
            this.chText});
            this.lvLines.Dock = DockStyle.Fill;
            this.lvLines.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.lvLines.FullRowSelect = true;
            this.lvLines.GridLines = true;
            this.lvLines.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lvLines.MultiSelect = false;
            this.lvLines.Name = "lvLines";
            this.lvLines.View = View.Details;
            // 
            // columns
            // 
            this.chRevision.Text = "Revision";
            this.chRevision.Width = 70;
            this.chAuthor.Text = "Author";
            this.chAuthor.Width = 100;
            this.chDate.Text = "Date";
            this.chDate.Width = 130;
            this.chLine.Text = "Line";
            this.chLine.TextAlign = HorizontalAlignment.Right;
            this.chLine.Width = 50;
            this.chText.Text = "Text";
            this.chText.Width = 600;
            // 
            // AnnotateEditorControl
            // 
            this.Controls.Add(this.lvLines);
            this.Name = "AnnotateEditorControl";
            this.Size = new Size(800, 500);
            this.ResumeLayout(false);
        }

        private PlasticVSPackage mPackage;

        private System.Windows.Forms.ListView lvLines;
        private System.Windows.Forms.ColumnHeader chRevision;
        private System.Windows.Forms.ColumnHeader chAuthor;
        private System.Windows.Forms.ColumnHeader chDate;
        private System.Windows.Forms.ColumnHeader chLine;
        private System.Windows.Forms.ColumnHeader chText;
    }
}
