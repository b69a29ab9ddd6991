/*
 * Keeps a process-wide map from a list type to the concrete view model type that handles selection
 * from that list. RegisterCustomTypesForAssembly scans an assembly to fill the map, and later
 * lookups by list type return the registered view model type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.ViewModels.Factories
{
    public static class SelectEntityFromListViewModelFactory
    {
        static SelectEntityFromListViewModelFactory()
        {
            TypedSelectFromListViewModels = new();
        }

        internal static Dictionary<Type, Type> TypedSelectFromListViewModels { get; set; }

        /// <summary>
        /// Picks public, non-abstract types assignable to
        /// SelectEntityFromListControlViewModel&lt;&gt; and keys each one by what
        /// GetGenericTypeArgumentFor returns for it. Two matches with the same key in one assembly
        /// make ToDictionary throw. A key that is already registered, for example from scanning the
        /// same assembly twice, makes Dictionary.Add throw.
        /// </summary>
        public static void RegisterCustomTypesForAssembly(System.Reflection.Assembly assemblyContainingCustomListSelections)
        {
            assemblyContainingCustomListSelections
                .GetTypes()
                .Where(type => type.IsAssignableToGenericType(typeof(SelectEntityFromListControlViewModel<>)) 
                               && !type.IsAbstract 
                               && type.Attributes.HasFlag(System.Reflection.TypeAttributes.Public))
                .ToDictionary(
                    type => type.GetGenericTypeArgumentFor(typeof(SelectEntityFromListControlViewModel<>)), 
                    type => type)
                .ForEach(kvp =>
                {
                    TypedSelectFromListViewModels.Add(kvp.Key, kvp.Value);
                });
        }

        public static Type GetTypedSelectFromListViewModelType<TList>() 
            where TList : class, IListObject
        {
            // The lookup is keyed by typeof(TList), exactly as registered.
            return TypedSelectFromListViewModels.GetValueForKey(typeof(TList));
        }
    }
}
