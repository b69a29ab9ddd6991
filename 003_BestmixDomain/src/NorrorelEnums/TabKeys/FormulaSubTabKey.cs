#region

using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainTypes;

#endregion

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

/// <summary>
/// Sub-tabs of the formula tabs; each field names its parent tab through ParentTab, and a sub-tab
/// is offered only when that parent tab applies to the formula type.
/// </summary>
public sealed class FormulaSubTabKey : BestmixTabKey
{
    #region Parameters
    
    /// <summary>
    /// DisplaySequence runs 1 to 27 across all parent tabs, so the order within one parent tab
    /// follows the order of the whole list.
    /// </summary>
    [EnumField(DisplaySequence = 1, TitleTranslations = @"Input parameters"), ParentTab(Name_FormulaTabKey.Parameters)]
    public static FormulaSubTabKey InputParameters;

    [EnumField(DisplaySequence = 2, TitleTranslations = @"Result parameters"), ParentTab(Name_FormulaTabKey.Parameters)]
    public static FormulaSubTabKey ResultParameters;

    [EnumField(DisplaySequence = 3, TitleTranslations = @"Settings"), ParentTab(Name_FormulaTabKey.Parameters)]
    public static FormulaSubTabKey ParameterSettings;
    #endregion
    
    #region InternalConstraints

    [EnumField(DisplaySequence = 4, TitleTranslations = @"Sum"), ParentTab(Name_FormulaTabKey.InternalConstraints)]
    public static FormulaSubTabKey InternalConstraintsSum;

    [EnumField(DisplaySequence = 5, TitleTranslations = @"Ratio"), ParentTab(Name_FormulaTabKey.InternalConstraints)]
    public static FormulaSubTabKey InternalConstraintsRatio;

    [EnumField(DisplaySequence = 6, TitleTranslations = @"Combination"), ParentTab(Name_FormulaTabKey.InternalConstraints)]
    public static FormulaSubTabKey InternalConstraintsCombination;

    [EnumField(DisplaySequence = 7, TitleTranslations = @"Nutrient contribution"), ParentTab(Name_FormulaTabKey.InternalConstraints)]
    public static FormulaSubTabKey InternalConstraintsNutrientContribution;
    #endregion

    #region ConsolidatedInternalConstraints

    [EnumField(DisplaySequence = 8, TitleTranslations = @"Sum"), ParentTab(Name_FormulaTabKey.ConsolidatedInternalConstraints)]
    public static FormulaSubTabKey ConsolidatedInternalConstraintsSum;

    [EnumField(DisplaySequence = 9, TitleTranslations = @"Ratio"), ParentTab(Name_FormulaTabKey.ConsolidatedInternalConstraints)]
    public static FormulaSubTabKey ConsolidatedInternalConstraintsRatio;
    #endregion
    
    #region ExternalConstraints

    [EnumField(DisplaySequence = 10, TitleTranslations = @"Sum"), ParentTab(Name_FormulaTabKey.ExternalConstraints)]
    public static FormulaSubTabKey ExternalConstraintsSum;

    [EnumField(DisplaySequence = 11, TitleTranslations = @"Ratio"), ParentTab(Name_FormulaTabKey.ExternalConstraints)]
    public static FormulaSubTabKey ExternalConstraintsRatio;

    [EnumField(DisplaySequence = 12, TitleTranslations = @"Combination"), ParentTab(Name_FormulaTabKey.ExternalConstraints)]
    public static FormulaSubTabKey ExternalConstraintsCombination;
    #endregion
    
    #region Swing

    [EnumField(DisplaySequence = 13, TitleTranslations = @"Materials"), ParentTab(Name_FormulaTabKey.Swing)]
    public static FormulaSubTabKey Materials;

    [EnumField(DisplaySequence = 14, TitleTranslations = @"Nutrients"), ParentTab(Name_FormulaTabKey.Swing)]
    public static FormulaSubTabKey Nutrients;

    [EnumField(DisplaySequence = 15, TitleTranslations = @"Ingredients sum"), ParentTab(Name_FormulaTabKey.Swing)]
    public static FormulaSubTabKey IngredientsSum;
    #endregion
    
    #region Declaration

    [EnumField(DisplaySequence = 16, TitleTranslations = @"Settings"), ParentTab(Name_FormulaTabKey.Declaration)]
    public static FormulaSubTabKey DeclarationSettings;

    [EnumField(DisplaySequence = 17, TitleTranslations = @"Recipe declaration"), ParentTab(Name_FormulaTabKey.Declaration)]
    public static FormulaSubTabKey RecipeDeclaration;

    [EnumField(DisplaySequence = 18, TitleTranslations = @"List of ingredients"), ParentTab(Name_FormulaTabKey.Declaration)]
    public static FormulaSubTabKey ListOfIngredients;

    /// <summary>
    /// Only this sub-tab carries its own TabSetting, so it is limited to recipes on top of the
    /// limit that comes from its Declaration parent.
    /// </summary>
    [EnumField(DisplaySequence = 19, TitleTranslations = @"Recipe labels"), ParentTab(Name_FormulaTabKey.Declaration), TabSetting(Name_BestmixDomainType.Recipe)]
    public static FormulaSubTabKey RecipeLabels;
    #endregion

    #region LoadingSheet

    [EnumField(DisplaySequence = 20, TitleTranslations = @"Options"), ParentTab(Name_FormulaTabKey.LoadingSheet)]
    public static FormulaSubTabKey LoadingSheetOptions;

