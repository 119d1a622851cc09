/*
 * Tests the source-control package end to end. Each test opens a TestIde in a using block and
 * drives it in three ways: commands by name on a selection through Run, edit and save queries
 * through Ide, and direct calls to the SccProviderService that the package serves. Results are
 * read back through the SccCommands from ClassLoader, the files on disk, and the glyph lines the
 * IDE reports. Most tests first call AddAll to put the solution under control. Dialog replies are
 * queued in Answers before the Run that raises the dialogs, and the dialogs shown are collected in
 * Dialogs. The static helpers at the end wrap the repeated calls.
 */
using System;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using PlasticSCM.PlasticVSExtensibility.Commands;
using Xunit;

using SysaVia.PlasticVSPackage;
using SysaVia.PlasticVSPackage.SccPackage;

namespace PlasticVSPackage.Tests
{
    // The source-control work on files, through the package's commands and provider
    // service as the IDE stand-in calls them; the replacement's commands look at the result.
    public class SourceControlTests
    {
        /// <summary>
        /// Query-edit verdicts and OLE command flags as uint, so they compare directly with the
        /// values returned by Edit, Save and Flags. Enabled is the usual pair for a command that is
        /// supported and can run.
        /// </summary>
        const uint EditOK = (uint)tagVSQueryEditResult.QER_EditOK;
        const uint EditNotOK = (uint)tagVSQueryEditResult.QER_EditNotOK;
        const uint Enabled = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);
        /// <summary>
        /// Latched and Invisible are kept apart from Enabled so a test can add one on or mask it
        /// out of the returned flags.
        /// </summary>
        const uint Latched = (uint)OLECMDF.OLECMDF_LATCHED;
        const uint Invisible = (uint)OLECMDF.OLECMDF_INVISIBLE;

        [Fact]
        public void AddToSourceControlMakesTheWorkspaceAndPutsEveryFileInTheRepository()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();

