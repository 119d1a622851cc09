// The start: the IDE stand-in with the package sited in it, driven by one command a line from
// standard input. What each command gives back is printed; modal dialogs are printed and
// answered from standard input too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

using VisualStudio.Ide;

namespace Host
{
    /// <summary>
    /// Runs the package inside IdeHost and maps each command word read from standard input to one
    /// IdeHost call, printing every result in a fixed text form so a script can drive and check it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Windows Forms dialogs and the COM interfaces of the IDE expect a single-threaded
        /// apartment on the main thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            IdeHost ide = new IdeHost();
            // The handler is set before the package is sited, so any modal dialog shown from then
            // on reaches AnswerDialog.
            ide.Dialogs.Handler = AnswerDialog;
            ide.SitePackage(new SysaVia.PlasticVSPackage.PlasticVSPackage());
            Console.WriteLine("ready");

            // A first argument is opened as a solution through Do, so a bad path prints an error
            // line and the input loop still starts.
            if (args.Length > 0)
                Do(ide, "open", new string[] { args[0] });

            string line;
            // Reading stops at end of input; the IDE is then quit below, since no quit command
            // ran.
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = Split(line);
                // Blank lines and lines whose first word starts with # are skipped, so a script
                // may carry comments.
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;

                // Only the command word is lowercased and arguments are passed as typed; after
                // quit, Do returns false and Main returns without the Quit below, as Run has
                // already quit the IDE.
                if (!Do(ide, words[0].ToLowerInvariant(), words.Skip(1).ToArray()))
                    return 0;
            }
            ide.Quit();
            return 0;
        }

        // False once the host should end.
        static bool Do(IdeHost ide, string command, string[] args)
        {
            // Any exception from a command, such as an index error when a needed argument is
            // missing, is printed as one error line and the loop goes on.
            try
            {
                Run(ide, command, args);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
            }
            // Quit ends the host even when its command threw.
            return command != "quit";
        }

        static void Run(IdeHost ide, string command, string[] args)
        {
            switch (command)
            {
                case "open":
                    ide.OpenSolution(args[0]);
                    Console.WriteLine("solution: " + ide.SolutionFile + " projects: " + string.Join(" ", ide.ProjectNames));
                    break;
                case "close":
                    ide.CloseSolution();
                    Console.WriteLine("closed");
                    break;
                case "activate":
                    Console.WriteLine("activate: " + Hr(ide.Activate()));
                    break;
                case "deactivate":
                    Console.WriteLine("deactivate: " + Hr(ide.Deactivate()));
                    break;
                case "select":
                    ide.Select(args);
                    Console.WriteLine("selected: " + string.Join(" ", args));
                    break;
                case "query":
                    string text;
                    // The flags are printed by name with the OLECMDF_ prefix dropped, so
                    // OLECMDF_SUPPORTED reads SUPPORTED; a command text, when the query gives one,
                    // follows in quotes.
                    uint flags = ide.QueryStatus(args[0], out text);
                    Console.WriteLine(args[0] + ": " + IdeHost.Names(typeof(OLECMDF), flags).Replace("OLECMDF_", "")
                        + (text != null ? " \"" + text + "\"" : ""));
                    break;
                case "run":
                    Console.WriteLine("run " + args[0] + ": " + Hr(ide.Run(args[0])));
                    break;
                case "glyphs":
                    foreach (string glyph in ide.Glyphs())
                        Console.WriteLine(glyph);
                    break;
                case "edit":
                    // reportonly counts only as the first argument and the rest are the files, so
                    // "edit reportonly a.cs b.cs" asks about a.cs and b.cs with reportOnly true.
                    bool reportOnly = args.Length > 0 && args[0] == "reportonly";
                    uint moreInfo;
                    // A verdict of 0 prints as QER_EditOK and any other value as QER_EditNotOK;
                    // the more-info flags are named only when some are set.
                    uint verdict = ide.Edit(reportOnly, out moreInfo, args.Skip(reportOnly ? 1 : 0).ToArray());
                    // QER_EditNotOK shares its value with QER_NoEdit_UserCanceled.
                    Console.WriteLine("edit: " + (verdict == 0 ? "QER_EditOK" : "QER_EditNotOK")
                        + (moreInfo != 0 ? " " + IdeHost.Names(typeof(tagVSQueryEditResultFlags), moreInfo) : ""));
                    break;
                case "save":
                    Console.WriteLine("save: " + IdeHost.Names(typeof(tagVSQuerySaveResult), ide.Save(args)));
                    break;
                case "newfile":
                    Console.WriteLine("newfile: " + (ide.NewFile(args[0]) ? "added" : "refused"));
                    break;
                case "delete":
                    Console.WriteLine("delete: " + (ide.Delete(args[0]) ? "removed" : "refused"));
                    break;
                case "rename":
                    Console.WriteLine("rename: " + (ide.Rename(args[0], args[1]) ? "renamed" : "refused"));
                    break;
                case "openfile":
                    // The line number is optional and 0 when left out; a word that is not a number
                    // makes int.Parse throw, which Do reports.
                    int line = args.Length > 1 ? int.Parse(args[1]) : 0;
                    Console.WriteLine("openfile: " + (ide.OpenFile(args[0], line) ? "open" : "not open"));
                    break;
                case "options":
                    Console.WriteLine("options: " + ide.ShowOptions());
                    break;
                case "idle":
                    Console.WriteLine("idle: FDoIdle " + ide.Idle());
                    break;
                case "saveall":
                    // A null result prints as no section; otherwise each pair prints as key =
                    // value, joined by commas.
                    IList<KeyValuePair<string, string>> section = ide.SaveAll();
                    Console.WriteLine("saveall: " + (section == null ? "no section"
                        : string.Join(", ", section.Select(v => v.Key + " = " + v.Value))));
                    break;
                case "quit":
                    // The IDE is quit here; Do then returns false, so the input loop stops.
                    ide.Quit();
                    Console.WriteLine("bye");
                    break;
                default:
                    // Any unknown word, help included, prints the command list and the command
                    // names that run and query accept.
                    Console.WriteLine("commands: open close activate deactivate select query run glyphs edit save"
                        + " newfile delete rename openfile options idle saveall quit; run/query take: "
                        + string.Join(" ", ide.CommandNames));
                    break;
            }
        }

        /// <summary>
        /// Prints the dialog, then does what the next input line says ("click Yes", "row 2",
        /// "check 1", "close"). The driver calls again while the dialog stays open.
        /// </summary>
        static void AnswerDialog(Form dialog)
        {
            Console.WriteLine(DialogDriver.Describe(dialog));
            string line = Console.ReadLine();
            // At end of input the dialog is cancelled, since setting DialogResult closes a modal
            // form and no answer could come any more.
            if (line == null)
            {
                dialog.DialogResult = DialogResult.Cancel;
                return;
            }
            // An answer that cannot be carried out leaves the dialog open, so the next line is
            // read on the driver's next call.
            if (!DialogDriver.Answer(dialog, line))
                Console.WriteLine("dialog: cannot do \"" + line.Trim() + "\"");
        }

        /// <summary>
        /// Results other than S_OK print as eight hex digits of the raw bits, so -1 prints
        /// 0xFFFFFFFF.
        /// </summary>
        static string Hr(int hr)
        {
            return hr == 0 ? "S_OK" : "0x" + hr.ToString("X8");
        }

        // Words split at spaces; "double quotes" keep spaces in one word.
        static string[] Split(string line)
        {
            // A quoted word loses its quotes and may be empty, as "" gives an empty word; a quote
            // with no closing partner is taken as plain text, so "abc stays one word with its
            // quote.
            return Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
        }
    }
}
