using System;
using System.IO;
using System.Reflection;

namespace Intuit.Spc.Foundations.Portability.Reflect
{
    public static class SpcfClass
    {
        public static String GetFullName(Type type)
        {
            return type.FullName;
        }

        /// <summary>
        /// Creates an instance of the named type, with its parameterless constructor, from the assembly that the DLL's name names.
        /// </summary>
        public static Object CreateInstanceFromName(String dllName, String typeName)
        {
            Assembly assembly = Assembly.Load(new AssemblyName(Path.GetFileNameWithoutExtension(dllName)));
            return Activator.CreateInstance(assembly.GetType(typeName, true));
        }
    }
}