                // The workspace created by the add is rooted at the test folder, and it is found
                // again from the solution path alone.
                Assert.Equal(test.Folder, Commands.GetWorkspaceFromPath(test.Solution).ClientPath);
                // The solution, both project files and both sources each have a node, and none is
                // left checked out once the add is done.
                foreach (string file in new[] { "Sol.sln", "App/App.csproj", "App/Program.cs", "Lib/Lib.csproj", "Lib/Lib.cs" })
                    Assert.False(Node(test, file).CheckedOut);
                // Assert.All passes only if every glyph line the IDE reports shows a checked-in,
                // controlled item.
                Assert.All(test.Ide.Glyphs(), l => Assert.Contains("glyph=CHECKEDIN status=CONTROLLED", l));
                // SaveAll returns the key/value pairs written with the solution, and one of them
                // marks it as controlled.
                Assert.Contains(test.Ide.SaveAll(), v => v.Key == "ControlledByPlastic" && v.Value == "True");
            }
        }

        [Fact]
        public void CheckoutChecksOutTheSelectedFileOnly()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                // Run takes a command name and the relative paths to select before running it.
                test.Run("Checkout", "App/Program.cs");

                Assert.True(Node(test, "App/Program.cs").CheckedOut);
                Assert.Contains("glyph=CHECKEDOUT status=CHECKEDOUT", test.Glyph("App/Program.cs"));
                // A controlled item's tooltip is its status text followed by " at ", the
                // repository name, "@" and the store.
                Assert.EndsWith("tip=" + Resources.CheckedOut + " at Sol@" + test.Store, test.Glyph("App/Program.cs"));
                // Exactly one checked-out glyph shows the checkout did not spread to other files
                // of the project.
                Assert.Equal(1, test.Ide.Glyphs().Count(l => l.Contains("glyph=CHECKEDOUT")));
            }
        }

        // A file's check-in stores its new content; with the solution selected, every
        // checked-out file of the solution goes in, changed or not.
        [Fact]
        public void CheckinStoresTheNewRevisionAndTheSolutionChecksInEveryCheckout()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                test.Run("Checkout", "App/Program.cs");
                // Appending a line gives the check-in new content to store.
                File.AppendAllText(test.PathOf("App/Program.cs"), "// changed\n");
                test.Run("Checkin", "App/Program.cs");

                // The add made revision 1, so one check-in brings the file to revision 2.
                Assert.Equal(2, Node(test, "App/Program.cs").RevInfo.Revision);
                // Annotate of revision 2 returns the file's lines, and the last one is the line
                // appended above, without its newline.
                Assert.Equal("// changed", Commands.Annotate(test.PathOf("App/Program.cs"), "2", null).Last().Text);
                Assert.Contains("glyph=CHECKEDIN", test.Glyph("App/Program.cs"));

                // App.csproj is checked out but left unchanged, to show that the solution check-in
                // takes unchanged checkouts too.
                test.Run("Checkout", "Lib/Lib.cs");
                test.Run("Checkout", "App/App.csproj");
                File.AppendAllText(test.PathOf("Lib/Lib.cs"), "// lib\n");
                // "solution" selects the solution node rather than a file.
                test.Run("Checkin", "solution");

                Assert.Equal(2, Node(test, "Lib/Lib.cs").RevInfo.Revision);
                Assert.False(Node(test, "App/App.csproj").CheckedOut);
                Assert.DoesNotContain(test.Ide.Glyphs(), l => l.Contains("glyph=CHECKEDOUT"));
            }
        }

        [Fact]
        public void UndoCheckoutAsksThenRestoresAndWithNothingCheckedOutOnlyTellsSo()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                string file = test.PathOf("App/Program.cs");
                string content = File.ReadAllText(file);
                test.Run("Checkout", "App/Program.cs");
                File.WriteAllText(file, "lost\n");
                // The undo prompt takes the first queued answer, so Yes must be queued before the
                // Run.
                test.Answers.Enqueue("click Yes");
                test.Run("UndoCheckout", "App/Program.cs");

                // Assert.Single also proves that only the confirmation dialog was shown.
                Assert.Contains(Resources.UnCheckoutMessage, Assert.Single(test.Dialogs));
                // The content read before the checkout comes back, and the "lost" text is
                // discarded.
                Assert.Equal(content, File.ReadAllText(file));
                Assert.False(Node(test, "App/Program.cs").CheckedOut);

                // Clearing the dialogs lets the next Assert.Single see only the dialog of the
                // second undo.
                test.Dialogs.Clear();
                test.Run("UndoCheckout", "App/Program.cs");
                Assert.Contains(Resources.NoItemsToApplyOperation, Assert.Single(test.Dialogs));
            }
        }

        // A second workspace of the same repository checks in changes; Update brings them,
        // and a file checked out here keeps its own content.
        [Fact]
        public void UpdateBringsChangesFromAnotherWorkspaceAndKeepsCheckedOutFiles()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                test.Run("Checkout", "App/Program.cs");
                // The local edit is made before the other workspace checks in, so Update meets a
                // checked-out file whose content differs.
                File.WriteAllText(test.PathOf("App/Program.cs"), "mine\n");
                string other = SecondWorkspace(test);
                ChangeIn(other, "Lib/Lib.cs", "theirs\n");
                // Both files get revision 2 in the repository, but only Lib.cs is not checked out
                // here.
                ChangeIn(other, "App/Program.cs", "theirs\n");

                test.Run("Update", "solution");

                Assert.Equal("theirs\n", File.ReadAllText(test.PathOf("Lib/Lib.cs")));
                // Update also moves the node to the other workspace's revision, not just the bytes
                // on disk.
                Assert.Equal(2, Node(test, "Lib/Lib.cs").RevInfo.Revision);
                Assert.Equal("mine\n", File.ReadAllText(test.PathOf("App/Program.cs")));
                Assert.Contains("glyph=CHECKEDOUT", test.Glyph("App/Program.cs"));
            }
        }

        // The statuses are kept until a refresh, so a removal from another workspace shows
        // only after RefreshStatus: the file is then pending for add.
        [Fact]
        public void RefreshStatusShowsAChangeMadeBehindThePackagesBack()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                Assert.Contains("glyph=CHECKEDIN", test.Glyph("Lib/Lib.cs"));
                string other = SecondWorkspace(test);
                Commands.Remove(new[] { Path.Combine(other, "Lib", "Lib.cs") });
                // Right after the removal the glyph still reads checked in, because no refresh has
                // run yet.
                Assert.Contains("glyph=CHECKEDIN", test.Glyph("Lib/Lib.cs"));

                test.Run("RefreshStatus");
                // CUSTOM0 with status CHECKEDOUT is the same pending-for-add rendering a new
                // project file gets.
                Assert.Contains("glyph=CUSTOM0 status=CHECKEDOUT", test.Glyph("Lib/Lib.cs"));
            }
        }

        [Fact]
        public void ChangeTypeCommandsChangeTheItemsTypeInTheRepository()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                test.Run("ChangeToBinaryType", "Lib/Lib.cs");
                Assert.Equal(EnumRevisionType.Binary, Node(test, "Lib/Lib.cs").RevInfo.Type);
                // After the Run the binary command reads latched, marking the type the file now
                // has.
                Assert.Equal(Enabled | Latched, test.Flags("ChangeToBinaryType"));

                test.Run("ChangeToTextType", "Lib/Lib.cs");
                Assert.Equal(EnumRevisionType.Text, Node(test, "Lib/Lib.cs").RevInfo.Type);
            }
        }

        // Uncontrolled before the add; then checked in, checked out, and a new file of a
        // controlled project pending for add with the first glyph of the custom strip.
        [Fact]
        public void GlyphsAndTooltipsShowEachStatus()
        {
            using (TestIde test = new TestIde())
            {
                // Before AddAll nothing is controlled, so the line ends with no shown glyph and an
                // empty tip.
                Assert.EndsWith("glyph=BLANK status=NOTCONTROLLED shown=- tip=", test.Glyph("Lib/Lib.cs"));

                test.AddAll();
                test.Run("Checkout", "App/Program.cs");
                // NewFile returns true once the file is added to the project; it is never added to
                // the repository.
                Assert.True(test.Ide.NewFile("App/New.cs"));

                // Suffix shared by the tips of controlled items; the pending-for-add tip has none.
                string at = " at Sol@" + test.Store;
                Assert.Contains("glyph=CHECKEDIN status=CONTROLLED", test.Glyph("Lib/Lib.cs"));
                Assert.EndsWith("tip=" + Resources.CheckedIn + at, test.Glyph("Lib/Lib.cs"));
                Assert.EndsWith("tip=" + Resources.CheckedOut + at, test.Glyph("App/Program.cs"));
                Assert.Contains("glyph=CUSTOM0 status=CHECKEDOUT", test.Glyph("App/New.cs"));
                Assert.EndsWith("tip=" + Resources.PendingForAdd, test.Glyph("App/New.cs"));

                // The strip is cut once: a later call gives the same list and keeps the base.
                IntPtr first;
                IntPtr second;
                // The two calls pass different base indices, 500 and 900.
                Service(test).GetCustomGlyphList(500, out first);
                Service(test).GetCustomGlyphList(900, out second);
                Assert.NotEqual(IntPtr.Zero, first);
                // The second call returns the same handle, and the pending-for-add file keeps
                // CUSTOM0, so the base from the first call stays in force.
                Assert.Equal(first, second);
                Assert.Contains("glyph=CUSTOM0", test.Glyph("App/New.cs"));
            }
        }

        [Fact]
        public void EditAndSaveCheckOutControlledFilesAndUnlockPrivateOnes()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                uint info;
                // With true the edit only reports: the controlled project file gets EditNotOK,
                // with the reasons in info, and is not checked out.
                Assert.Equal(EditNotOK, test.Ide.Edit(true, out info, "App/App.csproj"));
                Assert.Equal((uint)(tagVSQueryEditResultFlags.QER_NoisyCheckoutRequired | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc), info);
                Assert.False(Node(test, "App/App.csproj").CheckedOut);
                // With false the same edit checks the file out and answers EditOK.
                Assert.Equal(EditOK, test.Ide.Edit(false, out info, "App/App.csproj"));
                Assert.True(Node(test, "App/App.csproj").CheckedOut);

                // A read-only file in the workspace that was never added is private.
                string priv = ReadOnlyFile(test.PathOf("App/priv.txt"));
                // Editing the private file clears its read-only attribute.
                Assert.Equal(EditOK, test.Ide.Edit(false, out info, priv));
                Assert.False(IsReadOnly(priv));

                // A read-only file outside the workspace gets EditOK, but its attribute is left as
                // it was.
                string temp = ReadOnlyFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cs"));
                try
                {
                    Assert.Equal(EditOK, test.Ide.Edit(false, out info, temp));
                    Assert.True(IsReadOnly(temp));
                }
                finally
                {
                    // File.Delete throws on a read-only file, so the attribute is cleared first.
                    File.SetAttributes(temp, FileAttributes.Normal);
                    File.Delete(temp);
                }

                // A save query on two checked-in files answers SaveOK after checking both out.
                Assert.Equal((uint)tagVSQuerySaveResult.QSR_SaveOK, test.Ide.Save("App/Program.cs", "Lib/Lib.cs"));
                Assert.True(Node(test, "App/Program.cs").CheckedOut);
                Assert.True(Node(test, "Lib/Lib.cs").CheckedOut);

                SccProviderService service = Service(test);
                string file = test.PathOf("Lib/Lib.cs");
                // One unreloadable declaration makes IsReloadable give 0, and the matching
                // reloadable one brings it back to 1.
                service.DeclareUnreloadableFile(file, 0, null);
                Assert.Equal(0, Reloadable(service, file));
                service.DeclareReloadableFile(file, 0, null);
                Assert.Equal(1, Reloadable(service, file));
            }
        }

        // Offline a checkout is only recorded. Connecting with the store out of reach says so
        // and stays offline; once it is back, the prompt's Yes checks the files out.
        [Fact]
        public void OfflineCheckoutsAreDoneInTheRepositoryOnConnect()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                SccProviderService service = Service(test);
                // After AddAll the service is online, so this toggle takes it offline.
                service.ToggleOfflineStatus();
                test.Run("Checkout", "App/Program.cs");

                // Offline, the repository node stays checked in while the glyph already shows
                // checked out and the solution user options record the path.
                Assert.False(Node(test, "App/Program.cs").CheckedOut);
                Assert.Contains("glyph=CHECKEDOUT", test.Glyph("App/Program.cs"));
                Assert.Equal(new[] { test.PathOf("App/Program.cs") }, service.GetSolutionUserOptions().offlineCheckouts);

                // Pointing the store variable at a folder that does not exist makes the connect
                // fail.
                Environment.SetEnvironmentVariable("VERSIONCONTROL_STORE", Path.Combine(test.Root, "missing"));
                // The answers are queued in the order the dialogs ask for them: connect,
                // acknowledge the failure, close.
                foreach (string answer in new[] { "click Connect", "click OK", "click Close" })
                    test.Answers.Enqueue(answer);
                test.Run("ChangeSourceControl");
                Assert.Contains(test.Dialogs, d => d.Contains(Resources.CannotConnectToServerTryLater));
                Assert.False(service.IsOnlineStatus);
                // The failed connect keeps the recorded offline checkout for a later try.
                Assert.Single(service.GetSolutionUserOptions().offlineCheckouts);

                // Restoring the store variable lets the second connect reach the repository.
                Environment.SetEnvironmentVariable("VERSIONCONTROL_STORE", test.Store);
                // Here the middle answer is Yes to the prompt that offers to check out the files
                // recorded offline.
                foreach (string answer in new[] { "click Connect", "click Yes", "click Close" })
                    test.Answers.Enqueue(answer);
                test.Run("ChangeSourceControl");
                Assert.Contains(test.Dialogs, d => d.Contains(Resources.CheckoutItemsOfflineMessage));
                Assert.True(service.IsOnlineStatus);
                Assert.True(Node(test, "App/Program.cs").CheckedOut);
                // Once done in the repository, the offline checkouts are cleared from the user
                // options.
                Assert.Empty(service.GetSolutionUserOptions().offlineCheckouts);
            }
        }

        // Exact statuses only; an uncontrolled path reads as pending for add once the solution
        // is controlled; the status array is optional.
        [Fact]
        public void StatusMapsToGlyphs()
        {
            using (TestIde test = new TestIde())
            {
                SccProviderService service = Service(test);
                VsStateIcon[] icon = new VsStateIcon[1];
                Assert.Equal(VsStateIcon.STATEICON_CHECKEDOUT, FromStatus(service, __SccStatus.SCC_STATUS_CHECKEDOUT));
                Assert.Equal(VsStateIcon.STATEICON_CHECKEDIN, FromStatus(service, __SccStatus.SCC_STATUS_CONTROLLED));
                // CONTROLLED together with CHECKEDOUT matches neither single status, so it gives
                // BLANK.
                Assert.Equal(VsStateIcon.STATEICON_BLANK, FromStatus(service, __SccStatus.SCC_STATUS_CONTROLLED | __SccStatus.SCC_STATUS_CHECKEDOUT));
                Assert.Equal(VsStateIcon.STATEICON_BLANK, FromStatus(service, __SccStatus.SCC_STATUS_NOTCONTROLLED));

                // outside.cs is only a path under the test root; it is never created.
                string outside = Path.Combine(test.Root, "outside.cs");
                string[] files = { test.PathOf("App/Program.cs"), test.PathOf("Lib/Lib.cs"), outside };
                VsStateIcon[] glyphs = new VsStateIcon[3];
                uint[] statuses = new uint[3];
                // Before the add, the path outside the workspace gives BLANK and NOTCONTROLLED.
                service.GetSccGlyph(3, files, glyphs, statuses);
                Assert.Equal(VsStateIcon.STATEICON_BLANK, glyphs[2]);
                Assert.Equal((uint)__SccStatus.SCC_STATUS_NOTCONTROLLED, statuses[2]);

                test.AddAll();
                test.Run("Checkout", "App/Program.cs");
                service.GetSccGlyph(3, files, glyphs, statuses);
                // After the add, the outside path reads as pending for add: glyph MAXINDEX with
                // status CHECKEDOUT.
                Assert.Equal(new[] { VsStateIcon.STATEICON_CHECKEDOUT, VsStateIcon.STATEICON_CHECKEDIN, VsStateIcon.STATEICON_MAXINDEX }, glyphs);
                Assert.Equal(new[] { (uint)__SccStatus.SCC_STATUS_CHECKEDOUT, (uint)__SccStatus.SCC_STATUS_CONTROLLED, (uint)__SccStatus.SCC_STATUS_CHECKEDOUT }, statuses);
                // With a null status array the call still fills the glyph and returns 0.
                Assert.Equal(0, service.GetSccGlyph(1, new[] { outside }, icon, null));
            }
        }

        // Latched only when every selected file has that type; one private file (a node without
        // revision info) hides both.
        [Fact]
        public void TypeCommandsFollowTheSelectionsTypes()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                // The type is changed through Commands rather than Run, so the selection is set
                // only by the Select calls below.
                Commands.ChangeRevisionType(new[] { test.PathOf("Lib/Lib.cs") }, EnumRevisionType.Binary);
                Assert.True(test.Ide.NewFile("App/New.cs"));

                test.Ide.Select("Lib/Lib.cs");
                Assert.Equal(Enabled | Latched, test.Flags("ChangeToBinaryType"));
                Assert.Equal(Enabled, test.Flags("ChangeToTextType"));

                test.Ide.Select("App/Program.cs");
                Assert.Equal(Enabled, test.Flags("ChangeToBinaryType"));
                Assert.Equal(Enabled | Latched, test.Flags("ChangeToTextType"));

                // Mixed types latch neither command, though both stay enabled.
                test.Ide.Select("App/Program.cs", "Lib/Lib.cs");
                Assert.Equal(Enabled, test.Flags("ChangeToBinaryType"));
                Assert.Equal(Enabled, test.Flags("ChangeToTextType"));

                test.Ide.Select("Lib/Lib.cs", "App/New.cs");
                // Only the Invisible bit is checked; the mask drops whatever other bits come with
                // it.
                Assert.Equal(Invisible, test.Flags("ChangeToBinaryType") & Invisible);
                Assert.Equal(Invisible, test.Flags("ChangeToTextType") & Invisible);
            }
        }

        [Fact]
        public void IsValidPathTakesWindowsUncAndPlatformRootedPathsOnly()
        {
            Assert.True(SccProviderService.IsValidPath(@"C:\src\App\Program.cs"));
            Assert.True(SccProviderService.IsValidPath(@"\\server\share\Program.cs"));
            // A colon after the drive part makes the path invalid.
            Assert.False(SccProviderService.IsValidPath(@"C:\src\a:b.cs"));
            // A drive-relative path has no root directory and is refused.
            Assert.False(SccProviderService.IsValidPath(@"C:src\Program.cs"));
            Assert.False(SccProviderService.IsValidPath(@"src\Program.cs"));
            Assert.False(SccProviderService.IsValidPath("src/Program.cs"));
            // A path rooted with '/' is valid only on a platform whose separator is '/'.
            Assert.Equal(Path.DirectorySeparatorChar == '/', SccProviderService.IsValidPath("/src/Program.cs"));
            // An empty string throws rather than returning false.
            Assert.Throws<ArgumentNullException>(() => SccProviderService.IsValidPath(""));
        }

        // A report-only edit adds up each file's verdict and flags; a .vdproj is checked out
        // even then.
        [Fact]
        public void ReportOnlyEditAddsUpTheFilesVerdicts()
        {
            using (TestIde test = new TestIde())
            {
                // The .vdproj is added to the project before AddAll, so it is controlled like the
                // other files.
                Assert.True(test.Ide.NewFile("App/Setup.vdproj"));
                test.AddAll();
                string priv = ReadOnlyFile(test.PathOf("App/priv.txt"));

                uint info;
                // One controlled file and one private read-only file: the verdict is EditNotOK and
                // the flags of both files are OR'd into info.
                Assert.Equal(EditNotOK, test.Ide.Edit(true, out info, "App/Program.cs", priv));
                Assert.Equal((uint)(tagVSQueryEditResultFlags.QER_NoisyCheckoutRequired | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc
                    | tagVSQueryEditResultFlags.QER_EditNotPossible | tagVSQueryEditResultFlags.QER_ReadOnlyNotUnderScc), info);
                // A report-only edit leaves even the private file read-only.
                Assert.True(IsReadOnly(priv));

                // The .vdproj is checked out although the edit only reports, and so it gets
                // EditOK.
                Assert.Equal(EditOK, test.Ide.Edit(true, out info, "App/Setup.vdproj"));
                Assert.True(Node(test, "App/Setup.vdproj").CheckedOut);
            }
        }

        // Declarations nest and ignore case; a count below zero reads as reloadable, so a
        // reloadable declaration too many swallows the next unreloadable one.
        [Fact]
        public void UnreloadableDeclarationsAreCounted()
        {
            using (TestIde test = new TestIde())
            {
                SccProviderService service = Service(test);
                string file = test.PathOf("Lib/Lib.cs");
                service.DeclareUnreloadableFile(file, 0, null);
                // The upper-cased path counts as the same file, so the count is now 2.
                service.DeclareUnreloadableFile(file.ToUpperInvariant(), 0, null);
                service.DeclareReloadableFile(file, 0, null);
                // Two unreloadable declarations minus one reloadable leave 1, which still reads
                // unreloadable.
                Assert.Equal(0, Reloadable(service, file));
                service.DeclareReloadableFile(file, 0, null);
                // The count is now 0, which reads reloadable.
                Assert.Equal(1, Reloadable(service, file));

                // A third reloadable declaration takes the count to -1, which also reads
                // reloadable.
                service.DeclareReloadableFile(file, 0, null);
                Assert.Equal(1, Reloadable(service, file));
                service.DeclareUnreloadableFile(file, 0, null);
                // The unreloadable declaration only brings -1 back to 0, so the file stays
                // reloadable.
                Assert.Equal(1, Reloadable(service, file));
                service.DeclareUnreloadableFile(file, 0, null);
                // The next one takes the count to 1, and the file reads unreloadable again.
                Assert.Equal(0, Reloadable(service, file));
            }
        }

        /// <summary>
        /// The commands object is fetched from ClassLoader on each access and never cached here.
        /// </summary>
        static SccCommands Commands
        {
            get { return ClassLoader.GetSccCommands(); }
        }

        /// <summary>
        /// The service is asked of the package through System.IServiceProvider and cast to the
        /// concrete type.
        /// </summary>
        static SccProviderService Service(TestIde test)
        {
            return (SccProviderService)((System.IServiceProvider)test.Package).GetService(typeof(SccProviderService));
        }

        /// <summary>
        /// Nodes are looked up by full path; this maps a path relative to the test folder.
        /// </summary>
        static WorkspaceTreeNode Node(TestIde test, string relative)
        {
            return Commands.GetWorkspaceTreeNode(test.PathOf(relative));
        }

        // Another workspace of the solution's repository, loaded with what the repository holds.
        static string SecondWorkspace(TestIde test)
        {
            // The second workspace lives under the test root, beside the solution folder, and
            // targets the repository named Sol.
            string other = Path.Combine(test.Root, "Other");
            Commands.CreateWorkspace("Sol", other);
            // Without this update the new workspace would have no files to check out.
            Commands.Update(new[] { other });
            return other;
        }

        /// <summary>
        /// A checkout, a write and a check-in in the given workspace add one revision of the file
        /// to the repository.
        /// </summary>
        static void ChangeIn(string workspace, string relative, string content)
        {
            // The command calls take arrays of paths, so the single path is wrapped.
            string[] file = { Path.Combine(workspace, relative) };
            Commands.Checkout(file);
            File.WriteAllText(file[0], content);
            Commands.Checkin(file);
        }

        static string ReadOnlyFile(string path)
        {
            File.WriteAllText(path, "private\n");
            // SetAttributes replaces all attributes, leaving ReadOnly as the only one set.
            File.SetAttributes(path, FileAttributes.ReadOnly);
            return path;
        }

        static bool IsReadOnly(string path)
        {
            return (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0;
        }

        static int Reloadable(SccProviderService service, string file)
        {
            // IsReloadable hands its answer through the out parameter; its return value is ignored
            // here.
            int result;
            service.IsReloadable(file, out result);
            return result;
        }

        static VsStateIcon FromStatus(SccProviderService service, __SccStatus status)
        {
            // The glyph call fills an array, so a one-element array receives the single glyph.
            VsStateIcon[] icon = new VsStateIcon[1];
            service.GetSccGlyphFromStatus((uint)status, icon);
            return icon[0];
        }
    }
}
