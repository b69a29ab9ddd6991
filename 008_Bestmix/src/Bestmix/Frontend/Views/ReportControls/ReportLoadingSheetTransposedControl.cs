/*
 * Renders a loading sheet as report tables with one material per column and one step per row, and
 * offers it in the report designer toolbox. InitializeData reads the step values and print flags
 * from the formula. Build then drops materials excluded from the loading sheet, works out how many
 * material columns fit across the page and how many table blocks are needed, and hands the header
 * height to RepeatTable. Each BuildDetailTable call fills one block: BuildHeader adds up to four
 * header rows, then BuildData adds per-step amount and accumulated rows. Rows are tracked against
 * CurrentAvailableVerticalSpace, and the shared _totals array gathers per-step sums.
 */
using System.ComponentModel;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Helpers;
using DevExpress.XtraReports.UserDesigner;
using System.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

namespace Bestmix.Frontend.Views.ReportControls
{
  [ToolboxItem(true)]
  [DisplayName("Loading sheet transposed control")]
  [XRToolboxSubcategory(-1, 9)]
  public class ReportLoadingSheetTransposedControl : ReportSheetControlBase
  {
    /// <summary>
    /// Defaults for a new control: code, description and both weight header rows shown, and a
    /// 50-unit step column.
    /// </summary>
    public ReportLoadingSheetTransposedControl()
    {
      // determine static details
      ShowMaterialWeightOnDM = true;
      ColumnStepWidth = 50;

      ShowCode = true;
      ShowDescription = true;
      ShowMaterialWeightAsFed = true;
    }

    [DisplayName("Show material weight on DM")]
    [Category("Sheet Design")]
    [Browsable(true), Bindable(false)]
    [DevExpress.Utils.Serializing.XtraSerializableProperty]
    public bool ShowMaterialWeightOnDM { get; set; }


    [DisplayName("Accumulated amounts bold")]
    [Category("Sheet Design")]
    [Browsable(true), Bindable(false)]
    [DevExpress.Utils.Serializing.XtraSerializableProperty]
    public bool ScaleBold { get; set; }

    [DisplayName("Width step")]
    [Category("Sheet Design")]
    [Browsable(true), Bindable(false)]
    [DevExpress.Utils.Serializing.XtraSerializableProperty]
    public int ColumnStepWidth { get; set; }

    [DisplayName("Show material code")]
    [Category("Sheet Design")]
    [Browsable(true), Bindable(false)]
    [DevExpress.Utils.Serializing.XtraSerializableProperty]
    public bool ShowCode { get; set; }

    [DisplayName("Show material description")]
    [Category("Sheet Design")]
    [Browsable(true), Bindable(false)]
    [DevExpress.Utils.Serializing.XtraSerializableProperty]
    public bool ShowDescription { get; set; }

    [DisplayName("Show material weight as fed")]
    [Category("Sheet Design")]
    [Browsable(true), Bindable(false)]
    [DevExpress.Utils.Serializing.XtraSerializableProperty]
    public bool ShowMaterialWeightAsFed { get; set; }

    bool ShowSteps;
    /// <summary>
    /// Values per material and step, keyed by material id, 1-based step number and concentrate
    /// flag; set only when InitializeData finds a formula.
    /// </summary>
    private StepValuesContainer StepValues { get; set; }
    /// <summary>
    /// These three flags come from the formula's loading-sheet print settings and keep their
    /// previous values when there is no formula.
    /// </summary>
    private bool ShowScale { get; set; }
    private bool ShowAmounts { get; set; }
    private bool ShowTotals { get; set; }

    /// <summary>
    /// Sums one RowHeight per visible header row, e.g. RowHeight 20 with only code and description
    /// shown gives 40; because RowHeight is nullable, the sum is null when any row is shown and
    /// RowHeight is unset, and 0 when all are hidden.
    /// </summary>
    private int? _headerHeight
    {
      get
      {
        return (ShowCode ? RowHeight : 0) + (ShowDescription ? RowHeight : 0) + (ShowMaterialWeightAsFed ? RowHeight : 0) + (ShowMaterialWeightOnDM ? RowHeight : 0);
      }
    }

    private List<ReportFormulaCompositionValue> LoadingSheetMaterials { get; set; }
    /// <summary>
    /// Per-step sum of material values, indexed by step; allocated once in Build and not cleared
    /// between blocks, so each entry keeps adding up across every block built from it.
    /// </summary>
    double[] _totals;

    public override bool ValidateData()
    {
      // Checks the full Materials list, not the filtered loading-sheet list that Build creates
      // later.
      return ReportControlHelper.ValidateData(Materials, StepValues, Rows, From, Till, Step);
    }

