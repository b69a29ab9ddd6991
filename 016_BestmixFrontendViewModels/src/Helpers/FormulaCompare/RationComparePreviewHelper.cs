/*
 * Builds the ration comparison preview as three sheets (composition, quality and prices), each
 * described by a DataTable schema, a caption list and a list of object arrays holding the row
 * values. For every sheet the column builder, the caption builder and the row generator must add
 * entries in the same order, because values are matched to columns by position. Each sheet starts
 * with the five ration columns and ends with the ration animal type. Ids in the report rows are
 * resolved through the API client's list object cache, and their texts are read in the selected
 * data language. The article columns depend on _useArticles, and the composition schema, captions
 * and rows all test that same flag.
 */
using System.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Helpers.FormulaCompare;

/// <summary>
/// Fills in the ration-specific titles, columns and row mapping for the generic compare preview,
/// typed on SharedFormulaCompare and CalculateFormulaCompareReportRowsArg.
/// </summary>
public class RationComparePreviewHelper : FormulaComparePreviewHelper<SharedFormulaCompare, CalculateFormulaCompareReportRowsArg>
{
    /// <summary>
    /// Selects the ration variant of the compare-report calculation that produces the rows consumed
    /// by the three Generate methods.
    /// </summary>
    protected override NorrorelApiFunction CalculateCompareReportRowsFuntion => ApiFunction.CalculateRationCompareReportRows;

    public override string CompositionSheetTitle => "Ration composition";
    public override string QualitySheetTitle => "Ration quality";
    public override string PricesSheetTitle => "Ration prices";

    public RationComparePreviewHelper(ViewModelBase viewModelBase, SharedFormulaCompare sharedFormulaCompare)
        : base(viewModelBase, sharedFormulaCompare)
    {
    }

    /// <summary>
    /// The five ration columns shared by all three sheets. Their order must match
    /// AddMainEntityColumnCaptions and the first five values each row generator adds: code,
    /// description, site, customer, version.
    /// </summary>
    protected override void AddMainEntityColumns(DataTable sourceTable)
    {
        sourceTable.Columns.Add("RationCode", typeof(string));
        sourceTable.Columns.Add("RationDescription", typeof(string));
        sourceTable.Columns.Add("RationSite", typeof(string));
        sourceTable.Columns.Add("RationCustomer", typeof(string));
        sourceTable.Columns.Add("RationVersion", typeof(int));
    }

    protected override void AddMainEntityColumnCaptions(List<string> columnCaptions)
    {
        columnCaptions.Add("Ration code");
        columnCaptions.Add("Ration description");
        columnCaptions.Add("Ration site");
        columnCaptions.Add("Ration customer");
        columnCaptions.Add("Ration version");
    }

    /// <summary>
    /// Without articles the schema has 5 ration columns, 13 material and amount columns and the
    /// animal type, which is 19 columns in total.
    /// </summary>
    protected override DataTable AddCompositionSourceTable()
    {
        var sourceTable = new DataTable();

        AddMainEntityColumns(sourceTable);
        sourceTable.Columns.Add("MaterialCode", typeof(string));
        sourceTable.Columns.Add("MaterialDescription", typeof(string));
        sourceTable.Columns.Add("MaterialExtendedDescription", typeof(string));
        sourceTable.Columns.Add("MaterialSite", typeof(string));
        sourceTable.Columns.Add("MaterialCustomer", typeof(string));
        sourceTable.Columns.Add("MaterialVersion", typeof(int));
        sourceTable.Columns.Add("MaterialPrice", typeof(double));
        sourceTable.Columns.Add("Concentrate", typeof(bool));
        sourceTable.Columns.Add("Percentage", typeof(double));
        sourceTable.Columns.Add("AmountConcentrate", typeof(double));
        sourceTable.Columns.Add("PercentageDM", typeof(double));
        sourceTable.Columns.Add("Weight", typeof(double));
        sourceTable.Columns.Add("Batch", typeof(double));

        // GenerateCompositionRows adds two article values, the code and then the description, at
        // this position. The columns added here must line up with those two values and must come
        // before the animal type.
        if (_useArticles)
        {
            AddArticleColumns(sourceTable, ArticleFields.MaterialCodeAndDescription);
        }

        // The animal type comes after the optional article columns, so it is always the final
        // column whether or not articles are used.
        sourceTable.Columns.Add("RationAnimalType", typeof(string));
        return sourceTable;
    }

