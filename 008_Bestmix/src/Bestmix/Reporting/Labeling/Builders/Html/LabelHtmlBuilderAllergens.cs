/*
 * Renders an allergen list as an HTML string for a label, either as one running sentence or as a
 * table, depending on the layout format setting. BuildLabelString is the entry point: it clears
 * the shared base Builder, sorts the allergens by Sequence and hands them to the continuous or
 * column routine. It then applies a style and, for a solo component, an alignment. CreateAllergen
 * and CreateTableRowCells turn a single allergen into text or table cells. Both read the same
 * settings object for value, description and declaration choices.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Labeling;

namespace Bestmix.Reporting.Labeling.Builders.Html
{
    /// <summary>
    /// Klasse til at bygge allergenerne som html
    /// </summary>
    public class LabelHtmlBuilderAllergens : LabelHtmlBuilderBase
    {
        /// <summary>
        /// Supplies the allergens and the HasData flag; its PrintSettings are passed to the base
        /// builder.
        /// </summary>
        private readonly LayoutComponentAllergensData _layoutComponentAllergensData;
        /// <summary>
        /// Holds every layout choice read here: format, delimiters, columns, fonts and field order.
        /// </summary>
        private readonly LayoutSettingsAllergens _layoutSettingsAllergens;

        public LabelHtmlBuilderAllergens(LayoutComponentAllergensData layoutComponentAllergensData, LayoutSettingsAllergens layoutSettingsAllergens, LabelStyle overrideStyle = null) : base(layoutComponentAllergensData.PrintSettings, overrideStyle)
        {
            _layoutComponentAllergensData = layoutComponentAllergensData;
            _layoutSettingsAllergens = layoutSettingsAllergens;
        }

        /// <summary>
        /// Opbyg allergenernes html-streng
        /// </summary>
        /// <returns></returns>
        public override string BuildLabelString(bool soloComponent = true)
        {
            // Builder belongs to the base class and is reused, so it must be emptied first or a
            // second call would repeat the earlier output.
            Builder.Clear();
            // Sorting here gives both the continuous and the column output the same Sequence
            // order.
            var allergens = from x in _layoutComponentAllergensData.Allergens orderby x.Sequence select x;
            if (_layoutSettingsAllergens.Format == LayoutComponentFormat.Continuous.Name)
                Builder.AddHtml(CreateContinuousAllergens(allergens.ToList()));
            else
                Builder.AddHtml(CreateColumnsAllergens(allergens.ToList()));

            // Continuous output without data gets no end character. The start text is still
            // written even when the list is empty.
            if (_layoutComponentAllergensData.HasData && _layoutSettingsAllergens.Format == LayoutComponentFormat.Continuous.Name)
                Builder.AddHtml(_layoutSettingsAllergens.EndCharacter);
            var result = Builder.ToString();
            // The label-definition font wins only when an override style was actually given;
            // otherwise the allergen settings' own style is used.
            if (_layoutSettingsAllergens.UseFontFrom == LayoutComponentUseFontFrom.LabelDefinition.Name && OverrideStyle != null)
                result = result.ApplyStyle(OverrideStyle);
            else
                result = result.ApplyStyle(_layoutSettingsAllergens.LabelStyle);
            //Hvis dette er den eneste komponent på etiketten, anvendes justeringen fra stilen
            if (soloComponent)
                result = result.ApplyAlignment(OverrideStyle?.Alignment);
            return result;
        }

        /// <summary>
        /// metode til at oprette continuous-allergener
        /// </summary>
        /// <param name="allergens"></param>
        /// <returns></returns>
        private string CreateContinuousAllergens(List<LayoutComponentAllergensData.Allergen> allergens)
        {
            // Items that render empty are dropped before joining, so they never leave a stray
            // delimiter.
            var result = new StringBuilder();
            var strings = allergens.Select(CreateAllergen).Where(allergen => !string.IsNullOrEmpty(allergen)).ToList();
            result.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsAllergens.StartText, AllLanguageIds));
            for (int i = 0; i < strings.Count; i++)
            {
                result.Append(strings[i]);
                // The normal delimiter goes after every item except the last two. The end
                // delimiter goes between the last two. For A, B, C this gives StartText + A +
                // Delimiter + B + EndDelimiter + C. A single item gets no delimiter at all.
                if (i < strings.Count - 2)
                    result.Append(_layoutSettingsAllergens.Delimiter);
                else if (i == strings.Count - 2)
                    result.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsAllergens.EndDelimiter, AllLanguageIds));
            }
            return result.ToString();
        }

        /// <summary>
        /// Metode til at oprette allergener i table-stil
        /// </summary>
        /// <param name="allergens"></param>
        /// <returns></returns>
        private string CreateColumnsAllergens(List<LayoutComponentAllergensData.Allergen> allergens)
        {
            // An empty list returns an empty string, so no empty table markup is emitted.
            if (allergens.IsNullOrEmpty()) return string.Empty; // Hvis der ikke er nogen, skal der ikke tabel til...
            allergens = allergens.OrderBy(x => x.Sequence).ToList();
            var lb = new LabelHtmlTableBuilder();
            // The matrix maps each grid cell to an index into the sorted list. A null entry means
            // the cell is left out of that row.
            var positionMatrix = CreatePositionMatrixForColumns(allergens.Count, _layoutSettingsAllergens.NumberOfColumns);
            var tableWidth = CalculateTableWidth();
            lb.AddTableStart(tableWidth);
            for (int row = 0; row < positionMatrix.GetLength(0); row++)
            {
                lb.AddTableRowStart();
                for (int col = 0; col < positionMatrix.GetLength(1); col++)
                {
                    var position = positionMatrix[row, col];
                    // Skipping a null position emits no cells for it, so the last row can be
                    // shorter than the others.
                    if (!position.HasValue) continue;
                    CreateTableRowCells(lb, allergens[position.Value]);
                }
                lb.AddTableRowEnd();
            }
            lb.AddTableEnd();
            return lb.ToString();
        }

        /// <summary>
        /// Opbyg hver celle i en række
        /// </summary>
        /// <param name="lb"></param>
        /// <param name="allergen"></param>
        private void CreateTableRowCells(LabelHtmlTableBuilder lb, LayoutComponentAllergensData.Allergen allergen)
        {
            // Only columns flagged Show take part. Their Sequence values decide the left-to-right
            // order of each allergen's cells.
            var items = new List<LayoutComponentColumnOrder>() { _layoutSettingsAllergens.DescriptionColumnOrder, _layoutSettingsAllergens.ValueColumnOrder, _layoutSettingsAllergens.DeclarationValueColumnOrder }.Where(x => x.Show);
            var sortedItems = items.OrderBy(x => x.Sequence);
            foreach (LayoutComponentColumnOrder column in sortedItems)
            {
                // Each shown column is matched against the three settings columns to decide which
                // allergen field fills it.
                if (column == _layoutSettingsAllergens.ValueColumnOrder)
                {
                    // With separate language columns, each language id gets its own cell, which
                    // matches the widths CalculateTableWidth adds up.
                    if (_layoutSettingsAllergens.SeparateLanguageColumns)
                    {
                        var arrArr = AllLanguageIds.ToArray();
                        foreach (int id in arrArr)
                        {
                            // When PrintValue is false or Values is null, the cell is still added
                            // with null text, which keeps the grid aligned with the other rows.
                            string sourceText = allergen.PrintValue && allergen.Values != null ? CreateConcatMultiLanguageFromTextArray(allergen.Values, new[] { id }) : null;
                            lb.AddTableCell(sourceText, column.Width, column.AlignmentEnum);
                        }
                    }
                    else
                    {
                        string sourceText = allergen.PrintValue && allergen.Values != null ? CreateConcatMultiLanguageFromTextArray(allergen.Values, AllLanguageIds) : null;
                        lb.AddTableCell(sourceText, column.Width, column.AlignmentEnum);
                    }
                }
                else if (column == _layoutSettingsAllergens.DescriptionColumnOrder)
                {
                    if (_layoutSettingsAllergens.SeparateLanguageColumns)
                    {
                        var arrArr = AllLanguageIds.ToArray();
                        foreach (int id in arrArr)
                            lb.AddTableCell(CreateConcatMultiLanguageFromTextArray(allergen.Descriptions, new[] { id }), column.Width, column.AlignmentEnum);
                    }
                    else
                    {
                        lb.AddTableCell(CreateConcatMultiLanguageFromTextArray(allergen.Descriptions, AllLanguageIds), column.Width, column.AlignmentEnum);
                    }
                }
                else if (column == _layoutSettingsAllergens.DeclarationValueColumnOrder)
                {
                    if (_layoutSettingsAllergens.SeparateLanguageColumns)
                    {
                        var arrArr = AllLanguageIds.ToArray();
                        foreach (int id in arrArr)
                        {
                            // Declaration cells follow the same rule as value cells: a null text
                            // cell keeps the column in place.
                            string sourceText = allergen.PrintValue && allergen.DeclarationValues != null ? CreateConcatMultiLanguageFromTextArray(allergen.DeclarationValues, new[] { id }) : null;
                            lb.AddTableCell(sourceText, column.Width, column.AlignmentEnum);
                        }
                    }
                    else
                    {
                        string sourceText = allergen.PrintValue && allergen.DeclarationValues != null ? CreateConcatMultiLanguageFromTextArray(allergen.DeclarationValues, AllLanguageIds) : null;
                        lb.AddTableCell(sourceText, column.Width, column.AlignmentEnum);
                    }
                }
            }
        }

        /// <summary>
        /// Metode til at beregne tabellens bredde
        /// </summary>
        /// <returns></returns>
        private int CalculateTableWidth()
        {
            // Hidden columns count as zero width.
            int descriptionWidth = _layoutSettingsAllergens.DescriptionColumnOrder.Show ? _layoutSettingsAllergens.DescriptionColumnOrder.Width : 0;
            int valueWidth = _layoutSettingsAllergens.ValueColumnOrder.Show ? _layoutSettingsAllergens.ValueColumnOrder.Width : 0;
            int declarationWidth = _layoutSettingsAllergens.DeclarationValueColumnOrder.Show ? _layoutSettingsAllergens.DeclarationValueColumnOrder.Width : 0;
            // Extra language columns repeat every shown column width, as the description, value
            // and declaration columns all split per language.
            int extraLanguagesWidth = _layoutSettingsAllergens.SeparateLanguageColumns ? ((AllLanguageIds.Count() - 1) * (descriptionWidth + valueWidth + declarationWidth)) : 0;
            // One allergen block is the sum of the shown widths plus the extra language copies.
            // For example, a description of 30 and a value of 20 with two languages in separate
            // columns gives 50 + 50 = 100.
            int columnWidth = descriptionWidth + valueWidth + declarationWidth + extraLanguagesWidth;
            // With three allergens across, that example gives a table width of 300.
            int totalWidth = columnWidth * _layoutSettingsAllergens.NumberOfColumns;
            return totalWidth;
        }

        /// <summary>
        /// Metode til at opbygge navnet på allergenet
        /// </summary>
        /// <param name="allergen"></param>
        /// <returns></returns>
        private string CreateAllergen(LayoutComponentAllergensData.Allergen allergen)
        {
            // Declaration-status mode prints DeclarationValues; any other setting prints Values.
            bool declared = _layoutSettingsAllergens.PrintAllergensName == LayoutComponentPrintAllergens.DeclarationStatus.Name;
            string descriptionConcat = CreateConcatMultiLanguageFromTextArray(allergen.Descriptions, AllLanguageIds);

            if (allergen.PrintValue)
            {
                string[] arr = declared ? allergen.DeclarationValues : allergen.Values;
                var valueConcat = CreateConcatMultiLanguageFromTextArray(arr, AllLanguageIds);
                // DescriptionValue order gives "description value"; any other order gives "value
                // description", with one space between them.
                return (_layoutSettingsAllergens.FieldOrder == LayoutComponentFieldOrder.DescriptionValue.Name ? descriptionConcat + " " + valueConcat : valueConcat + " " + descriptionConcat);
            }
            else
                return descriptionConcat ?? "";
        }
    }
}
