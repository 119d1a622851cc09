using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.OLE.Interop;
using Xunit;

using SysaVia.PlasticVSPackage;

namespace PlasticVSPackage.Tests
{
    // What the package sends to the client's GUI and the IDE, the calls the GUI makes on
    // the package, and the command states.
    public class RequestTests
    {
        const uint Hidden = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_INVISIBLE);
        const uint Disabled = (uint)OLECMDF.OLECMDF_SUPPORTED;
        const uint Enabled = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);

        static readonly string[] ViewCommands = { "Items", "Branches", "Labels", "BrEx", "Changesets",
            "PendingChanges", "Repositories", "WorkspaceWorkingInfo", "Selector", "ConfigurePlastic" };

        // Inactive, every command but the guide is hidden; active, the view commands wait for a
        // bound project. The package's own commands carry their menu text.
        [Fact]
        public void CommandStatesFollowTheProviderAndTheBindings()
        {
            using (TestIde test = new TestIde())
            {
                test.Ide.Select("App/Program.cs");
                test.Ide.Deactivate();
                foreach (string command in test.Ide.CommandNames.Where(c => c != "guide"))
                    Assert.True(Hidden == test.Flags(command), command);
                Assert.Equal(Enabled, test.Flags("Guide"));

                test.Ide.Activate();
                Assert.All(ViewCommands, c => Assert.Equal(Hidden, test.Flags(c)));
                test.AddAll();
                Assert.All(ViewCommands, c => Assert.Equal(Enabled, test.Flags(c)));

                string text;
                test.Ide.QueryStatus("BrEx", out text);
                Assert.Equal(PkgCmdIDList.GetTextMenuLocalized(PkgCmdIDList.brExCommandId), text);
                test.Ide.QueryStatus("Checkout", out text);
                Assert.Null(text);
            }
        }

        [Fact]
        public void ItemViewsReachTheGuiWithTheSelectedFile()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                string[] views = { "DiffWithPrevious", "Diff", "History", "Permissions", "History3D" };
                foreach (string view in views)
                    test.Run(view, "App/Program.cs");

                Assert.Equal(string.Join("\n", views.Select(v => "gui: ShowView " + v + " " + test.PathOf("App/Program.cs"))),
                    test.GuiLines("gui: ShowView"));
            }
        }

        [Fact]
        public void DiffOfTwoFilesWarnsToSelectOne()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                test.Run("Diff", "App/Program.cs", "Lib/Lib.cs");

                Assert.Contains(Resources.SelectOneFileWarningMessage, Assert.Single(test.Dialogs));
                Assert.Empty(test.GuiLines("gui: ShowView"));
            }
        }

        [Fact]
        public void History3DOfAFolderSendsTheFolder()
        {
            using (TestIde test = new TestIde())
            {
                test.Ide.NewFile("App/Sub/Util.cs");
                test.AddAll();
                test.Run("History3D", "App/Sub");

                Assert.Equal("gui: ShowView History3D " + test.PathOf("App/Sub"), test.GuiLines("gui: ShowView"));
            }
        }

        // The GUI opens the file through the handler the package registered; method history then
        // carries the caret's line, and sends nothing for a file that is not open.
        [Fact]
        public void MethodHistoryCarriesTheLineOfTheFileOpenedThroughTheGui()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                test.Run("MethodHistory", "App/Program.cs");
                Assert.Empty(test.GuiLines("gui: ShowView"));

                Assert.True(test.Ide.OpenFile("App/Program.cs", 12));
                test.Run("MethodHistory");
                Assert.Equal("gui: ShowView MethodHistory " + test.PathOf("App/Program.cs") + " 12",
                    test.GuiLines("gui: ShowView"));
            }
        }

        // Pending changes gets the whole solution's files to commit; the projects come in no set order.
        [Fact]
        public void ViewCommandsReachTheGui()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                int start = test.Gui.ToString().Length;
                foreach (string command in ViewCommands)
                    test.Run(command);

                List<string> lines = test.Gui.ToString().Substring(start).Split('\n').Where(l => l.StartsWith("gui: ")).ToList();
                Assert.Equal(new[] { "gui: ShowView Items", "gui: ShowView Branches", "gui: ShowView Labels",
                    "gui: ShowView BranchExplorer", "gui: ShowView Changesets", "gui: ShowView PendingChanges",
                    "gui: ShowView Repositories", "gui: ShowView WorkspaceWorkingInfo", "gui: ChangeSelector",
                    "gui: ConfigurePlastic" }, lines.Select(l => l.Split(' ').Length > 3 ? "gui: ShowView PendingChanges" : l));
                string[] files = { "Sol.sln", "App/App.csproj", "App/Program.cs", "Lib/Lib.csproj", "Lib/Lib.cs" };
                Assert.Equal(files.Select(f => test.PathOf(f)).OrderBy(f => f), lines[5].Split(' ').Skip(3).OrderBy(f => f));
            }
        }

        // The only workspace known is picked, updated (a file gone from disk comes back) and its
        // solution opened.
        [Fact]
        public void OpenFromWorkspaceUpdatesTheWorkspaceAndOpensItsSolution()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                test.Ide.CloseSolution();
                File.Delete(test.PathOf("Lib/Lib.cs"));
                test.Run("OpenFromPlastic");

                Assert.Equal(test.Solution, test.Ide.SolutionFile);
                Assert.True(File.Exists(test.PathOf("Lib/Lib.cs")));
            }
        }

        [Fact]
        public void OpenFromWorkspaceWithNoWorkspaceDoesNothing()
        {
            using (TestIde test = new TestIde(open: false))
            {
                test.Run("OpenFromPlastic");

                Assert.Null(test.Ide.SolutionFile);
                Assert.Empty(test.Dialogs);
            }
        }

        // Between the GUI's StartRdtListener and EndRdtListener the open document and the project
        // file change on disk; both are reloaded, the unchanged ones are not.
        [Fact]
        public void RdtListenerReloadsWhatChangedOnDisk()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                test.Ide.OpenFile("App/Program.cs", 0);
                test.Ide.OpenFile("Lib/Lib.cs", 0);
                test.Package.StartRdtListener();
                Touch(test.PathOf("App/Program.cs"));
                Touch(test.PathOf("App/App.csproj"));
                test.Package.EndRdtListener();

                Assert.Equal("reload: App\nreload: " + test.PathOf("App/Program.cs"), test.GuiLines("reload: "));
            }
        }

        // A check-in made by the GUI shows in the IDE's tree once it asks for a refresh.
        [Fact]
        public void RefreshSccStatusesShowsWhatTheGuiChanged()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                test.Run("Checkout", "App/Program.cs");
                ClassLoader.GetSccCommands().Checkin(new List<string> { test.PathOf("App/Program.cs") });
                Assert.Contains("shown=CHECKEDOUT", test.Glyph("App/Program.cs"));

                test.Package.RefreshSccStatuses();
                Assert.Contains("shown=CHECKEDIN", test.Glyph("App/Program.cs"));
            }
        }

        [Fact]
        public void SaveSolutionWritesTheSolutionSection()
        {
            using (TestIde test = new TestIde())
            {
                test.Answers.Enqueue("click Bind");
                test.Run("ChangeSourceControl");
                Assert.DoesNotContain("PlasticSccProperties", File.ReadAllText(test.Solution));

                test.Package.SaveSolution();
                Assert.Contains("GlobalSection(PlasticSccProperties)", File.ReadAllText(test.Solution));
            }
        }

        // Check Out: only for a checked-in file of a bound project, never for a project node.
        [Fact]
        public void CheckoutStatus()
        {
            using (TestIde test = new TestIde())
            {
                test.Run("AddToSourceControl", "App");
                Assert.Equal(Hidden, Flags(test, "Checkout", "Lib/Lib.cs"));
                Assert.Equal(Enabled, Flags(test, "Checkout", "App/Program.cs"));
                Assert.Equal(Hidden, Flags(test, "Checkout", "App"));
                test.Run("Checkout", "App/Program.cs");
                Assert.Equal(Hidden, Flags(test, "Checkout", "App/Program.cs"));
            }
        }

        // Check In and Undo Check Out: for a checked-out file or a project node, Check In also for a
        // file pending to add; both hidden offline.
        [Fact]
        public void CheckinAndUndoCheckoutStatus()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                Assert.Equal(new[] { Hidden, Hidden }, States(test, "App/Program.cs", "Checkin", "UndoCheckout"));
                Assert.Equal(new[] { Enabled, Enabled }, States(test, "App", "Checkin", "UndoCheckout"));
                test.Ide.NewFile("App/New.cs");
                Assert.Equal(new[] { Enabled, Hidden }, States(test, "App/New.cs", "Checkin", "UndoCheckout"));
                test.Run("Checkout", "App/Program.cs");
                Assert.Equal(new[] { Enabled, Enabled }, States(test, "App/Program.cs", "Checkin", "UndoCheckout"));
                GoOffline(test);
                Assert.Equal(new[] { Hidden, Hidden }, States(test, "App/Program.cs", "Checkin", "UndoCheckout"));
            }
        }

        // Add: while the selection holds an unbound project, online; Update and Refresh Status
        // need a bound selection online; Change Source Control only a solution.
        [Fact]
        public void AddUpdateAndChangeSourceControlStatus()
        {
            using (TestIde test = new TestIde())
            {
                Assert.Equal(new[] { Enabled, Hidden, Hidden, Enabled },
                    States(test, "solution", "AddToSourceControl", "Update", "RefreshStatus", "ChangeSourceControl"));
                test.AddAll();
                Assert.Equal(new[] { Hidden, Enabled, Enabled, Enabled },
                    States(test, "solution", "AddToSourceControl", "Update", "RefreshStatus", "ChangeSourceControl"));
                GoOffline(test);
                Assert.Equal(new[] { Hidden, Hidden, Enabled },
                    States(test, "solution", "Update", "RefreshStatus", "ChangeSourceControl"));
                test.Ide.CloseSolution();
                Assert.Equal(Hidden, test.Flags("ChangeSourceControl"));
            }
        }

        // Annotate: disabled with a checked-out file or a folder in the selection, hidden for a
        // project node or a file not yet checked in.
        [Fact]
        public void AnnotateStatus()
        {
            using (TestIde test = new TestIde())
            {
                test.Ide.NewFile("App/Sub/Util.cs");
                test.AddAll();
                test.Ide.NewFile("App/New.cs");
                Assert.Equal(Enabled, Flags(test, "Annotate", "App/Program.cs", "Lib/Lib.cs"));
                Assert.Equal(Disabled, Flags(test, "Annotate", "App/Sub"));
                Assert.Equal(Hidden, Flags(test, "Annotate", "App"));
                Assert.Equal(Hidden, Flags(test, "Annotate", "App/New.cs"));
                test.Run("Checkout", "Lib/Lib.cs");
                Assert.Equal(Disabled, Flags(test, "Annotate", "App/Program.cs", "Lib/Lib.cs"));
            }
        }

        // Diff, Diff With Previous, History and Permissions act on one item: disabled for several,
        // hidden for a file not yet checked in.
        [Fact]
        public void SingleItemViewStatus()
        {
            string[] commands = { "Diff", "DiffWithPrevious", "History", "Permissions" };
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                test.Ide.NewFile("App/New.cs");
                Assert.All(commands, c => Assert.Equal(Enabled, Flags(test, c, "App/Program.cs")));
                Assert.All(commands, c => Assert.Equal(Disabled, Flags(test, c, "App/Program.cs", "Lib/Lib.cs")));
                Assert.All(commands, c => Assert.Equal(Hidden, Flags(test, c, "App/New.cs")));
            }
        }

        // History 3D takes one folder or files; Method History one file only.
        [Fact]
        public void History3DAndMethodHistoryStatus()
        {
            using (TestIde test = new TestIde())
            {
                test.Ide.NewFile("App/Sub/Util.cs");
                test.AddAll();
                Assert.Equal(new[] { Enabled, Hidden }, States(test, "App/Sub", "History3D", "MethodHistory"));
                Assert.Equal(new[] { Enabled, Enabled }, States(test, "App/Program.cs", "History3D", "MethodHistory"));
                test.Ide.Select("App/Sub", "App/Program.cs");
                Assert.Equal(Disabled, test.Flags("History3D"));
                test.Ide.Select("App/Program.cs", "Lib/Lib.cs");
                Assert.Equal(Hidden, test.Flags("MethodHistory"));
            }
        }

        // The type commands are latched for the file's own type and disabled for a folder.
        [Fact]
        public void TypeChangeStatus()
        {
            uint latched = Enabled | (uint)OLECMDF.OLECMDF_LATCHED;
            using (TestIde test = new TestIde())
            {
                test.Ide.NewFile("App/Sub/Util.cs");
                test.AddAll();
                Assert.Equal(new[] { latched, Enabled }, States(test, "App/Program.cs", "ChangeToTextType", "ChangeToBinaryType"));
                test.Run("ChangeToBinaryType");
                Assert.Equal(new[] { Enabled, latched }, States(test, "App/Program.cs", "ChangeToTextType", "ChangeToBinaryType"));
                Assert.Equal(new[] { Disabled, Disabled }, States(test, "App/Sub", "ChangeToTextType", "ChangeToBinaryType"));
            }
        }

        static uint Flags(TestIde test, string command, params string[] selection)
        {
            test.Ide.Select(selection);
            return test.Flags(command);
        }

        static uint[] States(TestIde test, string selection, params string[] commands)
        {
            test.Ide.Select(selection);
            return commands.Select(c => test.Flags(c)).ToArray();
        }

        // Through the Change Source Control dialog, as a user does.
        static void GoOffline(TestIde test)
        {
            test.Answers.Enqueue("click Disconnect");
            test.Run("ChangeSourceControl");
        }

        static void Touch(string file)
        {
            File.AppendAllText(file, "\n");
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
        }
    }
}