    protected override DataTable AddQualitySourceTable()
    {
        var sourceTable = new DataTable();

        AddMainEntityColumns(sourceTable);
        sourceTable.Columns.Add("NutrientCode", typeof(string));
        sourceTable.Columns.Add("NutrientDescription", typeof(string));
        sourceTable.Columns.Add("Unit", typeof(string));
        sourceTable.Columns.Add("Type", typeof(string));
        sourceTable.Columns.Add("Value", typeof(double));
        sourceTable.Columns.Add("Sequence", typeof(int));
        sourceTable.Columns.Add("RationAnimalType", typeof(string));

        return sourceTable;
    }

    protected override DataTable AddPricesSourceTable()
    {
        var sourceTable = new DataTable();

        AddMainEntityColumns(sourceTable);
        sourceTable.Columns.Add("Price", typeof(double));
        sourceTable.Columns.Add("RationAnimalType", typeof(string));

        return sourceTable;
    }

    /// <summary>
    /// Runs parallel to AddCompositionSourceTable, one caption per column in the same order,
    /// including the same _useArticles branch.
    /// </summary>
    protected override List<string> AddCompositionColumnCaptions()
    {
        var columnCaptions = new List<string>();
        AddMainEntityColumnCaptions(columnCaptions);

        columnCaptions.Add("Material code");
        columnCaptions.Add("Material description");
        columnCaptions.Add("Material extended description");
        columnCaptions.Add("Material site");
        columnCaptions.Add("Material customer");
        columnCaptions.Add("Material version");
        columnCaptions.Add("Material price");
        columnCaptions.Add("Concentrate");
        // "%" labels the Percentage column, and "% concentrate" labels the AmountConcentrate
        // column, which is filled from PercentageConcentrate.
        columnCaptions.Add("%");
        columnCaptions.Add("% concentrate");
        columnCaptions.Add("% DM");
        columnCaptions.Add("Weight");
        columnCaptions.Add("Batch");

        if (_useArticles)
        {
            AddArticleColumnCaptions(columnCaptions, ArticleFields.MaterialCodeAndDescription);
        }

        columnCaptions.Add("Ration animal type");

        return columnCaptions;
    }

    protected override List<string> AddQualityColumnCaptions()
    {
        var columnCaptions = new List<string>();
        AddMainEntityColumnCaptions(columnCaptions);

        columnCaptions.Add("Nutrient code");
        columnCaptions.Add("Nutrient description");
        columnCaptions.Add("Unit");
        columnCaptions.Add("Type");
        columnCaptions.Add("Value");
        columnCaptions.Add("Sequence");
        columnCaptions.Add("Ration animal type");

        return columnCaptions;
    }

    protected override List<string> AddPricesColumnCaptions()
    {
        var columnCaptions = new List<string>();
        AddMainEntityColumnCaptions(columnCaptions);

        columnCaptions.Add("Price");
        columnCaptions.Add("Ration animal type");

        return columnCaptions;
    }

    /// <summary>
    /// Produces one object array per composition row, with values in the exact column order of
    /// AddCompositionSourceTable. Cast requires every element to be a
    /// ReportRationCompareCompositionRow, otherwise enumeration throws InvalidCastException.
    /// </summary>
    protected override List<object?[]> GenerateCompositionRows(CalculateFormulaCompareReportRowsArg formulaCompareRows)
    {
        var rows = formulaCompareRows.ReportFormulaCompareCompositionRows;
        var arrayList = new List<object?[]>();
        // A single buffer is reused for every row: ToArray copies its current values into a new
        // array, and Clear then empties it for the next report row.
        var row = new List<object?>();

        foreach (var rationRow in rows.Cast<ReportRationCompareCompositionRow>())
        {
            var ration = _viewModelBase.ApiClient.ListObjectCache.Get<ListRation>(rationRow.FormulaId);
            // The material's list object type is found from its domain type name, so the cache
            // lookup can return any kind of material. The result is then treated through IMaterial
            // and the optional capability interfaces.
            var material =
                _viewModelBase.ApiClient.ListObjectCache.Get(
                    NorrorelDomainType.GetByName(rationRow.MaterialTypeName).ListObjectType,
                    rationRow.MaterialId) as IMaterial;

            row.Add(ration.Code);
            row.Add(ration.Description.GetText(_selectedDataLanguageId));
            row.Add(ration.Site?.Description.GetText(_selectedDataLanguageId));
            row.Add(ration.Customer?.Description.GetText(_selectedDataLanguageId));
            row.Add(ration.DisplayVersion);
            row.Add(material!.Code);
            // A non-null OverlayDescription on the report row replaces the material's own
            // description text.
            row.Add(rationRow.OverlayDescription ?? material.Description.GetText(_selectedDataLanguageId));
            row.Add(material.ExtendedDescription.GetText(_selectedDataLanguageId));
            // Site, customer and version are null for materials that do not implement IHasSite,
            // IHasCustomer or IHasVersion. The cell is still added, so later values keep their
            // positions.
            row.Add((material as IHasSite)?.Site.Description.GetText(_selectedDataLanguageId));
            row.Add((material as IHasCustomer)?.Customer.Description.GetText(_selectedDataLanguageId));
            row.Add((material as IHasVersion)?.DisplayVersion);
            // When ShowPrices is false a null is written in place of the price, which leaves the
            // column empty while keeping it in place.
            row.Add(_viewModelBase.ShowPrices ? rationRow.MaterialPrice : null);
            row.Add(rationRow.Concentrate);
            row.Add(rationRow.Percentage);
            row.Add(rationRow.PercentageConcentrate);
            row.Add(rationRow.PercentageDM);
            row.Add(rationRow.Weight);
            row.Add(rationRow.Batch);

            if (_useArticles)
            {
                // A material without an article, or one not implementing IHasArticle, yields two
                // null cells, so the column count stays the same as in the schema.
                var article = (material as IHasArticle)?.Article;
                row.Add(article?.Code);
                row.Add(article?.Description?.GetText(_selectedDataLanguageId));
            }

            row.Add(ration.AnimalType?.Description.GetText(_selectedDataLanguageId));

            arrayList.Add(row.ToArray());
            row.Clear();
        }

        return arrayList;
    }

