/*
 * Holds the human-readable column header texts for the formula comparison views as compile-time
 * string constants. They are grouped by the kind of item a column describes: products, rations,
 * recipes, materials, nutrients, allergens, claims, sums, ratios, combinations, declaration texts
 * and ingredient priorities. Most constants share their member name with a constant in
 * ColumnNames, whose value is the bare identifier. That shared name pairs an internal column key
 * with the text this class supplies for it.
 */
namespace Bestmix.Frontend.ViewModels.Helpers.FormulaCompare;

/// <summary>
/// Const members are implicitly static, so they are read as ColumnCaptions.Name. Const values are
/// also copied into every referencing assembly at compile time, so an edited caption reaches other
/// assemblies only after they are rebuilt.
/// </summary>
public class ColumnCaptions
{
    // Product columns
    public const string ArticleCode = "Article code";
    public const string ArticleDescription = "Article description";
    public const string MaterialArticleCode = "Material article code";
    public const string MaterialArticleDescription = "Material article description";
    public const string ProductCode = "Product code";
    public const string ProductDescription = "Product description";
    public const string ProductSite = "Product site";
    public const string ProductCustomer = "Product customer";
    public const string ProductVersion = "Product version";
    /// <summary>
    /// MaterialHistoricalPrice, Target and HistoricalPrice sit under the product heading here, but
    /// under other headings in ColumnNames. The grouping comments only aid reading, and no lookup
    /// depends on them.
    /// </summary>
    public const string MaterialHistoricalPrice = "Material historical price";
    public const string Target = "Target";
    public const string HistoricalPrice = "Historical price";

    // Ration columns
    public const string RationCode = "Ration code";
    public const string RationDescription = "Ration description";
    public const string RationSite = "Ration site";
    public const string RationCustomer = "Ration customer";
    public const string RationVersion = "Ration version";
    public const string RationFolder = "Ration folder";
    public const string RationAnimalType = "Ration animal type";
    public const string RationProductGroup = "Ration product group";
    /// <summary>
    /// nameof yields the member's own name, so Concentrate, Weight and Price show as "Concentrate",
    /// "Weight" and "Price". Renaming one of these members also changes its caption text, unlike
    /// the members with literal values.
    /// </summary>
    public const string Concentrate = nameof(Concentrate);
    /// <summary>
    /// Percentage is shown as just the "%" sign while its ColumnNames counterpart holds
    /// "Percentage", so neither text can be derived from the other. PercentageConcentrate exists
    /// only here, and ColumnNames has AmountConcentrate, which has no caption in this class.
    /// </summary>
    public const string Percentage = "%";
    public const string PercentageConcentrate = "% concentrate";
    public const string PercentageDM = "% DM";
    public const string Weight = nameof(Weight);
    public const string Price = nameof(Price);

    // Recipe columns
    public const string RecipeCode = "Recipe code";
    public const string RecipeDescription = "Recipe description";
    public const string RecipeSite = "Recipe site";
    public const string RecipeCustomer = "Recipe customer";
    public const string RecipeVersion = "Recipe version";
    public const string RecipeFolder = "Recipe folder";
    public const string RecipeAnimalType = "Recipe animal type";
    /// <summary>
    /// RecipeProductGroup, like RationProductGroup and ProductProductGroup, exists only in this
    /// class. ColumnNames defines no constant with any of these names.
    /// </summary>
    public const string RecipeProductGroup = "Recipe product group";

    // Material columns
    public const string MaterialCode = "Material code";
    public const string MaterialDescription = "Material description";
    public const string MaterialExtendedDescription = "Material extended description";
    public const string MaterialSite = "Material site";
    public const string MaterialCustomer = "Material customer";
    public const string MaterialVersion = "Material version";
    public const string MaterialPrice = "Material price";

    // Nutrient columns
    public const string Code = nameof(Code);
    public const string Description = nameof(Description);
    /// <summary>
    /// Code and Description carry no item kind in their text. Prefixed members such as NutrientCode
    /// or AllergenCode give distinct texts where the kind matters.
    /// </summary>
    public const string ExtendedDescription = "Extended description";

    // Material in ration columns
    public const string IngoingWeight = "Ingoing weight (IW)";
    /// <summary>
    /// Batch and IngredientsUsed share their member names with ColumnNames, where the values are
    /// "Batch" and "IngredientsUsed" without spaces.
    /// </summary>
    public const string Batch = nameof(Batch);
    public const string IngredientsUsed = "Ingredients used";

    // Material in product columns
    public const string NutrientCode = "Nutrient code";
    public const string NutrientDescription = "Nutrient description";