    [EnumField(DisplaySequence = 21, TitleTranslations = @"Composition"), ParentTab(Name_FormulaTabKey.LoadingSheet)]
    public static FormulaSubTabKey LoadingSheetComposition;
    #endregion
    
    #region FeedingSheet

    [EnumField(DisplaySequence = 22, TitleTranslations = @"Options"), ParentTab(Name_FormulaTabKey.FeedingSheet)]
    public static FormulaSubTabKey FeedingSheetOptions;

    [EnumField(DisplaySequence = 23, TitleTranslations = @"Composition"), ParentTab(Name_FormulaTabKey.FeedingSheet)]
    public static FormulaSubTabKey FeedingSheetComposition;
    #endregion
    
    #region CostConstraints

    [EnumField(DisplaySequence = 24, TitleTranslations = @"Materials"), ParentTab(Name_FormulaTabKey.CostConstraints)]
    public static FormulaSubTabKey CostConstraintsMaterials;

    [EnumField(DisplaySequence = 25, TitleTranslations = @"Nutrients"), ParentTab(Name_FormulaTabKey.CostConstraints)]
    public static FormulaSubTabKey CostConstraintsNutrients;
    #endregion
    
    #region PackagingSets
    [EnumField(DisplaySequence = 26, TitleTranslations = @"General"), ParentTab(Name_FormulaTabKey.PackagingSets)]
    public static FormulaSubTabKey PackagingSetsGeneral;
    
    [EnumField(DisplaySequence = 27, TitleTranslations = @"Packaging"), ParentTab(Name_FormulaTabKey.PackagingSets)]
    public static FormulaSubTabKey Packaging;
    #endregion

    /// <summary>
    /// Looks a sub-tab up by its field name through NorrorelEnum.
    /// </summary>
    public static FormulaSubTabKey GetByName(string name)
    {
        return NorrorelEnum.GetByName<FormulaSubTabKey>(name);
    }

    /// <summary>
    /// Non-concentrates and concentrates both use the Ration type here, so the two lists are always
    /// the same.
    /// </summary>
    public static List<FormulaSubTabKey> GetAllForNonConcentrate()
    {
        return GetAllAvailableTabs(BestmixDomainType.Ration);
    }

    public static List<FormulaSubTabKey> GetAllForConcentrate()
    {
        return GetAllAvailableTabs(BestmixDomainType.Ration);
    }

    public static List<FormulaSubTabKey> GetAllForRecipe()
    {
        return GetAllAvailableTabs(BestmixDomainType.Recipe);
    }

    /// <summary>
    /// Gives the sub-tab that opens first for each parent tab, keyed by parent tab name. The
    /// Loading and Feeding sheet entries open on Composition, not Options, and the Packaging entry
    /// points to a sub-tab whose parent is PackagingSets.
    /// </summary>
    public static Dictionary<string, string> GetInitialDefaultSubTabsByParentTab()
    {
        return new Dictionary<string, string>
        {
            { Name_FormulaTabKey.Parameters, InputParameters.Name },
            { Name_FormulaTabKey.InternalConstraints, InternalConstraintsSum.Name },
            { Name_FormulaTabKey.ConsolidatedInternalConstraints, ConsolidatedInternalConstraintsSum.Name },
            { Name_FormulaTabKey.ExternalConstraints, ExternalConstraintsSum.Name },
            { Name_FormulaTabKey.Swing, Materials.Name },
            { Name_FormulaTabKey.Declaration, DeclarationSettings.Name },
            { Name_FormulaTabKey.LoadingSheet, LoadingSheetComposition.Name },
            { Name_FormulaTabKey.FeedingSheet, FeedingSheetComposition.Name },
            { Name_FormulaTabKey.CostConstraints, CostConstraintsMaterials.Name },
            { Name_FormulaTabKey.PackagingSets, Packaging.Name },
            { Name_FormulaTabKey.Packaging, Packaging.Name },
        };
    }

    /// <summary>
    /// Matches on the exact parent tab name; a name with no sub-tabs yields an empty list.
    /// </summary>
    public static List<FormulaSubTabKey> GetByParentTab(string parentTabKeyName)
    {
        return NorrorelEnum.GetAll<FormulaSubTabKey>().Where(x => x.ParentTabKeyName == parentTabKeyName).ToList();
    }

    /// <summary>
    /// Keeps a sub-tab only when its own domain type filter passes and its parent tab is also
    /// available for that type. For example, Swing is a recipe-only tab, so Materials is dropped
    /// for Ration.
    /// </summary>
    private static List<FormulaSubTabKey> GetAllAvailableTabs(NorrorelDomainType domainType)
    {
        var formulaSubtabs = GetAllForDomainType<FormulaSubTabKey>(domainType);
        // A hash set of names keeps each parent lookup cheap; the check is by name, not by
        // instance.
        var parentTabs = GetAllForDomainType<FormulaTabKey>(domainType)
            .Select(x => x.Name).ToHashSet();
        var result = new List<FormulaSubTabKey> { };
        // The loop keeps the order returned by GetAllForDomainType.
        foreach (var subtab in formulaSubtabs)
        {
            if (parentTabs.Contains(subtab.ParentTabKeyName)) result.Add(subtab);
        }

        return result;
    }

    /// <summary>
    /// These settings sub-tabs are shown read-only; the check compares names, not instances.
    /// </summary>
    public override bool IsReadOnly => Name == ParameterSettings.Name ||
                                       Name == DeclarationSettings.Name ||
                                       Name == PackagingSetsGeneral.Name;
}
