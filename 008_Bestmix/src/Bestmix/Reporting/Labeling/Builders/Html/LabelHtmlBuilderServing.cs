/*
 * Renders a serving-based nutrient label component as one HTML table string: for each serving it
 * writes three header rows followed by one data row per nutrient. Inside every row the fixed
 * columns come first, then a group of value columns for each analysis block of the serving, with a
 * spacer cell after each group. Columns come from the serving layout settings, and the
 * guaranteed-analysis mode decides whether minimum and maximum guaranteed values get their own
 * columns, are split into extra nutrient rows, or are left out. BuildLabelString is the entry
 * point; it fills the inherited Builder and then applies style and alignment to the finished
 * markup.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;

namespace Bestmix.Reporting.Labeling.Builders.Html;

/// <summary>
/// Builds the serving label from two inputs: the serving data, which supplies the nutrients,
/// servings and print settings, and the serving layout settings, which supply columns, headers,
/// texts and modes. The optional style takes over from the layout style only when the layout asks
/// for the label definition font.
/// </summary>
public class LabelHtmlBuilderServing : LabelHtmlBuilderBase
{
    /// <summary>
    /// Supplies the nutrient list, the servings with their analysis blocks, and the print settings
    /// handed to the base class.
    /// </summary>
    private readonly LayoutComponentServingData _layoutComponentServingData;
    /// <summary>
    /// Every column, header text and print mode used by the builder methods is read from this
    /// settings object.
    /// </summary>
    private readonly LayoutSettingsServing _layoutSettingsServing;
    /// <summary>
    /// The base constructor reads PrintSettings from the serving data, so that argument is
    /// dereferenced before any field is assigned.
    /// </summary>
    public LabelHtmlBuilderServing(
        LayoutComponentServingData layoutComponentServingData,
        LayoutSettingsServing layoutSettingsServing,
        LabelStyle? overrideStyle = null) : base(layoutComponentServingData.PrintSettings, overrideStyle)
    {
        _layoutComponentServingData = layoutComponentServingData;
        _layoutSettingsServing = layoutSettingsServing;
    }
    /// <summary>
    /// A rounded value of zero is shown only when the layout asks for zero values; a missing value
    /// is shown, as it prints the replacement text.
    /// </summary>
    private bool ShouldValueBeShown(double? roundedValue) => roundedValue != 0 || _layoutSettingsServing.ShowNutrientsWithValueZero;

    #region Html
    /// <summary>
    /// Only the table from CreateColumnsNutrients goes into Builder, which is cleared first so that
    /// the string holds this call's table alone. The style is applied to the whole string, and the
    /// alignment is applied only when the component is rendered on its own.
    /// </summary>
    public override string BuildLabelString(bool soloComponent = true)
    {
        Builder.Clear();
        Builder.AddHtml(CreateColumnsNutrients());
        var output = Builder.ToString();

        // Choosing the label definition font takes both the setting and a supplied override style;
        // if the override style is null, the layout's own LabelStyle is used even when the setting
        // asks for the definition font.
        var useDefinitionFont = _layoutSettingsServing.UseFontFrom == LayoutComponentUseFontFrom.LabelDefinition.Name && OverrideStyle is not null;

        output = useDefinitionFont ? output.ApplyStyle(OverrideStyle!) : output.ApplyStyle(_layoutSettingsServing.LabelStyle);

        // OverrideStyle may be null here, in which case a null alignment is passed on.
        if (soloComponent)
            output = output.ApplyAlignment(OverrideStyle?.Alignment);

        return output;
    }

    /// <summary>
    /// Returns an empty string when the data has no nutrients, so no table markup is produced at
    /// all. Otherwise each serving gets its own header rows and data rows in one shared table, and
    /// an empty row of height 20 follows each serving as a separator.
    /// </summary>
    private string CreateColumnsNutrients()
    {
        if(_layoutComponentServingData.Nutrients.IsNullOrEmpty())
            return string.Empty;
        var lb = new LabelHtmlTableBuilder();
        lb.AddTableStart();
        foreach (var serving in _layoutComponentServingData.Servings)
        {
            CreateTableRowsHeaders(lb, serving);
            CreateTableRowsData(lb, _layoutComponentServingData, serving);
            lb.AddEmptyRow(20);
        }
        lb.AddTableEnd();
        return lb.ToString();
    }

    /// <summary>
    /// Writes the three header rows for one serving. The first row holds a caption for each
    /// analysis block, the second holds the serving description over the per-serving blocks, and
    /// the third holds one caption per value column. Each row opens with blank cells for the fixed
    /// columns and a spacer, and each block ends with a spacer, so the cell positions line up with
    /// CreateTableRowsData.
    /// </summary>
    private void CreateTableRowsHeaders(LabelHtmlTableBuilder lb, LayoutComponentServingData.Serving serving)
    {
        var columns = GetColumns();
        var fixedColumns = columns
            .Where(x => x.Fixed)
            .ToList();
        // The spacer column is excluded here because it is written separately by ApplySpacerWidth.
        var valueColumns = columns.Where(x => !x.Fixed &&
            x != _layoutSettingsServing.SpacerWidthColumnOrder).ToList();
        // Per-serving and per-day blocks never show guaranteed columns, so their span is counted
        // from this list.
        var nonGuaranteedValueColumns = valueColumns.Where(x => x != _layoutSettingsServing.GuaranteedMinimumColumnOrder &&
            x != _layoutSettingsServing.GuaranteedMaximumColumnOrder).ToList();
        var spacerWidthColumn = columns.FirstOrDefault(x => x == _layoutSettingsServing.SpacerWidthColumnOrder);

        // In two-column mode the on-product block shows the minimum and maximum columns in place
        // of the value column. Example: value 60, minimum 50, maximum 50 and unit 30 give 130 over
        // 3 columns. In the other modes GetColumns has already removed the guaranteed columns, so
        // the same settings give value plus unit, 90 over 2 columns.
        var valueWidth = _layoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis
                .InTwoColumns.Name
            ? valueColumns.Where(x => x != _layoutSettingsServing.ValueColumnOrder).Select(x => x.Width)
                .Sum()
            : nonGuaranteedValueColumns.Select(x => x.Width).Sum();

        // The span must match the number of cells the third header row and the data rows write for
        // the on-product block, or the captions would not sit over their columns.
        var valueSpan = _layoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis
            .InTwoColumns.Name
            ? valueColumns.Count(x => x != _layoutSettingsServing.ValueColumnOrder)
            : nonGuaranteedValueColumns.Count;

        // These widths serve every block other than on-product, including the serving-on-product
        // block.
        var perServingPerDayWidth = nonGuaranteedValueColumns.Select(x => x.Width).Sum();
        var perServingPerDaySpan = nonGuaranteedValueColumns.Count;

        lb.AddTableRowStart();
        AddFixedColumnsHeader();
        ApplySpacerWidth(lb, spacerWidthColumn);

        // The captions use only the first print language, while data descriptions are combined
        // over all languages.
        foreach (var analysisBlock in serving.Analysis)
        {
            if (analysisBlock.ValueName == LayoutComponentServingValue.OnProduct.Name)
                lb.AddTableHeader(_layoutSettingsServing.OnProductHeader.GetText(PrintSettings.Language1Id),
                    valueWidth,
                    span: valueSpan);
            else if (analysisBlock.ValueName == LayoutComponentServingValue.ServingOnProduct.Name)
                lb.AddTableHeader(_layoutSettingsServing.ServingOnProductHeader.GetText(PrintSettings.Language1Id),
                    perServingPerDayWidth,
                    span: perServingPerDaySpan);
            else if (analysisBlock.ValueName == LayoutComponentServingValue.PerServingWithDilutor.Name)
                lb.AddTableHeader(_layoutSettingsServing.PerServingHeader.GetText(PrintSettings.Language1Id),
                    perServingPerDayWidth,
                    span: perServingPerDaySpan);
            else if (analysisBlock.ValueName == LayoutComponentServingValue.PerServingWithoutDilutor.Name)
                lb.AddTableHeader(_layoutSettingsServing.PerServingWithoutDilutorHeader.GetText(PrintSettings.Language1Id),
                    perServingPerDayWidth,
                    span: perServingPerDaySpan);
            else if (analysisBlock.ValueName == LayoutComponentServingValue.PerDayWithDilutor.Name)
                lb.AddTableHeader(_layoutSettingsServing.PerDayHeader.GetText(PrintSettings.Language1Id),
                    perServingPerDayWidth,
                    span: perServingPerDaySpan);
            ApplySpacerWidth(lb, spacerWidthColumn);
        }

        // The second header row puts the serving description over per-serving blocks with or
        // without dilutor; the remaining blocks get an empty bordered cell of the same width so
        // the border runs across the full row.
        lb.AddTableRowEnd();
        // name and multiple headers
        lb.AddTableRowStart();
        AddFixedColumnsHeader();
        ApplySpacerWidth(lb, spacerWidthColumn);

        foreach (var analysisBlock in serving.Analysis)
        {
            if (analysisBlock.ValueName == LayoutComponentServingValue.OnProduct.Name)
                lb.AddTableHeaderWithBottomBorder(string.Empty, valueWidth,
                    span: valueSpan);
            else if (analysisBlock.ValueName == LayoutComponentServingValue.PerServingWithDilutor.Name ||
                     analysisBlock.ValueName == LayoutComponentServingValue.PerServingWithoutDilutor.Name)
                lb.AddTableHeaderWithBottomBorder(serving.Description, perServingPerDayWidth,
                    span: perServingPerDaySpan);
            else
                lb.AddTableHeaderWithBottomBorder(string.Empty, perServingPerDayWidth,
                    span: perServingPerDaySpan);
            ApplySpacerWidth(lb, spacerWidthColumn);
        }

        // The third header row writes one caption per value column for each block, following the
        // same branch conditions as the data cells.
        lb.AddTableRowEnd();
        lb.AddTableRowStart();
        AddFixedColumnsHeader();
        ApplySpacerWidth(lb, spacerWidthColumn);

        // In two-column mode the value caption is left out for the on-product block, and the
        // minimum and maximum captions appear only there. For every other block those two columns
        // produce no cell, which matches the span that excludes them.
        foreach (var analysisBlock in serving.Analysis)
        {
            foreach (var column in valueColumns)
            {
                if (column == _layoutSettingsServing.UnitColumnOrder)
                    lb.AddTableHeaderWithBottomBorder(_layoutSettingsServing.UnitHeader.GetText(PrintSettings.Language1Id),
                        column.Width,
                        column.AlignmentEnum);
                else if (column == _layoutSettingsServing.ValueColumnOrder &&
                         (analysisBlock.ValueName != LayoutComponentServingValue.OnProduct.Name ||
                          _layoutSettingsServing.PrintGuaranteedAnalysis != LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name))
                    lb.AddTableHeaderWithBottomBorder(_layoutSettingsServing.ValueHeader.GetText(PrintSettings.Language1Id),
                        column.Width,
                        column.AlignmentEnum);
                else if (column == _layoutSettingsServing.GuaranteedMinimumColumnOrder && analysisBlock.ValueName == LayoutComponentServingValue.OnProduct.Name &&
                         _layoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
                    lb.AddTableHeaderWithBottomBorder(_layoutSettingsServing.MinGuaranteedHeader.GetText(PrintSettings.Language1Id),
                        column.Width,
                        column.AlignmentEnum);
                else if (column == _layoutSettingsServing.GuaranteedMaximumColumnOrder && analysisBlock.ValueName == LayoutComponentServingValue.OnProduct.Name &&
                         _layoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
                    lb.AddTableHeaderWithBottomBorder(_layoutSettingsServing.MaxGuaranteedHeader.GetText(PrintSettings.Language1Id),
                        column.Width,
                        column.AlignmentEnum);
                else if (column == _layoutSettingsServing.RiColumnOrder)
                    lb.AddTableHeaderWithBottomBorder(_layoutSettingsServing.RiHeader.GetText(PrintSettings.Language1Id),
                        column.Width,
                        column.AlignmentEnum);
                else if (column == _layoutSettingsServing.DescriptionColumnOrder)
                    lb.AddTableHeaderWithBottomBorder(_layoutSettingsServing.DescriptionHeader.GetText(PrintSettings.Language1Id),
                        column.Width,
                        column.AlignmentEnum);
            }
            ApplySpacerWidth(lb, spacerWidthColumn);
        }

        lb.AddTableRowEnd();

        // Writes blank headers of the fixed columns' widths, so the header rows keep the
        // description and unit cells of the data rows aligned.
        void AddFixedColumnsHeader()
        {
            foreach (var column in fixedColumns)
                lb.AddTableHeader(string.Empty,
                    column.Width,
                    column.AlignmentEnum);
        }
    }

    /// <summary>
    /// Writes one row per visible nutrient for one serving. Unit and description cells come first,
    /// then for each analysis block the value-column cells and a spacer. Row visibility is tested
    /// against the analysis blocks of all servings, so a nutrient that is shown in any serving gets
    /// a row in every serving's table.
    /// </summary>
    private void CreateTableRowsData(
        LabelHtmlTableBuilder lb,
        LayoutComponentServingData layoutComponentServingData,
        LayoutComponentServingData.Serving serving)
    {
        var columns = GetColumns();
        var fixedColumns = columns.Where(x => x.Fixed).ToList();
        var valueColumns = columns.Where(x => !x.Fixed).ToList();
        // This list still holds the spacer column when it is not fixed, but the column loop below
        // has no branch for it, so it is written only through ApplySpacerWidth.
        var spacerWidthColumn = valueColumns.FirstOrDefault(x => x == _layoutSettingsServing.SpacerWidthColumnOrder);
        // Only the one-column mode replaces the nutrient list, by splitting it per serving into
        // minimum and maximum rows. A mode that matches no case yields an empty list, so the
        // serving gets headers but no data rows.
        var nutrients = _layoutSettingsServing.PrintGuaranteedAnalysis switch
        {
            nameof(LayoutComponentPrintGuaranteedAnalysis.No) => _layoutComponentServingData.Nutrients,
            nameof(LayoutComponentPrintGuaranteedAnalysis.InOneColumn) =>
                GetNutrientsToUseWhenGuaranteedAnalysisOneColumn(_layoutComponentServingData.Nutrients, serving),
            nameof(LayoutComponentPrintGuaranteedAnalysis.InTwoColumns) => _layoutComponentServingData.Nutrients,
            _                                                   => new(),
        };

        // Rows follow the nutrient Sequence, not the order of the data list.
        var dataNutrients = nutrients.OrderBy(x => x.Sequence).ToList();
        foreach (var nutrient in dataNutrients)
        {
            // Rows created for a minimum or maximum guarantee are tested for visibility against
            // that guaranteed value instead of the plain value.
            Func<LayoutComponentServingData.NutrientValue, double?> getValue = nutrient.IsMinimumGuaranteed
                ? x => x.MinimumGuaranteed
                : nutrient.IsMaximumGuaranteed
                    ? x => x.MaximumGuaranteed
                    : x => x.Value;
            // The visibility check rounds with the nutrient's own rounding factor. The printed
            // cells use the rounding factor of each nutrient value (the rf taken per block below),
            // so in rare cases the two can differ.
            var printRow = layoutComponentServingData.Servings.SelectMany(s => s.Analysis)
                .SelectMany(a => a.NutrientValues)
                .Where(x => x.NutrientId == nutrient.NutrientId)
                .Any(x => ShouldValueBeShown(NumberFormatter.Round(getValue(x), nutrient.RoundingFactor)));
            // A row is dropped only when no block in any serving has a value for this nutrient
            // that ShouldValueBeShown accepts.
            if (!printRow)
                continue;
            lb.AddTableRowStart();
            // Only the unit and description columns produce a fixed cell; the unit text is left
            // empty when the nutrient is not printed as a value.
            foreach (var column in fixedColumns)
            {
                if (column == _layoutSettingsServing.UnitColumnOrder)
                    lb.AddTableCell(nutrient.PrintValue ? nutrient.OnWeightBaseUnitDescription : null,
                        column.Width,
                        column.AlignmentEnum,
                        nutrient.PrintBold);
                else if (column == _layoutSettingsServing.DescriptionColumnOrder)
                    lb.AddTableCell(CreateConcatMultiLanguageFromTextArray(nutrient.Descriptions, AllLanguageIds),
                        column.Width,
                        column.AlignmentEnum,
                        nutrient.PrintBold);
            }
            // The spacer separates the fixed cells from the first block, matching the header rows.
            ApplySpacerWidth(lb, spacerWidthColumn);

            foreach (var analysisBlock in serving.Analysis)
            {
                // Each analysis block must contain a value for every listed nutrient, because the
                // lookup result is dereferenced on the next line without a null check.
                var nutrientValue = analysisBlock.NutrientValues.FirstOrDefault(x => x.NutrientId == nutrient.NutrientId);
                // The rounding factor and method are worked out once per block and shared by the
                // local GetValueString and by GetRiValueString.
                var rf = NumberFormatter.GetRoundingFactorNumericValue(nutrientValue!.RoundingFactor);
                var rfMethod = NumberFormatter.GetRoundingMethodEnum(nutrientValue.RoundingFactor);
                foreach (var column in valueColumns)
                {
                    // On-product and serving-on-product blocks show the unit relative to weight,
                    // and the per-serving and per-day blocks show the absolute unit. A block with
                    // any other name gets no unit cell in this column.
                    if (column == _layoutSettingsServing.UnitColumnOrder)
                    {
                        if (analysisBlock.ValueName == LayoutComponentServingValue.OnProduct.Name ||
                            analysisBlock.ValueName == LayoutComponentServingValue.ServingOnProduct.Name)
                        {
                            lb.AddTableCell(nutrient.OnWeightBaseUnitDescription,
                                column.Width,
                                column.AlignmentEnum,
                                nutrientValue.PrintBold);
                        }
                        else if (analysisBlock.ValueName ==
                                 LayoutComponentServingValue.PerServingWithDilutor.Name ||
                                 analysisBlock.ValueName ==
                                 LayoutComponentServingValue.PerServingWithoutDilutor.Name ||
                                 analysisBlock.ValueName ==
                                 LayoutComponentServingValue.PerDayWithDilutor.Name)
                        {
                            lb.AddTableCell(nutrient.AbsoluteUnitDescription,
                                column.Width,
                                column.AlignmentEnum,
                                nutrientValue.PrintBold);
                        }
                    }
                    else if (column == _layoutSettingsServing.ValueColumnOrder &&
                             (analysisBlock.ValueName != LayoutComponentServingValue.OnProduct.Name ||
                              _layoutSettingsServing.PrintGuaranteedAnalysis != LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name))
                    {
                        // A value that is not printed leaves the cell empty. Otherwise the
                        // on-product block of a minimum or maximum guarantee row shows that
                        // guaranteed value, a text-printing value shows its texts in all
                        // languages, and any other value shows the rounded Value. The `??` covers
                        // the whole choice, so a missing number is replaced by
                        // ReplaceEmptyValuesWith.
                        lb.AddTableCell(
                            nutrientValue.PrintValue
                                ? (analysisBlock.ValueName ==
                                  LayoutComponentServingValue.OnProduct.Name && nutrient.IsMinimumGuaranteed
                                    ? GetValueString(nutrientValue.MinimumGuaranteed)
                                    : analysisBlock.ValueName ==
                                      LayoutComponentServingValue.OnProduct.Name && nutrient.IsMaximumGuaranteed
                                        ? GetValueString(nutrientValue.MaximumGuaranteed)
                                        : nutrientValue.PrintText
                                            ? CreateConcatMultiLanguageFromTextArray(nutrientValue.TextsToPrint,
                                                AllLanguageIds)
                                            : GetValueString(nutrientValue.Value))
                                  ?? _layoutSettingsServing.ReplaceEmptyValuesWith
                                : null,
                            column.Width,
                            column.AlignmentEnum,
                            nutrientValue.PrintBold);
                    }
                    else if (column == _layoutSettingsServing.GuaranteedMinimumColumnOrder && analysisBlock.ValueName == LayoutComponentServingValue.OnProduct.Name &&
                             _layoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
                    {
                        // Appears only for the on-product block in two-column mode; a missing
                        // minimum falls back to the replacement text.
                        lb.AddTableCell(
                            nutrientValue.PrintValue
                                ? GetValueString(nutrientValue.MinimumGuaranteed) ?? _layoutSettingsServing.ReplaceEmptyValuesWith
                                : null,
                            column.Width,
                            column.AlignmentEnum,
                            nutrientValue.PrintBold);
                    }
                    else if (column == _layoutSettingsServing.GuaranteedMaximumColumnOrder && analysisBlock.ValueName == LayoutComponentServingValue.OnProduct.Name &&
                             _layoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
                    {
                        // Mirrors the minimum cell for the maximum guaranteed value.
                        lb.AddTableCell(
                            nutrientValue.PrintValue
                                ? GetValueString(nutrientValue.MaximumGuaranteed) ?? _layoutSettingsServing.ReplaceEmptyValuesWith
                                : null,
                            column.Width,
                            column.AlignmentEnum,
                            nutrientValue.PrintBold);
                    }
                    else if (column == _layoutSettingsServing.RiColumnOrder)
                        lb.AddTableCell(
                            nutrientValue.PrintValue
                                ? GetRiValueString(analysisBlock, nutrient, nutrientValue, rf, rfMethod)
                                : null,
                            column.Width,
                            column.AlignmentEnum,
                            nutrientValue.PrintBold);
                    else if (column == _layoutSettingsServing.DescriptionColumnOrder)
                        lb.AddTableCell(CreateConcatMultiLanguageFromTextArray(nutrient.Descriptions, AllLanguageIds),
                            column.Width,
                            column.AlignmentEnum,
                            nutrientValue.PrintBold);
                }

                // Closes the block so the next block's cells start after the spacer, as in the
                // header rows.
                ApplySpacerWidth(lb, spacerWidthColumn);

                // Returns null for a missing value so that callers can fall back to the
                // replacement text. A present value is rounded with the block's factor and method
                // and formatted within the value's minimum and maximum decimals.
                string GetValueString(double? val)
                {
                    if (!val.HasValue)
                        return null;
                    var roundedValue = NumberFormatter.Round(val.Value, rf, rfMethod);
                    var value =
                        NumberFormatter.ConvertDoubleToString(roundedValue, nutrientValue.MinDecimals,
                            nutrientValue.MaxDecimals);
                    return value;
                }
            }

            lb.AddTableRowEnd();
        }
    }

    /// <summary>
    /// Collects the seven column settings, keeps those with Show set and sorts them by Sequence.
    /// Every method that lays out rows calls this, so the headers and the data rows see the same
    /// column order.
    /// </summary>
    private List<LayoutComponentColumnOrder> GetColumns()
    {
        var columns = new List<LayoutComponentColumnOrder>
        {
            _layoutSettingsServing.DescriptionColumnOrder,
            _layoutSettingsServing.ValueColumnOrder,
            _layoutSettingsServing.GuaranteedMinimumColumnOrder,
            _layoutSettingsServing.GuaranteedMaximumColumnOrder,
            _layoutSettingsServing.UnitColumnOrder,
            _layoutSettingsServing.RiColumnOrder,
            _layoutSettingsServing.SpacerWidthColumnOrder
        }.Where(x => x.Show).OrderBy(x => x.Sequence).ToList();

        // Outside two-column mode the guaranteed columns are dropped even when they are marked as
        // shown; removing a column that was already filtered out has no effect.
        if (_layoutSettingsServing.PrintGuaranteedAnalysis != LayoutComponentPrintGuaranteedAnalysis
                .InTwoColumns.Name)
        {
            columns.Remove(_layoutSettingsServing.GuaranteedMinimumColumnOrder);
            columns.Remove(_layoutSettingsServing.GuaranteedMaximumColumnOrder);
        }

        return columns;
    }

    /// <summary>
    /// A null spacer, or one whose Show is false, adds nothing, so rows without a spacer column
    /// stay consistent.
    /// </summary>
    private static void ApplySpacerWidth(LabelHtmlTableBuilder lb, LayoutComponentColumnOrder? spacerWidthColumn)
    {
        if (spacerWidthColumn is {Show: true})
            lb.AddTableCell(string.Empty, spacerWidthColumn.Width, spacerWidthColumn.AlignmentEnum);
    }

    /// <summary>
    /// When the print setting for guaranteed analysis is <see cref="LayoutComponentPrintGuaranteedAnalysis.InOneColumn"/> the minimum/maximum guaranteed values are printed as separate nutrient rows.
    /// When the maximum is shown it is printed, preceded by the minimum when that is shown too; both get a new description with the extra text.
    /// </summary>
    private List<LayoutComponentServingData.Nutrient> GetNutrientsToUseWhenGuaranteedAnalysisOneColumn(
        List<LayoutComponentServingData.Nutrient> nutrients, LayoutComponentServingData.Serving serving)
    {
        // Without an on-product block there are no guaranteed values to split, so the nutrients
        // are returned as they are.
        var onProductAnalysisBlock =
            serving.Analysis.FirstOrDefault(x => x.ValueName == LayoutComponentServingValue.OnProduct.Name);
        if (onProductAnalysisBlock is null)
            return nutrients;
        var result = new List<LayoutComponentServingData.Nutrient>();
        foreach (var nutrient in nutrients)
        {
            // SingleOrDefault throws if the on-product block holds two values with the same
            // nutrient id, and a nutrient with no on-product value is left out of the result.
            var nutrientValue =
                onProductAnalysisBlock.NutrientValues.SingleOrDefault(x => x.NutrientId == nutrient.NutrientId);
            if (nutrientValue is null)
                continue;
            // A shown maximum yields a maximum row, preceded by a minimum row when the minimum is
            // shown too. Otherwise a shown minimum yields a minimum row, and otherwise a shown
            // plain value keeps the original nutrient. Example with zero values hidden: a minimum
            // that rounds to 0 and a maximum of 5 give only the maximum row.
            if (ShouldValueBeShown(NumberFormatter.Round(nutrientValue.MaximumGuaranteed, nutrient.RoundingFactor)))
            {
                if (ShouldValueBeShown(
                        NumberFormatter.Round(nutrientValue.MinimumGuaranteed, nutrient.RoundingFactor)))
                    result.Add(CreateMinGuaranteedNutrient(nutrient));
                result.Add(CreateMaxGuaranteedNutrient(nutrient));
            }
            else if (ShouldValueBeShown(NumberFormatter.Round(nutrientValue.MinimumGuaranteed,
                         nutrient.RoundingFactor)))
                result.Add(CreateMinGuaranteedNutrient(nutrient));
            else if (ShouldValueBeShown(NumberFormatter.Round(nutrientValue.Value, nutrient.RoundingFactor)))
                result.Add(nutrient);
        }

        return result;
    }

    private LayoutComponentServingData.Nutrient CreateMinGuaranteedNutrient(
        LayoutComponentServingData.Nutrient nutrient)
    {
        // The minimum flag makes the value cell and the RI cell read MinimumGuaranteed for the
        // on-product block.
        var result = CreateGuaranteedNutrient(nutrient, _layoutSettingsServing.MinGuaranteedExtraText);
        result.IsMinimumGuaranteed = true;
        return result;
    }

    private LayoutComponentServingData.Nutrient CreateMaxGuaranteedNutrient(
        LayoutComponentServingData.Nutrient nutrient)
    {
        // The maximum flag makes the value cell and the RI cell read MaximumGuaranteed for the
        // on-product block.
        var result = CreateGuaranteedNutrient(nutrient, _layoutSettingsServing.MaxGuaranteedExtraText);
        result.IsMaximumGuaranteed = true;
        return result;
    }

    private LayoutComponentServingData.Nutrient CreateGuaranteedNutrient(LayoutComponentServingData.Nutrient nutrient,
        Norrorel.Framework.Blobs.MultiLanguageText guaranteedExtraText)
    {
        // Descriptions are changed on the cloned nutrient rather than on the nutrient passed in.
        var result = NorrorelCloner.Clone(nutrient);
        // Descriptions are matched to languages by position: the i-th description goes with the
        // i-th print language, so Descriptions needs at least as many entries as there are
        // languages.
        var languageIds = PrintSettings.GetLanguageIds().ToArray();
        for (var i = 0; i < languageIds.Length; i++)
        {
            var extraText = guaranteedExtraText.GetText(languageIds[i]);
            // The extra text is appended directly with no separator; a null or empty extra text
            // leaves that language's description as it was.
            if (extraText.IsNotNullOrEmpty())
                result.Descriptions[i] = string.Join(string.Empty, [result.Descriptions[i], extraText]);
        }

        return result;
    }

    /// <summary>
    /// Works out the reference intake percentage for one cell. For a minimum or maximum guarantee
    /// row in one-column mode, the on-product block uses that guaranteed value; in two-column mode
    /// the on-product block always uses the minimum; every other case uses Value. A missing value
    /// returns null, which the caller passes to the cell without replacement text.
    /// </summary>
    private string GetRiValueString(
        LayoutComponentServingData.Analysis analysisBlock,
        LayoutComponentServingData.Nutrient nutrient,
        LayoutComponentServingData.NutrientValue nutrientValue,
        double rf,
        BestmixRoundingMethod rfMethod)
    {
        var printValue = nutrientValue.Value;
        if (analysisBlock.ValueName == LayoutComponentServingValue.OnProduct.Name &&
            _layoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InOneColumn.Name)
        {
            if (nutrient.IsMinimumGuaranteed)
                printValue = nutrientValue.MinimumGuaranteed;
            else if (nutrient.IsMaximumGuaranteed)
                printValue = nutrientValue.MaximumGuaranteed;
        }
        else if (analysisBlock.ValueName == LayoutComponentServingValue.OnProduct.Name &&
                 _layoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
            printValue = nutrientValue.MinimumGuaranteed;

        if (!printValue.HasValue)
            return null;
        var roundedValue = NumberFormatter.Round(printValue.Value, rf, rfMethod);
        // No percentage is produced when Ri is null or 0. Example: a rounded value of 15 with Ri
        // 60 gives 25.
        var percentages = nutrientValue.Ri is null or 0 ? null : roundedValue / nutrientValue.Ri * 100;
        // Thresholds are tried from high to low, and null sorts lowest, so a null threshold acts
        // as the fallback. The 1e-6 tolerance counts a value just under a threshold as reaching
        // it. Example: thresholds 10 and 1 give 10 for 9.9999995 and 1 for 5.
        var riRoundingData = nutrientValue.RiRoundingDatas.OrderByDescending(x => x.Threshold)
            .FirstOrDefault(x => !x.Threshold.HasValue || percentages.GetValueOrDefault() > x.Threshold - 1e-6);

        string value;
        if (percentages.HasValue && riRoundingData is not null)
        {
            var factor = NumberFormatter.GetRoundingFactorNumericValue(riRoundingData.RoundingFactor);
            var method = NumberFormatter.GetRoundingMethodEnum(riRoundingData.RoundingFactor);
            var roundedValue2 = NumberFormatter.Round(percentages.Value, factor, method);
            value = NumberFormatter.ConvertDoubleToString(roundedValue2, riRoundingData.MinDecimals, riRoundingData.MaxDecimals);
        }
        else
        {
            // With no percentage, or no matching rounding data, the value is formatted with zero
            // decimals.
            value = NumberFormatter.ConvertDoubleToString(percentages, 0, 0);
        }

        // Only a string exactly equal to "0" is blanked when zero values are hidden; a result such
        // as "0.0" is still printed.
        return !_layoutSettingsServing.ShowNutrientsWithValueZero && value == "0" ? string.Empty : value;
    }
    #endregion
}
