using System;
using System.IO;
using System.Reflection;

namespace SDKHelper
{
    /// <summary>
    /// Lets the runtime find the plug-in's dependency DLLs in the folder of the given assembly.
    /// </summary>
    public static class AssemblyResolver
    {
        public static void Register(Assembly assembly)
        {
            string directory = Path.GetDirectoryName(assembly.Location);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                try
                {
                    // An assembly display name is "Name, Version=..., ..."; only the part before the
                    // first comma is kept, e.g. "Foo, Version=1.0" gives Foo.dll.
                    int index = args.Name.Contains(",")
                        ? args.Name.IndexOf(",", StringComparison.Ordinal)
                        : args.Name.Length;
                    if (directory != null)
                    {
                        string assemblyFile = Path.Combine(directory, args.Name.Substring(0, index) + ".dll");
                        if (System.IO.File.Exists(assemblyFile))
                        {
                            return Assembly.LoadFrom(assemblyFile);
                        }
                    }
                }
                catch
                {
                    // Returning null lets the runtime go on with its normal failure for the unresolved
                    // assembly.
                    return null;
                }
                return null;
            };
        }
    }
}