    public override void InitializeData()
    {
      base.InitializeData();

      // Without a formula StepValues stays unset, and the print flags are left as they were.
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
      // A material is dropped only when its domain key appears in FormulaMaterialInfos with
      // LoadingSheetUseInReport false; materials with no entry there stay in.
      HashSet<string> doNotUseInLoadingSheetHash = new HashSet<string>(Formula.FormulaMaterialInfos.Where(x => !x.LoadingSheetUseInReport).Select(x => x.DomainKey));
      LoadingSheetMaterials = Materials.Where(x => !doNotUseInLoadingSheetHash.Contains(x.CompositionValue.DomainKey)).ToList();

      ShowSteps = ColumnStepWidth > 0;

      // Number of material columns that fit across the page next to the step column; every header
      // and data row in a block uses this many slots.
      NumberOfColumnRepeats = ReportControlHelper.GetNumberOfColumnRepeats(Pagewidth, ColumnStepWidth, ColumnValueWidth,
        ColumnSpacerWidth);
      // The totals column takes one extra slot after the last material, so showing totals can push
      // the table into an extra block.
      NumberOfTableRepeats = ReportControlHelper.GetNumberOfTableRepeats(LoadingSheetMaterials.Count + (ShowTotals ? 1 : 0), NumberOfColumnRepeats);

      Width = ReportControlHelper.GetTableControlWidth(ColumnStepWidth, ColumnValueWidth, ColumnSpacerWidth,
        NumberOfColumnRepeats);
      // One entry per step, matching the step index i used in BuildData.
      _totals = new double[NumberOfSteps];

      RepeatTable(_headerHeight);
    }

    public override void BuildDetailTable(XRTable subTable, int tableRepeater, ReportFormulaCompositionValue material, MaterialInfo info, LoadingSheetCompositionRow compositionRow)
    {
      BuildHeader(subTable, tableRepeater, NumberOfColumnRepeats);
      BuildData(subTable, tableRepeater, NumberOfColumnRepeats, _totals);
    }

    private void BuildHeader(XRTable subTable, int tableRepeater, int numberOfColumnRepeats)
    {
      // Blocks take consecutive slices of materials, e.g. block 2 with 4 columns starts at
      // material 8 (2 * 4).
      int initialMaterial = tableRepeater * numberOfColumnRepeats;
      var mainHeaderText = ReportControlHelper.GetMainHeaderText(CompositionBy);

      if (ShowCode)
      {
        var headerRow = new XRTableRow
        {
          KeepTogether = true,
        };

        if (RowHeight.HasValue) headerRow.Height = RowHeight.Value;
        ReportControlHelper.AddHeaderCell(headerRow, mainHeaderText, ColumnStepWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true, true, ShowBorders);
        // Each slot holds a material, the totals title in the slot just past the last material, or
        // a blank spacer, and is followed by a spacer cell of ColumnSpacerWidth; the other header
        // rows and the data rows use the same slot layout so columns line up.
        for (int i = 0; i < numberOfColumnRepeats; i++)
        {
          if (initialMaterial + i < LoadingSheetMaterials.Count)
          {
            var material = LoadingSheetMaterials[initialMaterial + i];
            ReportControlHelper.AddHeaderCell(headerRow, material.MaterialCode, ColumnValueWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true,
              ColumnSpacerWidth > 0 && i != 0, ShowBorders);
          }

          else if (ShowTotals && initialMaterial + i == LoadingSheetMaterials.Count)
          {
            ReportControlHelper.AddHeaderCell(headerRow, BestmixToken.Report_Total.TokenTranslatedValue, ColumnValueWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true,
              ColumnSpacerWidth > 0, ShowBorders, UnderlineHeader);
          }
          else
          {
            ReportControlHelper.AddSpacerCell(headerRow, ColumnValueWidth, RowHeight);
          }
          ReportControlHelper.AddSpacerCell(headerRow, ColumnSpacerWidth, RowHeight);
        }

        // A row that no longer fits in the remaining space is treated as starting a new page, so
        // the counter is reset before the row's height is taken off; with RowHeight null the
        // comparison is false and nothing is subtracted.
        if (CurrentAvailableVerticalSpace <= RowHeight) CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;
        subTable.Rows.Add(headerRow);
        CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
      }

      if (ShowDescription)
      {
        var headerMaterialDescriptions = new XRTableRow
        {
          KeepTogether = true,
        };
        if (RowHeight.HasValue) headerMaterialDescriptions.Height = RowHeight.Value;
        // The main header text moves to this row only when the code row is hidden, and the totals
        // title appears here only then too, so each is printed once.
        ReportControlHelper.AddHeaderCell(headerMaterialDescriptions, ShowCode ? "" : mainHeaderText, ColumnStepWidth, RowHeight,
          HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, !ShowCode, true, ShowBorders, UnderlineHeader);
        for (int i = 0; i < numberOfColumnRepeats; i++)
        {
          if (initialMaterial + i < LoadingSheetMaterials.Count)
          {
            var material = LoadingSheetMaterials[initialMaterial + i];
            ReportControlHelper.AddHeaderCell(headerMaterialDescriptions, material.MaterialDescription, ColumnValueWidth, RowHeight, HeaderBackgroundColor, ColumnFont,
              TextAlignment.MiddleCenter, !ShowCode, ColumnSpacerWidth > 0 && i != 0, ShowBorders, UnderlineHeader);
          }
          else if (!ShowCode && ShowTotals && initialMaterial + i == LoadingSheetMaterials.Count)
          {
            ReportControlHelper.AddHeaderCell(headerMaterialDescriptions, BestmixToken.Report_Total.TokenTranslatedValue, ColumnValueWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, !ShowCode, ColumnSpacerWidth > 0, ShowBorders, UnderlineHeader);
          }
          else
          {
            ReportControlHelper.AddSpacerCell(headerMaterialDescriptions, ColumnValueWidth, RowHeight);
          }
          ReportControlHelper.AddSpacerCell(headerMaterialDescriptions, ColumnSpacerWidth, RowHeight);
        }

        if (CurrentAvailableVerticalSpace <= RowHeight) CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;
        subTable.Rows.Add(headerMaterialDescriptions);
        CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
      }

      if (ShowMaterialWeightAsFed) AddMaterialWeightRow(subTable, numberOfColumnRepeats, initialMaterial, BestmixToken.Report_AsFed.TokenTranslatedValue, valueOnDM: false);
      if (ShowMaterialWeightOnDM) AddMaterialWeightRow(subTable, numberOfColumnRepeats, initialMaterial, BestmixToken.Report_OnDM.TokenTranslatedValue, valueOnDM: true);
    }

