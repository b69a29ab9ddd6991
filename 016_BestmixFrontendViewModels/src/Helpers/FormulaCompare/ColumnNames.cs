/*
 * Defines the internal identifiers of formula comparison columns as const strings, each set by
 * nameof to exactly its own member name. For example, ArticleCode holds "ArticleCode" and
 * PercentageDM holds "PercentageDM". The values contain no spaces or symbols, unlike the display
 * texts in ColumnCaptions. Most members pair by name with a ColumnCaptions constant, but
 * ExternalConstraintType, AmountConcentrate and ClaimUnit have no caption there. The class holds
 * only constants, with no methods or instance state.
 */
namespace Bestmix.Frontend.ViewModels.Helpers.FormulaCompare;

/// <summary>
/// Every value comes from nameof, so renaming a member here also renames the string it holds. That
/// changes what any caller compares against at run time. As consts, the values are copied into
/// referencing assemblies at compile time and change there only when those assemblies are rebuilt.
/// </summary>
public class ColumnNames
{
    // Product columns
    public const string ArticleCode = nameof(ArticleCode);
    public const string ArticleDescription = nameof(ArticleDescription);
    /// <summary>
    /// MaterialArticleCode and MaterialArticleDescription are listed under the product heading,
    /// next to ArticleCode. Their values are still just their own names, whatever heading they sit
    /// under.
    /// </summary>
    public const string MaterialArticleCode = nameof(MaterialArticleCode);
    public const string MaterialArticleDescription = nameof(MaterialArticleDescription);
    public const string ProductCode = nameof(ProductCode);
    public const string ProductDescription = nameof(ProductDescription);
    public const string ProductSite = nameof(ProductSite);
    public const string ProductCustomer = nameof(ProductCustomer);
    public const string ProductVersion = nameof(ProductVersion);

    // Material columns
    public const string MaterialCode = nameof(MaterialCode);
    public const string MaterialDescription = nameof(MaterialDescription);
    /// <summary>
    /// MaterialExtendedDescription holds "MaterialExtendedDescription", and its caption is
    /// "Material extended description". The pairing rests on the identical member name, not on the
    /// text.
    /// </summary>
    public const string MaterialExtendedDescription = nameof(MaterialExtendedDescription);
    public const string MaterialSite = nameof(MaterialSite);
    public const string MaterialCustomer = nameof(MaterialCustomer);
    public const string MaterialVersion = nameof(MaterialVersion);

    // Nutrient columns
    public const string Code = nameof(Code);
    public const string Description = nameof(Description);
    public const string ExtendedDescription = nameof(ExtendedDescription);

    // Material in ration columns
    public const string ExternalConstraintType = nameof(ExternalConstraintType);
    /// <summary>
    /// Percentage holds "Percentage" while the ColumnCaptions member of the same name shows "%".
    /// ExternalConstraintType, just above, has no ColumnCaptions counterpart at all.
    /// </summary>
    public const string Percentage = nameof(Percentage);
    public const string IngoingWeight = nameof(IngoingWeight);
    public const string Batch = nameof(Batch);
    public const string IngredientsUsed = nameof(IngredientsUsed);
    /// <summary>
    /// MaterialPrice sits under material in ration here but under the material heading in
    /// ColumnCaptions. The value is the same member name either way.
    /// </summary>
    public const string MaterialPrice = nameof(MaterialPrice);

    // Material in product columns
    public const string MaterialHistoricalPrice = nameof(MaterialHistoricalPrice);
    public const string NutrientCode = nameof(NutrientCode);
    /// <summary>
    /// NutrientCode and NutrientDescription appear under material in product in both classes.
    /// </summary>
    public const string NutrientDescription = nameof(NutrientDescription);

    // Nutrient in ration columns
    public const string Unit = nameof(Unit);
    public const string Type = nameof(Type);
    public const string Value = nameof(Value);
    /// <summary>
    /// Target is grouped with the nutrient in ration columns here, whereas ColumnCaptions lists it
    /// under a product heading. Headings differ between the two classes in several places.
    /// </summary>
    public const string Target = nameof(Target);
    public const string Sequence = nameof(Sequence);

    // Ration columns
    public const string RationCode = nameof(RationCode);
    public const string RationDescription = nameof(RationDescription);
    public const string RationSite = nameof(RationSite);
    public const string RationCustomer = nameof(RationCustomer);
    public const string RationVersion = nameof(RationVersion);
    public const string RationFolder = nameof(RationFolder);
    public const string RationAnimalType = nameof(RationAnimalType);
    public const string Concentrate = nameof(Concentrate);
    /// <summary>
    /// AmountConcentrate exists only in this class, while ColumnCaptions defines
    /// PercentageConcentrate instead. The two therefore do not pair by member name.
    /// </summary>
    public const string AmountConcentrate = nameof(AmountConcentrate);
    public const string PercentageDM = nameof(PercentageDM);
    public const string Price = nameof(Price);
    public const string HistoricalPrice = nameof(HistoricalPrice);
    public const string Weight = nameof(Weight);

    // Recipe columns
    public const string RecipeCode = nameof(RecipeCode);
    public const string RecipeDescription = nameof(RecipeDescription);
    public const string RecipeSite = nameof(RecipeSite);
    public const string RecipeCustomer = nameof(RecipeCustomer);
    public const string RecipeVersion = nameof(RecipeVersion);
    public const string RecipeFolder = nameof(RecipeFolder);
    /// <summary>
    /// The recipe and ration groups here stop at AnimalType, and the product group stops at
    /// ProductAnimalType. ColumnCaptions has ProductGroup constants for rations, recipes and
    /// products, which have no matching names in this class.
    /// </summary>
    public const string RecipeAnimalType = nameof(RecipeAnimalType);

