using Microsoft.VisualStudio.OLE.Interop;
using Xunit;

namespace PlasticVSPackage.Tests
{
    public class StartTests
    {
        // Initialize registers the provider, binds the commands, registers the editor factory and
        // the idle component, and hands the package to the GUI library, all without a dialog.
        [Fact]
        public void SitingThePackageRegistersTheProviderAndBindsTheCommands()
        {
            using (TestIde test = new TestIde())
            {
                Assert.Empty(test.Dialogs);
                Assert.Contains("gui: InitializePackage", test.Gui.ToString());
                Assert.Contains("gui: RegisterOpenFileHandler", test.Gui.ToString());

                test.Ide.Select("App/Program.cs");
                Assert.Equal((uint)OLECMDF.OLECMDF_SUPPORTED, test.Flags("Checkout") & (uint)OLECMDF.OLECMDF_SUPPORTED);
                Assert.Equal(0, test.Ide.Idle());
            }
        }
    }
}
