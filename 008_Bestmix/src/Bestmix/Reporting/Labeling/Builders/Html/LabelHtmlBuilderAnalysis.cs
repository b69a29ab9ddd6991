/*
 * Renders the analysis part of a label as HTML, either as one continuous line of nutrients or as a
 * table of nutrient cells. BuildLabelString reads the layout format, builds the body through
 * CreateContinuousNutrients or CreateColumnsNutrients, then applies a style and, for a solo
 * component, alignment. Both paths sort nutrients by Sequence and hide any whose rounded figure
 * fails ShouldValueBeShown. In the table path, the guaranteed-analysis mode decides which
 * nutrients are kept, whether guaranteed minimum and maximum become extra rows or their own
 * columns, and which cells CreateTableRowCells drops. CalculateTableWidth follows the same column
 * rules to size the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using System.Text;

namespace Bestmix.Reporting.Labeling.Builders.Html
{
	public class LabelHtmlBuilderAnalysis : LabelHtmlBuilderBase
	{
		/// <summary>
		/// Source of the nutrient list, the HasVisibleNutrients flag and the print settings handed
		/// to the base class.
		/// </summary>
		private readonly LayoutComponentAnalysisData _layoutComponentAnalysisData;
		/// <summary>
		/// Layout choices read on every call: format, delimiters, guaranteed-analysis mode, column
		/// orders and widths, and replacement text.
		/// </summary>
		private readonly LayoutSettingsAnalysis _layoutSettingsAnalysis;

		/// <summary>
		/// The base constructor reads PrintSettings from the data object, so
		/// layoutComponentAnalysisData must be non-null; overrideStyle may be null.
		/// </summary>
		public LabelHtmlBuilderAnalysis(LayoutComponentAnalysisData layoutComponentAnalysisData, LayoutSettingsAnalysis layoutSettingsAnalysis, LabelStyle overrideStyle = null): base(layoutComponentAnalysisData.PrintSettings, overrideStyle)
		{
			_layoutComponentAnalysisData = layoutComponentAnalysisData;
			_layoutSettingsAnalysis = layoutSettingsAnalysis;
		}

		public override string BuildLabelString(bool soloComponent = true)
		{
			// Builder is reused across calls, so it is cleared first to keep earlier output out of
			// the result.
			Builder.Clear();
			Builder.AddHtml(_layoutSettingsAnalysis.Format == LayoutComponentFormat.Continuous.Name ? CreateContinuousNutrients() : CreateColumnsNutrients());
			// Only the continuous format gets the end character, and only when the data reports
			// visible nutrients; the table format never gets it.
			if (_layoutSettingsAnalysis.Format == LayoutComponentFormat.Continuous.Name && _layoutComponentAnalysisData.HasVisibleNutrients)
			{
				Builder.AddHtml(_layoutSettingsAnalysis.EndCharacter);
			}

			var str = Builder.ToString();
			// The override style wins only when the layout asks for the label definition font and
			// an override was given; otherwise the layout's own style is used, even when the label
			// definition was requested.
			if (_layoutSettingsAnalysis.UseFontFrom == LayoutComponentUseFontFrom.LabelDefinition.Name && OverrideStyle != null)
			{
				str = str.ApplyStyle(OverrideStyle);
			}
			else
			{
				str = str.ApplyStyle(_layoutSettingsAnalysis.LabelStyle);
			}

			// When this component is combined with others, no alignment is applied here; a null
			// OverrideStyle passes a null alignment.
			if (soloComponent)
			{
				str = str.ApplyAlignment(OverrideStyle?.Alignment);
			}

			return str;
		}

		private string CreateContinuousNutrients()
		{
			var content = new StringBuilder();
			var nutrients = _layoutComponentAnalysisData.Nutrients.OrderBy(x => x.Sequence).ToList();
			int numberOfNutrients = nutrients.Count;
			// Uses the same rounding and ShouldValueBeShown test as CreateNutrient, so this count
			// matches the number of nutrients that produce text. The count is needed to place the
			// separators.
			int numberOfVisibleNutrients = nutrients.Count(x => ShouldValueBeShown(NumberFormatter.Round(x.Value, x.RoundingFactor)));

			int nutrientNumber = 0;
			for (int nutrientIndex = 0; nutrientIndex < numberOfNutrients; nutrientIndex++)
			{
				string formattedNutrient = CreateNutrient(nutrients[nutrientIndex]);
				if (string.IsNullOrEmpty(formattedNutrient))
				{
					continue;
				}
				content.Append(formattedNutrient);
				nutrientNumber++;

				// Separators are placed after the running count of appended nutrients. With 3
				// visible nutrients: after the 1st (1 < 2) Delimiter is added, after the 2nd (2 ==
				// 2) EndDelimiter is added, and after the 3rd nothing is added. One visible
				// nutrient gets no separator, and two get only EndDelimiter.
				if (nutrientNumber < numberOfVisibleNutrients - 1)
				{
					content.Append(_layoutSettingsAnalysis.Delimiter);
				}
				if (nutrientNumber == numberOfVisibleNutrients - 1)
				{
					content.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsAnalysis.EndDelimiter, AllLanguageIds));
				}
			}
			return content.ToString();
		}

		private string CreateColumnsNutrients()
		{
			// A null or empty nutrient list gives an empty string and no table markup.
			if (_layoutComponentAnalysisData.Nutrients.IsNullOrEmpty()) return string.Empty;

			List<LayoutComponentAnalysisData.Nutrient> nutrientsToShow;
			// The mode name picks the rows. No keeps nutrients by their value. InOneColumn expands
			// guaranteed values into extra rows. InTwoColumns keeps a nutrient if its value,
			// guaranteed minimum or guaranteed maximum would show. An unrecognized name gives no
			// rows.
			switch (_layoutSettingsAnalysis.PrintGuaranteedAnalysis)
			{
				case nameof(LayoutComponentPrintGuaranteedAnalysis.No):
					nutrientsToShow = _layoutComponentAnalysisData.Nutrients
						.Where(x => ShouldValueBeShown(NumberFormatter.Round(x.Value, x.RoundingFactor)))
						.ToList();
					break;
				case nameof(LayoutComponentPrintGuaranteedAnalysis.InOneColumn):
					nutrientsToShow = GetNutrientsToUseWhenGuaranteedAnalysisOneColumn(_layoutComponentAnalysisData.Nutrients);
					break;
				case nameof(LayoutComponentPrintGuaranteedAnalysis.InTwoColumns):
					nutrientsToShow = _layoutComponentAnalysisData.Nutrients.Where(x => ShouldValueBeShown(NumberFormatter.Round(x.MinimumGuaranteed, x.RoundingFactor)) || ShouldValueBeShown(NumberFormatter.Round(x.MaximumGuaranteed, x.RoundingFactor)) || ShouldValueBeShown(NumberFormatter.Round(x.Value, x.RoundingFactor))).ToList();
					break;
				default:
					nutrientsToShow = [];
					break;
			}

			// OrderBy is stable, so rows with equal Sequence keep the order the switch produced,
			// for example a minimum row before its maximum row.
			var orderedNutrients = nutrientsToShow.OrderBy(x => x.Sequence).ToList();

			var lbTableBuilder = new LabelHtmlTableBuilder();
			// Each matrix cell holds an index into orderedNutrients or null; null cells are
			// skipped, so a row can hold fewer nutrients than NumberOfColumns.
			var positions =
				CreatePositionMatrixForColumns(orderedNutrients.Count, _layoutSettingsAnalysis.NumberOfColumns);

			var tableWidth = CalculateTableWidth(orderedNutrients.Count);
			lbTableBuilder.AddTableStart(tableWidth);

			for (var row = 0; row < positions.GetLength(0); row++)
			{
				lbTableBuilder.AddTableRowStart();
				for (var col = 0; col < positions.GetLength(1); col++)
				{
					int? pos = positions[row, col];
					if (!pos.HasValue) continue;
					// Each position writes a full set of cells for one nutrient, so one table row
					// holds several nutrients side by side.
					CreateTableRowCells(lbTableBuilder, orderedNutrients[pos.Value]);

				}

				lbTableBuilder.AddTableRowEnd();
			}

			lbTableBuilder.AddTableEnd();
			return lbTableBuilder.ToString();
		}

		private void CreateTableRowCells(LabelHtmlTableBuilder lb, LayoutComponentAnalysisData.Nutrient nutrient)
		{
			// All nine configurable columns are gathered, and any with Show off are dropped before
			// sorting by their Sequence.
			var columnOrders = new List<LayoutComponentColumnOrder>
			{
				_layoutSettingsAnalysis.DescriptionColumnOrder,
				_layoutSettingsAnalysis.ValueColumnOrder,
				_layoutSettingsAnalysis.GuaranteedMinimumColumnOrder,
				_layoutSettingsAnalysis.GuaranteedMaximumColumnOrder,
				_layoutSettingsAnalysis.UnitColumnOrder,
				_layoutSettingsAnalysis.MinimumColumnOrder,
				_layoutSettingsAnalysis.MaximumColumnOrder,
				_layoutSettingsAnalysis.TargetColumnOrder,
				_layoutSettingsAnalysis.EndProductValueColumnOrder
			}.Where(x => x.Show);

			var orderedColumns = columnOrders.OrderBy(x => x.Sequence).ToList();

			// Guaranteed minimum and maximum get their own cells only in two-column mode. In the
			// other two modes their figures, if any, arrive as separate rows through the Value
			// column.
			if (_layoutSettingsAnalysis.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InOneColumn
				 .Name || _layoutSettingsAnalysis.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.No
				.Name)
			{
				orderedColumns.Remove(_layoutSettingsAnalysis.GuaranteedMinimumColumnOrder);
				orderedColumns.Remove(_layoutSettingsAnalysis.GuaranteedMaximumColumnOrder);
			}

			// In two-column mode the guaranteed columns take the place of the plain value column.
			if (_layoutSettingsAnalysis.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns
				 .Name)
			{
				orderedColumns.Remove(_layoutSettingsAnalysis.ValueColumnOrder);
			}

			// The rounding factor and method are resolved once per nutrient and captured by the
			// local FormatValue for every numeric cell.
			var rf = NumberFormatter.GetRoundingFactorNumericValue(nutrient.RoundingFactor);
			var rfMethod = NumberFormatter.GetRoundingMethodEnum(nutrient.RoundingFactor);

			foreach (var order in orderedColumns)
			{
				if (order == _layoutSettingsAnalysis.UnitColumnOrder)
				{
					// When PrintValue is false, an all-null array of the same length is passed, so
					// the cell keeps its per-language layout but shows no unit text.
					lb.AddTableCell
					(
						CreateConcatMultiLanguageFromTextArray(
							nutrient.PrintValue ? nutrient.UnitDescriptions : new string[nutrient.UnitDescriptions.Length],
							AllLanguageIds), order.Width,
						order.AlignmentEnum, nutrient.PrintBold
					);
				}
				else if(order == _layoutSettingsAnalysis.ValueColumnOrder)
				{
					string GetValueText()
					{
						if (nutrient.PrintText)
						{
							return CreateConcatMultiLanguageFromTextArray(nutrient.TextsToPrint, AllLanguageIds);
						}

						return FormatValue(nutrient.Value);
					}

					// Because ?? binds tighter than ?:, a missing value prints
					// ReplaceEmptyValuesWith only when PrintValue is true; otherwise the cell is
					// null. PrintText replaces the number with the nutrient's texts.
					lb.AddTableCell(nutrient.PrintValue ? GetValueText() ?? _layoutSettingsAnalysis.ReplaceEmptyValuesWith : null, order.Width, order.AlignmentEnum, nutrient.PrintBold);
				}
				else if (order == _layoutSettingsAnalysis.GuaranteedMinimumColumnOrder)
				{
					lb.AddTableCell(nutrient.PrintValue ? FormatValue(nutrient.MinimumGuaranteed) ?? _layoutSettingsAnalysis.ReplaceEmptyValuesWith : null, order.Width, order.AlignmentEnum, nutrient.PrintBold);
				}
				else if (order == _layoutSettingsAnalysis.GuaranteedMaximumColumnOrder)
				{
					lb.AddTableCell(nutrient.PrintValue ? FormatValue(nutrient.MaximumGuaranteed) ?? _layoutSettingsAnalysis.ReplaceEmptyValuesWith : null, order.Width, order.AlignmentEnum, nutrient.PrintBold);
				}
				else if (order == _layoutSettingsAnalysis.MinimumColumnOrder)
				{
					// Unlike the value and guaranteed cells, the minimum, maximum, target and
					// end-product cells get no replacement text: a missing value or PrintValue
					// false yields a null cell.
					lb.AddTableCell(FormatValue(nutrient.PrintValue ? nutrient.Minimum : null), order.Width, order.AlignmentEnum, nutrient.PrintBold);
				}
				else if (order == _layoutSettingsAnalysis.MaximumColumnOrder)
				{
					lb.AddTableCell(FormatValue(nutrient.PrintValue ? nutrient.Maximum : null), order.Width, order.AlignmentEnum, nutrient.PrintBold);
				}
				else if (order == _layoutSettingsAnalysis.TargetColumnOrder)
				{
					lb.AddTableCell(FormatValue(nutrient.PrintValue ? nutrient.Target : null), order.Width, order.AlignmentEnum, nutrient.PrintBold);
				}
				else if (order == _layoutSettingsAnalysis.EndProductValueColumnOrder)
				{
					lb.AddTableCell(FormatValue(nutrient.PrintValue ? nutrient.EndProductValue : null), order.Width, order.AlignmentEnum, nutrient.PrintBold);
				}
				else if (order == _layoutSettingsAnalysis.DescriptionColumnOrder)
				{
					// With separate language columns, each language gets its own description cell
					// at the description width. CalculateTableWidth adds (languages - 1)
					// description widths to match.
					if(_layoutSettingsAnalysis.SeparateLanguageColumns)
					{
						foreach(var lanId in AllLanguageIds.ToArray())
						{
							lb.AddTableCell
							(
								CreateNutrientDescription(nutrient,new[] { lanId}), order.Width, order.AlignmentEnum, nutrient.PrintBold
							);
						}
					}
					else
					{
						lb.AddTableCell
						(
							CreateNutrientDescription(nutrient,AllLanguageIds), order.Width, order.AlignmentEnum, nutrient.PrintBold
						);
					}
				}

				// A null input stays null so that callers can substitute replacement text.
				// Otherwise the value is rounded with the nutrient's factor and method, then
				// written with between MinDecimals and MaxDecimals decimals.
				string FormatValue(double? val)
				{
					if (val == null)
					{
						return null;
					}

					var rounded = NumberFormatter.Round(val.Value, rf, rfMethod);
					var valStr = NumberFormatter.ConvertDoubleToString(rounded, nutrient.MinDecimals, nutrient.MaxDecimals);
					return valStr;
				}
			}
		}

		/// <summary>
		/// Joins the descriptions for the given languages. When print settings enable it and the
		/// number is not blank, the recognition number is appended inside the configured start and
		/// end characters; for example "Protein", "(", "X1" and ")" give "Protein (X1)".
		/// </summary>
		private string CreateNutrientDescription(LayoutComponentAnalysisData.Nutrient nutrient,IEnumerable<int> languageIds)
		{
			string description = CreateConcatMultiLanguageFromTextArray(nutrient.Descriptions, languageIds);

			if (PrintSettings.PrintRecognitionNumber && nutrient.RecognitionNumber.IsNotNullOrWhiteSpace())
			{
				description += $" {PrintSettings.RecognitionNumberStartCharacter}{nutrient.RecognitionNumber}{PrintSettings.RecognitionNumberEndCharacter}";
			}

			return description;
		}

		/// <summary>
		/// Sums the widths of the shown columns for one nutrient, following the rules
		/// CreateTableRowCells uses to drop cells. Example: description 40, value 15, unit 10, two
		/// languages in separate columns and 3 columns per row give (40 + 15 + 10 + 40) * 3 = 315.
		/// </summary>
		private int CalculateTableWidth(int count)
		{
			int descriptionWidth = _layoutSettingsAnalysis.DescriptionColumnOrder.Show ? _layoutSettingsAnalysis.DescriptionColumnOrder.Width : 0;
			int valueWidth = !(_layoutSettingsAnalysis.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name) && _layoutSettingsAnalysis.ValueColumnOrder.Show ? _layoutSettingsAnalysis.ValueColumnOrder.Width : 0;
			int guaranteedMinWidth = _layoutSettingsAnalysis.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name && _layoutSettingsAnalysis.GuaranteedMinimumColumnOrder.Show ? _layoutSettingsAnalysis.GuaranteedMinimumColumnOrder.Width : 0;
			int guaranteedMaxWidth = _layoutSettingsAnalysis.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name && _layoutSettingsAnalysis.GuaranteedMaximumColumnOrder.Show ? _layoutSettingsAnalysis.GuaranteedMaximumColumnOrder.Width : 0;
			int unitWidth = _layoutSettingsAnalysis.UnitColumnOrder.Show ? _layoutSettingsAnalysis.UnitColumnOrder.Width : 0;
			int minWidth = _layoutSettingsAnalysis.MinimumColumnOrder.Show ? _layoutSettingsAnalysis.MinimumColumnOrder.Width : 0;
			int maxWidth = _layoutSettingsAnalysis.MaximumColumnOrder.Show ? _layoutSettingsAnalysis.MaximumColumnOrder.Width : 0;
			int targetWidth = _layoutSettingsAnalysis.TargetColumnOrder.Show ? _layoutSettingsAnalysis.TargetColumnOrder.Width : 0;
			int endProductWidth = _layoutSettingsAnalysis.EndProductValueColumnOrder.Show ? _layoutSettingsAnalysis.EndProductValueColumnOrder.Width : 0;

			int width = _layoutSettingsAnalysis.SeparateLanguageColumns ? (AllLanguageIds.Count() - 1) * descriptionWidth : 0;

			int tableWidth = descriptionWidth + valueWidth + guaranteedMinWidth + guaranteedMaxWidth + unitWidth + minWidth + maxWidth + targetWidth + endProductWidth + width;
			// A single nutrient is sized as one group. Any other count, including 0 or fewer
			// nutrients than columns, is multiplied by NumberOfColumns.
			int nrOfColumns = count == 1 ? 1 : _layoutSettingsAnalysis.NumberOfColumns;
			return tableWidth * nrOfColumns;
		}

		/// <summary>
		/// A rounded value of zero is shown only when the layout asks for zero values; a missing value
		/// is shown, as it prints the replacement text.
		/// </summary>
		private bool ShouldValueBeShown(double? roundedValue) => roundedValue != 0 || _layoutSettingsAnalysis.ShowNutrientsWithValueZero;

		/// <summary>
		/// Returns null for a hidden nutrient so that CreateContinuousNutrients skips it. Returns
		/// the description alone when values are not declared or the nutrient hides its value.
		/// Otherwise joins description and value in the order given by FieldOrder, and any order
		/// other than DescriptionValue puts the value first.
		/// </summary>
		private string CreateNutrient(LayoutComponentAnalysisData.Nutrient nutrient)
		{
			double? value = nutrient.Value;

			if(!ShouldValueBeShown(NumberFormatter.Round(value, nutrient.RoundingFactor))) return null;

			var nutDesc = CreateNutrientDescription(nutrient,AllLanguageIds);

			if(!_layoutSettingsAnalysis.DeclareNutrientValues || !nutrient.PrintValue)
			{
				return (nutDesc ?? "").SurroundWithBoldIfNecessary(nutrient.PrintBold);
			}

			var nutVal = CreateValueForContinuous(value, nutrient);

			if (_layoutSettingsAnalysis.FieldOrder == LayoutComponentFieldOrder.DescriptionValue.Name)
			{
				return (nutDesc + " " + nutVal).SurroundWithBoldIfNecessary(nutrient.PrintBold);
			}

			return (nutVal + " " + nutDesc).SurroundWithBoldIfNecessary(nutrient.PrintBold);
		}

		private string CreateValueForContinuous(double? value, LayoutComponentAnalysisData.Nutrient nutrient)
		{
			// A missing value yields the replacement text alone, with no unit and no
			// SurroundWithZws wrapping.
			if (value == null) return _layoutSettingsAnalysis.ReplaceEmptyValuesWith;

			string firstSpace = _layoutSettingsAnalysis.SpaceBetweenValueAndUnit ? " " : "";
			string unitStr = CreateConcatMultiLanguageFromTextArray(nutrient.UnitDescriptions, AllLanguageIds);

			string val;
			if (nutrient.PrintText)
			{
				val = CreateConcatMultiLanguageFromTextArray(nutrient.TextsToPrint, AllLanguageIds);
			}
			else
			{
				var roundedVal = NumberFormatter.Round(value, nutrient.RoundingFactor);
				val = NumberFormatter.ConvertDoubleToString(roundedVal, nutrient.MinDecimals, nutrient.MaxDecimals);
			}

			// The value or text comes first, then an optional space, then the unit in every
			// language, for example "12" + " " + "g".
			string retVal = val + firstSpace + unitStr;
			return retVal.SurroundWithZws();
		}

		/// <summary>
		/// Each nutrient yields up to two rows. If the guaranteed maximum shows, a minimum row is
		/// added when that figure also shows, followed by a maximum row. Failing that, a minimum
		/// row only, then the plain nutrient if its value shows; otherwise it is dropped. Example:
		/// maximum rounds to 0 with zero values hidden and minimum 3 gives just the minimum row.
		/// </summary>
		private List<LayoutComponentAnalysisData.Nutrient> GetNutrientsToUseWhenGuaranteedAnalysisOneColumn(List<LayoutComponentAnalysisData.Nutrient> nutrients)
		{
			var retValTmp = new List<LayoutComponentAnalysisData.Nutrient>();

			foreach (LayoutComponentAnalysisData.Nutrient nutrient in nutrients)
			{
				if (ShouldValueBeShown(NumberFormatter.Round(nutrient.MaximumGuaranteed, nutrient.RoundingFactor)))
				{
					if(ShouldValueBeShown(NumberFormatter.Round(nutrient.MinimumGuaranteed, nutrient.RoundingFactor)))
					{
						retValTmp.Add(CreateMinGuaranteedNutrient(nutrient));
					}
					retValTmp.Add(CreateMaxGuaranteedNutrient(nutrient));
				}
				else if(ShouldValueBeShown(NumberFormatter.Round(nutrient.MinimumGuaranteed, nutrient.RoundingFactor)))
				{
					retValTmp.Add(CreateMinGuaranteedNutrient(nutrient));
				}
				else if(ShouldValueBeShown(NumberFormatter.Round(nutrient.Value, nutrient.RoundingFactor)))
				{
					retValTmp.Add(nutrient);
				}
			}

			 return retValTmp;
		}

		private LayoutComponentAnalysisData.Nutrient CreateMinGuaranteedNutrient(LayoutComponentAnalysisData.Nutrient nutrient) => CreateGuaranteedNutrient(nutrient, _layoutSettingsAnalysis.MinGuaranteedExtraText, nutrient.MinimumGuaranteed);

		private LayoutComponentAnalysisData.Nutrient CreateMaxGuaranteedNutrient(LayoutComponentAnalysisData.Nutrient nutrient) => CreateGuaranteedNutrient(nutrient, _layoutSettingsAnalysis.MaxGuaranteedExtraText, nutrient.MaximumGuaranteed);

		private LayoutComponentAnalysisData.Nutrient CreateGuaranteedNutrient(LayoutComponentAnalysisData.Nutrient nutrient,
			MultiLanguageText guaranteedExtraText,
			double? guaranteedValue)
		{
			// Edits are made on the clone, which stands in for the nutrient as a guaranteed-value
			// row.
			var clonedNut = nutrient.Clone();

			var lanIds = PrintSettings.GetLanguageIds().ToArray();
			// Descriptions are indexed in the order of PrintSettings.GetLanguageIds, so index and
			// language id must line up; languages with empty extra text keep their description
			// unchanged.
			for (int index = 0; index < lanIds.Length; index++)
			{
				int lanId = lanIds[index];
				var extraText = guaranteedExtraText.GetText(lanId);
				if (extraText.IsNotNullOrEmpty())
				{
					// Joining with an empty separator is plain concatenation, for example
					// "Protein" followed by the minimum extra text.
					clonedNut.Descriptions[index]=string.Join(string.Empty,[clonedNut.Descriptions[index],extraText]);
				}
			}

			// The guaranteed figure becomes Value, so the row's value cell and formatting show it
			// like an ordinary value.
			clonedNut.Value = guaranteedValue;
			return clonedNut;
		}
	}
}
