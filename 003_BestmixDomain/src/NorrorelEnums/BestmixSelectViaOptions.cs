/*
 * Defines how the items of a configuration object collection are chosen: directly as recipes,
 * rations or ingredients, or indirectly through saved selections or query definitions. The static
 * helpers map a domain type name to its option. They also fill the per-index option names in the
 * configuration settings, for all five object collections or for one index. A final helper reports
 * whether any index selected through selections or query definitions is flagged to save its
 * selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.NorrorelEnums;

public sealed class BestmixSelectViaOptions : NorrorelEnum, IHasTranslateToken
{
    #region Enumerator members
    [DefaultTranslation("Recipes")]
    public static BestmixSelectViaOptions Recipes;
    [DefaultTranslation("Rations")]
    public static BestmixSelectViaOptions Rations;
    [DefaultTranslation("Ingredients")]
    public static BestmixSelectViaOptions Ingredients;
    [DefaultTranslation("Selections")]
    public static BestmixSelectViaOptions Selections;
    [DefaultTranslation("Query definitions")]
    public static BestmixSelectViaOptions QueryDefinitions;

    /// <summary>
    /// The expression body builds a new list on every access, holding the Recipe, Ration and
    /// Ingredient domain type names. Only collections of these types get a select-via option in the
    /// methods below.
    /// </summary>
    public static List<string> ApplicableDomainTypeNames
        => [BestmixDomainType.Recipe.Name, BestmixDomainType.Ration.Name, BestmixDomainType.Ingredient.Name];
    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// A settable display order on the instance, alongside the attribute-driven members.
    /// </summary>
    public double? DisplaySequence { get; set; }

    #region Get methods

    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static BestmixSelectViaOptions GetByName(string name) { return (GetByName<BestmixSelectViaOptions>(name)); }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static List<BestmixSelectViaOptions> GetAll() { return (GetAll<BestmixSelectViaOptions>()); }
    #endregion

    #region Public methods
    /// <summary>
    /// The result always ends with Selections and QueryDefinitions after the one direct option. For
    /// example, "Ration" yields [Rations, Selections, QueryDefinitions].
    /// </summary>
    public static List<BestmixSelectViaOptions> GetSelectViaOptionsForDomainTypeName(string typeName)
    {
        var items = new List<BestmixSelectViaOptions>();
        // The match is against literal strings, so these must stay equal to the names listed in
        // ApplicableDomainTypeNames. The callers below check that list first and then reach this
        // switch.
        switch (typeName)
        {
            case "Recipe":
                items.Add(Recipes);
                break;
            case "Ration":
                items.Add(Rations);
                break;
            case "Ingredient":
                items.Add(Ingredients);
                break;
            // A null or unrecognised type name throws rather than returning an empty list.
            default:
                throw new NotImplementedException($"Unknown typeName '{typeName}' for {nameof(BestmixSelectViaOptions)} !");
        }
        items.Add(Selections);
        items.Add(QueryDefinitions);
        return items;
    }

    /// <summary>
    /// Single-value counterpart of the list method above, with the same literal matching. Unknown
    /// or null names throw NotImplementedException.
    /// </summary>
    public static BestmixSelectViaOptions GetSelectViaOptionForDomainTypeName(string typeName)
    {
        switch (typeName)
        {
            case "Recipe":
                return Recipes;
            case "Ration":
                return Rations;
            case "Ingredient":
                return Ingredients;
            default:
                throw new NotImplementedException($"Unknown typeName '{typeName}' for {nameof(BestmixSelectViaOptions)} !");
        }
    }

    /// <summary>
    /// Returns true when the name picks items directly (Recipes, Rations or Ingredients), or when
    /// the name is empty per the framework IsNullOrEmpty extension. Selections and QueryDefinitions
    /// give false.
    /// </summary>
    public static bool SelectViaItems(string selectViaItemsName)
    {
        return selectViaItemsName == Recipes.Name ||
               selectViaItemsName == Rations.Name ||
               selectViaItemsName == Ingredients.Name ||
               selectViaItemsName.IsNullOrEmpty();
    }

    /// <summary>
    /// Fills the option name for each of the five object collections whose domain type is
    /// applicable. Slots for missing collections or other types keep their current value.
    /// </summary>
    public static void SetDefaultSelectViaOptionNames(Configuration configuration)
    {
        // Settings is created first because the assignments below write into it.
        if (configuration.Settings is null) configuration.Settings = new ConfigurationSettings();

        // The `?.` turns a missing collection into a null type name. List.Contains(null) is false
        // for this list, so that slot is skipped instead of reaching the throwing lookup. A Recipe
        // collection therefore gets Recipes.Name.
        if (ApplicableDomainTypeNames.Contains(configuration.Selections
                .ObjectCollection1?.DomainTypeName))
            configuration.Settings.SelectViaOptionMainName
                = GetSelectViaOptionForDomainTypeName(
                        configuration.Selections
                            .ObjectCollection1?.DomainTypeName)?
                    .Name;
        // The same pattern repeats for collections 2 to 5, each one writing only its own setting.
        if (ApplicableDomainTypeNames.Contains(configuration.Selections
                .ObjectCollection2?.DomainTypeName))
            configuration.Settings.SelectViaOption2Name
                = GetSelectViaOptionForDomainTypeName(
                        configuration.Selections
                            .ObjectCollection2?.DomainTypeName)?
                    .Name;

        if (ApplicableDomainTypeNames.Contains(configuration.Selections
                .ObjectCollection3?.DomainTypeName))
            configuration.Settings.SelectViaOption3Name
                = GetSelectViaOptionForDomainTypeName(
                        configuration.Selections
                            .ObjectCollection3?.DomainTypeName)?
                    .Name;
        if (ApplicableDomainTypeNames.Contains(configuration.Selections
                .ObjectCollection4?.DomainTypeName))
            configuration.Settings.SelectViaOption4Name
                = GetSelectViaOptionForDomainTypeName(
                        configuration.Selections
                            .ObjectCollection4?.DomainTypeName)?
                    .Name;
        if (ApplicableDomainTypeNames.Contains(configuration.Selections
                .ObjectCollection5?.DomainTypeName))
            configuration.Settings.SelectViaOption5Name
                = GetSelectViaOptionForDomainTypeName(
                        configuration.Selections
                            .ObjectCollection5?.DomainTypeName)?
                    .Name;
    }

    /// <summary>
    /// Single-index variant of SetDefaultSelectViaOptionNames. Unlike that method, it does not
    /// create Settings, so Settings must already exist when an applicable collection is found.
    /// </summary>
    public static void SetDefaultSelectionViaOptionNameForIndex(Configuration configuration, ConfigurationObjectIndex index)
    {
        var entityIdCollection = configuration.GetEntityIdCollection(index);

        // Returns early when the collection is null or its type is not Recipe, Ration or
        // Ingredient, which leaves the setting untouched.
        if (!ApplicableDomainTypeNames.Contains(entityIdCollection?.DomainTypeName))
            return;

        var selectionViaOptionName = GetSelectViaOptionForDomainTypeName(entityIdCollection.DomainTypeName)?.Name;
        // Maps each of the five known indexes to its own setting. Any other enum value throws
        // after the lookup has already run.
        switch (index)
        {
            case ConfigurationObjectIndex.Main:
                configuration.Settings.SelectViaOptionMainName = selectionViaOptionName;
                break;
            case ConfigurationObjectIndex.Index2:
                configuration.Settings.SelectViaOption2Name = selectionViaOptionName;
                break;
            case ConfigurationObjectIndex.Index3:
                configuration.Settings.SelectViaOption3Name = selectionViaOptionName;
                break;
            case ConfigurationObjectIndex.Index4:
                configuration.Settings.SelectViaOption4Name = selectionViaOptionName;
                break;
            case ConfigurationObjectIndex.Index5:
                configuration.Settings.SelectViaOption5Name = selectionViaOptionName;
                break;
            default:
                throw new NotImplementedException($"Enum case {index}");
        }
    }

    /// <summary>
    /// Checks Main and then indexes 2 to 5 in order, and returns true at the first index that
    /// qualifies. An index qualifies when its collection type is applicable, its option is
    /// Selections or QueryDefinitions, and its flag is true. For example, a Recipe collection at
    /// Index3 with QueryDefinitions and {Index3: true} returns true, while the same index with
    /// Recipes is skipped.
    /// </summary>
    public static bool AnySaveSelectionSetForSelectViaSelectionOrQueryDefinitionSet(Configuration configuration, Dictionary<ConfigurationObjectIndex, bool> saveSelectionFlagByObjectIndex)
    {
        if (ApplicableDomainTypeNames.Contains(configuration.Selections.ObjectCollection1?.DomainTypeName))
        {
            if (configuration.Settings.SelectViaOptionMainName == Selections.Name ||
                configuration.Settings.SelectViaOptionMainName == QueryDefinitions.Name)
            {
                // GetValueOrDefault treats an index missing from the dictionary as false.
                if (saveSelectionFlagByObjectIndex.GetValueOrDefault(ConfigurationObjectIndex.Main)) return true;
            }
        }

        if (ApplicableDomainTypeNames.Contains(configuration.Selections.ObjectCollection2?.DomainTypeName))
        {
            if (configuration.Settings.SelectViaOption2Name == Selections.Name ||
                configuration.Settings.SelectViaOption2Name == QueryDefinitions.Name)
            {
                if (saveSelectionFlagByObjectIndex.GetValueOrDefault(ConfigurationObjectIndex.Index2)) return true;
            }
        }

        if (ApplicableDomainTypeNames.Contains(configuration.Selections.ObjectCollection3?.DomainTypeName))
        {
            if (configuration.Settings.SelectViaOption3Name == Selections.Name ||
                configuration.Settings.SelectViaOption3Name == QueryDefinitions.Name)
            {
                if (saveSelectionFlagByObjectIndex.GetValueOrDefault(ConfigurationObjectIndex.Index3)) return true;
            }
        }

        if (ApplicableDomainTypeNames.Contains(configuration.Selections.ObjectCollection4?.DomainTypeName))
        {
            if (configuration.Settings.SelectViaOption4Name == Selections.Name ||
                configuration.Settings.SelectViaOption4Name == QueryDefinitions.Name)
            {
                if (saveSelectionFlagByObjectIndex.GetValueOrDefault(ConfigurationObjectIndex.Index4)) return true;
            }
        }

        if (ApplicableDomainTypeNames.Contains(configuration.Selections.ObjectCollection5?.DomainTypeName))
        {
            if (configuration.Settings.SelectViaOption5Name == Selections.Name ||
                configuration.Settings.SelectViaOption5Name == QueryDefinitions.Name)
            {
                if (saveSelectionFlagByObjectIndex.GetValueOrDefault(ConfigurationObjectIndex.Index5)) return true;
            }
        }

        // Reached when no index qualifies, including when the dictionary is empty.
        return false;
    }
    #endregion
}
