/*
 * Renders the packaging-material part of a label as HTML. BuildLabelString sorts the materials by
 * two configured levels. It then either joins them into one sentence through CreateContinuous, or
 * lays them out as a table through CreateColumnsPackagingMaterials, which places items with a
 * position matrix and writes one cell per visible column via CreateTableRowCells. The base class's
 * shared Builder holds the output and is cleared at the start of every build. Styling comes from
 * either an override or the packaging settings, and alignment is applied only when the component
 * stands alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Helpers;

namespace Bestmix.Reporting.Labeling.Builders.Html;

public class LabelHtmlBuilderPackaging : LabelHtmlBuilderBase
{
    private readonly LayoutComponentPackagingData _layoutComponentPackagingData;
    /// <summary>
    /// These settings control the sort levels, the continuous or column format, the start text and
    /// delimiters, the field order, column visibility and widths, and whether each language gets
    /// its own column.
    /// </summary>
    private readonly LayoutSettingsPackaging _layoutSettingsPackaging;

    /// <summary>
    /// The base constructor reads PrintSettings from layoutComponentPackagingData before the body
    /// runs, so that argument must not be null.
    /// </summary>
    public LabelHtmlBuilderPackaging(
        LayoutComponentPackagingData layoutComponentPackagingData,
        LayoutSettingsPackaging layoutSettingsPackaging,
        LabelStyle overrideStyle = null)
        : base(layoutComponentPackagingData.PrintSettings, overrideStyle)
    {
        _layoutComponentPackagingData = layoutComponentPackagingData;
        _layoutSettingsPackaging = layoutSettingsPackaging;
    }

    public override string BuildLabelString(bool soloComponent = true)
    {
        // Builder is base-class state kept between calls, so without this clear a second call
        // would repeat the first label's HTML.
        Builder.Clear();

        // Order packaging materials
        List<LayoutComponentPackagingData.PackagingMaterial> orderedByLevelPackagingMaterial =
            _layoutComponentPackagingData.PackagingMaterials
                .OrderBy(_layoutSettingsPackaging.Level1, _layoutSettingsPackaging.Level1Ascending)
                .ThenBy(_layoutSettingsPackaging.Level2, _layoutSettingsPackaging.Level2Ascending)
                .ToList();

        // Create table or plain text
        if (_layoutSettingsPackaging.Format == LayoutComponentFormat.Continuous.Name)
        {
            Builder.AddHtml(CreateContinuous(orderedByLevelPackagingMaterial));
        }
        else
        {
            Builder.AddHtml(CreateColumnsPackagingMaterials(orderedByLevelPackagingMaterial));
        }

        // Add character at end
        if (_layoutComponentPackagingData.HasData && _layoutSettingsPackaging.Format == LayoutComponentFormat.Continuous.Name)
        {
            // The end character is added only for continuous text that has data; the table format
            // never gets one.
            Builder.AddHtml(_layoutSettingsPackaging.EndCharacter);
        }

        // Apply style
        string result;
        // The override style wins only when the settings ask for the label definition's font and
        // an override was actually passed. If the label definition is chosen but no override
        // exists, the component's own LabelStyle is used instead.
        if (_layoutSettingsPackaging.UseFontFrom == LayoutComponentUseFontFrom.LabelDefinition.Name && OverrideStyle != null)
        {
            result = Builder.ToString().ApplyStyle(OverrideStyle);
        }
        else
        {
            result = Builder.ToString().ApplyStyle(_layoutSettingsPackaging.LabelStyle);
        }

        // Apply alignment
        if (soloComponent)
        {
            // Alignment is taken only from the override, so without one a null alignment is passed
            // on.
            result = result.ApplyAlignment(OverrideStyle?.Alignment);
        }

        return result;
    }

    /// <summary>
    /// All items on a single sentence.
    /// </summary>
    private string CreateContinuous(List<LayoutComponentPackagingData.PackagingMaterial> orderedPackagingMaterials)
    {
        // A null or empty list returns nothing at all, so StartText is not written either.
        if (orderedPackagingMaterials.IsNullOrEmpty()) return string.Empty;

        StringBuilder sb = new();
        var lines = orderedPackagingMaterials.Select(CreatePackagingMaterial).ToList();

        // StartText is written once, before the first item.
        sb.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsPackaging.StartText, AllLanguageIds, false));

        for (int i = 0; i < lines.Count; i++)
        {
            sb.Append(lines[i]);
            // With items A, B and C, step 0 appends Delimiter, step 1 (Count - 2) appends
            // EndDelimiter, and step 2 appends nothing, giving A, B then C. A single item gets no
            // separator.
            if (i < lines.Count - 2)
                sb.Append(_layoutSettingsPackaging.Delimiter);
            else if (i == lines.Count - 2)
                sb.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsPackaging.EndDelimiter, AllLanguageIds, false));
        }

        return sb.ToString();
    }

    private string CreatePackagingMaterial(LayoutComponentPackagingData.PackagingMaterial packagingMaterial)
    {
        string descriptions = CreateConcatMultiLanguageFromTextArray(packagingMaterial.Descriptions, AllLanguageIds);
        string measureDescriptions = CreateConcatMultiLanguageFromTextArray(packagingMaterial.MeasureDescriptions, AllLanguageIds);

        // FieldOrder is matched as a plain string. "Description" falls through to return only the
        // descriptions, and any other unknown value throws.
        switch (_layoutSettingsPackaging.FieldOrder)
        {
            case "Description":
                break;
            case "DescriptionQuantity":
                // The quantity sits between the description and the measure text, separated by
                // single spaces.
                return $"{descriptions} {GetFormattedQuantity(packagingMaterial.Quantity)} {measureDescriptions}";
            case "QuantityDescription":
                return $"{GetFormattedQuantity(packagingMaterial.Quantity)} {measureDescriptions} {descriptions}";
            default:
                throw new NotImplementedException($"FieldOrder '{_layoutSettingsPackaging.FieldOrder}' is not implemented.");
        }

        // Null descriptions become an empty string, so the continuous sentence never contains a
        // null piece.
        return descriptions ?? "";
    }

    private string CreateColumnsPackagingMaterials(List<LayoutComponentPackagingData.PackagingMaterial> orderedPackagingMaterials)
    {
        if (orderedPackagingMaterials.IsNullOrEmpty()) return string.Empty;

        LabelHtmlTableBuilder result = new();
        // Each matrix cell holds either an index into the ordered list or null, and its dimensions
        // decide the table's rows and columns.
        int?[,] positionMatrix = CreatePositionMatrixForColumns(orderedPackagingMaterials.Count(), _layoutSettingsPackaging.NumberOfColumns);
        // The width is computed once for the whole table, from all visible columns times
        // NumberOfColumns.
        int tableWidth = CalculateTableWidth();

        result.AddTableStart(tableWidth);

        for (int row = 0; row < positionMatrix.GetLength(0); row++)
        {
            result.AddTableRowStart();

            for (int column = 0; column < positionMatrix.GetLength(1); column++)
            {
                int? orderedByLevelPackagingMaterialIndex = positionMatrix[row, column];
                // Empty positions are skipped rather than padded, so a row can hold fewer cells
                // than the others.
                if (!orderedByLevelPackagingMaterialIndex.HasValue) continue;

                LayoutComponentPackagingData.PackagingMaterial pm = orderedPackagingMaterials[orderedByLevelPackagingMaterialIndex.Value];

                // Add column
                CreateTableRowCells(result, pm);
            }

            result.AddTableRowEnd();
        }

        result.AddTableEnd();

        return result.ToString();
    }

    private void CreateTableRowCells(LabelHtmlTableBuilder lb, LayoutComponentPackagingData.PackagingMaterial packagingMaterial)
    {
        // The three column settings are collected, hidden ones are dropped, and the rest are
        // written in their Sequence order.
        var packagingMaterialColumnOrders = new List<LayoutComponentColumnOrder>()
        {
            _layoutSettingsPackaging.DescriptionColumnOrder,
            _layoutSettingsPackaging.QuantityColumnOrder,
            _layoutSettingsPackaging.MeasureColumnOrder
        }
            .Where(x => x.Show);

        foreach (LayoutComponentColumnOrder columnOrder in packagingMaterialColumnOrders.OrderBy(x => x.Sequence))
        {
            // The branch is chosen by comparing against the settings objects themselves, not by
            // any name or value.
            if (columnOrder == _layoutSettingsPackaging.QuantityColumnOrder)
            {
                lb.AddTableCell(GetFormattedQuantity(packagingMaterial.Quantity), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsPackaging.DescriptionColumnOrder)
            {
                // With separate language columns, each language id gets its own cell of the
                // configured width. Otherwise one cell holds every language's text joined
                // together.
                if (_layoutSettingsPackaging.SeparateLanguageColumns)
                {
                    foreach (int languageId in AllLanguageIds.ToArray())
                    {
                        lb.AddTableCell(
                            CreateConcatMultiLanguageFromTextArray(
                                packagingMaterial.Descriptions, new[] { languageId }),
                            columnOrder.Width, columnOrder.AlignmentEnum);
                    }
                }
                else
                {
                    lb.AddTableCell(
                        CreateConcatMultiLanguageFromTextArray(
                            packagingMaterial.Descriptions, AllLanguageIds),
                        columnOrder.Width, columnOrder.AlignmentEnum);
                }
            }
            else if (columnOrder == _layoutSettingsPackaging.MeasureColumnOrder)
            {
                // Measure text follows the same per-language split as descriptions, which is why
                // CalculateTableWidth widens both columns.
                if (_layoutSettingsPackaging.SeparateLanguageColumns)
                {
                    foreach (int languageId in AllLanguageIds.ToArray())
                    {
                        lb.AddTableCell(
                            CreateConcatMultiLanguageFromTextArray(
                                packagingMaterial.MeasureDescriptions, new[] { languageId }),
                            columnOrder.Width, columnOrder.AlignmentEnum);
                    }
                }
                else
                {
                    lb.AddTableCell(
                        CreateConcatMultiLanguageFromTextArray(
                            packagingMaterial.MeasureDescriptions, AllLanguageIds),
                        columnOrder.Width, columnOrder.AlignmentEnum);
                }
            }
        }
    }

    /// <summary>
    /// Returns the sum of the visible column widths, widened for extra language cells and
    /// multiplied by the number of material columns.
    /// </summary>
    private int CalculateTableWidth()
    {
        int descriptionWidth = _layoutSettingsPackaging.DescriptionColumnOrder.Show ? _layoutSettingsPackaging.DescriptionColumnOrder.Width : 0;
        int quantityWidth = _layoutSettingsPackaging.QuantityColumnOrder.Show ? _layoutSettingsPackaging.QuantityColumnOrder.Width : 0;
        int measureWidth = _layoutSettingsPackaging.MeasureColumnOrder.Show ? _layoutSettingsPackaging.MeasureColumnOrder.Width : 0;

        // Example: description 40, quantity 20, measure 30, with three languages in separate
        // columns. The adjustment is 2*40 + 2*30 = 140, so the width is 90 + 140 = 230, and with 2
        // columns the total is 460. Quantity is never split by language, so it adds nothing here.
        int widthAdjust = _layoutSettingsPackaging.SeparateLanguageColumns ? (AllLanguageIds.Count() - 1) * descriptionWidth : 0;
        widthAdjust += _layoutSettingsPackaging.SeparateLanguageColumns ? (AllLanguageIds.Count() - 1) * measureWidth : 0;

        int width = descriptionWidth + quantityWidth + measureWidth + widthAdjust;

        // Total width
        int totalWidth = width * _layoutSettingsPackaging.NumberOfColumns;

        return totalWidth;
    }

    private string GetFormattedQuantity(double? quantity)
    {
        // Both the continuous text and the table cells use this method, so quantities look the
        // same in either format.
        return NumberFormatter.ConvertDoubleToString(quantity, 2, 2);
    }
}
