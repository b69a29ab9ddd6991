/*
 * Keeps one static Autofac container of entity processors, built by scanning the framework
 * assembly and every assembly passed to InitializeForAssembly. Each processor is tagged with the
 * short name of its base class's generic argument. CreateEntityProcessor<T> matches that tag
 * against typeof(T).Name and falls back to a plain EntityProcessorBase<T> when nothing matches.
 * InitializeForAssembly must run before CreateEntityProcessor, because the container is null until
 * then.
 */
using System.Reflection;
using Autofac;
using Autofac.Features.Metadata;
using Norrorel.Framework.Backend.EntityProcessors;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Backend.Factories
{
    public class EntityProcessorFactory : IEntityProcessorFactory
    {
        static IContainer _container = null;
        static HashSet<string> InitializedAssemblies = new HashSet<string>();
        static List<Assembly> RegisteredAssemblies = new List<Assembly>();
        public static void InitializeForAssembly(Assembly assemblyContainingEntityProcessors)
        {
            lock (InitializedAssemblies)
            {
                // The check is keyed on FullName, so a repeated call for the same assembly leaves
                // the container as it is.
                if (InitializedAssemblies.Contains(assemblyContainingEntityProcessors.FullName)) return;

                var builder = new ContainerBuilder();
                // The framework assembly is scanned on every rebuild. The filter keeps concrete
                // types whose direct base class has a generic argument; for example, a class
                // deriving from EntityProcessorBase<Order> gets the tag "Order".
                builder.RegisterAssemblyTypes(typeof(EntityProcessorBase<>).Assembly)
                        .Where(t => t.IsAssignableToGenericType(typeof(EntityProcessorBase<>)) &&
                                        !t.IsAbstract &&
                                        t.BaseType.GetGenericArguments().Any()
                                    )
                        .As<object>()
                        .WithMetadata("type", t => t.BaseType.GetGenericArguments()[0].Name);

                var assemblies = RegisteredAssemblies.Append(assemblyContainingEntityProcessors).ToArray();
                builder.RegisterAssemblyTypes(assemblies)
                        .Where(t => t.IsAssignableToGenericType(typeof(EntityProcessorBase<>)) &&
                                        !t.IsAbstract && t.BaseType.GetGenericArguments().Any())
                        .As<object>()
                        .WithMetadata("type", t => t.BaseType.GetGenericArguments()[0].Name);

                // Each new assembly rebuilds the container with the framework processors plus all
                // assemblies initialized so far, replacing the previous container.
                _container = builder.Build();
                RegisteredAssemblies.Add(assemblyContainingEntityProcessors);
                InitializedAssemblies.Add(assemblyContainingEntityProcessors.FullName);
            }
        }

        public IEntityProcessor<T> CreateEntityProcessor<T>(IBackendServices backendServices) where T : class, IDomainObject
        {
            // Meta<Lazy<object>> exposes each tag without constructing the processors, and only
            // the matched one is created through Value.Value.
            Meta<Lazy<object>>[] allProcessors = _container.Resolve<IEnumerable<Meta<Lazy<object>>>>().ToArray();

            // SingleOrDefault throws if two registrations share a tag, which happens when two
            // processors target domain types with the same short name.
            IEntityProcessor<T> processor = allProcessors.SingleOrDefault(p => p.Metadata["type"] as string == typeof(T).Name)?.Value?.Value as IEntityProcessor<T>;

            if (processor == null)
                processor = new EntityProcessorBase<T>();

            processor.Init(backendServices);
            return processor;
        }
    }
}