    // Final analysis columns
    public const string ReportType = nameof(ReportType);

    // Product columns
    public const string ProductFolder = nameof(ProductFolder);
    public const string ProductValidFrom = nameof(ProductValidFrom);
    public const string ProductValidTill = nameof(ProductValidTill);
    public const string ProductActive = nameof(ProductActive);
    public const string ProductCommunicationStatus = nameof(ProductCommunicationStatus);
    public const string ProductCreatedOn = nameof(ProductCreatedOn);
    public const string ProductCreatedBy = nameof(ProductCreatedBy);
    public const string ProductAnimalType = nameof(ProductAnimalType);

    // Nutrient columns
    public const string Minimum = nameof(Minimum);
    public const string Maximum = nameof(Maximum);
    public const string LowerLimit = nameof(LowerLimit);
    public const string UpperLimit = nameof(UpperLimit);
    public const string SwingMinimum = nameof(SwingMinimum);
    public const string SwingMaximum = nameof(SwingMaximum);
    public const string HistoricalValue = nameof(HistoricalValue);
    /// <summary>
    /// AlternativeSiteValue and AlternativeSiteDescription hold their member names. Their captions,
    /// "Value (alternative site)" and "Alternative site", differ from these in word order and
    /// wording.
    /// </summary>
    public const string AlternativeSiteValue = nameof(AlternativeSiteValue);
    public const string AlternativeSiteDescription = nameof(AlternativeSiteDescription);
    public const string ValueOnEndProduct = nameof(ValueOnEndProduct);
    public const string TargetOnEndProduct = nameof(TargetOnEndProduct);
    /// <summary>
    /// Forecast holds "Forecast", and the caption constant of the same name holds the same text,
    /// since both use nameof.
    /// </summary>
    public const string Forecast = nameof(Forecast);

    // Forecast list columns
    public const string ForecastListCode = nameof(ForecastListCode);
    public const string ForecastListDescription = nameof(ForecastListDescription);
    public const string ForecastListCustomer = nameof(ForecastListCustomer);

    // Material columns
    public const string InclusionRate = nameof(InclusionRate);

    // Allergen columns
    public const string AllergenCode = nameof(AllergenCode);
    public const string AllergenUnit = nameof(AllergenUnit);
    public const string AllergenDescription = nameof(AllergenDescription);
    public const string AllergenExtendedDescription = nameof(AllergenExtendedDescription);
    public const string CalculatedStatus = nameof(CalculatedStatus);
    public const string DeclarationStatus = nameof(DeclarationStatus);
    /// <summary>
    /// MaxCCValue and TotalCcValue below spell CC in different cases, "MaxCCValue" versus
    /// "TotalCcValue". Any string built or compared against these must match each exactly.
    /// </summary>
    public const string MaxCCValue = nameof(MaxCCValue);

    // Claim columns
    public const string ClaimCode = nameof(ClaimCode);
    /// <summary>
    /// ClaimUnit has no caption constant, whereas AllergenUnit exists in both classes.
    /// </summary>
    public const string ClaimUnit = nameof(ClaimUnit);
    public const string ClaimDescription = nameof(ClaimDescription);
    public const string ClaimExtendedDescription = nameof(ClaimExtendedDescription);

    // Version info columns
    public const string VersionInformation = nameof(VersionInformation);
    public const string ParticulateValue = nameof(ParticulateValue);
    /// <summary>
    /// TotalCcValue sits in the version info group here. Because values come from nameof, placement
    /// within the class never affects any string.
    /// </summary>
    public const string TotalCcValue = nameof(TotalCcValue);

    // Sum columns
    public const string SumCode = nameof(SumCode);
    public const string SumDescription = nameof(SumDescription);
    public const string SumExtendedDescription = nameof(SumExtendedDescription);

    // Ratio columns
    public const string RatioCode = nameof(RatioCode);
    public const string RatioDescription = nameof(RatioDescription);
    public const string RatioExtendedDescription = nameof(RatioExtendedDescription);

    // Combination columns
    public const string CombinationCode = nameof(CombinationCode);
    public const string CombinationDescription = nameof(CombinationDescription);
    public const string CombinationExtendedDescription = nameof(CombinationExtendedDescription);

    // Declaration texts
    public const string LayoutComponent = nameof(LayoutComponent);
    public const string DeclarationIngredientDescription = nameof(DeclarationIngredientDescription);
    /// <summary>
    /// The declaration text identifiers use "Percent" in their names, such as PercentRehydrated,
    /// while their captions use the "%" sign.
    /// </summary>
    public const string PercentRehydrated = nameof(PercentRehydrated);
    public const string PercentNonWater = nameof(PercentNonWater);
    public const string NonWaterRehydratedMinimum = nameof(NonWaterRehydratedMinimum);
    public const string NonWaterRehydratedMaximum = nameof(NonWaterRehydratedMaximum);
    public const string PercentNonWaterValue = nameof(PercentNonWaterValue);
    public const string NonWaterValueMinimum = nameof(NonWaterValueMinimum);
    public const string NonWaterValueMaximum = nameof(NonWaterValueMaximum);

    // Tab ingredient columns
    public const string Priority1 = nameof(Priority1);
    /// <summary>
    /// Priority1 to Priority5 are a fixed set of five numbered identifiers that match the five
    /// priority captions in ColumnCaptions.
    /// </summary>
    public const string Priority2 = nameof(Priority2);
    public const string Priority3 = nameof(Priority3);
    public const string Priority4 = nameof(Priority4);
    public const string Priority5 = nameof(Priority5);

}
