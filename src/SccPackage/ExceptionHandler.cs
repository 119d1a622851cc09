using System;
using System.Windows.Forms;

using SysaVia.PlasticVSPackage.SccPackage.UI;

namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// Reports an exception caught in a command or an IDE callback to the user. The callers catch
    /// everything, because an exception reaching the IDE would only be logged, not seen.
    /// </summary>
    public class ExceptionHandler
    {
        /// <summary>
        /// The service is not needed to show the message; every caller builds the handler from
        /// the one it works with.
        /// </summary>
        public ExceptionHandler(SccProviderService sccProviderService)
        {
        }

        public void HandleException(Exception ex)
        {
            MessageBox.Show(
                UIServiceProvider.Get().GetDialogOwner(),
                ex.Message,
                "Plastic SCM",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
