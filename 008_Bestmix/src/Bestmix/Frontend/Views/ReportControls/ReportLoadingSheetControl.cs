/*
 * Lays out a loading-sheet report table: a block of material columns (code, description, as-fed
 * and on-DM weights), then repeated step columns holding each material's amount and/or running
 * accumulated "scale" value, with an optional totals row. InitializeData reads the step values and
 * print flags from Formula, and it has to run before Build because ShowAmounts and ShowScale set
 * the step-column width. Build works out column widths, how many step columns fit across the page
 * and how many tables are needed. BuildDetailTable then writes two header rows, one row per
 * material and the summary. Every row subtracts RowHeight from CurrentAvailableVerticalSpace, and
 * that value is reset to a full page when too little space remains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Helpers;
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;

namespace Bestmix.Frontend.Views.ReportControls
{
	[ToolboxItem(true)]
	[DisplayName(@"Loading sheet control")]
	[XRToolboxSubcategory(-1, 8)]
	public class ReportLoadingSheetControl : ReportSheetControlBase
	{
		#region fields

		/// <summary>
		/// Set in Build from the configured widths, so a width of zero or less hides the code or
		/// description column.
		/// </summary>
		private bool ShowCode;
		private bool ShowDescription;
		/// <summary>
		/// Full width of the left material block, set in Build; BuildSummary fills exactly this
		/// width with a spacer.
		/// </summary>
		private int ColumnMaterialWidth;
		/// <summary>
		/// Width of one step column: doubled when both amount and scale sub-columns are shown (for
		/// example 40 becomes 80), otherwise a single ColumnValueWidth.
		/// </summary>
		private int _columnValuePlusScaleWidth;

		#endregion

		#region constructor

		/// <summary>
		/// Default widths; setting any weight, code or description width to 0 in the designer
		/// removes that column from every row.
		/// </summary>
		public ReportLoadingSheetControl()
		{
			ColumnMaterialWeightWidthOnDM = 50;
			ColumnMaterialWeightWidthAsFed = 50;
			ColumnMaterialCodeWidth = 100;
			ColumnMaterialDescriptionWidth = 200;
		}

		#endregion

		#region properties

		[DisplayName(@"Width material weight on DM")]
		[Category(@"Sheet Design")]
		[Browsable(true)]
		[Bindable(false)]
		[XtraSerializableProperty]
		public int ColumnMaterialWeightWidthOnDM { get; set; }

		[DisplayName(@"Accumulated amounts bold")]
		[Category(@"Sheet Design")]
		[Browsable(true)]
		[Bindable(false)]
		[XtraSerializableProperty]
		public bool ScaleBold { get; set; }

		[DisplayName(@"Width material weight as fed")]
		[Category(@"Sheet Design")]
		[Browsable(true)]
		[Bindable(false)]
		[XtraSerializableProperty]
		public int ColumnMaterialWeightWidthAsFed { get; set; }

		[DisplayName(@"Width material code")]
		[Category(@"Sheet Design")]
		[Browsable(true)]
		[Bindable(false)]
		[XtraSerializableProperty]
		public int ColumnMaterialCodeWidth { get; set; }

		[DisplayName(@"Width material description")]
		[Category(@"Sheet Design")]
		[Browsable(true)]
		[Bindable(false)]
		[XtraSerializableProperty]
		public int ColumnMaterialDescriptionWidth { get; set; }

		/// <summary>
		/// Values looked up by material typed id, 1-based step index and concentrate flag; stays
		/// null when Formula is null.
		/// </summary>
		private StepValuesContainer StepValues { get; set; }
		private bool ShowScale { get; set; }
		private bool ShowAmounts { get; set; }
		private bool ShowTotals { get; set; }
		/// <summary>
		/// The header always takes two rows: step captions, then the sub-column captions.
		/// </summary>
		private int? _headerHeight => 2 * RowHeight;

		#endregion

		#region methods

		public override bool ValidateData() => ReportControlHelper.ValidateData(Materials, StepValues, Rows, From, Till, Step);

		/// <summary>
		/// When Formula is null the three Show flags keep their default false, so only a single
		/// value column per step is laid out.
		/// </summary>
		public override void InitializeData()
		{
			base.InitializeData();

			if (Formula != null)
			{
				StepValues = new StepValuesContainer(Formula.ReportLoadingSheet);
				ShowTotals = Formula.ReportLoadingSheetPrintTotals;
				ShowScale = Formula.ReportLoadingSheetPrintAccumulatedAmounts;
				ShowAmounts = Formula.ReportLoadingSheetPrintAmounts;
			}
		}

		public override void Build()
		{
			ShowCode = ColumnMaterialCodeWidth > 0;
			ShowDescription = ColumnMaterialDescriptionWidth > 0;
			ColumnMaterialWidth = ReportControlHelper.GetMaterialHeaderWidth(true, ColumnSpacerWidth, ColumnMaterialWeightWidthAsFed, ColumnMaterialWeightWidthOnDM, ColumnMaterialCodeWidth, ColumnMaterialDescriptionWidth);
			// Must follow InitializeData, since the flags it reads come from Formula.
			_columnValuePlusScaleWidth = ShowAmounts && ShowScale ? ColumnValueWidth * 2 : ColumnValueWidth;
			// How many step columns fit next to the material block on the page width.
			NumberOfColumnRepeats = ReportControlHelper.GetNumberOfColumnRepeats(Pagewidth, ColumnMaterialWidth, _columnValuePlusScaleWidth, ColumnSpacerWidth);
			// How many tables are needed so that all NumberOfSteps steps are covered.
			NumberOfTableRepeats = ReportControlHelper.GetNumberOfTableRepeats(NumberOfSteps, NumberOfColumnRepeats);
			Width = ReportControlHelper.GetTableControlWidth(ColumnMaterialWidth, _columnValuePlusScaleWidth, ColumnSpacerWidth, NumberOfColumnRepeats);

			RepeatTable(_headerHeight);
		}

		/// <summary>
		/// Totals produced by BuildData are only passed on to BuildSummary; when ShowTotals is
		/// false they are dropped.
		/// </summary>
		public override void BuildDetailTable(XRTable subTable, int tableRepeater, ReportFormulaCompositionValue material, MaterialInfo info, LoadingSheetCompositionRow compositionRow)
		{
			BuildHeader(subTable, tableRepeater, NumberOfColumnRepeats);

			var totals = BuildData(subTable, tableRepeater, NumberOfColumnRepeats);

			if (ShowTotals)
				BuildSummary(subTable, tableRepeater, NumberOfColumnRepeats, totals);
		}

		/// <summary>
		/// Writes two rows: the first holds the main caption over the material block and one step
		/// caption per column, the second holds the sub-column captions.
		/// </summary>
		private void BuildHeader(XRTable subTable, int tableRepeater, int numberOfColumnRepeats)
		{
			var row = new XRTableRow
			{
				KeepTogether = true
			};

			if (RowHeight != null)
				row.Height = (int)RowHeight;

			// The main caption spans the whole material block and is left out when no material
			// column is visible.
			if (ShowCode || ShowDescription || ColumnMaterialWeightWidthAsFed > 0 || ColumnMaterialWeightWidthOnDM > 0)
				ReportControlHelper.AddHeaderCell(row, ReportControlHelper.GetMainHeaderText(CompositionBy), ReportControlHelper.GetMaterialHeaderWidth(false, ColumnSpacerWidth, ColumnMaterialWeightWidthAsFed, ColumnMaterialWeightWidthOnDM, ColumnMaterialCodeWidth, ColumnMaterialDescriptionWidth), RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true, true, ShowBorders);

			ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);

			// Index of this table's first step column; for example with 5 columns per table, table
			// 2 starts at 10 and its columns use offsets 10 to 14.
			var repeaterWithRepeats = tableRepeater * numberOfColumnRepeats;
			for (int i = 0; i < numberOfColumnRepeats; i++)
			{
				// Columns past Till are filled with blank cells so the last table keeps the same
				// column grid as the others.
				if (ReportControlHelper.FillWithSpacer(From, Till, Step, repeaterWithRepeats, i))
					ReportControlHelper.AddSpacerCell(row, _columnValuePlusScaleWidth, RowHeight);
				else
					ReportControlHelper.AddHeaderCell(row, ReportControlHelper.CalculateStepValue(From, Step, repeaterWithRepeats, i).ToString(), _columnValuePlusScaleWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true, ColumnSpacerWidth > 0, ShowBorders);

				ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);
			}

			// When one row no longer fits, the space is reset to a full page before the row is
			// counted.
			if (CurrentAvailableVerticalSpace <= RowHeight)
				CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;

			subTable.Rows.Add(row);
			CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();

			var row2 = new XRTableRow
			{
				KeepTogether = true
			};

			if (RowHeight != null)
				row2.Height = (int)RowHeight;

			// The boolean after false is true only for the leftmost visible material column, which
			// is why each later column checks that the ones before it are hidden.
			if (ShowCode)
				ReportControlHelper.AddHeaderCell(row2, NorrorelTranslateToken.Field_Code.TokenTranslatedValue, ColumnMaterialCodeWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, true, ShowBorders, UnderlineHeader);

			if (ShowDescription)
				ReportControlHelper.AddHeaderCell(row2, NorrorelTranslateToken.Field_Description.TokenTranslatedValue, ColumnMaterialDescriptionWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, !ShowCode, ShowBorders, UnderlineHeader);

			if (ColumnMaterialWeightWidthAsFed > 0)
				ReportControlHelper.AddHeaderCell(row2, BestmixToken.Report_AsFed.TokenTranslatedValue, ColumnMaterialWeightWidthAsFed, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, false, !ShowCode && !ShowDescription, ShowBorders, UnderlineHeader);

			if (ColumnMaterialWeightWidthOnDM > 0)
				ReportControlHelper.AddHeaderCell(row2, BestmixToken.Report_OnDM.TokenTranslatedValue, ColumnMaterialWeightWidthOnDM, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, false, !ShowCode && !ShowDescription && ColumnMaterialWeightWidthAsFed <= 0, ShowBorders, UnderlineHeader);

			ReportControlHelper.AddSpacerCell(row2, ColumnSpacerWidth, RowHeight);

			for (int i = 0; i < numberOfColumnRepeats; i++)
			{
				// Spacer widths here match the caption cells in the else branch, so blank columns
				// line up with filled ones.
				if (ReportControlHelper.FillWithSpacer(From, Till, Step, repeaterWithRepeats, i))
				{
					if (ShowAmounts)
						ReportControlHelper.AddSpacerCell(row2, ColumnValueWidth, RowHeight);

					if (ShowScale)
						ReportControlHelper.AddSpacerCell(row2, ColumnValueWidth, RowHeight);

					// With neither amounts nor scale shown, one ColumnValueWidth spacer still
					// fills the column, matching _columnValuePlusScaleWidth.
					if (!ShowAmounts && !ShowScale)
						ReportControlHelper.AddSpacerCell(row2, ColumnValueWidth, RowHeight);
				}
				else
				{
					if (ShowAmounts)
						ReportControlHelper.AddHeaderCell(row2, BestmixToken.Report_Amount.TokenTranslatedValue, ColumnValueWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, false, ColumnSpacerWidth > 0, ShowBorders, UnderlineHeader);

					if (ShowScale)
						ReportControlHelper.AddHeaderCell(row2, BestmixToken.Report_Scale.TokenTranslatedValue, ColumnValueWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, false, ColumnSpacerWidth > 0 && !ShowAmounts, ShowBorders, UnderlineHeader);

					if (!ShowAmounts && !ShowScale)
						ReportControlHelper.AddSpacerCell(row2, ColumnValueWidth, RowHeight);
				}

				ReportControlHelper.AddSpacerCell(row2, ColumnSpacerWidth, RowHeight);
			}

			if (CurrentAvailableVerticalSpace <= RowHeight)
				CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;

			subTable.Rows.Add(row2);
			CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
		}

		/// <summary>
		/// Returns one running total per step column of this table, summed over the materials that
		/// are printed.
		/// </summary>
		private double[] BuildData(XRTable subTable, int tableRepeater, int numberOfColumnRepeats)
		{
			var totals = new double[numberOfColumnRepeats];
			var materialCounter = 0;
			// Materials whose formula info has LoadingSheetUseInReport switched off are skipped,
			// matched by DomainKey.
			var doNotUseInLoadingSheetHash = new HashSet<string>(Formula.FormulaMaterialInfos.Where(x => !x.LoadingSheetUseInReport).Select(x => x.DomainKey));

			foreach (var material in Materials.Where(x => !doNotUseInLoadingSheetHash.Contains(x.CompositionValue.DomainKey)))
			{
				// Starts at 1 for the first printed material and chooses between RowColor and
				// AlternateRowColor.
				materialCounter++;
				var row = new XRTableRow
				{
					KeepTogether = true
				};

				if (RowHeight != null)
					row.Height = (int)RowHeight;

				// On a page break the headers are written again when RepeatHeaders is set;
				// BuildHeader then takes up space itself.
				if (CurrentAvailableVerticalSpace <= RowHeight)
				{
					CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;

					if (RepeatHeaders)
						BuildHeader(subTable, tableRepeater, numberOfColumnRepeats);
				}

				if (ShowCode)
					ReportControlHelper.AddHeaderCell(row, material.MaterialCode, ColumnMaterialCodeWidth, RowHeight, materialCounter, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, false, true, ShowBorders);

				if (ShowDescription)
					ReportControlHelper.AddHeaderCell(row, material.MaterialDescription, ColumnMaterialDescriptionWidth, RowHeight, materialCounter, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, false, !ShowCode, ShowBorders);

				if (ColumnMaterialWeightWidthAsFed > 0)
				{
					var absolute = material.Absolute;
					ReportControlHelper.AddValueCell(row, absolute, NumberOfDecimalsForMaterialWeights, ColumnMaterialWeightWidthAsFed, RowHeight, RowExtraWhiteSpace, materialCounter, RowColor, AlternateRowColor, false, !ShowCode && !ShowDescription, ShowBorders);
				}

				if (ColumnMaterialWeightWidthOnDM > 0)
				{
					var present = material.OnDM;
					ReportControlHelper.AddValueCell(row, present, NumberOfDecimalsForMaterialWeights, ColumnMaterialWeightWidthOnDM, RowHeight, RowExtraWhiteSpace, materialCounter, RowColor, AlternateRowColor, false, !ShowCode && !ShowDescription && ColumnMaterialWeightWidthAsFed <= 0, ShowBorders);
				}

				ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);
				var repeaterWithRepeats = tableRepeater * numberOfColumnRepeats;
				// With no material block, the first step column's first cell gets the leading-edge
				// flag even when ColumnSpacerWidth is 0.
				var noMaterials = !ShowCode && !ShowDescription && ColumnMaterialWeightWidthAsFed <= 0 && ColumnMaterialWeightWidthOnDM <= 0;
				for (int i = 0; i < numberOfColumnRepeats; i++)
				{
					if (ReportControlHelper.FillWithSpacer(From, Till, Step, repeaterWithRepeats, i))
					{
						if (ShowAmounts)
							ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);

						if (ShowScale)
							ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);

						if (!ShowAmounts && !ShowScale)
							ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);
					}
					else
					{
						// Step indices are 1-based: offset 10 with i = 0 reads step 11.
						var value = StepValues[new StepValuesKey(material.MaterialTypedId, repeaterWithRepeats + i + 1, material.IsConcentrate)];

						if (ShowAmounts)
							ReportControlHelper.AddValueCell(row, value, NumberOfDecimalsForValues.Determine(value), ColumnValueWidth, RowHeight, RowExtraWhiteSpace, materialCounter, RowColor, AlternateRowColor, false, ColumnSpacerWidth > 0 || (noMaterials && i == 0), ShowBorders);

						// Added even when amounts are hidden, so the scale cell shows the
						// cumulative sum down the column; values 10, 5 and 20 give scale values of
						// 10, 15 and 35.
						totals[i] += value;

						// The decimal count comes from this row's value, not from the accumulated
						// total.
						if (ShowScale)
							ReportControlHelper.AddValueCell(row, totals[i], NumberOfDecimalsForValues.Determine(value), ColumnValueWidth, RowHeight, RowExtraWhiteSpace, null, ScaleBold, materialCounter, RowColor, AlternateRowColor, false, (ColumnSpacerWidth > 0 || (noMaterials && i == 0)) && !ShowAmounts, ShowBorders);

						if (!ShowAmounts && !ShowScale)
							ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);
					}

					ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);
				}

				subTable.Rows.Add(row);
				CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
			}

			return totals;
		}

		/// <summary>
		/// Writes one totals row under the material rows, and repeats the headers first when a page
		/// break is due.
		/// </summary>
		private void BuildSummary(XRTable subTable, int tableRepeater, int numberOfColumnRepeats, double[] totals)
		{
			var row = new XRTableRow
			{
				KeepTogether = true
			};

			if (RowHeight != null)
				row.Height = (int)RowHeight;

			if (CurrentAvailableVerticalSpace <= RowHeight)
			{
				CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;

				if (RepeatHeaders)
					BuildHeader(subTable, tableRepeater, numberOfColumnRepeats);
			}

			// A blank spacer covers the whole material block so the totals line up under the step
			// columns.
			ReportControlHelper.AddSpacerCell(row, ColumnMaterialWidth, RowHeight);
			var repeaterWithRepeats = tableRepeater * numberOfColumnRepeats;
			for (int i = 0; i < numberOfColumnRepeats; i++)
			{
				if (ReportControlHelper.FillWithSpacer(From, Till, Step, repeaterWithRepeats, i))
				{
					if (ShowAmounts)
						ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);

					if (ShowScale)
						ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);

					if (!ShowAmounts && !ShowScale)
						ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);
				}
				else
				{
					// With both sub-columns shown, the amount sub-column holds the "Total" caption
					// and the number goes under scale; otherwise the number alone fills the single
					// sub-column.
					if (ShowAmounts && ShowScale)
						ReportControlHelper.AddSummaryCell(row, BestmixToken.Report_Total.TokenTranslatedValue, ColumnValueWidth, RowHeight, Font, false, true, ShowBorders);

					ReportControlHelper.AddSummaryCell(row, ReportControlHelper.FormatNumber(totals[i], NumberOfDecimalsForValues.Determine(totals[i])).ToString(), ColumnValueWidth, RowHeight, Font, !ShowAmounts && !ShowScale, !ShowAmounts || !ShowScale, ShowBorders);
				}

				ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);
			}

			subTable.Rows.Add(row);
			CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
		}

		#endregion
	}
}