    // Nutrient in ration columns
    public const string Unit = nameof(Unit);
    public const string Type = nameof(Type);
    public const string Value = nameof(Value);
    public const string Sequence = nameof(Sequence);

    // Final analysis columns
    public const string ReportType = "Report type";

    // Product columns
    public const string ProductFolder = "Product folder";
    public const string ProductValidFrom = "Product valid from";
    public const string ProductValidTill = "Product valid till";
    public const string ProductActive = "Product active";
    public const string ProductCommunicationStatus = "Product communication status";
    public const string ProductCreatedOn = "Product created on";
    public const string ProductCreatedBy = "Product created by";
    public const string ProductAnimalType = "Product animal type";
    public const string ProductProductGroup = "Product product group";

    // Nutrient columns
    public const string Minimum = nameof(Minimum);
    public const string Maximum = nameof(Maximum);
    public const string LowerLimit = "Lower limit";
    public const string UpperLimit = "Upper limit";
    public const string SwingMinimum = "Swing minimum";
    public const string SwingMaximum = "Swing maximum";
    public const string HistoricalValue = "Historical value";
    /// <summary>
    /// The caption "Value (alternative site)" reverses the word order of its member name, and
    /// AlternativeSiteDescription drops the word "description". Captions follow the wording meant
    /// for display, not the member names.
    /// </summary>
    public const string AlternativeSiteValue = "Value (alternative site)";
    public const string AlternativeSiteDescription = "Alternative site";
    public const string ValueOnEndProduct = "Value on end product";
    public const string TargetOnEndProduct = "Target on end product";
    public const string Forecast = nameof(Forecast);

    // Forecast list columns
    public const string ForecastListCode = "Forecast list code";
    public const string ForecastListDescription = "Forecast list description";
    public const string ForecastListCustomer = "Forecast list customer";

    // Material columns
    public const string InclusionRate = "Inclusion rate";

    // Allergen columns
    public const string AllergenCode = "Allergen code";
    public const string AllergenDescription = "Allergen description";
    public const string AllergenExtendedDescription = "Allergen extended description";
    public const string CalculatedStatus = "Calculated status";
    public const string DeclarationStatus = "Declaration status";
    /// <summary>
    /// MaxCCValue reads "Max CC Value" with a capital V, while TotalCcValue below reads "Total CC
    /// value". Any code comparing captions must match each exact string.
    /// </summary>
    public const string MaxCCValue = "Max CC Value";

    // Allergen in product columns
    public const string AllergenUnit = "Allergen unit";

    // Claim columns
    public const string ClaimCode = "Claim code";
    public const string ClaimDescription = "Claim description";
    public const string ClaimExtendedDescription = "Claim extended description";

    // Version info columns
    public const string VersionInformation = "Product version information";
    /// <summary>
    /// VersionInformation sits under the version info heading, yet its text names a product:
    /// "Product version information".
    /// </summary>
    public const string ParticulateValue = "Particulate value";

    // Product columns
    public const string TotalCcValue = "Total CC value";

    // Sum columns
    public const string SumCode = "Sum code";
    public const string SumDescription = "Sum description";
    public const string SumExtendedDescription = "Sum extended description";

    // Ratio columns
    public const string RatioCode = "Ratio code";
    public const string RatioDescription = "Ratio description";
    public const string RatioExtendedDescription = "Ratio extended description";

    // Combination columns
    public const string CombinationCode = "Combination code";
    public const string CombinationDescription = "Combination description";
    public const string CombinationExtendedDescription = "Combination extended description";

    // Declaration texts
    public const string LayoutComponent = "Layout component";
    public const string DeclarationIngredientDescription = "Declaration ingredient description";
    public const string PercentRehydrated = "% rehydrated";
    public const string PercentNonWater = "% non-water";
    public const string NonWaterRehydratedMinimum = "Non-water rehydrated minimum";
    public const string NonWaterRehydratedMaximum = "Non-water rehydrated maximum";
    public const string PercentNonWaterValue = "% non-water value";
    public const string NonWaterValueMinimum = "Non-water value minimum";
    public const string NonWaterValueMaximum = "Non-water value maximum";

    // Tab ingredient columns
    public const string Priority1 = "Priority 1";
    /// <summary>
    /// Priority1 to Priority5 form a fixed run of five numbered captions. A sixth priority column
    /// would need a new constant both here and in ColumnNames.
    /// </summary>
    public const string Priority2 = "Priority 2";
    public const string Priority3 = "Priority 3";
    public const string Priority4 = "Priority 4";
    public const string Priority5 = "Priority 5";
}
