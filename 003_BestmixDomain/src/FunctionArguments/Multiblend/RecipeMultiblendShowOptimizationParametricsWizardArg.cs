/*
 * Holds the values a parametrics wizard needs to describe one target: the current value, the
 * material or formula id, display text, two translate tokens, and an optional version, site,
 * customer and related material ids. Five constructors fill overlapping subsets of these, and
 * every property is read-only afterwards, so any value a constructor does not take stays null.
 * ToString builds a short caption from the id's type and the display text. Two static sets list
 * the column header names the wizard accepts, with and without price columns.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendShowOptimizationParametricsWizardArg
{
    /// <summary>
    /// Stored unrounded; readers get the rounded value through CurrentValue.
    /// </summary>
    private readonly double? _currentValue;

    /// <summary>
    /// Narrowest form: DisplayVersion, Site, Customer and OtherMaterialTypedIds stay null.
    /// </summary>
    public RecipeMultiblendShowOptimizationParametricsWizardArg(double? currentValue, NorrorelTypedId materialTypedId,
        string displayValue, NorrorelTranslateToken columnHeaderToken, NorrorelTranslateToken targetDisplayToken,
        string parametricsTarget)
    {
        _currentValue = currentValue;
        MaterialTypedId = materialTypedId;
        DisplayValue = displayValue;
        ColumnHeaderToken = columnHeaderToken;
        TargetDisplayToken = targetDisplayToken;
        ParametricsTarget = parametricsTarget;
    }

    /// <summary>
    /// Adds a display version, which ToString appends to the caption; Site, Customer and
    /// OtherMaterialTypedIds stay null.
    /// </summary>
    public RecipeMultiblendShowOptimizationParametricsWizardArg(double? currentValue, NorrorelTypedId materialTypedId,
        string displayValue, NorrorelTranslateToken columnHeaderToken, NorrorelTranslateToken targetDisplayToken,
        string parametricsTarget, int? displayVersion)
    {
        _currentValue = currentValue;
        MaterialTypedId = materialTypedId;
        DisplayValue = displayValue;
        ColumnHeaderToken = columnHeaderToken;
        TargetDisplayToken = targetDisplayToken;
        ParametricsTarget = parametricsTarget;
        DisplayVersion = displayVersion;
    }

    /// <summary>
    /// Adds a customer without a version, so ToString produces the short caption.
    /// </summary>
    public RecipeMultiblendShowOptimizationParametricsWizardArg(double? currentValue, NorrorelTypedId materialTypedId,
        string displayValue, NorrorelTranslateToken columnHeaderToken, NorrorelTranslateToken targetDisplayToken,
        string parametricsTarget, string customer)
    {
        _currentValue = currentValue;
        MaterialTypedId = materialTypedId;
        DisplayValue = displayValue;
        ColumnHeaderToken = columnHeaderToken;
        TargetDisplayToken = targetDisplayToken;
        ParametricsTarget = parametricsTarget;
        Customer = customer;
    }

    /// <summary>
    /// Sets both version and customer; Site and OtherMaterialTypedIds remain null.
    /// </summary>
    public RecipeMultiblendShowOptimizationParametricsWizardArg(double? currentValue, NorrorelTypedId materialTypedId,
        string displayValue, NorrorelTranslateToken columnHeaderToken, NorrorelTranslateToken targetDisplayToken,
        string parametricsTarget, int? displayVersion, string customer)
    {
        _currentValue = currentValue;
        MaterialTypedId = materialTypedId;
        DisplayValue = displayValue;
        ColumnHeaderToken = columnHeaderToken;
        TargetDisplayToken = targetDisplayToken;
        ParametricsTarget = parametricsTarget;
        Customer = customer;
        DisplayVersion = displayVersion;
    }

    /// <summary>
    /// The only constructor that sets Site and OtherMaterialTypedIds; derived classes that carry
    /// site data chain here.
    /// </summary>
    public RecipeMultiblendShowOptimizationParametricsWizardArg(double? currentValue, NorrorelTypedId materialTypedId,
        string displayValue, NorrorelTranslateToken columnHeaderToken, NorrorelTranslateToken targetDisplayToken,
        string parametricsTarget, int? displayVersion, string? site, string customer,
        IEnumerable<NorrorelTypedId>? otherMaterialTypedIds)
    {
        _currentValue = currentValue;
        MaterialTypedId = materialTypedId;
        DisplayValue = displayValue;
        ColumnHeaderToken = columnHeaderToken;
        TargetDisplayToken = targetDisplayToken;
        ParametricsTarget = parametricsTarget;
        Site = site;
        Customer = customer;
        DisplayVersion = displayVersion;
        OtherMaterialTypedIds = otherMaterialTypedIds;
    }

    /// <summary>
    /// Rounds to eight decimals on each read and passes null through; for example, 0.1234567891
    /// becomes 0.12345679. Math.Round without a mode rounds midpoints to the even digit.
    /// </summary>
    public double? CurrentValue => _currentValue == null ? _currentValue : Math.Round(_currentValue.Value, 8);

    public NorrorelTypedId MaterialTypedId { get; }

    /// <summary>
    /// Null when the caller supplies no related materials; only the widest constructor can set it.
    /// </summary>
    public IEnumerable<NorrorelTypedId>? OtherMaterialTypedIds { get; }

    public string DisplayValue { get; }

    public NorrorelTranslateToken ColumnHeaderToken { get; }

    public NorrorelTranslateToken TargetDisplayToken { get; }

    public string ParametricsTarget { get; }

    public int? DisplayVersion { get; }

    public string? Site { get; }

    public string Customer { get; }

    /// <summary>
    /// Picks the type word from the id: ingredient first, then product, and recipe for any other
    /// id. With DisplayVersion 3 the caption is '&lt;type&gt; - &lt;DisplayValue&gt; - &lt;version
    /// word&gt; 3'; with no version it is '&lt;type&gt; - &lt;DisplayValue&gt;'. ToLower uses the
    /// current culture.
    /// </summary>
    public override string ToString()
    {
        var posetionType = MaterialTypedId.IsIngredient() ? BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue :
            MaterialTypedId.IsProduct() ? BestmixDomainType.Product.TranslateToken.TokenTranslatedValue :
            BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue;
        if (DisplayVersion != null)
        {
            // The version word comes from the shared translate token, so its text follows the UI
            // language.
            return $"{posetionType.ToLower()} - {DisplayValue} - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {DisplayVersion.Value}";
        }

        return posetionType.ToLower() + " - " + DisplayValue;
    }

    /// <summary>
    /// Column header token names the wizard accepts: three price fields plus min, max, lower limit
    /// and upper limit from the general tokens and from both formula project grids, composition and
    /// analysis. Because it is a set, any names that coincide are kept once.
    /// </summary>
    public static HashSet<string> ValidColumnHeaderNames = new HashSet<string>
        {
            BestmixToken.Field_MarketPrice.Name,
            BestmixToken.Field_StockPrice.Name,
            BestmixToken.Field_ContractStockPrice.Name,
            NorrorelTranslateToken.Field_Min.Name,
            NorrorelTranslateToken.Field_Max.Name,
            BestmixToken.Field_LowerLimit.Name,
            BestmixToken.Field_UpperLimit.Name,

            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectCompositionGridFieldKey.Min.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectCompositionGridFieldKey.Max.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectCompositionGridFieldKey.LowerLimit.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectCompositionGridFieldKey.UpperLimit.TranslateToken.Name,

            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Min.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Max.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectAnalysisGridFieldKey.LowerLimit.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectAnalysisGridFieldKey.UpperLimit.TranslateToken.Name,
        };

    /// <summary>
    /// Same as ValidColumnHeaderNames without the three price names; a header added to one set
    /// without the other makes the two disagree on non-price columns.
    /// </summary>
    public static HashSet<string> ValidColumnHeaderNamesWithoutPrices = new HashSet<string>
        {
            NorrorelTranslateToken.Field_Min.Name,
            NorrorelTranslateToken.Field_Max.Name,
            BestmixToken.Field_LowerLimit.Name,
            BestmixToken.Field_UpperLimit.Name,

            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectCompositionGridFieldKey.Min.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectCompositionGridFieldKey.Max.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectCompositionGridFieldKey.LowerLimit.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectCompositionGridFieldKey.UpperLimit.TranslateToken.Name,

            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Min.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Max.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectAnalysisGridFieldKey.LowerLimit.TranslateToken.Name,
            Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaProjectAnalysisGridFieldKey.UpperLimit.TranslateToken.Name,
        };
}
