/*
 * Serves the package's texts and its glyph image as static properties, each reading one resource
 * by a fixed name through a single ResourceManager that is created on first use and then shared.
 * Every read passes the current UI culture, so the culture in force at the moment of the read
 * decides the language, and a name missing from resources that do load gives null rather than an
 * error.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace SysaVia.PlasticVSPackage
{
    /// <summary>
    /// The package's texts and images, read from the embedded Resources.resx in the UI culture.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Null until the first read through ResourceManager.
        /// </summary>
        static ResourceManager mResourceManager;

        /// <summary>
        /// The base name must equal the manifest name of the embedded resources, namespace plus
        /// file name without .resources; if it does not, reads throw
        /// MissingManifestResourceException.
        /// </summary>
        static ResourceManager ResourceManager
        {
            get
            {
                if (mResourceManager == null)
                    mResourceManager = new ResourceManager(
                        "SysaVia.PlasticVSPackage.Resources", typeof(Resources).Assembly);
                return mResourceManager;
            }
        }

        /// <summary>
        /// A culture without its own resources, or without this name, falls back through its parent
        /// cultures to the neutral resources, so fr-CA reads fr and then the neutral text.
        /// </summary>
        static string GetString(string name)
        {
            return ResourceManager.GetString(name, CultureInfo.CurrentUICulture);
        }

        // A 28x16 strip of 7x16 glyphs on a magenta background, cut by SccProviderService.
        public static Bitmap CustomGlyphs
        {
            // GetObject returns object; the cast yields null when the entry is missing and throws
            // InvalidCastException when it holds something other than a Bitmap.
            get { return (Bitmap)ResourceManager.GetObject("CustomGlyphs", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Each string property below only passes its own name to GetString; the key is not checked
        /// at build time, so a misspelled one shows as a null text.
        /// </summary>
        public static string AnnotateBinaryFileMessage
        {
            get { return GetString("AnnotateBinaryFileMessage"); }
        }

        public static string Bind
        {
            get { return GetString("Bind"); }
        }

        public static string Bound
        {
            get { return GetString("Bound"); }
        }

        public static string CannotConnectToServerTryLater
        {
            get { return GetString("CannotConnectToServerTryLater"); }
        }

        public static string CannotConnectWhenMovingItems
        {
            get { return GetString("CannotConnectWhenMovingItems"); }
        }

        public static string CannotConnectWhenRemovingItems
        {
            get { return GetString("CannotConnectWhenRemovingItems"); }
        }

        public static string CannotMoveOffline
        {
            get { return GetString("CannotMoveOffline"); }
        }

        public static string CannotRemoveOffline
        {
            get { return GetString("CannotRemoveOffline"); }
        }

        public static string CheckedIn
        {
            get { return GetString("CheckedIn"); }
        }

        public static string CheckedOut
        {
            get { return GetString("CheckedOut"); }
        }

        public static string CheckoutItemsOfflineMessage
        {
            get { return GetString("CheckoutItemsOfflineMessage"); }
        }

        public static string Connect
        {
            get { return GetString("Connect"); }
        }

        public static string Connected
        {
            get { return GetString("Connected"); }
        }

        public static string Disconnect
        {
            get { return GetString("Disconnect"); }
        }

        public static string Disconnected
        {
            get { return GetString("Disconnected"); }
        }

        public static string NoItemsToApplyOperation
        {
            get { return GetString("NoItemsToApplyOperation"); }
        }

        public static string NotBound
        {
            get { return GetString("NotBound"); }
        }

        public static string PendingForAdd
        {
            get { return GetString("PendingForAdd"); }
        }

        public static string PlasticSCMPluginStatusMessage
        {
            get { return GetString("PlasticSCMPluginStatusMessage"); }
        }

        public static string ProjectFileOutWorkspace
        {
            get { return GetString("ProjectFileOutWorkspace"); }
        }

        public static string SelectItemsAnnotate
        {
            get { return GetString("SelectItemsAnnotate"); }
        }

        public static string SelectItemsHistory
        {
            get { return GetString("SelectItemsHistory"); }
        }

        public static string SelectItemsPermissions
        {
            get { return GetString("SelectItemsPermissions"); }
        }

        public static string SelectOneFileWarningMessage
        {
            get { return GetString("SelectOneFileWarningMessage"); }
        }

        public static string Solution
        {
            get { return GetString("Solution"); }
        }

        public static string SolutionFileOutWorkspace
        {
            get { return GetString("SolutionFileOutWorkspace"); }
        }

        public static string UnBind
        {
            get { return GetString("UnBind"); }
        }

        public static string UnCheckoutMessage
        {
            get { return GetString("UnCheckoutMessage"); }
        }

        /// <summary>
        /// The menu texts from here on are read by PkgCmdIDList.GetTextMenuLocalized, one per
        /// command id; a null here makes that method return null, and the command table's own text
        /// stays.
        /// </summary>
        public static string MenuItems
        {
            get { return GetString("MenuItems"); }
        }

        public static string MenuBranches
        {
            get { return GetString("MenuBranches"); }
        }

        public static string MenuLabels
        {
            get { return GetString("MenuLabels"); }
        }

        public static string MenuBranchExplorer
        {
            get { return GetString("MenuBranchExplorer"); }
        }

        public static string MenuChangesets
        {
            get { return GetString("MenuChangesets"); }
        }

        public static string MenuPendingChanges
        {
            get { return GetString("MenuPendingChanges"); }
        }

        public static string MenuRepositories
        {
            get { return GetString("MenuRepositories"); }
        }

        public static string MenuWorkspaceWorkingInfo
        {
            get { return GetString("MenuWorkspaceWorkingInfo"); }
        }

        public static string MenuSelector
        {
            get { return GetString("MenuSelector"); }
        }

        public static string MenuConfigure
        {
            get { return GetString("MenuConfigure"); }
        }

        /// <summary>
        /// A new command text needs a property here, a resource entry of the same name and a case
        /// in PkgCmdIDList.GetTextMenuLocalized.
        /// </summary>
        public static string MenuGuide
        {
            get { return GetString("MenuGuide"); }
        }
    }
}