    private void AddMaterialWeightRow(XRTable subTable, int numberOfColumnRepeats, int initialMaterial, string materialWeightCaption, bool valueOnDM)
    {
      // Add header describing the value on this row
      var dmHeader = new XRTableRow
      {
        KeepTogether = true,
      };

      if (RowHeight.HasValue) dmHeader.Height = RowHeight.Value;
      // True when this weight row is the topmost header row: for the on-DM row, when the code,
      // description and as-fed rows are all hidden; for the as-fed row, when code and description
      // are hidden.
      bool suppressHeaderLine = valueOnDM ? !ShowCode && !ShowDescription && !ShowMaterialWeightAsFed : !ShowCode && !ShowDescription;
      ReportControlHelper.AddHeaderCell(dmHeader, materialWeightCaption, ColumnStepWidth, RowHeight, 0, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, suppressHeaderLine, true, ShowBorders);
      for (int i = 0; i < numberOfColumnRepeats; i++)
      {
        if (initialMaterial + i < LoadingSheetMaterials.Count)
        {
          var material = LoadingSheetMaterials[initialMaterial + i];
          // As-fed rows show the material's Absolute value and on-DM rows its OnDM value; the
          // totals slot gets a blank spacer in these rows.
          double? value = valueOnDM ? material.OnDM : material.Absolute;
          ReportControlHelper.AddValueCell(dmHeader, value, NumberOfDecimalsForMaterialWeights, ColumnValueWidth, RowHeight, RowExtraWhiteSpace, 0, RowColor, AlternateRowColor,
            suppressHeaderLine, ColumnSpacerWidth > 0 && i != 0, ShowBorders);
        }
        else
        {
          ReportControlHelper.AddSpacerCell(dmHeader, ColumnValueWidth, RowHeight);
        }
        ReportControlHelper.AddSpacerCell(dmHeader, ColumnSpacerWidth, RowHeight);
      }

      if (CurrentAvailableVerticalSpace <= RowHeight) CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;
      subTable.Rows.Add(dmHeader);
      CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
    }

