/*
 * Tests drive the package's dialogs, option page and annotate window through the TestIde fixture.
 * Answers are queued before a command runs, and the fixture records each state the dialog shows in
 * Dialogs, in order, so tests read the snapshots by index. Test.Gui collects what reaches the
 * client's GUI and the windows the package opens. Commit makes a new revision by checking a file
 * out, appending text and checking it in.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

using SysaVia.PlasticVSPackage;

namespace PlasticVSPackage.Tests
{
    // The package's dialogs and windows, answered through the fixture's Answers queue.
    public class DialogTests
    {
        // The solution row comes first with its prefix; each project shows its binding and path,
        // and the selected row's binding names the button.
        [Fact]
        public void ChangeSourceControlListsTheSolutionFirstAndEachProjectWithItsBinding()
        {
            using (TestIde test = new TestIde())
            {
                // Only App gets bound, so the list shows one bound project and one unbound one.
                test.Run("AddToSourceControl", "App");
                test.Answers.Enqueue("row 3");
                test.Answers.Enqueue("row 2");
                test.Run("ChangeSourceControl");

                // The dialog text is split by line and index 0 comes before the rows, so rows[1]
                // holds row 1.
                string[] rows = test.Dialogs[0].Split('\n');
                Assert.Contains("row 1: " + Resources.Solution + "Sol | ", rows[1]);
                Assert.EndsWith("row 2: App | Bound | " + test.PathOf("App/App.csproj"), rows[2]);
                Assert.EndsWith("row 3: Lib | Not bound | " + test.PathOf("Lib/Lib.csproj"), rows[3]);
                // Dialogs[1] follows the "row 3" answer and Dialogs[2] the "row 2" one; the star
                // marks the selected row. Lib is unbound and offers Bind, while App is bound and
                // offers Unbind.
                Assert.Contains("*row 3: Lib", test.Dialogs[1]);
                Assert.Contains("[Bind]", test.Dialogs[1]);
                Assert.Contains("*row 2: App", test.Dialogs[2]);
                Assert.Contains("[Unbind]", test.Dialogs[2]);
            }
        }

        // Bind writes the project's binding strings; the solution row binds the solution, which
        // the solution file's section then records.
        [Fact]
        public void BindBindsTheSelectedProjectAndTheSolutionRowBindsTheSolution()
        {
            using (TestIde test = new TestIde())
            {
                // App is bound from row 2, then the solution from row 1; Lib is never selected, so
                // it stays unbound.
                foreach (string answer in new[] { "row 2", "click Bind", "row 1", "click Bind" })
                    test.Answers.Enqueue(answer);
                test.Run("ChangeSourceControl");

                string last = test.Dialogs.Last();
                Assert.Contains("Sol | Bound", last);
                Assert.Contains("App | Bound", last);
                Assert.Contains("Lib | Not bound", last);
                Assert.Contains("<SccProjectName>", File.ReadAllText(test.PathOf("App/App.csproj")));
                // SaveAll returns the key/value pairs written to the solution's section;
                // ControlledByPlastic = True shows that the solution row's Bind took effect.
                Assert.Contains(test.Ide.SaveAll(), v => v.Key == "ControlledByPlastic" && v.Value == "True");
            }
        }

        [Fact]
        public void UnbindClearsTheProjectAndItsBindingStrings()
        {
            using (TestIde test = new TestIde())
            {
                // AddAll binds every project, so App starts with binding strings, which the next
                // line checks.
                test.AddAll();
                Assert.Contains("<SccProjectName>", File.ReadAllText(test.PathOf("App/App.csproj")));
                test.Answers.Enqueue("row 2");
                test.Answers.Enqueue("click Unbind");
                test.Run("ChangeSourceControl");

                Assert.Contains("App | Not bound", test.Dialogs.Last());
                Assert.Contains("Lib | Bound", test.Dialogs.Last());
                Assert.DoesNotContain("<Scc", File.ReadAllText(test.PathOf("App/App.csproj")));
            }
        }

        [Fact]
        public void ConnectButtonTogglesTheOnlineStatus()
        {
            using (TestIde test = new TestIde())
            {
                // Dialogs[0] is the state before any click, [1] the state after Disconnect and [2]
                // the state after Connect. The button label always names the opposite of the
                // current state.
                test.Answers.Enqueue("click Disconnect");
                test.Answers.Enqueue("click Connect");
                test.Run("ChangeSourceControl");

                Assert.Contains(Resources.Connected + "\n  buttons: [" + Resources.Disconnect + "]", test.Dialogs[0]);
                Assert.Contains(Resources.Disconnected + "\n  buttons: [" + Resources.Connect + "]", test.Dialogs[1]);
                Assert.Contains(Resources.Connected + "\n  buttons: [" + Resources.Disconnect + "]", test.Dialogs[2]);
            }
        }

        // With several files selected the path selector lists them all ticked; OK goes on with the
        // ticked ones and Cancel with none.
        [Fact]
        public void PathSelectorTicksEveryFileAndGoesOnWithTheTickedOnes()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                // Each of the three commands opens the path selector on both files, so three
                // snapshots show both rows ticked.
                test.Ide.Select("App/Program.cs", "Lib/Lib.cs");
                test.Answers.Enqueue("click OK");
                test.Run("Annotate");
                // Unchecking row 1 drops Program.cs, so Permissions goes on with Lib.cs alone.
                test.Answers.Enqueue("uncheck 1");
                test.Answers.Enqueue("click OK");
                test.Run("Permissions");
                test.Answers.Enqueue("click Cancel");
                test.Run("History3D");

                string gui = test.Gui.ToString();
                Assert.Contains("window: Program.cs", gui);
                Assert.Contains("window: Lib.cs", gui);
                // There is exactly one ShowView line: Annotate opens windows instead of sending
                // ShowView, and History3D, cancelled, sends nothing.
                Assert.Equal("gui: ShowView Permissions " + test.PathOf("Lib/Lib.cs"), test.GuiLines("gui: ShowView"));
                Assert.Equal(3, test.Dialogs.Count(d => d.Contains("row 1: [x] " + test.PathOf("App/Program.cs"))
                    && d.Contains("row 2: [x] " + test.PathOf("Lib/Lib.cs"))));
            }
        }

        [Fact]
        public void OptionsPageButtonAsksTheGuiForItsConfiguration()
        {
            using (TestIde test = new TestIde())
            {
                // Configure... asks the GUI for its configuration, and OK then closes the options
                // page.
                test.Answers.Enqueue("click Configure...");
                test.Answers.Enqueue("click OK");
                test.Ide.ShowOptions();

                Assert.Contains("gui: ConfigurePlastic", test.Gui.ToString());
            }
        }

        // Three revisions by two authors: each line shows the revision, author and date that last
        // changed it, read from the repository.
        [Fact]
        public void AnnotateShowsEachLineBesideTheRevisionThatLastChangedIt()
        {
            using (TestIde test = new TestIde())
            {
                try
                {
                    // VERSIONCONTROL_USER sets the author of each revision. AddAll runs as ann,
                    // making revision 1; the two commits make revisions 2 and 3. The finally block
                    // clears the variable so later tests keep the default author.
                    Environment.SetEnvironmentVariable("VERSIONCONTROL_USER", "ann");
                    test.AddAll();
                    Commit(test, "App/Program.cs", "// ann\n");
                    Environment.SetEnvironmentVariable("VERSIONCONTROL_USER", "bob");
                    Commit(test, "App/Program.cs", "// bob\n");
                }
                finally
                {
                    Environment.SetEnvironmentVariable("VERSIONCONTROL_USER", null);
                }
                test.Run("Annotate", "App/Program.cs");

                string window = test.Gui.ToString();
                Assert.Matches(@"row 1: 1 \| ann \| \d{4}-\d\d-\d\d \d\d:\d\d \| 1 \| class Program", window);
                Assert.Matches(@"row 7: 2 \| ann \| [-0-9: ]+ \| 7 \| // ann", window);
                Assert.Matches(@"row 8: 3 \| bob \| [-0-9: ]+ \| 8 \| // bob", window);
            }
        }

        [Fact]
        public void AnnotateOnABinaryFileShowsTheMessageInstead()
        {
            using (TestIde test = new TestIde())
            {
                test.Ide.NewFile("Lib/data.bin");
                // The file's bytes include a zero, and the annotate command takes such a file as
                // binary: it shows one message dialog and opens no window.
                File.WriteAllBytes(test.PathOf("Lib/data.bin"), new byte[] { 1, 0, 2 });
                test.AddAll();
                test.Run("Annotate", "Lib/data.bin");

                Assert.Contains(Resources.AnnotateBinaryFileMessage, Assert.Single(test.Dialogs));
                Assert.DoesNotContain("window:", test.Gui.ToString());
            }
        }

        // Checks the file out, appends the text and checks it in.
        static void Commit(TestIde test, string file, string text)
        {
            // Checkin gets no path, so it acts on the selection that Checkout left.
            test.Run("Checkout", file);
            File.AppendAllText(test.PathOf(file), text);
            test.Run("Checkin");
        }
    }
}
