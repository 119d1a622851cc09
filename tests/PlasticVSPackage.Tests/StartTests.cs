using Microsoft.VisualStudio.OLE.Interop;
using Xunit;

using SysaVia.PlasticVSPackage.SccPackage;
using SysaVia.PlasticVSPackage.SccPackage.Editors;
using SysaVia.PlasticVSPackage.SccPackage.VisualStudio;

namespace PlasticVSPackage.Tests
{
    public class StartTests
    {
        // Initialize registers the provider (the fixture activates it through the IDE), binds the
        // commands, registers the editor factory and the idle component, and hands the package to
        // the GUI library, all without a dialog.
        [Fact]
        public void SitingThePackageRegistersTheProviderAndBindsTheCommands()
        {
            using (TestIde test = new TestIde())
            {
                Assert.Empty(test.Dialogs);
                Assert.Contains("gui: InitializePackage", test.Gui.ToString());

                System.IServiceProvider services = test.Package;
                Assert.NotNull(services.GetService(typeof(SccProviderService)));
                Assert.NotNull(services.GetService(typeof(IPlasticEditorFactory)));

                test.Ide.Select("solution");
                Assert.Equal((uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED), test.Flags("AddToSourceControl"));
                Assert.Equal(0, test.Ide.Run("RefreshStatus"));

                bool ran = false;
                ((ICommandService)services.GetService(typeof(ICommandService))).Post(() => ran = true);
                test.Ide.Idle();
                Assert.True(ran);
            }
        }
    }
}
