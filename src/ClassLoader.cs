using System;
using System.IO;
using System.Reflection;

using PlasticSCM.PlasticVSExtensibility.Commands;

namespace SysaVia.PlasticVSPackage
{
    /// <summary>
    /// Gives the package the client's objects. The GUI library is loaded by name at run time, so
    /// the package still starts where it is not installed.
    /// </summary>
    public static class ClassLoader
    {
        const string LibPlasticAccessAssembly = "VersionControlGui.dll";

        public static SccCommands GetSccCommands()
        {
            if (mSccCommands == null)
                mSccCommands = new SccCommands();
            return mSccCommands;
        }

        /// <summary>
        /// The GUI library beside the package assembly, or null when the file is missing. The
        /// instance is kept, so every caller talks to the same views.
        /// </summary>
        public static ILibPlasticAccess GetLibPlasticAccess()
        {
            if (mLibPlasticAccess != null)
                return mLibPlasticAccess;

            // CodeBase, unlike Location, names the package's own folder even when a test runner
            // has shadow-copied the assembly elsewhere.
            string location = new Uri(typeof(ClassLoader).Assembly.CodeBase).LocalPath;
            string folder = Path.GetDirectoryName(location);
            string file = Path.Combine(folder, LibPlasticAccessAssembly);
            if (!File.Exists(file))
                return null;

            Assembly assembly = Assembly.LoadFrom(file);
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (type.IsClass && !type.IsAbstract
                    && typeof(ILibPlasticAccess).IsAssignableFrom(type))
                {
                    mLibPlasticAccess = (ILibPlasticAccess)Activator.CreateInstance(type);
                    break;
                }
            }
            return mLibPlasticAccess;
        }

        static SccCommands mSccCommands;
        static ILibPlasticAccess mLibPlasticAccess;
    }
}
