/*
 * Maps entity types to their validator and validator-factory types by scanning three assemblies,
 * then runs validation through whichever of these applies. Validate checks the validator map
 * first. With no validator, the entities are checked by a Validator<T> built from default rules.
 * With a validator but no factory, each entity goes through a new validator instance, and with
 * both, the factory receives the whole list along with isBatch. InitializeForAssembly must run
 * before Validate, since both maps are null until then.
 */
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using System.Diagnostics;
using System.Reflection;

namespace Norrorel.Framework.Backend.Factories
{
    public class ValidatorFacade : IValidatorFacade
    {
        private static Dictionary<Type, Type> _validatorFactoryTypesByEntityType;
        private static Dictionary<Type, Type> _validatorTypesByEntityType;

        public static void InitializeForAssembly(Assembly assemblyContainingValidators, Assembly assemblyContainingValidatorFactories)
        {
            Assembly[] assemblies = new Assembly[]
            {
                typeof(ValidatorFacade).Assembly, /* Find DefaultValidatorFactory types defined in this assembly */
                assemblyContainingValidators, /* Find client specific validators in order to find the right ValidatorFactory*/
                assemblyContainingValidatorFactories /* Find client specific validatorfactories in order to register them in factory */
            };

            IEnumerable<Type> types = assemblies.SelectMany(x => x.GetTypes());
            // Both maps are replaced on each call, so only the assemblies passed most recently are
            // known.
            _validatorFactoryTypesByEntityType = new();
            _validatorTypesByEntityType = new();

            foreach (Type type in types)
            {
                if (type.IsAbstract) continue;
                // IsGenericType is true for the generic type definitions that GetTypes returns, so
                // generic validators are never registered.
                if (type.IsGenericType) continue;

                Type[] intefaces = type.GetInterfaces();
                if (intefaces.Any() == false) continue;

                foreach (Type inteface in intefaces)
                {
                    // The first matching interface wins because of the break, so a type
                    // implementing both interfaces lands in only one map.
                    if (inteface.IsGenericType && inteface.GetGenericTypeDefinition() == typeof(IValidatorFactory<>))
                    {
                        Type genericTypeArg = inteface.GenericTypeArguments[0];
                        // Dictionary.Add throws ArgumentException when a second type registers for
                        // the same entity, which also happens when one assembly appears twice in
                        // the array.
                        _validatorFactoryTypesByEntityType.Add(genericTypeArg, type);
                        break;
                    }
                    else if (inteface.IsGenericType && inteface.GetGenericTypeDefinition() == typeof(IValidator<>))
                    {
                        Type genericTypeArg = inteface.GenericTypeArguments[0];
                        _validatorTypesByEntityType.Add(genericTypeArg, type);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the single entity in a one-item list, with isBatch defaulting to false.
        /// </summary>
        public async Task Validate<T>(IBackendServices backendServices, T entity, bool isBatch = false) where T : class, IDomainObject, new() => await Validate<T>(backendServices, new List<T>() { entity }, isBatch);

        public async Task Validate<T>(IBackendServices backendServices, IList<T> entities, bool isBatch) where T : class, IDomainObject, new()
        {
            var timer = Stopwatch.StartNew();
            Type validatorFactoryType = _validatorFactoryTypesByEntityType.GetValueForKey(typeof(T));
            Type validatorType = _validatorTypesByEntityType.GetValueForKey(typeof(T));

            // A factory registered for T without a validator is ignored, because this branch is
            // taken first.
            if (validatorType == null)
            {
                // create dynamic validator based on attributes on the entity class
                var validator = new Norrorel.Framework.Validation.Validator<T>(backendServices).AddDefaultRules(true);
                foreach (T entity in entities)
                    await validator.Validate(entity);
            }
            else if (validatorFactoryType == null)
            {
                // create user defined validator
                var validator = (IValidator<T>)Activator.CreateInstance(validatorType, backendServices);
                foreach (T entity in entities)
                    await validator.Validate(entity);
            }
            else
            {
                // create validatorFactory wich contains the specific validator instance
                var validatorFactory = (IValidatorFactory<T>)Activator.CreateInstance(validatorFactoryType);
                // The factory is created through its parameterless constructor and handles the
                // whole list itself.
                await validatorFactory.Validate(backendServices, entities, isBatch);
            }
            // The timer is not stopped in a finally block, so a throwing validation skips the
            // timing line. Debug.WriteLine only emits output in builds with DEBUG defined.
            timer.Stop();
            Debug.WriteLine($"[VALIDATE][FACADE][{typeof(T).Name}] {timer.ElapsedMilliseconds} ms");
        }
    }
}