    /// <summary>
    /// Produces one array per quality row in the order of AddQualitySourceTable. The nutrient and
    /// unit last fetched are kept across iterations to skip repeated cache lookups.
    /// </summary>
    protected override List<object?[]> GenerateQualityRows(CalculateFormulaCompareReportRowsArg formulaCompareRows)
    {
        var rows = formulaCompareRows.ReportFormulaCompareQualityRows;
        var arrayList = new List<object?[]>();
        var row = new List<object?>();
        ListNutrient? nutrient = null;
        ListUnit? unit = null;

        foreach (var rationRow in rows)
        {
            var ration = _viewModelBase.ApiClient.ListObjectCache.Get<ListRation>(rationRow.FormulaId);

            // Before the first row nutrient is null, so nutrient?.Id is null, which differs from
            // the row's id and forces a lookup. For nutrient ids 7, 7, 9 the cache is read twice:
            // for the first 7 and for the 9.
            if (nutrient?.Id != rationRow.NutrientId)
            {
                nutrient = _viewModelBase.ApiClient.ListObjectCache.Get<ListNutrient>(rationRow.NutrientId);
            }

            // Uses the same reuse rule as the nutrient lookup: the unit is fetched again only when
            // UnitId differs from the one held from the previous row.
            if (unit?.Id != rationRow.UnitId)
            {
                unit = _viewModelBase.ApiClient.ListObjectCache.Get<ListUnit>(rationRow.UnitId);
            }

            row.Add(ration.Code);
            row.Add(ration.Description.GetText(_selectedDataLanguageId));
            row.Add(ration.Site?.Description.GetText(_selectedDataLanguageId));
            row.Add(ration.Customer?.Description.GetText(_selectedDataLanguageId));
            row.Add(ration.DisplayVersion);
            row.Add(nutrient.Code);
            row.Add(nutrient.Description.GetText(_selectedDataLanguageId));
            row.Add(unit.Description.GetText(_selectedDataLanguageId));
            row.Add(rationRow.Type);
            row.Add(rationRow.Value);
            row.Add(rationRow.Sequence);
            row.Add(ration.AnimalType?.Description.GetText(_selectedDataLanguageId));

            arrayList.Add(row.ToArray());
            row.Clear();
        }

        return arrayList;
    }

    /// <summary>
    /// Produces one array per price row: the five ration columns, then the price, then the animal
    /// type, in the order of AddPricesSourceTable.
    /// </summary>
    protected override List<object?[]> GeneratePricesRows(CalculateFormulaCompareReportRowsArg formulaCompareRows)
    {
        var rows = formulaCompareRows.ReportFormulaComparePricesRows;
        var arrayList = new List<object?[]>();
        var row = new List<object?>();

        foreach (var intakeNutrientRow in rows)
        {
            var ration = _viewModelBase.ApiClient.ListObjectCache.Get<ListRation>(intakeNutrientRow.FormulaId);

            row.Add(ration.Code);
            row.Add(ration.Description.GetText(_selectedDataLanguageId));
            row.Add(ration.Site?.Description.GetText(_selectedDataLanguageId));
            row.Add(ration.Customer?.Description.GetText(_selectedDataLanguageId));
            row.Add(ration.DisplayVersion);
            row.Add(intakeNutrientRow.Price);
            row.Add(ration.AnimalType?.Description.GetText(_selectedDataLanguageId));

            arrayList.Add(row.ToArray());
            row.Clear();
        }

        return arrayList;
    }
}
