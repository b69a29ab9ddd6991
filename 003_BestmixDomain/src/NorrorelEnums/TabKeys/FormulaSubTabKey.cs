/*
 * Declares the sub-tabs that sit under formula tabs. Each static field carries a default caption,
 * a display sequence and, through ParentTab, the name of a FormulaTabKey field. The lists for each
 * domain type come from GetAllAvailableTabs, which keeps a sub-tab only when its parent tab is
 * also returned for the same domain type. Other helpers group sub-tabs by parent name and map each
 * parent to a starting sub-tab. IsReadOnly marks the settings-like sub-tabs.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainTypes;

#endregion

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

public sealed class FormulaSubTabKey : BestmixTabKey
{
    #region Parameters
    
    /// <summary>
    /// DisplaySequence numbers run from 1 to 27 across the whole class and do not restart for each
    /// parent. ParentTab uses nameof, so renaming a FormulaTabKey field is checked at compile time.
    /// </summary>
    [DefaultTranslation(@"Input parameters"), DisplaySequence(1), ParentTab(nameof(FormulaTabKey.Parameters))]
    public static FormulaSubTabKey InputParameters;

    [DefaultTranslation(@"Result parameters"), DisplaySequence(2), ParentTab(nameof(FormulaTabKey.Parameters))]
    public static FormulaSubTabKey ResultParameters;

    [DefaultTranslation(@"Settings"), DisplaySequence(3), ParentTab(nameof(FormulaTabKey.Parameters))]
    public static FormulaSubTabKey ParameterSettings;
    #endregion
    
    #region InternalConstraints

    [DefaultTranslation(@"Sum"), DisplaySequence(4), ParentTab(nameof(FormulaTabKey.InternalConstraints))]
    public static FormulaSubTabKey InternalConstraintsSum;

    [DefaultTranslation(@"Ratio"), DisplaySequence(5), ParentTab(nameof(FormulaTabKey.InternalConstraints))]
    public static FormulaSubTabKey InternalConstraintsRatio;

    [DefaultTranslation(@"Combination"), DisplaySequence(6), ParentTab(nameof(FormulaTabKey.InternalConstraints))]
    public static FormulaSubTabKey InternalConstraintsCombination;

    [DefaultTranslation(@"Nutrient contribution"), DisplaySequence(7), ParentTab(nameof(FormulaTabKey.InternalConstraints))]
    public static FormulaSubTabKey InternalConstraintsNutrientContribution;
    #endregion

    #region ConsolidatedInternalConstraints

    /// <summary>
    /// Uses the same captions, "Sum" and "Ratio", as the internal-constraint sub-tabs. Only the
    /// parent tab and the field name tell them apart.
    /// </summary>
    [DefaultTranslation(@"Sum"), DisplaySequence(8), ParentTab(nameof(FormulaTabKey.ConsolidatedInternalConstraints))]
    public static FormulaSubTabKey ConsolidatedInternalConstraintsSum;

    [DefaultTranslation(@"Ratio"), DisplaySequence(9), ParentTab(nameof(FormulaTabKey.ConsolidatedInternalConstraints))]
    public static FormulaSubTabKey ConsolidatedInternalConstraintsRatio;
    #endregion
    
    #region ExternalConstraints

    [DefaultTranslation(@"Sum"), DisplaySequence(10), ParentTab(nameof(FormulaTabKey.ExternalConstraints))]
    public static FormulaSubTabKey ExternalConstraintsSum;

    [DefaultTranslation(@"Ratio"), DisplaySequence(11), ParentTab(nameof(FormulaTabKey.ExternalConstraints))]
    public static FormulaSubTabKey ExternalConstraintsRatio;

    [DefaultTranslation(@"Combination"), DisplaySequence(12), ParentTab(nameof(FormulaTabKey.ExternalConstraints))]
    public static FormulaSubTabKey ExternalConstraintsCombination;
    #endregion
    
    #region Swing

    [DefaultTranslation(@"Materials"), DisplaySequence(13), ParentTab(nameof(FormulaTabKey.Swing))]
    public static FormulaSubTabKey Materials;

    [DefaultTranslation(@"Nutrients"), DisplaySequence(14), ParentTab(nameof(FormulaTabKey.Swing))]
    public static FormulaSubTabKey Nutrients;

    [DefaultTranslation(@"Ingredients sum"), DisplaySequence(15), ParentTab(nameof(FormulaTabKey.Swing))]
    public static FormulaSubTabKey IngredientsSum;
    #endregion
    
    #region Declaration

    [DefaultTranslation(@"Settings"), DisplaySequence(16), ParentTab(nameof(FormulaTabKey.Declaration))]
    public static FormulaSubTabKey DeclarationSettings;

    [DefaultTranslation(@"Recipe declaration"), DisplaySequence(17), ParentTab(nameof(FormulaTabKey.Declaration))]
    public static FormulaSubTabKey RecipeDeclaration;

    [DefaultTranslation(@"List of ingredients"), DisplaySequence(18), ParentTab(nameof(FormulaTabKey.Declaration))]
    public static FormulaSubTabKey ListOfIngredients;

    /// <summary>
    /// The only sub-tab here with a TabSetting; it names the Recipe domain type, and no other
    /// sub-tab carries one.
    /// </summary>
    [DefaultTranslation(@"Recipe labels"), DisplaySequence(19), ParentTab(nameof(FormulaTabKey.Declaration)), TabSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaSubTabKey RecipeLabels;
    #endregion

    #region LoadingSheet

    [DefaultTranslation(@"Options"), DisplaySequence(20), ParentTab(nameof(FormulaTabKey.LoadingSheet))]
    public static FormulaSubTabKey LoadingSheetOptions;

    [DefaultTranslation(@"Composition"), DisplaySequence(21), ParentTab(nameof(FormulaTabKey.LoadingSheet))]
    public static FormulaSubTabKey LoadingSheetComposition;
    #endregion
    
    #region FeedingSheet

    [DefaultTranslation(@"Options"), DisplaySequence(22), ParentTab(nameof(FormulaTabKey.FeedingSheet))]
    public static FormulaSubTabKey FeedingSheetOptions;

    [DefaultTranslation(@"Composition"), DisplaySequence(23), ParentTab(nameof(FormulaTabKey.FeedingSheet))]
    public static FormulaSubTabKey FeedingSheetComposition;
    #endregion
    
    #region CostConstraints

    [DefaultTranslation(@"Materials"), DisplaySequence(24), ParentTab(nameof(FormulaTabKey.CostConstraints))]
    public static FormulaSubTabKey CostConstraintsMaterials;

    [DefaultTranslation(@"Nutrients"), DisplaySequence(25), ParentTab(nameof(FormulaTabKey.CostConstraints))]
    public static FormulaSubTabKey CostConstraintsNutrients;
    #endregion
    
    #region PackagingSets
    [DefaultTranslation(@"General"), DisplaySequence(26), ParentTab(nameof(FormulaTabKey.PackagingSets))]
    public static FormulaSubTabKey PackagingSetsGeneral;
    
    [DefaultTranslation(@"Packaging"), DisplaySequence(27), ParentTab(nameof(FormulaTabKey.PackagingSets))]
    public static FormulaSubTabKey Packaging;
    #endregion

    /// <summary>
    /// Looks a sub-tab up by its field name through NorrorelEnum.
    /// </summary>
    public static FormulaSubTabKey GetByName(string name)
    {
        return NorrorelEnum.GetByName<FormulaSubTabKey>(name);
    }

    public static List<FormulaSubTabKey> GetAllForNonConcentrate()
    {
        // Uses the Ration domain type, so the result holds only sub-tabs whose parent
        // FormulaTabKey is returned for Ration.
        return GetAllAvailableTabs(BestmixDomainType.Ration);
    }

    public static List<FormulaSubTabKey> GetAllForConcentrate()
    {
        return GetAllAvailableTabs(BestmixDomainType.Ration);
    }

    public static List<FormulaSubTabKey> GetAllForRecipe()
    {
        // Filters by Recipe, which keeps sub-tabs under Recipe-tagged parents such as Swing,
        // CostConstraints and Declaration.
        return GetAllAvailableTabs(BestmixDomainType.Recipe);
    }

    /// <summary>
    /// Keys are FormulaTabKey field names taken with nameof, and values are sub-tab Name values. A
    /// new dictionary is built on each call, so callers can change it without affecting anyone
    /// else. The default is not always the lowest sequence: LoadingSheet starts on Composition
    /// (21), not Options (20). The PackagingSets and Packaging keys both map to Packaging.Name.
    /// </summary>
    public static Dictionary<string, string> GetInitialDefaultSubTabsByParentTab()
    {
        return new Dictionary<string, string>
        {
            { nameof(FormulaTabKey.Parameters), InputParameters.Name },
            { nameof(FormulaTabKey.InternalConstraints), InternalConstraintsSum.Name },
            { nameof(FormulaTabKey.ConsolidatedInternalConstraints), ConsolidatedInternalConstraintsSum.Name },
            { nameof(FormulaTabKey.ExternalConstraints), ExternalConstraintsSum.Name },
            { nameof(FormulaTabKey.Swing), Materials.Name },
            { nameof(FormulaTabKey.Declaration), DeclarationSettings.Name },
            { nameof(FormulaTabKey.LoadingSheet), LoadingSheetComposition.Name },
            { nameof(FormulaTabKey.FeedingSheet), FeedingSheetComposition.Name },
            { nameof(FormulaTabKey.CostConstraints), CostConstraintsMaterials.Name },
            { nameof(FormulaTabKey.PackagingSets), Packaging.Name },
            { nameof(FormulaTabKey.Packaging), Packaging.Name },
        };
    }

    public static List<FormulaSubTabKey> GetByParentTab(string parentTabKeyName)
    {
        // Compares names with string equality, so the match is exact and case-sensitive. No
        // domain-type filter is applied. An unknown or null name gives an empty list.
        return NorrorelEnum.GetAll<FormulaSubTabKey>().Where(x => x.ParentTabKeyName == parentTabKeyName).ToList();
    }

    private static List<FormulaSubTabKey> GetAllAvailableTabs(NorrorelDomainType domainType)
    {
        // Sub-tabs are first narrowed by their own tagging, such as the Recipe TabSetting on
        // RecipeLabels. Parents are then gathered as a set of names.
        var formulaSubtabs = GetAllForDomainType<FormulaSubTabKey>(domainType);
        // A HashSet makes each parent lookup in the loop below constant time.
        var parentTabs = GetAllForDomainType<FormulaTabKey>(domainType)
            .Select(x => x.Name).ToHashSet();
        var result = new List<FormulaSubTabKey> { };
        // Keeps the order returned by GetAllForDomainType. For example, if the parent set for a
        // type lacks Swing, then Materials, Nutrients and IngredientsSum are all dropped.
        foreach (var subtab in formulaSubtabs)
        {
            if (parentTabs.Contains(subtab.ParentTabKeyName)) result.Add(subtab);
        }

        return result;
    }

    /// <summary>
    /// Compares by Name rather than by reference. ParameterSettings, DeclarationSettings and
    /// PackagingSetsGeneral are the read-only sub-tabs.
    /// </summary>
    public override bool IsReadOnly => Name == ParameterSettings.Name ||
                                       Name == DeclarationSettings.Name ||
                                       Name == PackagingSetsGeneral.Name;
}
