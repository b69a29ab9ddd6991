/*
 * Configures a script executor from a runtime and runs code under dependency tracking.
 * ApplyRuntime works in fixed stages: it resets extensions and sets engine features, gathers
 * assemblies from the runtime's objects, enums and object types, and registers each assembly as a
 * reference with its scripting namespaces as imports. It then attaches the runtime to every script
 * object and exposes the enabled ones. Each stage rewraps any exception with a stage label, and
 * the runtime's ScriptExecutor is set only after all stages succeed.
 */
using System;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.FendaLin;

public static class FendalinScriptExecutorExtensions
{
    public static void RunThisCode(this INorrorelFendaLinExecutor executor, string name, ref string code)
    {
        // Disposing the dependency at the end of the using scope closes the tracked span even when
        // RunThis throws.
        using var dep = NorrorelTracker.StartDependency(NorrorelTrackDependencyType.FendaLin, "Equation: " + name);
        executor.RunThis(code);
    }

    public static void ApplyRuntime(this INorrorelFendaLinExecutor executor, NorrorelScriptRuntime runtime)
    {
        executor.EnableTracingIfRequired();
        try
        {
            RemoveExtensions(executor);
            AddExtensionFeature(executor, "ResolveGlobalsFirst Off");
            AddExtensionFeature(executor, "WWB-COM Off");
            AddExtensionFeature(executor, "WWB.NET On");
        }
        catch (Exception e)
        {
            throw new Exception("Preparing", e);
        }

        var assemblies = new System.Collections.Generic.List<System.Reflection.Assembly>();

        try
        {
            // Instance assemblies come only from objects flagged true, while enums and object
            // types contribute whatever their flag or callback.
            assemblies.AddRange(runtime.ScriptObjectInstances.Where(kvp => kvp.Value).Select(kvp => kvp.Key.GetType().Assembly));
            assemblies.AddRange(runtime.GetScriptEnums.Select(x => x.Assembly).Distinct());
            assemblies.AddRange(runtime.GetScriptObjectTypes.Select(x => x.Key.Assembly).Distinct());
        }
        catch (Exception e)
        {
            throw new Exception("Collecting assemblies", e);
        }

        foreach (var assembly in assemblies)
        {
            try
            {
                // A namespace must contain .Domain.Scripting.Common. with text after it:
                // A.Domain.Scripting.Common.Math qualifies, but A.Domain.Scripting.Common does
                // not. With EquationType Pricing, namespaces ending in .Domain.Scripting.Pricing
                // are added too.
                System.Collections.Generic.HashSet<string> namespaces = assembly.DefinedTypes.Select(x => x.Namespace).Where(x => x?.Contains(".Domain.Scripting.Common.") ?? false).ToHashSet()!;

                if (runtime.EquationType.IsNotNullOrEmpty())
                    namespaces.AddRange(assembly.DefinedTypes.Select(x => x.Namespace).Where(x => x?.EndsWith(".Domain.Scripting." + runtime.EquationType) ?? false).ToList()!);

                // Matching namespaces are joined with spaces into one imports string, and an
                // assembly with none is referenced with null imports.
                AddSafeReference(executor, assembly, namespaces.Any() ? string.Join(" ", namespaces) : null);
            }
            catch (Exception e)
            {
                throw new Exception("Adding assembly " + assembly.FullName, e);
            }
        }

        foreach (var kvp in runtime.ScriptObjectInstances)
        {
            try
            {
                var obj = kvp.Key;
                // SetRuntime runs for every object, but only objects flagged true become extension
                // objects under their ScriptPropertyName.
                obj.SetRuntime(runtime);
                if (kvp.Value)
                    AddExtensionObject(executor, obj.ScriptPropertyName, obj);
            }
            catch (Exception e)
            {
                throw new Exception("Adding Extension Object " + kvp.Key?.ScriptPropertyName, e);
            }
        }

        runtime.ScriptExecutor = executor;
    }

    private static void RemoveExtensions(INorrorelFendaLinExecutor executor)
    {
        executor.RemoveExtensions(null);
    }

    private static void AddExtensionFeature(INorrorelFendaLinExecutor executor, string feature)
    {
        executor.AddExtension("$Feature " + feature, null);
    }

    private static void AddExtensionObject(INorrorelFendaLinExecutor executor, string name, object extObj)
    {
        executor.AddExtensionObject(name, extObj);
    }

    private static void AddSafeReference(INorrorelFendaLinExecutor executor, System.Reflection.Assembly assembly, string? imports = null)
    {
        executor.AddSafeReference(assembly, imports);
    }

    public static void ApplyIntellisense(this INorrorelScriptEditor editor, NorrorelScriptRuntime runtime)
    {
        // Each object type's callback, when present, receives the runtime and the editor, and
        // types with a null callback are skipped.
        foreach (var v in runtime.GetScriptObjectTypes)
        {
            if (v.Value != null)
            {
                v.Value.Invoke(runtime, editor);
            }
        }
    }
}
