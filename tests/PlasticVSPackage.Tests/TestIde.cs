using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using VisualStudio.Ide;
using Xunit;

// The package, the IDE stand-in, the GUI stand-in's output and the repository store setting are
// process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlasticVSPackage.Tests
{
    /// <summary>
    /// A solution of two C# projects (App with Program.cs, Lib with Lib.cs) in a fresh folder, a
    /// fresh repository store, and the IDE stand-in with the package sited in it, the solution
    /// open and the provider active.
    /// </summary>
    class TestIde : IDisposable
    {
        public TestIde(bool open = true)
        {
            // The package leaves files under the temp folder alone on edit and save, so tests run
            // from there (a clone under /tmp) make their solution under the home folder instead.
            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            if (baseFolder.StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase))
                baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            Root = Path.Combine(baseFolder, ".plasticvspackage-tests", Guid.NewGuid().ToString("N"));
            Folder = Path.Combine(Root, "Sol");
            Store = Path.Combine(Root, "store");
            Directory.CreateDirectory(Store);
            Environment.SetEnvironmentVariable("VERSIONCONTROL_STORE", Store);
            MakeSolution(Folder);

            mConsole = Console.Out;
            Console.SetOut(Gui);

            Ide = new IdeHost();
            Ide.Output = Gui;
            Ide.Dialogs.Handler = Answer;
            Package = new SysaVia.PlasticVSPackage.PlasticVSPackage();
            Ide.SitePackage(Package);

            if (!open)
                return;
            Ide.OpenSolution(Solution);
            Ide.Activate();
        }

        public readonly string Root;
        public readonly string Folder;
        public readonly string Store;
        public readonly IdeHost Ide;
        public readonly SysaVia.PlasticVSPackage.PlasticVSPackage Package;

        // What the GUI stand-in printed and what the IDE reported.
        public readonly StringWriter Gui = new StringWriter();

        // Every dialog the package showed, as DialogDriver.Describe gives it.
        public readonly List<string> Dialogs = new List<string>();

        // The answers (DialogDriver.Answer lines) given to the dialogs, in order; a dialog with
        // none left is closed.
        public readonly Queue<string> Answers = new Queue<string>();

        public string Solution
        {
            get { return Path.Combine(Folder, "Sol.sln"); }
        }

        public string PathOf(string relative)
        {
            return Path.Combine(Folder, relative);
        }

        // Selects the solution and adds it all to source control.
        public void AddAll()
        {
            Ide.Select("solution");
            Assert.Equal(0, Ide.Run("AddToSourceControl"));
        }

        // Runs a command on the given selection and checks that the package handled it.
        public void Run(string command, params string[] selection)
        {
            if (selection.Length > 0)
                Ide.Select(selection);
            Assert.Equal(0, Ide.Run(command));
        }

        // The glyph line of one file, e.g. "App/Program.cs: glyph=CHECKEDOUT status=... tip=...".
        public string Glyph(string relative)
        {
            string prefix = relative + ":";
            return Ide.Glyphs().Single(l => l.StartsWith(prefix));
        }

        public uint Flags(string command)
        {
            string menuText;
            return Ide.QueryStatus(command, out menuText);
        }

        public string GuiLines(string start)
        {
            return string.Join("\n", Gui.ToString().Split('\n').Where(l => l.StartsWith(start)));
        }

        void Answer(Form form)
        {
            string description = DialogDriver.Describe(form);
            if (Dialogs.Count == 0 || Dialogs[Dialogs.Count - 1] != description)
                Dialogs.Add(description);
            DialogDriver.Answer(form, Answers.Count > 0 ? Answers.Dequeue() : "close");
        }

        static void MakeSolution(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "App"));
            Directory.CreateDirectory(Path.Combine(folder, "Lib"));
            File.WriteAllText(Path.Combine(folder, "Sol.sln"),
                "Microsoft Visual Studio Solution File, Format Version 12.00\r\n"
                + "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App\\App.csproj\", \"{11111111-1111-1111-1111-111111111111}\"\r\nEndProject\r\n"
                + "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Lib\", \"Lib\\Lib.csproj\", \"{22222222-2222-2222-2222-222222222222}\"\r\nEndProject\r\n"
                + "Global\r\nEndGlobal\r\n");
            string project = "<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup>\n    <TargetFramework>net48</TargetFramework>\n  </PropertyGroup>\n</Project>\n";
            File.WriteAllText(Path.Combine(folder, "App", "App.csproj"), project);
            File.WriteAllText(Path.Combine(folder, "Lib", "Lib.csproj"), project);
            File.WriteAllText(Path.Combine(folder, "App", "Program.cs"), "class Program\n{\n    static void Main()\n    {\n    }\n}\n");
            File.WriteAllText(Path.Combine(folder, "Lib", "Lib.cs"), "public class Lib\n{\n}\n");
        }

        public void Dispose()
        {
            try
            {
                Ide.Quit();
            }
            finally
            {
                Console.SetOut(mConsole);
                try
                {
                    Directory.Delete(Root, true);
                }
                catch (IOException)
                {
                }
            }
        }

        readonly TextWriter mConsole;
    }
}
