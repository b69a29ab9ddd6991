/*
 * Holds the human-readable column headers shown in ingredient report spreadsheets. The preview
 * helpers put these strings in caption lists whose positions line up with DataTable columns named
 * from IngredientColumnNames, so the two classes pair up by member name. Most members have a twin
 * there. ReportType exists only here, and AllergenExtendedDescription exists only in the names
 * class.
 */
namespace Bestmix.Frontend.ViewModels.Helpers.IngredientReports;

/// <summary>
/// The members are const, so their values are copied into every compiled caller. A changed caption
/// only appears in assemblies rebuilt against it.
/// </summary>
public class IngredientColumnCaptions
{
    public const string IngredientCode = "Ingredient code";
    public const string IngredientDescription = "Ingredient description";
    public const string IngredientExtendedDescription = "Ingredient extended description";
    public const string ArticleCode = "Article code";
    public const string ArticleDescription = "Article description";
    public const string DeclarationIngredientCode = "Declaration ingredient code";
    public const string DeclarationIngredientDescription = "Declaration ingredient description";
    public const string DeclarationCategoryCode = "Declaration category code";
    public const string DeclarationCategoryDescription = "Declaration category description";
    /// <summary>
    /// Serves as the header of the percentage column and has the same text as the matching column
    /// name.
    /// </summary>
    public const string PercentageSign = "%";
    public const string ProcessingAid = "Processing Aid";
    public const string Allergens = "Allergens";
    public const string Addenda = "Addenda";
    public const string DeclarationSet = "Declaration set";

    public const string IngredientCustomer = "Ingredient customer";
    public const string IngredientFolder = "Ingredient folder";

    public const string AllergenCode = "Allergen code";
    public const string AllergenDescription = "Allergen description";
    public const string AllergenFolder = "Allergen folder";
    public const string AllergenUnit = "Allergen unit";
    public const string Present = "Present";
    public const string ManageValue = "Manage value";
    public const string Value = "Value";
    public const string CrossContamination = "Cross-contamination";
    public const string MaxCCValue = "Max CC value";
    public const string ClaimCode = "Claim code";
    public const string ClaimDescription = "Claim description";
    public const string ClaimExtendedDescription = "Claim extended description";
    public const string ClaimFolder = "Claim folder";

    public const string Status = "Status";
    public const string Code = "Code";
    public const string Description = "Description";
    public const string ExtendedDescription = "Extended description";
    public const string Folder = "Folder";
    public const string Unit = "Unit";

    public const string ReportType = "Report type";

    public const string ParticulatePercentage = "Particulate %";
    public const string ParticulateValueGram = "Particulate value (g)";
}
