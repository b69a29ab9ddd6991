// Stand-in for the FendaLin Basic engine's .NET interop core (NetFactory and the interfaces that
// 014_FendaLinBasic's definitions implement or call). Only the members the tree calls.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FendaLin.Basic
{
    /// <summary>
    /// The engine's factory for .NET objects handed to scripts. The assembly-load cache asks it where
    /// the desktop framework lives and from which assembly a type is being resolved.
    /// </summary>
    public class NetFactory
    {
        /// <summary>
        /// Folder of the Microsoft.WindowsDesktop.App shared framework this process runs on, without a
        /// trailing separator.
        /// </summary>
        public string DesktopAppDir { get; set; } =
            RuntimeEnvironment.GetRuntimeDirectory()
                .Replace("Microsoft.NETCore.App", "Microsoft.WindowsDesktop.App")
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        /// <summary>
        /// Assembly of the type the engine is resolving at the moment, or null; its folder is searched
        /// first for the assemblies it depends on.
        /// </summary>
        public Assembly GetResolvingTypeFor { get; set; }
    }

    /// <summary>The engine's .NET definition object.</summary>
    public interface INetDef
    {
    }

    /// <summary>The engine's .NET core object.</summary>
    public interface INetCore
    {
    }

    /// <summary>Callback into the engine's COM side.</summary>
    public interface ICOMCallback
    {
        /// <summary>True when the name is known to the engine as a COM type.</summary>
        bool IsComType(string name);
    }

    /// <summary>Module information the engine keeps for each compiled script module.</summary>
    public interface _IModuleInfo
    {
    }
}
