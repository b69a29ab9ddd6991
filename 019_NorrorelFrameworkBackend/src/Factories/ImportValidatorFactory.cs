/*
 * Collects concrete import validators from the framework assembly and from one supplied assembly
 * into a static Autofac container, tagging each with the simple name of the domain type it
 * handles. It then returns a validator for a requested domain type, building a plain
 * ImportValidatorBase<T> when no registration matches. InitializeForAssembly must run before any
 * CreateImportValidator call, because the lookup reads the static container. Every validator
 * handed out is first initialized with the caller's backend services.
 */
using System;
using System.Linq;
using System.Reflection;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.EntityValidators;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Autofac;

namespace Norrorel.Framework.Backend.Factories
{
    public class ImportValidatorFactory :IImportValidatorFactory
    {
        /// <summary>
        /// Shared by all factory instances; each InitializeForAssembly call builds a new container
        /// and replaces the previous one.
        /// </summary>
        static IContainer _container;
        public static void InitializeForAssembly(Assembly assemblyContainingEntityValidators)
        {
            var builder = new ContainerBuilder();
            // Metadata "type" is the Name of the first generic argument of the direct base class,
            // e.g. a class deriving from ImportValidatorBase<Customer> is tagged "Customer".
            // Registering everything as object lets both assemblies' validators resolve together
            // as one sequence.
            builder.RegisterAssemblyTypes(typeof(ImportValidatorBase<>).Assembly)
                .Where(t=>t.IsAssignableToGenericType(typeof(ImportValidatorBase<>)) && !t.IsAbstract && t.BaseType.GetGenericArguments().Any()).As<object>()
                .WithMetadata("type" , t=>  t.BaseType.GetGenericArguments()[0].Name);
            builder.RegisterAssemblyTypes(assemblyContainingEntityValidators)
                .Where(t => t.IsAssignableToGenericType(typeof(ImportValidatorBase<>)) && !t.IsAbstract && t.BaseType.GetGenericArguments().Any()).As<object>()
                .WithMetadata("type", t => t.BaseType.GetGenericArguments()[0].Name);
            _container = builder.Build();
        }

        public IImportValidator<T> CreateImportValidator<T>(IBackendServices backendServices) where T : class, IDomainObject
        {
            // The cast throws InvalidCastException if the resolved validator does not implement
            // IImportValidator<T>.
            return (IImportValidator<T>)CreateImportValidator(typeof(T), backendServices);
        }

        public IImportValidator CreateImportValidator(Type domainObjectType, IBackendServices backendServices)
        {
            //Lookup in container
            var defaultImportValidators = _container.Resolve<System.Collections.Generic.IEnumerable<Autofac.Features.Metadata.Meta<Lazy<object>>>>();
            
            //Check if a specific import validator is registered for the type
            var importValidatorMatch = defaultImportValidators.SingleOrDefault(p => p.Metadata["type"] as string == domainObjectType.Name)?.Value?.Value;

            // Matching compares simple type names only, ignoring namespaces. Two registrations
            // with the same name make SingleOrDefault throw. Thanks to Lazy, only the matched
            // validator is constructed.
            var importValidator = importValidatorMatch as IImportValidator;
            if (importValidator == null)
            {
                // Activator.CreateInstance throws if this closed type cannot be built without
                // arguments.
                var importValidatorType = typeof(ImportValidatorBase<>).MakeGenericType(domainObjectType);
                importValidator = Activator.CreateInstance(importValidatorType) as IImportValidator;
            }
            
            importValidator.Init(backendServices);
            return importValidator;
        }
    }
}
