/*
 * Resolves which selection collection of a configuration a ConfigurationObjectIndex stands for.
 * GetEntityIdCollection maps Main and Index2 to Index5 onto ObjectCollection1 to ObjectCollection5
 * of the selections, and decides Custom by the configuration's composed type. GetEntities,
 * ClearSelectedIndex and GetDomainTypeNameForIndex all go through that lookup, so they share its
 * results and its exceptions. A second overload works on ConfigurationSelections alone, while
 * IndexUsesSelectionOrQueryDefinition reads the settings instead of the selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Helpers
{
    public static class ConfigurationExtensions
    {
        public static EntityIdBlobCollection GetEntityIdCollection(this Configuration configuration, ConfigurationObjectIndex level)
        {
            switch (level)
            {
                case ConfigurationObjectIndex.Main:
                    return configuration.Selections.ObjectCollection1;
                case ConfigurationObjectIndex.Index2:
                    return configuration.Selections.ObjectCollection2;
                case ConfigurationObjectIndex.Index3:
                    return configuration.Selections.ObjectCollection3;
                case ConfigurationObjectIndex.Index4:
                    return configuration.Selections.ObjectCollection4;
                case ConfigurationObjectIndex.Index5:
                    return configuration.Selections.ObjectCollection5;
                case ConfigurationObjectIndex.Custom:
                    {
                        // For livestock feeding rations the Custom index is not read from the
                        // selections. A new customer-typed collection is built on every call,
                        // holding only the customer id from the settings.
                        if (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.LivestockFeedingRations.Name)
                            return new EntityIdBlobCollection(DomainTypes.BestmixDomainType.Customer)
                            {
                                EntityIds = new NorrorelObservableCollection<int> { configuration.Settings.FeedingLivestockCustomerId.Value }
                            };

                        // These four batch processing types have no Custom collection, so callers
                        // get null. GetDomainTypeNameForIndex turns that into a null name through
                        // its null-conditional access.
                        if ((configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesCopyToSites.Name) ||
                            (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRationsCopyToSites.Name) ||
                            (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesProductionParameters.Name) ||
                            (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsProductionParameters.Name))

                            return null;

                        throw new NotImplementedException($"{nameof(ConfigurationObjectIndex)} {nameof(ConfigurationObjectIndex.Custom)} not implemented for {nameof(BestmixConfigurationComposedType)} {configuration.ConfigurationComposedTypeName}");
                    }
                default:
                    // Reached for any value outside the six named cases, such as an integer cast
                    // to the enum.
                    throw new NotImplementedException($"Enum case {level}");
            }
        }

        /// <summary>
        /// Same mapping for the five stored indexes, but with no configuration to consult, so
        /// Custom falls into the default case and throws NotImplementedException.
        /// </summary>
        public static EntityIdBlobCollection GetEntityIdCollection(this ConfigurationSelections selections, ConfigurationObjectIndex level)
        {
            switch (level)
            {
                case ConfigurationObjectIndex.Main:
                    return selections.ObjectCollection1;
                case ConfigurationObjectIndex.Index2:
                    return selections.ObjectCollection2;
                case ConfigurationObjectIndex.Index3:
                    return selections.ObjectCollection3;
                case ConfigurationObjectIndex.Index4:
                    return selections.ObjectCollection4;
                case ConfigurationObjectIndex.Index5:
                    return selections.ObjectCollection5;
                default:
                    throw new NotImplementedException($"Enum case {level}");
            }
        }

        /// <summary>
        /// Casts each list object of the chosen collection to TList. Cast throws
        /// InvalidCastException if any item is not a TList. Main is used when no index is given.
        /// </summary>
        public static List<TList> GetEntities<TList>(this Configuration configuration, ConfigurationObjectIndex level = ConfigurationObjectIndex.Main)
          where TList : IListObject 
          => configuration.GetEntityIdCollection(level).ListObjects.Cast<TList>().ToList();

        /// <summary>
        /// Removes every entity id from the collection returned for the index, keeping the
        /// collection object itself.
        /// </summary>
        public static void ClearSelectedIndex(this Configuration configuration, ConfigurationObjectIndex configurationObjectIndex)
            => configuration.GetEntityIdCollection(configurationObjectIndex).EntityIds.Clear();

        public static bool IndexUsesSelectionOrQueryDefinition(this Configuration configuration, ConfigurationObjectIndex configurationObjectIndex)
        {
            // The index's underlying enum value, cast to byte, is the key under which the settings
            // keep that collection's select-via option.
            var selectVia = configuration.Settings.GetSelectViaOptionName((byte)configurationObjectIndex);
            // True only when the option name equals the Selections or QueryDefinitions name; any
            // other name, including null, gives false.
            return selectVia == BestmixSelectViaOptions.Selections.Name || selectVia == BestmixSelectViaOptions.QueryDefinitions.Name;
        }

        public static string GetDomainTypeNameForIndex(this Configuration configuration, ConfigurationObjectIndex configurationObjectIndex)
            => configuration.GetEntityIdCollection(configurationObjectIndex)?.DomainTypeName;
    }
}