    private void BuildData(XRTable subTable, int tableRepeater, int numberOfColumnRepeats, double[] totals)
    {
      // True only when no header row is shown above the step rows.
      bool suppressHeaderStepLine = !ShowCode && !ShowDescription && !ShowMaterialWeightAsFed && !ShowMaterialWeightOnDM;

      for (int i = 0; i < NumberOfSteps; i++)
      {
        var row = new XRTableRow
        {
          KeepTogether = true,
        };
        if (RowHeight.HasValue) row.Height = RowHeight.Value;

        // Room for two rows is needed when both amounts and accumulated rows print for a step,
        // otherwise one. If there is not enough room, a spacer row is added when more than one row
        // still fits, the counter restarts as a new page, and the header rows are repeated if
        // RepeatHeaders is set.
        if (CurrentAvailableVerticalSpace <= RowHeight * (ShowAmounts && ShowScale ? 2 : 1))
        {
          if (CurrentAvailableVerticalSpace > RowHeight)
          {
            ReportControlHelper.AddSpacerRow(subTable.Rows, RowHeight.Value);
            CurrentAvailableVerticalSpace -= RowHeight.Value;
          }
          CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;
          if (RepeatHeaders) BuildHeader(subTable, tableRepeater, numberOfColumnRepeats);
        }

        var stepRow = row;
        // Step label is From plus Step times the index, e.g. From 0 and Step 10 give 0, 10 and 20
        // for the first three steps.
        var stepValue = (From + (Step * i)).ToString();
        ReportControlHelper.AddHeaderCell(stepRow, stepValue, ColumnStepWidth, RowHeight, i + 1, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleRight, !ShowScale && (i != 0 || suppressHeaderStepLine), true, ShowBorders);
        // Space for the amounts row is taken here, although the row itself is added only after its
        // cells are filled at the end of the step.
        if (ShowAmounts) CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();

        // The accumulated row is always built but added only when ShowScale is set, and it then
        // lands above the amounts row of the same step.
        var scaleRow = new XRTableRow
        {
          KeepTogether = true,
        };
        if (RowHeight.HasValue) scaleRow.Height = RowHeight.Value;
        ReportControlHelper.AddHeaderCell(scaleRow, BestmixToken.Report_Scale.TokenTranslatedValue, ColumnStepWidth, RowHeight,
            i + 1, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, i != 0 || suppressHeaderStepLine, true, ShowBorders);
        if (ShowScale)
        {
          subTable.Rows.Add(scaleRow);
          CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
        }

        var initialMaterial = tableRepeater * numberOfColumnRepeats;
        for (int j = 0; j < numberOfColumnRepeats; j++)
        {
          if ((initialMaterial + j) < LoadingSheetMaterials.Count)
          {
            var material = LoadingSheetMaterials[initialMaterial + j];
            // Step numbers are 1-based in the key, hence i + 1.
            var stepValue2 = StepValues[new StepValuesKey(material.MaterialTypedId, i + 1, material.IsConcentrate)];
            ReportControlHelper.AddValueCell(row, stepValue2, NumberOfDecimalsForValues.Determine(stepValue2), ColumnValueWidth, RowHeight, RowExtraWhiteSpace, i + 1, 
              RowColor, AlternateRowColor, !ShowScale && (i != 0 || suppressHeaderStepLine), 
              ColumnSpacerWidth > 0 && j != 0, ShowBorders);
            // Adding into totals before the scale cell below makes that cell a running sum across
            // columns: step amounts 5 and 3 in the first two columns show 5 and 8 in the scale
            // row.
            totals[i] += stepValue2;
          }
          else if (ShowTotals && initialMaterial + j == LoadingSheetMaterials.Count)
          {
            // The totals cell shows the whole accumulated sum for the step and passes true where
            // scale cells pass ScaleBold.
            ReportControlHelper.AddValueCell(row, totals[i], NumberOfDecimalsForValues.Determine(totals[i]), ColumnValueWidth, RowHeight, RowExtraWhiteSpace, (Font)Font, true, i + 1, 
              RowColor, AlternateRowColor, true,
              ColumnSpacerWidth > 0, ShowBorders);
          }
          else
          {
            ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);
          }
          ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);

          if (ShowScale)
          {
            // The scale row gets a blank spacer in the totals slot, since the totals column
            // already shows the final sum.
            if ((initialMaterial + j) < LoadingSheetMaterials.Count)
            {
              ReportControlHelper.AddValueCell(scaleRow, totals[i], NumberOfDecimalsForValues.Determine(totals[i]), ColumnValueWidth, RowHeight, RowExtraWhiteSpace, null, ScaleBold, i + 1,
                RowColor, AlternateRowColor, (i) != 0 || suppressHeaderStepLine, true, ShowBorders);
            }
            else
            {
              ReportControlHelper.AddSpacerCell(scaleRow, ColumnValueWidth, RowHeight);
            }
            ReportControlHelper.AddSpacerCell(scaleRow, ColumnSpacerWidth, RowHeight);
          }
        }

        // The amounts row is added last, after the scale row, and only when ShowAmounts is set;
        // totals are still accumulated when it is left out.
        if (ShowAmounts) subTable.Rows.Add(row);
      }
      if(InsertWhitespaceBelowTable)
      {
        // This fixed 16-unit spacer follows the last step row and is also subtracted from the
        // remaining space.
        ReportControlHelper.AddSpacerRow(subTable.Rows, 16);
        CurrentAvailableVerticalSpace -= 16;
      }
    }
  }
}
