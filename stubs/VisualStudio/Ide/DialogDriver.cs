// Stand-in for the IDE (Visual Studio): no person sits at this IDE, so whatever modal dialog the
// package opens while a command runs (message boxes, its own forms) is handed to a handler that
// reads and answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace VisualStudio.Ide
{
    /// <summary>
    /// A forms timer runs while a command runs; its ticks come also from inside the modal loop
    /// of a dialog. The handler gets the topmost modal form, again on each tick until the form
    /// closes, so each call can do one step. The call is posted rather than made from the tick,
    /// so a dialog that an answer opens gets ticks of its own.
    /// </summary>
    public class DialogDriver
    {
        // Null cancels every dialog, since nobody could answer it.
        public Action<Form> Handler
        {
            get { return mHandler; }
            set { mHandler = value; }
        }

        internal void Start()
        {
            if (mDepth++ > 0)
                return;

            mTimer = new Timer();
            mTimer.Interval = 100;
            mTimer.Tick += OnTick;
            mTimer.Start();
        }

        internal void Stop()
        {
            if (--mDepth > 0)
                return;

            mTimer.Stop();
            mTimer.Dispose();
            mTimer = null;
        }

        // What the handler threw, once: the dialog it failed on was cancelled.
        internal Exception TakeFailure()
        {
            Exception failure = mFailure;
            mFailure = null;
            return failure;
        }

        void OnTick(object sender, EventArgs e)
        {
            // A call posted to a form that closed meanwhile never comes.
            if (mPosted != null && !mPosted.IsDisposed && mPosted.Visible)
                return;

            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            mPosted = form;
            if (form == null)
                return;

            form.BeginInvoke((MethodInvoker)delegate
            {
                mPosted = null;
                if (form.IsDisposed || !form.Visible)
                    return;

                try
                {
                    if (mHandler == null)
                        form.DialogResult = DialogResult.Cancel;
                    else
                        mHandler(form);
                }
                catch (Exception ex)
                {
                    mFailure = ex;
                    form.DialogResult = DialogResult.Cancel;
                }
            });
        }

        /// <summary>
        /// The dialog as text: "dialog: caption: message", then its visible labels, list rows
        /// and buttons, one a line.
        /// </summary>
        public static string Describe(Form form)
        {
            return Describe(form, "dialog");
        }

        internal static string Describe(Form form, string kind)
        {
            StringBuilder text = new StringBuilder(kind + ": " + form.Text);

            // The forms library's message box keeps its text in a field of its own form.
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            if (message != null)
                text.Append(": " + message.GetValue(form));

            List<string> buttons = new List<string>();
            DescribeControls(form, text, buttons);
            if (buttons.Count > 0)
                text.Append("\n  buttons: " + string.Join(" ", buttons));
            return text.ToString();
        }

        static void DescribeControls(Control parent, StringBuilder text, List<string> buttons)
        {
            foreach (Control control in parent.Controls.Cast<Control>().OrderBy(c => c.Top).ThenBy(c => c.Left))
            {
                if (!control.Visible)
                    continue;

                if (control is Button)
                    buttons.Add(ButtonText(control.Text, control.Enabled));
                else if (control is Label && control.Text.Length > 0)
                    text.Append("\n  " + control.Text.Replace("\n", " ").Replace("\r", ""));
                else if (control is ListView)
                    DescribeRows((ListView)control, text);
                else if (control is DataGridView)
                    DescribeRows((DataGridView)control, text);
                else if (control is ListBox)
                    DescribeRows((ListBox)control, text);
                else if (control is ToolStrip)
                {
                    foreach (ToolStripItem item in ((ToolStrip)control).Items)
                    {
                        if (item is ToolStripButton && item.Available)
                            buttons.Add(ButtonText(item.Text, item.Enabled));
                        else if (item is ToolStripLabel && item.Available && item.Text.Length > 0)
                            text.Append("\n  " + item.Text);
                    }
                }

                DescribeControls(control, text, buttons);
            }
        }

        // "(name)" for a disabled button.
        static string ButtonText(string text, bool enabled)
        {
            string name = text.Replace("&", "");
            return enabled ? "[" + name + "]" : "(" + name + ")";
        }

        // Rows are numbered from 1; "*" marks a selected row.
        static void DescribeRows(ListView list, StringBuilder text)
        {
            for (int i = 0; i < list.Items.Count; i++)
            {
                ListViewItem item = list.Items[i];
                string check = list.CheckBoxes ? (item.Checked ? "[x] " : "[ ] ") : "";
                string cells = string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                text.Append("\n  " + (item.Selected ? "*" : " ") + "row " + (i + 1) + ": " + check + cells);
            }
        }

        static void DescribeRows(DataGridView grid, StringBuilder text)
        {
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                DataGridViewRow row = grid.Rows[i];
                if (row.IsNewRow)
                    continue;
                string cells = string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(c => CellText(c)));
                text.Append("\n  " + (row.Selected ? "*" : " ") + "row " + (i + 1) + ": " + cells);
            }
        }

        static string CellText(DataGridViewCell cell)
        {
            if (cell is DataGridViewCheckBoxCell)
                return true.Equals(cell.Value) ? "[x]" : "[ ]";
            if (cell is DataGridViewImageCell)
                return "(image)";
            return Convert.ToString(cell.FormattedValue);
        }

        static void DescribeRows(ListBox list, StringBuilder text)
        {
            CheckedListBox checkedList = list as CheckedListBox;
            for (int i = 0; i < list.Items.Count; i++)
            {
                string check = checkedList != null ? (checkedList.GetItemChecked(i) ? "[x] " : "[ ] ") : "";
                text.Append("\n  " + (list.GetSelected(i) ? "*" : " ") + "row " + (i + 1) + ": " + check + list.GetItemText(list.Items[i]));
            }
        }

        /// <summary>
        /// Does what an answer line says: "click &lt;button text&gt;", "row &lt;n&gt;" (select it),
        /// "check &lt;n&gt;", "uncheck &lt;n&gt;" or "close". Rows count from 1 in the first list of the form. False when the line says
        /// nothing this form can do.
        /// </summary>
        public static bool Answer(Form form, string line)
        {
            string[] parts = line.Trim().Split(new char[] { ' ' }, 2);
            string verb = parts[0].ToLowerInvariant();
            string arg = parts.Length > 1 ? parts[1].Trim() : "";

            if (verb == "close")
            {
                form.DialogResult = DialogResult.Cancel;
                return true;
            }
            if (verb == "click")
            {
                Button button = All<Button>(form).FirstOrDefault(b => b.Visible && b.Enabled
                    && string.Equals(b.Text.Replace("&", ""), arg, StringComparison.OrdinalIgnoreCase));
                if (button != null)
                {
                    button.PerformClick();
                    return true;
                }

                // Tool bar buttons are no controls of their own.
                ToolStripItem item = All<ToolStrip>(form).SelectMany(t => t.Items.Cast<ToolStripItem>())
                    .FirstOrDefault(i => i is ToolStripButton && i.Available && i.Enabled
                        && string.Equals(i.Text.Replace("&", ""), arg, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                    return false;
                item.PerformClick();
                return true;
            }
            int row;
            if (!int.TryParse(arg, out row) || (verb != "row" && verb != "check" && verb != "uncheck"))
                return false;
            return SetRow(form, row - 1, verb);
        }

        static bool SetRow(Form form, int index, string verb)
        {
            Control list = All<Control>(form).FirstOrDefault(c => c.Visible && (c is ListView || c is DataGridView || c is ListBox));
            bool check = verb == "check";

            ListView listView = list as ListView;
            if (listView != null && index >= 0 && index < listView.Items.Count)
            {
                if (verb == "row")
                {
                    foreach (ListViewItem item in listView.Items)
                        item.Selected = item.Index == index;
                    listView.Items[index].Focused = true;
                }
                else
                    listView.Items[index].Checked = check;
                return true;
            }

            DataGridView grid = list as DataGridView;
            if (grid != null && index >= 0 && index < grid.Rows.Count)
            {
                if (verb == "row")
                {
                    grid.ClearSelection();
                    grid.CurrentCell = grid.Rows[index].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                    grid.Rows[index].Selected = true;
                    return true;
                }
                DataGridViewCell cell = grid.Rows[index].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c is DataGridViewCheckBoxCell);
                if (cell == null)
                    return false;
                cell.Value = check;
                grid.EndEdit();
                return true;
            }

            ListBox listBox = list as ListBox;
            if (listBox != null && index >= 0 && index < listBox.Items.Count)
            {
                CheckedListBox checkedList = listBox as CheckedListBox;
                if (verb == "row")
                    listBox.SelectedIndex = index;
                else if (checkedList != null)
                    checkedList.SetItemChecked(index, check);
                else
                    return false;
                return true;
            }
            return false;
        }

        static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T)
                    yield return (T)control;
                foreach (T child in All<T>(control))
                    yield return child;
            }
        }

        Action<Form> mHandler;
        Timer mTimer;
        int mDepth;
        Form mPosted;
        Exception mFailure;
    }
}
