/*
 * Hands out repositories for domain types from two static Autofac containers. One holds the entity
 * repositories and IRepository implementations from the repository base type's assembly, and the
 * other holds repository hooks from a business assembly. InitializeForRepositoryBaseTypes builds
 * both and must run before CreateRepoFactory, which throws while either container is null. Each
 * factory instance carries its own DbSettings and, after RegisterBackendServices, the backend
 * services that hooks need. A requested repository comes from a registration tagged with the
 * domain type or else from the base type closed over the domain, list and database entity types,
 * and is then initialized with this factory, the settings and any hook.
 */
using System.Reflection;
using Autofac;
using Autofac.Features.Metadata;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.EntityProcessors;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Backend.RepositoryHooks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Backend.Factories
{
    public class EntityRepositoryFactory : IEntityRepositoryFactory
    {
        DbSettings _dbSettings;
        IBackendServices _backendServices;
        /// <summary>
        /// This is an open generic with three type parameters, which are filled with the domain,
        /// list and database entity types, in that order, when no specific repository is
        /// registered.
        /// </summary>
        private static Type _repositoryBaseType;
        private static IContainer _containerEntityRepository;
        private static IContainer _containerRepositoryHook;

        private EntityRepositoryFactory()
        {
        }

        public static IEntityRepositoryFactory CreateRepoFactory(DbSettings dbsettings)
        {
            Ensure.NotNull(dbsettings, $"{nameof(DbSettings)} != null");

            if (_containerEntityRepository == null)
                throw new NorrorelException(NorrorelExceptionCode.Database, "Call EntityRepositoryFactory.InitializeForAssembly() before creating repositories !");

            if (_containerRepositoryHook == null)
                throw new NorrorelException(NorrorelExceptionCode.Database, "Call EntityRepositoryFactory.InitializeForAssembly() before creating repositories !");

            EntityRepositoryFactory factory = new EntityRepositoryFactory();
            factory._dbSettings = dbsettings;
            // Backend services start out null, and GetHook returns no hook until
            // RegisterBackendServices is called, so repositories obtained before that run without
            // hooks.
            factory._backendServices = null;
            return factory;
        }

        public void RegisterBackendServices(IBackendServices backendServices)
        {
            Ensure.NotNull(backendServices, "BackendServices != null");

            _backendServices = backendServices;
        }

        public static void InitializeForRepositoryBaseTypes(Type typeofRepositoryBase, Assembly backendBusinessAssembly)
        {
            _repositoryBaseType = typeofRepositoryBase;

            if (!typeofRepositoryBase.Is<IEntityRepository>())
                throw new NorrorelException(NorrorelExceptionCode.Database, "The given type should be of type IEntityRepository<T>");

            InitializeEntityRepository();
            InitializeRepositoryHooks(backendBusinessAssembly);
        }

        private static void InitializeEntityRepository()
        {
            var builder = new ContainerBuilder();

            // Each concrete IEntityRepository<> implementation is tagged with its domain type
            // argument, which GetRepository compares by Type equality.
            builder.RegisterAssemblyTypes(_repositoryBaseType.Assembly)
                        .Where(t => t.IsAssignableToGenericType(typeof(IEntityRepository<>)) && !t.IsAbstract)
                        .As<object>()
                        .WithMetadata("type", t => t.GetGenericTypeArgumentFor(typeof(IEntityRepository<>)));


            // These types are registered again under their interfaces, so
            // GetRepositoryByRepositoryInterface can resolve them by an interface type.
            builder.RegisterAssemblyTypes(_repositoryBaseType.Assembly)
                        .Where(t => t.IsAssignableTo<IRepository>())
                        .AsImplementedInterfaces();

            _containerEntityRepository = builder.Build();
        }

        public static void InitializeRepositoryHooks(Assembly backendBusinessAssembly)
        {
            var builder = new ContainerBuilder();

            // With a null assembly the hook container is built empty, so every GetHook lookup
            // finds nothing.
            if (backendBusinessAssembly != null)
            {
                builder.RegisterAssemblyTypes(backendBusinessAssembly)
                            .Where(t => t.IsAssignableToGenericType(typeof(RepositoryHookBase<>)) && !t.IsAbstract)
                            .As<object>()
                            .WithMetadata("type", t => t.GetGenericTypeArgumentFor(typeof(RepositoryHookBase<>)));
            }
            _containerRepositoryHook = builder.Build();
        }

        public IEntityRepository<T> GetRepository<T>() where T : class, IDomainObject
        {
            IEntityRepository entityRepository = GetRepository(NorrorelDomainType.GetByType<T>());
            // This is a hard cast, so it throws InvalidCastException if the returned repository
            // does not implement IEntityRepository<T>.
            return (IEntityRepository<T>)entityRepository;
        }

        public IEntityRepository GetRepository(NorrorelDomainType domainType)
        {
            if (domainType.Category == NorrorelDomainCategory.DomainOnly)
            {
                // DomainOnly types get an InvalidRepository closed over the mapped database type,
                // or over the domain type when none is mapped. That repository is returned without
                // Init and without a hook.
                return Activator.CreateInstance(typeof(InvalidRepository<>).MakeGenericType(new[] { domainType.DomainObjectTypeMappedToDatabase ?? domainType.DomainObjectType }))
                                        as InvalidRepository;
            }

            var allModels = _containerEntityRepository.Resolve<IEnumerable<Meta<Lazy<object>>>>();
            // FirstOrDefault means that if several registrations carry the same type, the first
            // one the container returns wins.
            IEntityRepository entityRepository = allModels.FirstOrDefault(p => p.Metadata["type"] as Type == domainType.DomainObjectType)?.Value?.Value as IEntityRepository;
            if (entityRepository == null)
            {
                Type databaseEntityType = domainType.DatabaseEntityType;
                Type closedGenericType = _repositoryBaseType.MakeGenericType(domainType.DomainObjectType, domainType.ListObjectType, databaseEntityType);
                entityRepository = Activator.CreateInstance(closedGenericType) as IEntityRepository;

                if (entityRepository == null)
                    throw new NorrorelException(NorrorelExceptionCode.Database, $"Failed to create database repository for '{domainType.Name}' ({databaseEntityType.Name})");
            }

            IRepositoryHook hook = GetHook(domainType);
            entityRepository.Init(this, _dbSettings, hook);
            return entityRepository;
        }

        public T GetRepositoryByRepositoryInterface<T>() where T : class, IRepository
        {
            // Autofac throws when T has no registration.
            T repo = _containerEntityRepository.Resolve<T>();

            if (repo is IEntityRepository entityRepo)
            {
                // The domain type is read from the concrete repository's IEntityRepository<>
                // argument, so the same hook lookup as in GetRepository applies. Custom
                // repositories get only the settings, and other IRepository types are returned
                // without Init.
                Type domainObjectType = entityRepo.GetType().GetGenericTypeArgumentFor(typeof(IEntityRepository<>));
                NorrorelDomainType norrorelDomainType = NorrorelDomainType.GetByType(domainObjectType);
                IRepositoryHook hook = GetHook(norrorelDomainType);
                entityRepo.Init(this, _dbSettings, hook);
            }
            else if (repo is ICustomRepository services)
            {
                services.Init(this, _dbSettings);
            }

            return repo;
        }

        private IRepositoryHook GetHook(NorrorelDomainType domainType)
        {
            if (_backendServices == null) return null;

            var allModels = _containerRepositoryHook.Resolve<IEnumerable<Meta<Lazy<object>>>>();
            IRepositoryHook hook = allModels.FirstOrDefault(p => p.Metadata["type"] as Type == domainType.DomainObjectType)?.Value?.Value as IRepositoryHook;

            // A new hook instance is resolved and initialized on each lookup under Autofac's
            // default lifetime.
            if (hook != null)
                hook.Init(_backendServices);
            return hook;
        }
    }
}
