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
/// Top-level formula tabs. Tabs with no TabSetting are taken here to apply to every formula type,
/// while TabSetting limits a tab to the types it lists.
/// </summary>
public class FormulaTabKey : BestmixTabKey
{
    [EnumField(DisplaySequence = 1, TitleTranslations = @"General")]
    public static FormulaTabKey General;

    [EnumField(DisplaySequence = 2, TitleTranslations = @"Parameters")]
    public static FormulaTabKey Parameters;

    [EnumField(DisplaySequence = 3, TitleTranslations = @"Composition")]
    public static FormulaTabKey Composition;

    [EnumField(DisplaySequence = 4, TitleTranslations = @"Consolidated composition")]
    public static FormulaTabKey Consolidated;

    [EnumField(DisplaySequence = 5, TitleTranslations = @"Internal constraints")]
    public static FormulaTabKey InternalConstraints;

    [EnumField(DisplaySequence = 6, TitleTranslations = @"Consolidated internal constraints")]
    public static FormulaTabKey ConsolidatedInternalConstraints;

    [EnumField(DisplaySequence = 7, TitleTranslations = @"Consolidated external constraints")]
    public static FormulaTabKey ExternalConstraints;

    [EnumField(DisplaySequence = 8, TitleTranslations = @"Swing"), TabSetting(Name_BestmixDomainType.Recipe)]
    public static FormulaTabKey Swing;

    [EnumField(DisplaySequence = 9, TitleTranslations = @"Cost constraints"), TabSetting(Name_BestmixDomainType.Recipe)]
    public static FormulaTabKey CostConstraints;

    [EnumField(DisplaySequence = 10, TitleTranslations = @"Nutrient deviation"), TabSetting(Name_BestmixDomainType.Recipe)]
    public static FormulaTabKey NutrientDeviation;

    [EnumField(DisplaySequence = 11, TitleTranslations = @"GHS"), TabSetting(Name_BestmixDomainType.Recipe, Name_BestmixDomainType.Product)]
    public static FormulaTabKey GHS;

    [EnumField(DisplaySequence = 12, TitleTranslations = @"Servings"), TabSetting(Name_BestmixDomainType.Recipe, Name_BestmixDomainType.Product)]
    public static FormulaTabKey Servings;

    [EnumField(DisplaySequence = 13, TitleTranslations = @"General constraints"), TabSetting(Name_BestmixDomainType.Ration)]
    public static FormulaTabKey GeneralConstraints;

    [EnumField(DisplaySequence = 14, TitleTranslations = @"Allergens"), TabSetting(Name_BestmixDomainType.Recipe, Name_BestmixDomainType.Product)]
    public static FormulaTabKey Allergens;

    [EnumField(DisplaySequence = 15, TitleTranslations = @"Claims"), TabSetting(Name_BestmixDomainType.Recipe, Name_BestmixDomainType.Product)]
    public static FormulaTabKey Claims;

    [EnumField(DisplaySequence = 16, TitleTranslations = @"Product masters"), TabSetting(Name_BestmixDomainType.Recipe)]
    public static FormulaTabKey ProductMasters;

    [EnumField(DisplaySequence = 17, TitleTranslations = @"Declaration"), TabSetting(Name_BestmixDomainType.Recipe, Name_BestmixDomainType.Product, Name_BestmixDomainType.Configuration)]
    public static FormulaTabKey Declaration;

    /// <summary>
    /// Fractional sequences place these two tabs between Declaration (17) and Framework (18)
    /// without renumbering the tabs after them.
    /// </summary>
    [EnumField(DisplaySequence = 17.1, TitleTranslations = @"Packaging sets"), TabSetting(Name_BestmixDomainType.Recipe)]
    public static FormulaTabKey PackagingSets;

    [EnumField(DisplaySequence = 17.2, TitleTranslations = @"Packaging"), TabSetting(Name_BestmixDomainType.Product)]
    public static FormulaTabKey Packaging;

    [EnumField(DisplaySequence = 18, TitleTranslations = @"Framework"), TabSetting(Name_BestmixDomainType.Recipe)]
    public static FormulaTabKey Framework;

    [EnumField(DisplaySequence = 19, TitleTranslations = @"Loading sheet"), TabSetting(Name_BestmixDomainType.Recipe, Name_BestmixDomainType.Ration)]
    public static FormulaTabKey LoadingSheet;

    [EnumField(DisplaySequence = 20, TitleTranslations = @"Feeding sheet"), TabSetting(Name_BestmixDomainType.Ration)]
    public static FormulaTabKey FeedingSheet;

    [EnumField(DisplaySequence = 21, TitleTranslations = @"Communication status"), TabSetting(Name_BestmixDomainType.Product)]
    public static FormulaTabKey CommunicationStatus;

    [EnumField(DisplaySequence = 22, TitleTranslations = @"Approval status"), TabSetting(Name_BestmixDomainType.Product)]
    public static FormulaTabKey ApprovalStatus;

    [EnumField(DisplaySequence = 23, TitleTranslations = @"Measures"), TabSetting(Name_BestmixDomainType.Recipe, Name_BestmixDomainType.Product)]
    public static FormulaTabKey Measures;

    [EnumField(DisplaySequence = 24, TitleTranslations = @"Library"), TabSetting(Name_BestmixDomainType.Recipe, Name_BestmixDomainType.Product)]
    public static FormulaTabKey Library;

    /// <summary>
    /// Links is the only tab that lists Configuration as well as Recipe, Product and Ration.
    /// </summary>
    [EnumField(DisplaySequence = 25, TitleTranslations = @"Links"), TabSetting(Name_BestmixDomainType.Recipe, Name_BestmixDomainType.Product, Name_BestmixDomainType.Ration,
    Name_BestmixDomainType.Configuration)]
    public static FormulaTabKey Links;

    public static FormulaTabKey GetByName(string name)
    {
        return NorrorelEnum.GetByName<FormulaTabKey>(name);
    }

    /// <summary>
    /// Same as the concentrate list but without GeneralConstraints, the one Ration-only tab apart
    /// from FeedingSheet.
    /// </summary>
    public static List<FormulaTabKey> GetAllForNonConcentrate()
    {
        return GetAllForDomainType<FormulaTabKey>(BestmixDomainType.Ration).Except(new List<FormulaTabKey> {GeneralConstraints}).ToList();
    }

    public static List<FormulaTabKey> GetAllForConcentrate()
    {
        return GetAllForDomainType<FormulaTabKey>(BestmixDomainType.Ration);
    }

    public static List<FormulaTabKey> GetAllForRecipe()
    {
        return GetAllForDomainType<FormulaTabKey>(BestmixDomainType.Recipe);
    }

    public static List<FormulaTabKey> GetAllForProduct()
    {
        return GetAllForDomainType<FormulaTabKey>(BestmixDomainType.Product);
    }

    /// <summary>
    /// A fixed list of five tabs that ignores TabSetting; this order is the returned order and does
    /// not come from DisplaySequence.
    /// </summary>
    public static List<FormulaTabKey> GetAllForPostProcessing()
    {
        return new List<FormulaTabKey>
        {
            General, Parameters, Composition, Declaration, Links,
        };
    }

    /// <summary>
    /// Only the General tab is read-only.
    /// </summary>
    public override bool IsReadOnly => Name == General.Name;
}
