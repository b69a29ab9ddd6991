/*
 * Defines the DataTable column names used by the ingredient report sheets, the key-side
 * counterpart of IngredientColumnCaptions. A helper adds a column under one of these names and
 * places the caption with the same member name at the same index in its caption list. Renaming a
 * value here therefore changes the column's key but not its visible header.
 */
namespace Bestmix.Frontend.ViewModels.Helpers.IngredientReports;

/// <summary>
/// Column names within one DataTable must be distinct, and adding a duplicate throws. Any two
/// members used in the same sheet must therefore keep different values.
/// </summary>
public class IngredientColumnNames
{
    public const string IngredientCode = "IngredientCode";
    public const string IngredientDescription = "IngredientDescription";
    public const string IngredientExtendedDescription = "IngredientExtendedDescription";
    public const string ArticleCode = "ArticleCode";
    public const string ArticleDescription = "ArticleDescription";
    public const string DeclarationIngredientCode = "DeclarationIngredientCode";
    public const string DeclarationIngredientDescription = "DeclarationIngredientDescription";
    public const string DeclarationCategoryCode = "DeclarationCategoryCode";
    public const string DeclarationCategoryDescription = "DeclarationCategoryDescription";
    /// <summary>
    /// A single symbol is a valid DataTable column name; the declaration sheet keys its percentage
    /// column with it.
    /// </summary>
    public const string PercentageSign = "%";
    public const string ProcessingAid = "ProcessingAid";
    public const string Allergens = "Allergens";
    public const string Addenda = "Addenda";
    public const string DeclarationSet = "DeclarationSet";

    public const string IngredientCustomer = "IngredientCustomer";
    public const string IngredientFolder = "IngredientFolder";

    public const string AllergenCode = "AllergenCode";
    public const string AllergenDescription = "AllergenDescription";
    public const string AllergenExtendedDescription = "AllergenExtendedDescription";
    public const string AllergenFolder = "AllergenFolder";
    public const string AllergenUnit = "AllergenUnit";
    public const string Present = "Present";
    public const string ManageValue = "ManageValue";
    public const string Value = "Value";
    public const string CrossContamination = "CrossContamination";
    public const string MaxCCValue = "MaxCCValue";
    public const string ClaimCode = "ClaimCode";
    public const string ClaimDescription = "ClaimDescription";
    public const string ClaimExtendedDescription = "ClaimExtendedDescription";
    public const string ClaimFolder = "ClaimFolder";

    public const string Status = "Status";
    public const string Code = "Code";
    public const string Description = "Description";
    public const string ExtendedDescription = "ExtendedDescription";
    public const string Folder = "Folder";
    public const string Unit = "Unit";

    /// <summary>
    /// Like every member here, these are const values that are compiled into their callers, so a
    /// change needs those callers rebuilt.
    /// </summary>
    public const string ParticulatePercentage = "ParticulatePercentage";
    public const string ParticulateValueGram = "ParticulateValueGram";
}
