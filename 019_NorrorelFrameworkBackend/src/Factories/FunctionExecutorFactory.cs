/*
 * Builds a static registry mapping API function names to executor types and creates a fresh
 * executor per request. InitializeForAssembly fills the registry from the framework assembly and
 * from client assemblies. Every concrete IFunctionExecutor type must carry [ExecutesFunction], and
 * its function name may be registered only once unless the later type sets IsOverride. Its generic
 * domain type must also match the function's ForDomainType.
 */
using System.Reflection;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.FunctionExecutors;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Backend.Factories
{
    public class FunctionExecutorFactory : IFunctionExecutorFactory
    {
        static readonly Dictionary<string, Type> Executors = new Dictionary<string, Type>();
        static readonly HashSet<string> InitializedAssemblies = new HashSet<string>();

        public static void InitializeForAssembly(Assembly assemblyContainingFunctionExecutors)
        {
            lock (InitializedAssemblies)
            {
                // Each assembly is scanned once. The framework's own assembly is scanned together
                // with the first assembly only.
                if (InitializedAssemblies.Contains(assemblyContainingFunctionExecutors.FullName)) return;

                // Framework types come first in the sequence, so a client executor with IsOverride
                // replaces a framework one for the same function. Union drops duplicate types when
                // the client assembly is the framework assembly itself.
                IEnumerable<Type> FunctionExecutorTypes = InitializedAssemblies.Contains(typeof(FunctionExecutor<>).Assembly.FullName) ? Enumerable.Empty<Type>() : typeof(FunctionExecutor<>).Assembly.GetTypes().Where(t => t.Is<IFunctionExecutor>() && !t.IsAbstract && !t.IsInterface);
                FunctionExecutorTypes = FunctionExecutorTypes.Union(assemblyContainingFunctionExecutors.GetTypes().Where(t => t.Is<IFunctionExecutor>() && !t.IsAbstract && !t.IsInterface));

                foreach (Type type in FunctionExecutorTypes)
                {
                    ExecutesFunctionAttribute functionAttr = type.GetCustomAttribute<ExecutesFunctionAttribute>();
                    if (functionAttr == null)
                        throw new NorrorelException(NorrorelExceptionCode.Enums, $"FunctionExecutor '{type.FullName}' must apply [ExecutesFunctionAttribute] !");

                    // A later type overwrites the earlier entry only when IsOverride is set;
                    // without it, a second registration of the same name throws.
                    if (Executors.ContainsKey(functionAttr.Function.Name) && !functionAttr.IsOverride)
                        throw new NorrorelException(NorrorelExceptionCode.Enums, $"ApiFunction '{type.Name}' cannot be used more than once in [ExecutesFunction] ('{Executors[functionAttr.Function.Name].FullName}' & '{type.FullName}') - (except when you set [ExecutesFunction]  to IsOverride=true) !");

                    Executors[functionAttr.Function.Name] = type;

                    Type domainObjectType = type.GetGenericTypeArgumentFor(typeof(IFunctionExecutor<>));
                    // Compares the type argument the executor supplies to IFunctionExecutor<> with
                    // the domain type declared on the function.
                    if (functionAttr.Function.ForDomainType != domainObjectType)
                    {
                        var exceptionType = NorrorelExceptionCode.ApiFunction;
                        throw new NorrorelException(exceptionType, $"ApiFunction '{type.Name}' implements another type ('{domainObjectType?.Name}') than is defined in [ExecutesOnDomainType('{functionAttr.Function.ForDomainType.Name}')] on {functionAttr.Function.Name} !");
                    }
                }
                // Both assemblies are marked only after every type has passed the checks, so a
                // throw leaves the assembly unmarked.
                InitializedAssemblies.Add(assemblyContainingFunctionExecutors.FullName);
                InitializedAssemblies.Add(typeof(FunctionExecutor<>).Assembly.FullName);
            }
        }


        public IFunctionExecutor GetFunctionExecutor(NorrorelApiFunction function, IBackendServices backendServices)
        {
            if (Executors.Count == 0)
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Critical error : FunctionFactory doesn't contain any FunctionExecutors (forgot to call FunctionExecutorFactory.InitializeForAssembly  ?)");

            IFunctionExecutor executor = null;

            // An unregistered function name is not an error here: the method returns null and the
            // caller must handle it.
            if (Executors.TryGetValue(function.Name, out Type type))
            {
                // Each call creates a new instance through the parameterless constructor and
                // initializes it with the caller's backend services.
                executor = Activator.CreateInstance(type) as IFunctionExecutor;

                if (executor == null)
                    throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Critical error : FunctionFactory couldn't find function for '{function.Name}'  !");

                executor.Init(backendServices);
            }
            return executor;
        }
    }
}
