/*
 * Renders a label component's claims as HTML, either as one running sentence or as a table.
 * BuildLabelString orders the claims by Sequence and picks the layout from the Format setting. It
 * then applies a style and, for a standalone component, the alignment. The running form joins each
 * claim's description and value with delimiters, after the start text and before the end
 * character. The table form places claims in grid cells from the base class's position matrix,
 * writing description, value and declaration value cells in their configured order, optionally one
 * cell per language.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Norrorel.Framework.Extensions;

namespace Bestmix.Reporting.Labeling.Builders.Html;

public class LabelHtmlBuilderClaim : LabelHtmlBuilderBase
{
    private readonly LayoutComponentClaimData _layoutComponentClaimData;
    private readonly LayoutSettingsClaim _layoutSettingsClaim;

    public LabelHtmlBuilderClaim(LayoutComponentClaimData layoutComponentClaimData, LayoutSettingsClaim layoutSettingsClaim, LabelStyle? overrideStyle = null) : base(layoutComponentClaimData.PrintSettings, overrideStyle)
    {
        _layoutComponentClaimData = layoutComponentClaimData;
        _layoutSettingsClaim = layoutSettingsClaim;
    }


    public override string BuildLabelString(bool soloComponent = true)
    {
        // Builder is kept across calls, so it is cleared first so that each label starts from
        // empty.
        Builder.Clear();
        var claims = _layoutComponentClaimData.Claims.OrderBy(x => x.Sequence);
        if (_layoutSettingsClaim.Format == LayoutComponentFormat.Continuous.Name)
            Builder.AddHtml(CreateContinuousClaims(claims.ToList()));
        else
            Builder.AddHtml(CreateColumnsClaims(claims.ToList()));

        // The end character is added only to the running form, and only when the component reports
        // data.
        if (_layoutComponentClaimData.HasData && _layoutSettingsClaim.Format == LayoutComponentFormat.Continuous.Name)
            Builder.AddHtml(_layoutSettingsClaim.EndCharacter);

        var result = Builder.ToString();

        // The override style is used only when the settings ask for the label definition's font
        // and an override was passed. Otherwise the claim settings' own style applies.
        if (_layoutSettingsClaim.UseFontFrom == LayoutComponentUseFontFrom.LabelDefinition.Name && OverrideStyle != null)
            result = result.ApplyStyle(OverrideStyle);
        else
            result = result.ApplyStyle(_layoutSettingsClaim.LabelStyle);

        // Alignment is applied only when this component is the whole label. OverrideStyle may be
        // null, and then null is passed on.
        if(soloComponent)
            result= result.ApplyAlignment(OverrideStyle?.Alignment);
        
        return result;
    }


    /// <summary>
    /// Example with claim strings A, B, C: start text, then A, Delimiter, B, the joined
    /// EndDelimiter, C. Nothing follows the last item, and a single claim prints with no delimiter.
    /// Empty claim strings are dropped before counting, so they never leave doubled delimiters.
    /// </summary>
    private string CreateContinuousClaims(List<LayoutComponentClaimData.Claim> claims)
    {
        var result = new System.Text.StringBuilder();

        var claimString = claims.Select(CreateClaims).Where(i => !string.IsNullOrEmpty(i)).ToList();
        result.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsClaim.StartText, AllLanguageIds));

        for (var i = 0; i < claimString.Count; i++)
        {
            result.Append(claimString[i]);
            if (i < claimString.Count - 2)
                result.Append(_layoutSettingsClaim.Delimiter);
            else if (i == claimString.Count - 2)
                result.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsClaim.EndDelimiter, AllLanguageIds));
        }

        return result.ToString();
    }


    private string CreateColumnsClaims(List<LayoutComponentClaimData.Claim> claims)
    {
        // With no claims, no table is written at all.
        if (claims.IsNullOrEmpty())
            return string.Empty;
        var controlledClaims = claims.OrderBy(x => x.Sequence).ToList();

        var builder = new LabelHtmlTableBuilder();
        var positions = CreatePositionMatrixForColumns(controlledClaims.Count(), _layoutSettingsClaim.NumberOfColumns);

        var totalTableWidth = CalculateTableWidth();
        builder.AddTableStart(totalTableWidth);

        // Walks the matrix row by row. Null cells occur in the last row when the count doesn't
        // divide evenly; they are skipped, so that row gets fewer cells.
        for (var y = 0; y < positions.GetLength(0); y++)
        {
            builder.AddTableRowStart();
            for (var x = 0; x < positions.GetLength(1); x++)
            {
                var position = positions[y, x];
                if (position == null)
                    continue;

                CreateTableRowCells(builder, controlledClaims[position.Value]);
            }

            builder.AddTableRowEnd();
        }

        builder.AddTableEnd();
        var result = builder.ToString();
        return result;
    }


    /// <summary>
    /// Writes one claim's cells in the Sequence order of the shown column settings, and hidden ones
    /// produce no cell. Each setting is matched against the three settings objects with ==. With
    /// SeparateLanguageColumns each kind gets one cell per language id; otherwise it gets one cell
    /// joining all languages.
    /// </summary>
    private void CreateTableRowCells(LabelHtmlTableBuilder lb, LayoutComponentClaimData.Claim claims)
    {
        var cellOrders = new List<LayoutComponentColumnOrder>() { _layoutSettingsClaim.DescriptionColumnOrder, _layoutSettingsClaim.ValueColumnOrder, _layoutSettingsClaim.DeclarationValueColumnOrder }
            .Where(x => x.Show);
        var orderedCellOrders = cellOrders.OrderBy(x => x.Sequence);


        foreach (var columnOrder in orderedCellOrders)
        {
            if (columnOrder == _layoutSettingsClaim.ValueColumnOrder)
            {
                if (_layoutSettingsClaim.SeparateLanguageColumns == true)
                {
                    
                    foreach (int singleLanguage in AllLanguageIds.ToArray())
                    {
                        // When values are not printed or are missing, a cell is still added with
                        // null, so every row keeps the same columns.
                        string value = true == claims.PrintValue && claims.Values != null ? CreateConcatMultiLanguageFromTextArray(claims.Values, new[] { singleLanguage }) : null;
                        lb.AddTableCell(value, columnOrder.Width, columnOrder.AlignmentEnum);
                    }
                }
                else
                {
                    string value = true == claims.PrintValue && claims.Values != null ? CreateConcatMultiLanguageFromTextArray(claims.Values, AllLanguageIds) : null;
                    lb.AddTableCell(value, columnOrder.Width, columnOrder.AlignmentEnum);
                }

                continue;
            }

            if (columnOrder == _layoutSettingsClaim.DescriptionColumnOrder)
            {
                if (_layoutSettingsClaim.SeparateLanguageColumns == true)
                {
                    foreach (int singleLanguage in AllLanguageIds.ToArray())
                    {
                        // Descriptions are written without checking PrintValue, so they appear
                        // whenever their column is shown.
                        lb.AddTableCell(CreateConcatMultiLanguageFromTextArray(claims.Descriptions, new[] { singleLanguage }), columnOrder.Width, columnOrder.AlignmentEnum);
                    }
                }
                else
                {
                    lb.AddTableCell(CreateConcatMultiLanguageFromTextArray(claims.Descriptions, AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
                }

                continue;
            }

            if (columnOrder == _layoutSettingsClaim.DeclarationValueColumnOrder)
            {
                if (_layoutSettingsClaim.SeparateLanguageColumns == true)
                {
                    foreach (int singleLanguage in AllLanguageIds.ToArray())
                    {
                        string value = true == claims.PrintValue && claims.DeclarationValues != null ? CreateConcatMultiLanguageFromTextArray(claims.DeclarationValues, new[] { singleLanguage }) : null;
                        lb.AddTableCell(value, columnOrder.Width, columnOrder.AlignmentEnum);
                    }
                }
                else
                {
                    string value = true == claims.PrintValue && claims.DeclarationValues != null ? CreateConcatMultiLanguageFromTextArray(claims.DeclarationValues, AllLanguageIds) : null;
                    lb.AddTableCell(value, columnOrder.Width, columnOrder.AlignmentEnum);
                }
            }
        }
    }

    /// <summary>
    /// Hidden columns count as zero width. The result is passed to AddTableStart as the table
    /// width.
    /// </summary>
    private int CalculateTableWidth()
    {
        
        var descWidth = _layoutSettingsClaim.DescriptionColumnOrder.Show ? _layoutSettingsClaim.DescriptionColumnOrder.Width : 0;
        var valueWidth = _layoutSettingsClaim.ValueColumnOrder.Show ? _layoutSettingsClaim.ValueColumnOrder.Width : 0;
        var delicValueWidth = _layoutSettingsClaim.DeclarationValueColumnOrder.Show ? _layoutSettingsClaim.DeclarationValueColumnOrder.Width : 0;
        // With separate language columns every shown column width is repeated per extra
        // language. Example: 2 languages, description 40, value 20 gives 40+20+40+20 = 120 per row,
        // then times NumberOfColumns.
        var sepWidth = _layoutSettingsClaim.SeparateLanguageColumns ? (AllLanguageIds.Count() - 1) * (descWidth + valueWidth + delicValueWidth) : 0;
        var rowWidth = descWidth + valueWidth + delicValueWidth + sepWidth;
        return rowWidth * _layoutSettingsClaim.NumberOfColumns;
    }

    /// <summary>
    /// Builds one claim's running text. DeclarationStatus in PrintClaimsName switches the value
    /// from Values to DeclarationValues. FieldOrder decides whether the description or the value
    /// comes first, with a space between them. Without PrintValue, only the description is
    /// returned.
    /// </summary>
    private string CreateClaims(LayoutComponentClaimData.Claim claims)
    {
        var useVd = _layoutSettingsClaim.PrintClaimsName == LayoutComponentPrintClaims.DeclarationStatus.Name;
        var desc = CreateConcatMultiLanguageFromTextArray(claims.Descriptions, AllLanguageIds);
        if (claims.PrintValue)
        {
            var values = useVd ? claims.DeclarationValues : claims.Values;
            var value2 = CreateConcatMultiLanguageFromTextArray(values, AllLanguageIds);
            return _layoutSettingsClaim.FieldOrder == LayoutComponentFieldOrder.DescriptionValue.Name ? $"{desc} {value2}" : $"{value2} {desc}";
        }

        return desc ?? "";
    }
}
