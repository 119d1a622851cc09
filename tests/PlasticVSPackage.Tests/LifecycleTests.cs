using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;

using SysaVia.PlasticVSPackage;
using SysaVia.PlasticVSPackage.SccPackage;
using SysaVia.PlasticVSPackage.SccPackage.VisualStudio;

namespace PlasticVSPackage.Tests
{
    public class LifecycleTests
    {
        // A saved controlled solution opens controlled, with its solution folders, and its files
        // show their statuses before any command; an uncontrolled one gets no section. An unbound
        // project is not taken for a solution folder, so its files get no glyph.
        [Fact]
        public void AControlledSolutionIsSavedWithItsSectionAndOpensControlled()
        {
            using (TestIde test = OpenWithFolder())
            {
                Assert.Null(test.Ide.SaveAll());
                Assert.DoesNotContain("PlasticSccProperties", File.ReadAllText(test.Solution));

                test.AddAll();
                test.Answers.Enqueue("row 3");
                test.Answers.Enqueue("click Unbind");
                test.Run("ChangeSourceControl");
                test.Ide.SaveAll();
                string text = File.ReadAllText(test.Solution);
                Assert.Contains("GlobalSection(PlasticSccProperties) = preSolution", text);
                Assert.Contains("ControlledByPlastic = True", text);
                Assert.Contains("SccProvider = Plastic SCM", text);

                // A fresh start of the provider: reading the section makes it active again.
                test.Ide.CloseSolution();
                test.Ide.Deactivate();
                test.Ide.OpenSolution(test.Solution);

                SccProviderService service = Service(test);
                Assert.True(service.Active);
                Assert.True(service.IsProjectControlled(null));
                Assert.True(service.IsProjectControlled(SolutionFolder(test)));
                Assert.Contains("shown=CHECKEDIN", test.Glyph("Sol.sln"));
                Assert.Contains("glyph=CHECKEDIN status=CONTROLLED shown=CHECKEDIN", test.Glyph("App/Program.cs"));
                Assert.Contains("shown=-", test.Glyph("Lib/Lib.cs"));
            }
        }

        [Fact]
        public void ClosingUnregistersTheSolutionAndItsFoldersAndForgetsThem()
        {
            using (TestIde test = OpenWithFolder())
            {
                test.AddAll();
                test.Ide.SaveAll();
                test.Ide.CloseSolution();
                test.Ide.OpenSolution(test.Solution);
                SccProviderService service = Service(test);
                IVsHierarchy folder = SolutionFolder(test);
                Assert.True(service.HasProjectSccBindings(folder));
                test.Gui.GetStringBuilder().Clear();

                test.Ide.CloseSolution();
                Assert.False(service.HasProjectSccBindings(folder));
                Assert.False(service.HasProjectSccBindings(null));
                Assert.Equal("gui: Dispose", test.GuiLines("gui: Dispose"));

                // The IDE gives every solution the same hierarchy, so anything kept would show.
                string other = Path.Combine(test.Root, "Other.sln");
                File.WriteAllText(other, "Microsoft Visual Studio Solution File, Format Version 12.00\r\nGlobal\r\nEndGlobal\r\n");
                test.Ide.OpenSolution(other);
                Assert.False(service.IsProjectControlled(null));
                Assert.Equal((uint)OLECMDF.OLECMDF_INVISIBLE, test.Flags("Items") & (uint)OLECMDF.OLECMDF_INVISIBLE);
                Assert.Null(test.Ide.SaveAll());
            }
        }

        // Online the file goes from the repository too; when the store is out of reach or the
        // provider is offline the user is asked, and Yes keeps the file. Offline, No removes it
        // from disk and leaves the repository as it is.
        [Fact]
        public void DeletingAControlledFileRemovesItInTheRepositoryUnlessTheUserStopsIt()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                Assert.True(InStore(test, "Lib/Lib.cs"));
                Assert.True(test.Ide.Delete("Lib/Lib.cs"));
                Assert.False(InStore(test, "Lib/Lib.cs"));
                Assert.Empty(test.Dialogs);

                Environment.SetEnvironmentVariable("VERSIONCONTROL_STORE", test.Store + ".gone");
                test.Answers.Enqueue("click Yes");
                Assert.False(test.Ide.Delete("App/Program.cs"));
                Environment.SetEnvironmentVariable("VERSIONCONTROL_STORE", test.Store);
                Assert.Contains(Resources.CannotConnectWhenRemovingItems, test.Dialogs.Last());

                GoOffline(test);
                test.Answers.Enqueue("click Yes");
                Assert.False(test.Ide.Delete("App/Program.cs"));
                Assert.Contains(Resources.CannotRemoveOffline, test.Dialogs.Last());
                Assert.True(File.Exists(test.PathOf("App/Program.cs")));
                Assert.True(InStore(test, "App/Program.cs"));

