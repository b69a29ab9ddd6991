/*
 * Builds the three preview sheets of an ingredient allergen and claim report: one for allergens,
 * one for claims, and one that combines both. CreateDataSheets reads the selected ingredient,
 * allergen and claim ids from the shared configuration and runs two server functions, one per
 * entity kind. Each JSON result becomes a list of rows, and each list is turned into a DataTable
 * with positional captions. The combined sheet reuses the rows already fetched. All text cells are
 * resolved in the report language fixed at construction, and an application setting decides
 * whether two article columns are added to each sheet.
 */
using System.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers.IngredientReports;

/// <summary>
/// Wraps one report configuration. CreateDataSheets is the only public entry point, and every sheet
/// it returns is a NorrorelSpreadsheetSheet holding a DataTable plus a caption list that matches it
/// column by column.
/// </summary>
public class IngredientAllergensAndClaimsPreviewHelper
{
    /// <summary>
    /// Runs the server functions through ExecuteFunction.
    /// </summary>
    private readonly ViewModelBase _viewModelBase;
    /// <summary>
    /// Holds the configuration, which supplies the three id selections, the report language and the
    /// context passed to each server call.
    /// </summary>
    private readonly SharedIngredientAllergensAndClaims _sharedIngredientAllergensAndClaims;
    /// <summary>
    /// Used in every GetText call, so all translated cells of all three sheets come from the same
    /// language.
    /// </summary>
    private readonly int _selectedDataLanguageId;

    /// <summary>
    /// These titles become each sheet's Title. They are static, so they can be read without an
    /// instance.
    /// </summary>
    public static string AllergensSheetTitle => "Allergens";
    public static string ClaimsSheetTitle => "Claims";
    public static string CombinedSheetTitle => "Combined data";

    public IngredientAllergensAndClaimsPreviewHelper(ViewModelBase viewModelBase, SharedIngredientAllergensAndClaims sharedIngredientAllergensAndClaims)
    {
        _viewModelBase = viewModelBase;
        _sharedIngredientAllergensAndClaims = sharedIngredientAllergensAndClaims;
        // ReportLanguageId must already be set when the helper is created. If it is null, reading
        // .Value throws here, before any sheet is built.
        _selectedDataLanguageId = sharedIngredientAllergensAndClaims.Configuration.Settings.ReportLanguageId!.Value;
    }

    /// <summary>
    /// Returns the sheets in a fixed order: allergens, claims, combined. The two server calls are
    /// awaited one after the other, so the claim call starts only after the allergen rows have been
    /// turned into a sheet.
    /// </summary>
    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        // The three selections are snapshotted as read-only collections. The same ingredient ids
        // are paired once with the allergen ids and once with the claim ids.
        var ingredientIds = _sharedIngredientAllergensAndClaims.Configuration.Selections.ObjectCollection1.EntityIds.ToReadOnlyCollection();
        var allergenIds = _sharedIngredientAllergensAndClaims.Configuration.Selections.ObjectCollection2.EntityIds.ToReadOnlyCollection();
        var claimIds = _sharedIngredientAllergensAndClaims.Configuration.Selections.ObjectCollection3.EntityIds.ToReadOnlyCollection();

        // Both calls use the same argument type and differ only in the second id list and in the
        // function they are sent to.
        var allergensArg = new CalculateIngredientEntityValuesReportRowsArg(ingredientIds, allergenIds);
        var claimsArg = new CalculateIngredientEntityValuesReportRowsArg(ingredientIds, claimIds);

        // The result carries its payload as JSON. It is deserialized into a typed result, and the
        // null-forgiving operator assumes a payload was returned.
        var allergenResult = await _viewModelBase.ExecuteFunction(ApiFunction.CalculateIngredientAllergenReportRows, _sharedIngredientAllergensAndClaims.Configuration, allergensArg);
        var allergensResult = allergenResult.Result.Json.FromJson<ReportIngredientAllergenRowsResult>()!;
        var allergensSheet = CreateAllergensSheet(allergensResult.RawIngredientAllergenRows);

