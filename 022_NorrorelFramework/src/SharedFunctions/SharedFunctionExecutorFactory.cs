/*
 * Maps shared function names to executor types found by scanning assemblies, and creates a new
 * executor for each request. The registry and the set of scanned assemblies are both static and
 * shared by every factory instance. InitializeForAssembly must have registered executors before
 * GetSharedFunctionExecutor is called.
 */
using System.Reflection;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.SharedFunctions;

public class SharedFunctionExecutorFactory : ISharedFunctionExecutorFactory
{
    /// <summary>
    /// Keyed by the function's Name; an override registered later replaces the earlier type.
    /// </summary>
    private static readonly Dictionary<string, Type> Executors = new Dictionary<string, Type>();

    /// <summary>
    /// Holds the full names of assemblies already scanned, and also serves as the lock object for
    /// InitializeForAssembly.
    /// </summary>
    private static HashSet<string> InitializedAssemblies = new HashSet<string>();


    public static void InitializeForAssembly(Assembly assemblyContainingSharedFunctionExecutors)
    {
        lock (InitializedAssemblies)
        {
            if (InitializedAssemblies.Contains(assemblyContainingSharedFunctionExecutors.FullName!))
            {
                return;
            }
            foreach (Type item in from t in assemblyContainingSharedFunctionExecutors.GetTypes()
                where t.Is<ISharedFunctionExecutor>() && !t.IsAbstract && !t.IsInterface
                select t)
            {
                ExecutesSharedFunctionAttribute? customAttribute = item.GetCustomAttribute<ExecutesSharedFunctionAttribute>();
                // A throw here leaves earlier entries from this assembly registered while the
                // assembly stays unmarked, so a later call scans it again.
                if (customAttribute == null)
                {
                    throw new NorrorelException(NorrorelExceptionCode.Enums, "SharedFunctionexecutor '" + item.FullName + "' must apply [ExecutesSharedFunctionAttribute] !");
                }
                // For example, if a type for function X is already registered, a second type for X
                // is accepted only with IsOverride=true, and it then replaces the first.
                if (Executors.ContainsKey(customAttribute.Function.Name) && !customAttribute.IsOverride)
                {
                    throw new NorrorelException(NorrorelExceptionCode.Enums, $"SharedFunction '{item.Name}' cannot be used more than once in [ExecutesSharedFunction] ('{Executors[customAttribute.Function.Name].FullName}' & '{item.FullName}') - (except when you set [ExecutesFunction]  to IsOverride=true) !");
                }
                Executors[customAttribute.Function.Name] = item;
            }
            // Counts the whole registry, so an assembly with no executors passes if an earlier
            // scan registered some.
            if (Executors.Count == 0)
            {
                throw new NorrorelException(NorrorelExceptionCode.SharedFunction, "Cricital error : SharedFunctionExecutorFactory.InitializeForAssemby didn't find any executors in assembly " + assemblyContainingSharedFunctionExecutors.FullName + "  ?)");
            }
            InitializedAssemblies.Add(assemblyContainingSharedFunctionExecutors.FullName!);
        }
    }

    public ISharedFunctionExecutor GetSharedFunctionExecutor(NorrorelSharedFunction function, ISharedBusinessServices businessServices)
    {
        if (Executors.Count == 0)
        {
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Cricital error : SharedFunctionFactory doesn't contain any SharedFunctionExecutors (forgot to call SharedFunctionExecutorFactory.InitializeForAssemby  ?)");
        }

        // The Nothing function gets a new Nothing executor, with no registry lookup and no Init
        // call.
        if (function == NorrorelSharedFunction.Nothing)
        {
            return new Nothing();
        }
        ISharedFunctionExecutor result = null!;
        if (Executors.ContainsKey(function.Name))
        {
            // Activator needs a public parameterless constructor; each call creates a new
            // instance, which is initialised with businessServices before it is returned. A name
            // with no registered type returns null.
            result = (Activator.CreateInstance(Executors[function.Name]) as ISharedFunctionExecutor)!;
            if (result == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Cricital error : SharedFunctionFactory couldn't find function for '" + function.Name + "'  !");
            }

            result.Init(businessServices);
        }
        return result;
    }
}