                test.Answers.Enqueue("click No");
                Assert.True(test.Ide.Delete("App/Program.cs"));
                Assert.False(File.Exists(test.PathOf("App/Program.cs")));
                Assert.True(InStore(test, "App/Program.cs"));
            }
        }

        [Fact]
        public void RenamedAndNewFilesOfAControlledProjectShowTheirStatus()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                Assert.True(test.Ide.Rename("Lib/Lib.cs", "Lib/Renamed.cs"));
                Assert.Contains("glyph=CHECKEDIN status=CONTROLLED shown=CHECKEDIN", test.Glyph("Lib/Renamed.cs"));
                Assert.False(InStore(test, "Lib/Lib.cs"));

                test.Gui.GetStringBuilder().Clear();
                Assert.True(test.Ide.NewFile("App/New.cs"));
                Assert.Equal("gui: RefreshItemsView", test.GuiLines("gui: RefreshItemsView"));
                // The tree shows the glyph the provider gives.
                Assert.Matches("glyph=(\\S+) .* shown=\\1 tip=" + Resources.PendingForAdd, test.Glyph("App/New.cs"));

                // Offline the rename stays on disk, and the repository keeps the old name.
                GoOffline(test);
                test.Answers.Enqueue("click No");
                Assert.True(test.Ide.Rename("Lib/Renamed.cs", "Lib/Offline.cs"));
                Assert.Contains(Resources.CannotMoveOffline, test.Dialogs.Last());
                Assert.True(File.Exists(test.PathOf("Lib/Offline.cs")));
                Assert.True(InStore(test, "Lib/Renamed.cs"));
                Assert.False(InStore(test, "Lib/Offline.cs"));
            }
        }

        // Disconnecting saves the user options, and the solution saves them again as it closes;
        // at the next open the offline state and checkouts come back. A stream that is empty or
        // under another format tag fails to read, and the solution still opens.
        [Fact]
        public void UserOptionsKeepTheConnectedStateAndTheOfflineCheckoutsAcrossAnOpen()
        {
            using (TestIde test = new TestIde())
            {
                test.AddAll();
                string options = test.PathOf("Sol.suo");
                GoOffline(test);
                Assert.True(File.Exists(options));
                test.Run("Checkout", "App/Program.cs");
                test.Ide.CloseSolution();

                // The service keeps its state across solutions, so it starts afresh as in a new
                // process.
                SccProviderService service = Service(test);
                service.IsOnlineStatus = true;
                service.ClearOfflineCheckouts();
                test.Ide.OpenSolution(test.Solution);
                Assert.False(service.IsOnlineStatus);
                Assert.Equal(new[] { test.PathOf("App/Program.cs") }, service.GetSolutionUserOptions().offlineCheckouts);
                Assert.Contains("status=CHECKEDOUT", test.Glyph("App/Program.cs"));
                test.Ide.CloseSolution();

                foreach (byte[] stream in new[] { new byte[0], Options("PlasticSccUserOptions.0") })
                {
                    File.WriteAllText(options, "PlasticSccProvider=" + Convert.ToBase64String(stream));
                    test.Gui.GetStringBuilder().Clear();
                    test.Ide.OpenSolution(test.Solution);
                    Assert.Equal("ReadUserOptions PlasticSccProvider: 0x80004003", test.GuiLines("ReadUserOptions"));
                    Assert.Equal(test.Solution, test.Ide.SolutionFile);
                    test.Ide.CloseSolution();
                }
            }
        }

        [Fact]
        public void WorkPostedToTheCommandServiceRunsOneItemAnIdleCall()
        {
            using (TestIde test = new TestIde())
            {
                ICommandService commands = (ICommandService)test.Package.GetService(typeof(ICommandService));
                List<int> done = new List<int>();
                commands.Post(() => done.Add(1));
                commands.Post(() => done.Add(2));
                Assert.Empty(done);

                Assert.Equal(1, test.Ide.Idle());
                Assert.Equal(new int[] { 1 }, done);
                Assert.Equal(0, test.Ide.Idle());
                Assert.Equal(new int[] { 1, 2 }, done);
            }
        }

        // The fixture's solution with a solution folder, open and the provider active.
        static TestIde OpenWithFolder()
        {
            TestIde test = new TestIde(false);
            string folder = "Project(\"{2150E333-8FDC-42A3-9474-1A3956D46DE8}\") = \"Docs\", \"Docs\", \"{33333333-3333-3333-3333-333333333333}\"\r\nEndProject\r\n";
            File.WriteAllText(test.Solution, File.ReadAllText(test.Solution).Replace("EndProject\r\nGlobal", "EndProject\r\n" + folder + "Global"));
            test.Ide.OpenSolution(test.Solution);
            test.Ide.Activate();
            return test;
        }

        static SccProviderService Service(TestIde test)
        {
            return (SccProviderService)test.Package.GetService(typeof(SccProviderService));
        }

        static IVsHierarchy SolutionFolder(TestIde test)
        {
            IVsSolution solution = (IVsSolution)test.Package.GetService(typeof(SVsSolution));
            Guid type = new Guid("2150E333-8FDC-42A3-9474-1A3956D46DE8");
            IEnumHierarchies folders;
            solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_MATCHTYPE, ref type, out folders);
            IVsHierarchy[] folder = new IVsHierarchy[1];
            uint fetched;
            folders.Next(1, folder, out fetched);
            Assert.Equal(1u, fetched);
            return folder[0];
        }

        // Through the Change Source Control dialog, as the user does.
        static void GoOffline(TestIde test)
        {
            test.Answers.Enqueue("click Disconnect");
            test.Answers.Enqueue("click Close");
            test.Run("ChangeSourceControl", "solution");
            Assert.False(Service(test).IsOnlineStatus);
        }

        // The client's store keeps an item under its escaped workspace path.
        static bool InStore(TestIde test, string relative)
        {
            string item = Uri.EscapeDataString("/" + relative);
            return Directory.EnumerateDirectories(test.Store, "*", SearchOption.AllDirectories)
                .Any(d => Path.GetFileName(d) == item);
        }

        // User options under the tag, as the package's layout has it: connected, no checkouts.
        static byte[] Options(string tag)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(tag);
            writer.Write(true);
            writer.Write(-1);
            writer.Flush();
            return stream.ToArray();
        }
    }
}