        var claimResult = await _viewModelBase.ExecuteFunction(ApiFunction.CalculateIngredientClaimReportRows, _sharedIngredientAllergensAndClaims.Configuration, claimsArg);
        var claimsResult = claimResult.Result.Json.FromJson<ReportIngredientClaimRowsResult>()!;
        var claimsSheet = CreateClaimsSheet(claimsResult.RawIngredientClaimRows);

        // No third server call is made. The combined sheet is built from the same row lists that
        // fed the first two sheets, so the three sheets always agree.
        var combinedSheet = CreateCombinedSheet(allergensResult.RawIngredientAllergenRows, claimsResult.RawIngredientClaimRows);

        // A collection expression builds the list in this order.
        return [allergensSheet, claimsSheet, combinedSheet];
    }

    /// <summary>
    /// Produces 16 columns, or 18 when articles are used. The column definitions, the per-row value
    /// list and the caption list must all add entries in the same order, because rows are filled
    /// and captions are matched by position, not by name.
    /// </summary>
    private NorrorelSpreadsheetSheet CreateAllergensSheet(List<ReportIngredientAllergenRow> rows)
    {
        // The settings are read anew for each sheet. UseArticles is checked three times below
        // (columns, values, captions), and all three checks must agree or cells shift into the
        // wrong columns.
        var settings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
        var dataTable = new DataTable();
        dataTable.Columns.Add("IngredientCode", typeof(string));
        dataTable.Columns.Add("IngredientDescription", typeof(string));
        dataTable.Columns.Add("IngredientCustomer", typeof(string));
        dataTable.Columns.Add("IngredientFolder", typeof(string));
        dataTable.Columns.Add("AllergenCode", typeof(string));
        dataTable.Columns.Add("AllergenDescription", typeof(string));
        dataTable.Columns.Add("AllergenFolder", typeof(string));
        dataTable.Columns.Add("AllergenUnit", typeof(string));
        dataTable.Columns.Add("Present", typeof(string));
        // This column is named "%" and holds doubles, like Value and MaxCCValue. The row supplies
        // the Display… values for these cells.
        dataTable.Columns.Add("%", typeof(double));
        dataTable.Columns.Add("ManageValue", typeof(bool));
        dataTable.Columns.Add("Value", typeof(double));
        dataTable.Columns.Add("CrossContamination", typeof(string));
        dataTable.Columns.Add("MaxCCValue", typeof(double));

        // The article pair is inserted before the particulate columns, so the particulate columns
        // keep their place at the end of the row with or without articles.
        if (settings.UseArticles)
        {
            dataTable.Columns.Add("ArticleCode", typeof(string));
            dataTable.Columns.Add("ArticleDescription", typeof(string));
        }

        dataTable.Columns.Add("ParticulatePercentage", typeof(double));
        dataTable.Columns.Add("ParticulateValueGram", typeof(double));

        foreach (var row in rows)
        {
            // Folder and Customer are dereferenced with the null-forgiving operator, so each row
            // is expected to carry both. A folder whose translated description is blank or
            // whitespace is shown by its code instead. For example, a folder with an empty
            // description and the code F01 shows F01.
            var ingredientFolder = row.Ingredient.Folder!.Description.GetText(_selectedDataLanguageId);
            var allergenFolder = row.Allergen.Folder!.Description.GetText(_selectedDataLanguageId);

            // There is one entry per column, up to Max CC value. Unit is optional and leaves its
            // cell null when missing. ManageValue fills the bool column directly from the
            // allergen.
            var values = new List<object?>
            {
                row.Ingredient.Code,
                row.Ingredient.Description.GetText(_selectedDataLanguageId),
                row.Ingredient.Customer!.Description.GetText(_selectedDataLanguageId),
                ingredientFolder.IsNullOrWhiteSpace() ? row.Ingredient.Folder.Code : ingredientFolder,
                row.Allergen.Code,
                row.Allergen.Description.GetText(_selectedDataLanguageId),
                allergenFolder.IsNullOrWhiteSpace() ? row.Allergen.Folder.Code : allergenFolder,
                row.Allergen.Unit?.Description.GetText(_selectedDataLanguageId),
                row.PresentName,
                row.DisplayPercentage,
                row.Allergen.ManageValue,
                row.DisplayConcentrationValue,
                row.CrossContaminationName,
                row.DisplayMaxCcValue
            };

            if (settings.UseArticles)
            {
                values.Add(row.Ingredient.ArticleCode);
                values.Add(row.Ingredient.Article?.Description.GetText(_selectedDataLanguageId));
            }

            values.Add(row.DisplayParticulatePercentage);
            values.Add(row.DisplayParticulateValue);

            // DataRowCollection.Add assigns the array items to the columns in order. Its length
            // here always equals the column count.
            dataTable.Rows.Add(values.ToArray());
        }

        // Captions are positional display labels for the DataTable columns, so the article pair
        // and the particulate pair are appended in the same order as the columns.
        var columnCaptions = new List<string>
        {
            "Ingredient code",
            "Ingredient description",
            "Ingredient customer",
            "Ingredient folder",
            "Allergen code",
            "Allergen description",
            "Allergen folder",
            "Allergen unit",
            "Present",
            "%",
            "Manage value",
            "Value",
            "Cross-contamination",
            "Max CC value"
        };

        if (settings.UseArticles)
        {
            columnCaptions.Add("Article code");
            columnCaptions.Add("Article description");
        }

        columnCaptions.Add("Particulate %");
        columnCaptions.Add("Particulate value (g)");

        // The sheet pairs the table with its captions and the static title.
        return new NorrorelSpreadsheetSheet
        {
            SourceTable = dataTable,
            ColumnCaptions = columnCaptions,
            Title = AllergensSheetTitle
        };
    }

    /// <summary>
    /// Produces 10 columns, or 12 with articles. Unlike the allergen sheet, it includes extended
    /// descriptions for both the ingredient and the claim.
    /// </summary>
    private NorrorelSpreadsheetSheet CreateClaimsSheet(List<ReportIngredientClaimRow> rows)
    {
        var settings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
        var dataTable = new DataTable();
        dataTable.Columns.Add("IngredientCode", typeof(string));
        dataTable.Columns.Add("IngredientDescription", typeof(string));
        dataTable.Columns.Add("IngredientExtendedDescription", typeof(string));
        dataTable.Columns.Add("IngredientCustomer", typeof(string));
        dataTable.Columns.Add("IngredientFolder", typeof(string));
        dataTable.Columns.Add("ClaimCode", typeof(string));
        dataTable.Columns.Add("ClaimDescription", typeof(string));
        dataTable.Columns.Add("ClaimExtendedDescription", typeof(string));
        dataTable.Columns.Add("ClaimFolder", typeof(string));
        dataTable.Columns.Add("Status", typeof(string));

        // Claims have no particulate columns, so the article pair, when used, is the last pair in
        // the row.
        if (settings.UseArticles)
        {
            dataTable.Columns.Add("ArticleCode", typeof(string));
            dataTable.Columns.Add("ArticleDescription", typeof(string));
        }

        foreach (var row in rows)
        {
            var ingredientFolder = row.Ingredient.Folder!.Description.GetText(_selectedDataLanguageId);
            var claimFolder = row.Claim.Folder!.Description.GetText(_selectedDataLanguageId);

            // The status cell is not the raw StatusName. The name is resolved to a
            // BestmixClaimStatus member, and that member's translated token value is shown.
            var values = new List<object?>
            {
                row.Ingredient.Code,
                row.Ingredient.Description.GetText(_selectedDataLanguageId),
                row.Ingredient.ExtendedDescription.GetText(_selectedDataLanguageId),
                row.Ingredient.Customer!.Description.GetText(_selectedDataLanguageId),
                ingredientFolder.IsNullOrWhiteSpace() ? row.Ingredient.Folder.Code : ingredientFolder,
                row.Claim.Code,
                row.Claim.Description.GetText(_selectedDataLanguageId),
                row.Claim.ExtendedDescription.GetText(_selectedDataLanguageId),
                claimFolder.IsNullOrWhiteSpace() ? row.Claim.Folder.Code : claimFolder,
                NorrorelEnum.GetByName<BestmixClaimStatus>(row.StatusName).TranslateToken.TokenTranslatedValue
            };

            if (settings.UseArticles)
            {
                values.Add(row.Ingredient.ArticleCode);
                values.Add(row.Ingredient.Article?.Description.GetText(_selectedDataLanguageId));
            }

            dataTable.Rows.Add(values.ToArray());
        }

        // The captions must follow the same order as the ten base columns above.
        var columnCaptions = new List<string>
        {
            "Ingredient code",
            "Ingredient description",
            "Ingredient extended description",
            "Ingredient customer",
            "Ingredient folder",
            "Claim code",
            "Claim description",
            "Claim extended description",
            "Claim folder",
            "Status"
        };

        if (settings.UseArticles)
        {
            columnCaptions.Add("Article code");
            columnCaptions.Add("Article description");
        }

        return new NorrorelSpreadsheetSheet
        {
            SourceTable = dataTable,
            ColumnCaptions = columnCaptions,
            Title = ClaimsSheetTitle
        };
    }

    /// <summary>
    /// Stacks allergen rows and then claim rows in one table of 19 columns, or 21 with articles.
    /// The shared Code, Description, ExtendedDescription and Folder columns hold either the
    /// allergen or the claim, and ReportType tells the two kinds apart.
    /// </summary>
    private NorrorelSpreadsheetSheet CreateCombinedSheet(List<ReportIngredientAllergenRow> allergenRows, List<ReportIngredientClaimRow> claimRows)
    {
        var settings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
        var dataTable = new DataTable();
        dataTable.Columns.Add("IngredientCode", typeof(string));
        dataTable.Columns.Add("IngredientDescription", typeof(string));
        dataTable.Columns.Add("IngredientExtendedDescription", typeof(string));
        dataTable.Columns.Add("IngredientCustomer", typeof(string));
        dataTable.Columns.Add("IngredientFolder", typeof(string));
        dataTable.Columns.Add("Code", typeof(string));
        dataTable.Columns.Add("Description", typeof(string));
        dataTable.Columns.Add("ExtendedDescription", typeof(string));
        dataTable.Columns.Add("Folder", typeof(string));
        dataTable.Columns.Add("Unit", typeof(string));
        // This column is shared: allergen rows put their PresentName here, and claim rows put
        // their translated claim status.
        dataTable.Columns.Add("Status", typeof(string));
        dataTable.Columns.Add("%", typeof(double));
        dataTable.Columns.Add("ManageValue", typeof(bool));
        dataTable.Columns.Add("Value", typeof(double));
        dataTable.Columns.Add("CrossContamination", typeof(string));
        dataTable.Columns.Add("MaxCCValue", typeof(double));

        if (settings.UseArticles)
        {
            dataTable.Columns.Add("ArticleCode", typeof(string));
            dataTable.Columns.Add("ArticleDescription", typeof(string));
        }

        // ReportType comes after the optional article pair and before the particulate pair, so the
        // values lists below must add it at the same point.
        dataTable.Columns.Add("ReportType", typeof(string));
        dataTable.Columns.Add("ParticulatePercentage", typeof(double));
        dataTable.Columns.Add("ParticulateValueGram", typeof(double));

        // Fills the same fields as the allergen sheet, plus the ingredient and allergen extended
        // descriptions. All allergen rows come before any claim row.
        foreach (var row in allergenRows)
        {
            var ingredientFolder = row.Ingredient.Folder!.Description.GetText(_selectedDataLanguageId);
            var allergenFolder = row.Allergen.Folder!.Description.GetText(_selectedDataLanguageId);

            var values = new List<object?>
            {
                row.Ingredient.Code,
                row.Ingredient.Description.GetText(_selectedDataLanguageId),
                row.Ingredient.ExtendedDescription.GetText(_selectedDataLanguageId),
                row.Ingredient.Customer!.Description.GetText(_selectedDataLanguageId),
                ingredientFolder.IsNullOrWhiteSpace() ? row.Ingredient.Folder.Code : ingredientFolder,
                row.Allergen.Code,
                row.Allergen.Description.GetText(_selectedDataLanguageId),
                row.Allergen.ExtendedDescription.GetText(_selectedDataLanguageId),
                allergenFolder.IsNullOrWhiteSpace() ? row.Allergen.Folder.Code : allergenFolder,
                row.Allergen.Unit?.Description.GetText(_selectedDataLanguageId),
                row.PresentName,
                row.DisplayPercentage,
                row.Allergen.ManageValue,
                row.DisplayConcentrationValue,
                row.CrossContaminationName,
                row.DisplayMaxCcValue
            };

            if (settings.UseArticles)
            {
                values.Add(row.Ingredient.ArticleCode);
                values.Add(row.Ingredient.Article?.Description.GetText(_selectedDataLanguageId));
            }

            // This is the literal label that identifies allergen rows. It must sit between the
            // article values and the particulate values to line up with the columns.
            values.Add("Allergens");
            values.Add(row.DisplayParticulatePercentage);
            values.Add(row.DisplayParticulateValue);

            dataTable.Rows.Add(values.ToArray());
        }

        // Claim rows carry no unit or numeric data. They fill the shared identity and status
        // columns and pad the allergen-only columns with nulls.
        foreach (var row in claimRows)
        {
            var ingredientFolder = row.Ingredient.Folder!.Description.GetText(_selectedDataLanguageId);
            var claimFolder = row.Claim.Folder!.Description.GetText(_selectedDataLanguageId);

            // The single null before the status fills Unit. The five nulls after the status fill
            // %, ManageValue, Value, CrossContamination and MaxCCValue, which keeps the claim
            // status in the Status column at position 11.
            var values = new List<object?>
            {
                row.Ingredient.Code,
                row.Ingredient.Description.GetText(_selectedDataLanguageId),
                row.Ingredient.ExtendedDescription.GetText(_selectedDataLanguageId),
                row.Ingredient.Customer!.Description.GetText(_selectedDataLanguageId),
                ingredientFolder.IsNullOrWhiteSpace() ? row.Ingredient.Folder.Code : ingredientFolder,
                row.Claim.Code,
                row.Claim.Description.GetText(_selectedDataLanguageId),
                row.Claim.ExtendedDescription.GetText(_selectedDataLanguageId),
                claimFolder.IsNullOrWhiteSpace() ? row.Claim.Folder.Code : claimFolder,
                null,
                NorrorelEnum.GetByName<BestmixClaimStatus>(row.StatusName).TranslateToken.TokenTranslatedValue,
                null,
                null,
                null,
                null,
                null
            };

            if (settings.UseArticles)
            {
                values.Add(row.Ingredient.ArticleCode);
                values.Add(row.Ingredient.Article?.Description.GetText(_selectedDataLanguageId));
            }

            // Nothing is added after the label. The array is therefore two items shorter than the
            // column count: 17 values against 19 columns, or 19 against 21 with articles.
            values.Add("Claims");

            // Rows.Add with a shorter array fills only the leading columns, so the two particulate
            // columns keep their column defaults for claim rows.
            dataTable.Rows.Add(values.ToArray());
        }

        // Captions for the shared columns use neutral labels such as Code and Folder, because one
        // column serves both allergens and claims.
        var columnCaptions = new List<string>
        {
            "Ingredient code",
            "Ingredient description",
            "Ingredient extended description",
            "Ingredient customer",
            "Ingredient folder",
            "Code",
            "Description",
            "Extended description",
            "Folder",
            "Unit",
            "Status",
            "%",
            "Manage value",
            "Value",
            "Cross-contamination",
            "Max CC value"
        };

        if (settings.UseArticles)
        {
            columnCaptions.Add("Article code");
            columnCaptions.Add("Article description");
        }

        // These three captions must stay in the same order as the ReportType and particulate
        // columns.
        columnCaptions.Add("Report type");
        columnCaptions.Add("Particulate %");
        columnCaptions.Add("Particulate value (g)");

        return new NorrorelSpreadsheetSheet
        {
            SourceTable = dataTable,
            ColumnCaptions = columnCaptions,
            Title = CombinedSheetTitle
        };
    }
}
