/*
 * Declares the columns of the formula analysis grid as keys. Each key has a default caption and
 * may carry GridFieldSetting tags that name the domain types it belongs to. Through
 * BestmixGridFieldKey.Initialize, untagged keys get General and appear for every domain type,
 * while tagged keys appear only for the types they name. GetAllForRation, GetAllForRecipe and
 * GetAllForProduct each pass one BestmixDomainType to that filter. Every tagged key here includes
 * Recipe, so GetAllForRecipe returns every key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainTypes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys;

public sealed class FormulaAnalysisGridFieldKey : BestmixGridFieldKey
{
    #region System values

    /// <summary>
    /// Code through Value carry no GridFieldSetting, so they fall back to General and are listed
    /// for Ration, Recipe and Product alike.
    /// </summary>
    [DefaultTranslation("Code")]
    public static FormulaAnalysisGridFieldKey Code;

    [DefaultTranslation("Description")]
    public static FormulaAnalysisGridFieldKey Descr;

    [DefaultTranslation("Extended description")]
    public static FormulaAnalysisGridFieldKey ExtDescr;

    [DefaultTranslation("Unit")]
    public static FormulaAnalysisGridFieldKey Unit;

    [DefaultTranslation("Type")]
    public static FormulaAnalysisGridFieldKey Type;

    [DefaultTranslation("Value*")]
    public static FormulaAnalysisGridFieldKey ValueStar;

    [DefaultTranslation("Value")]
    public static FormulaAnalysisGridFieldKey Value;

    /// <summary>
    /// ProductValue through HistoricalProductValue are tagged Recipe only, so GetAllForRation and
    /// GetAllForProduct leave them out.
    /// </summary>
    [DefaultTranslation("Product value")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey ProductValue;

    [DefaultTranslation("Diff product (%)")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey ProductDiffPercentAnalysis;

    [DefaultTranslation("Diff product (abs)")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey ProductDiffAbsAnalysis;

    [DefaultTranslation("Historical product value")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey HistoricalProductValue;

    /// <summary>
    /// Use through UpperLimit are untagged again and count among the 15 General keys in this class.
    /// </summary>
    [DefaultTranslation("Use")]
    public static FormulaAnalysisGridFieldKey Use;

    [DefaultTranslation("Minimum")]
    public static FormulaAnalysisGridFieldKey Min;

    [DefaultTranslation("Maximum")]
    public static FormulaAnalysisGridFieldKey Max;

    [DefaultTranslation("Target")]
    public static FormulaAnalysisGridFieldKey Target;

    [DefaultTranslation("Lower limit")]
    public static FormulaAnalysisGridFieldKey LowerLimit;

    [DefaultTranslation("Upper limit")]
    public static FormulaAnalysisGridFieldKey UpperLimit;

    /// <summary>
    /// Tagged Recipe and Product but not Ration, so GetAllForRation omits SwingMin and SwingMax
    /// while GetAllForProduct includes them.
    /// </summary>
    [DefaultTranslation("Swing min")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Product))]
    public static FormulaAnalysisGridFieldKey SwingMin;

    [DefaultTranslation("Swing max")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Product))]
    public static FormulaAnalysisGridFieldKey SwingMax;

    /// <summary>
    /// RootMin and RootMax appear only in the recipe list.
    /// </summary>
    [DefaultTranslation("Root min")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey RootMin;

    [DefaultTranslation("Root max")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey RootMax;

    /// <summary>
    /// The guaranteed limits share the Recipe and Product tags of SwingMin.
    /// </summary>
    [DefaultTranslation("Minimum guaranteed")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Product))]
    public static FormulaAnalysisGridFieldKey MinimumGuaranteed;

    [DefaultTranslation("Maximum guaranteed")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Product))]
    public static FormulaAnalysisGridFieldKey MaximumGuaranteed;

    /// <summary>
    /// LimitType is Recipe only, whereas AnalysisMethod below adds Product.
    /// </summary>
    [DefaultTranslation("Limit type")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey LimitType;

    [DefaultTranslation("Analysis method")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Product))]
    public static FormulaAnalysisGridFieldKey AnalysisMethod;

    /// <summary>
    /// DiffAbs and DiffPercent have no tag and belong to the General keys, even though they sit
    /// between tagged ones.
    /// </summary>
    [DefaultTranslation("Difference abs")]
    public static FormulaAnalysisGridFieldKey DiffAbs;

    [DefaultTranslation("Difference %")]
    public static FormulaAnalysisGridFieldKey DiffPercent;

    /// <summary>
    /// Cost/unit, From, Till and Remark are the only keys tagged with all three domain types. In
    /// the three GetAllFor lists this gives the same result as an untagged key, though the set
    /// holds the three names instead of General.
    /// </summary>
    [DefaultTranslation("Cost/unit")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(BestmixDomainType.Product))]
    public static FormulaAnalysisGridFieldKey CostPerUnit;

    /// <summary>
    /// StdCostPerUnit keeps Recipe only, so it drops out of the ration and product lists, which
    /// still show CostPerUnit.
    /// </summary>
    [DefaultTranslation("Std. cost/unit", "Standardized cost/unit")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey StdCostPerUnit;

    [DefaultTranslation("From")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(BestmixDomainType.Product))]
    public static FormulaAnalysisGridFieldKey From;

    [DefaultTranslation("Till")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(BestmixDomainType.Product))]
    public static FormulaAnalysisGridFieldKey Till;

    /// <summary>
    /// The eight reference and previous solution keys, down to PrevSolValueDiff, are tagged Recipe
    /// and Ration, not Product.
    /// </summary>
    [DefaultTranslation("Reference value*")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaAnalysisGridFieldKey RefValueStar;

    [DefaultTranslation("Reference value* difference")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaAnalysisGridFieldKey RefValueStarDiff;

    [DefaultTranslation("Reference value")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaAnalysisGridFieldKey RefValue;

    [DefaultTranslation("Reference value difference")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaAnalysisGridFieldKey RefValueDiff;

    [DefaultTranslation("Previous solution value*")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaAnalysisGridFieldKey PrevSolValueStar;

    [DefaultTranslation("Previous solution value* difference")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaAnalysisGridFieldKey PrevSolValueStarDiff;

    [DefaultTranslation("Previous solution value")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaAnalysisGridFieldKey PrevSolValue;

    [DefaultTranslation("Previous solution value difference")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaAnalysisGridFieldKey PrevSolValueDiff;

    /// <summary>
    /// SubOptimal shares the Recipe and Ration tags of the keys above.
    /// </summary>
    [DefaultTranslation("Suboptimal")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaAnalysisGridFieldKey SubOptimal;

    /// <summary>
    /// RI and PercentageRI are Recipe only.
    /// </summary>
    [DefaultTranslation("RI")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey RI;

    [DefaultTranslation("% RI")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaAnalysisGridFieldKey PercentageRI;

    [DefaultTranslation("Remark")]
    [GridFieldSetting(nameof(BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(BestmixDomainType.Product))]
    public static FormulaAnalysisGridFieldKey Remark;
    #endregion

    /// <summary>
    /// Typed wrapper over the framework's generic lookup by name.
    /// </summary>
    public static FormulaAnalysisGridFieldKey GetByName(string name)
    {
        return GetByName<FormulaAnalysisGridFieldKey>(name);
    }

    /// <summary>
    /// The 15 untagged keys plus the 13 keys tagged Ration pass the filter.
    /// </summary>
    public static List<FormulaAnalysisGridFieldKey> GetAllForRation()
    {
        return GetAllForDomainType<FormulaAnalysisGridFieldKey>(BestmixDomainType.Ration);
    }

    /// <summary>
    /// Every key passes: the 15 untagged ones through General and the 28 tagged ones because each
    /// of their tag sets includes Recipe.
    /// </summary>
    public static List<FormulaAnalysisGridFieldKey> GetAllForRecipe()
    {
        return GetAllForDomainType<FormulaAnalysisGridFieldKey>(BestmixDomainType.Recipe);
    }

    /// <summary>
    /// The 15 untagged keys plus the 9 keys tagged Product pass, while the reference and previous
    /// solution keys do not.
    /// </summary>
    public static List<FormulaAnalysisGridFieldKey> GetAllForProduct()
    {
        return GetAllForDomainType<FormulaAnalysisGridFieldKey>(BestmixDomainType.Product);
    }
};
