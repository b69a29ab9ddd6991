/*
 * Renders a label's compendium statements as an HTML string, either as one continuous run joined
 * by the configured delimiter or as a column layout. The column layout puts one statement per
 * line, or builds a table whose rows hold one cell per language. Both paths clear and fill the
 * Builder from the base class, and BuildLabelString then wraps the result in a style and, for a
 * solo component, an alignment.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;

namespace Bestmix.Reporting.Labeling.Builders.Html;

public class LabelHtmlBuilderCompendium : LabelHtmlBuilderBase
{
  private readonly LayoutComponentCompendiumData _layoutComponentCompendiumData;
  private readonly LayoutSettingsCompendium _layoutSettingsCompendium;

  /// <summary>
  /// Continuous layout is chosen by comparing the settings' Format string with the enum member's
  /// Name.
  /// </summary>
  private bool _isContinuous => _layoutSettingsCompendium.Format == LayoutComponentFormat.Continuous.Name;

  public LabelHtmlBuilderCompendium(LayoutComponentCompendiumData layoutComponentCompendiumData, LayoutSettingsCompendium layoutSettingsCompendium, LabelStyle overrideStyle = null) : base(layoutComponentCompendiumData.PrintSettings, overrideStyle)
  {
    _layoutComponentCompendiumData = layoutComponentCompendiumData;
    _layoutSettingsCompendium = layoutSettingsCompendium;
  }

  public override string BuildLabelString(bool soloComponent = true)
  {
    string label = _isContinuous ? BuildContinuousComponent() : BuildColumnsComponent();

    // The override style wins only when the settings ask for the label-definition font and an
    // override was given; otherwise the compendium's own LabelStyle applies.
    if (_layoutSettingsCompendium.UseFontFrom == LayoutComponentUseFontFrom.LabelDefinition.Name && (OverrideStyle != null))
      label = label.ApplyStyle(OverrideStyle);
    else
      label = label.ApplyStyle(_layoutSettingsCompendium.LabelStyle);

    // When the output is embedded in another component, alignment is left to the caller.
    if (!soloComponent) return label;
    return label.ApplyAlignment(OverrideStyle?.Alignment);
  }

  #region Continuous
  public string BuildContinuousComponent()
  {

    // Builder is shared with the base class, so clearing it first keeps text from an earlier build
    // out of this result.
    Builder.Clear();
    var  compendiumCount = _layoutComponentCompendiumData.CompendiumStatements.Count;
    for (int j = 0; j < compendiumCount; j++)
    {
      Builder.AddHtml(CreateConcatMultiLanguageFromTextArray(_layoutComponentCompendiumData.CompendiumStatements[j].CompendiumTexts, AllLanguageIds));
      // This is true only for the last index, so three statements give A, delimiter, B, delimiter,
      // C, with no trailing delimiter.
      if (j > compendiumCount - 2)
      {

      }
      else
        Builder.AddHtml(_layoutSettingsCompendium.Delimiter);
    }

    var concatCompendiums = Builder.ToString();
    return concatCompendiums;
  }
  #endregion

  #region Columns
  private string BuildColumnsComponent()
  {
    Builder.Clear();
    // The table path returns its own string, which is added to Builder; the unseparated path
    // writes into Builder directly.
    if (_layoutSettingsCompendium.SeparateLanguageColumns)
      Builder.AddHtml(BuildCompendiumWithSeparateLanguageColumns());
    else
      BuildCompendiumUnSeparatedLanguageColumns();
    var concatCompendiums = Builder.ToString();
    return concatCompendiums;
  }

  private void BuildCompendiumUnSeparatedLanguageColumns()
  {
    for (int j = _layoutComponentCompendiumData.CompendiumStatements.Count, i = 0; i < j; i++)
    {
      Builder.AddHtml(CreateConcatMultiLanguageFromTextArray(_layoutComponentCompendiumData.CompendiumStatements[i].CompendiumTexts, AllLanguageIds));
      // The same last-index test puts new lines between statements and none after the last one.
      if (i > j - 2)
      {
      }
      else
        Builder.AddNewLine();
    }
  }

  private string BuildCompendiumWithSeparateLanguageColumns()
  {
    // With no statements the result is an empty string, without any table markup.
    if (_layoutComponentCompendiumData.CompendiumStatements.IsNullOrEmpty())
      return string.Empty;

    var tableBuilder = new LabelHtmlTableBuilder();
    tableBuilder.AddTableStart();

    var rows = _layoutComponentCompendiumData.CompendiumStatements.Count;
    var columns = 1;
    var posMatrix = CreatePositionMatrixForColumns(rows, columns);
    for (int i = 0; i < posMatrix.GetLength(0); i++)
    {
      tableBuilder.AddTableRowStart();
      for (int j = 0; j < posMatrix.GetLength(1); j++)
      {
        var pos = posMatrix[i, j];
        // Null positions in the matrix add no cell to the row.
        if (pos == null)
        {

        }
        else
          CreateTableRowCell(tableBuilder, _layoutComponentCompendiumData.CompendiumStatements[pos.Value]);
      }

      tableBuilder.AddTableRowEnd();
    }

    tableBuilder.AddTableEnd();
    return tableBuilder.ToString();
  }

  private void CreateTableRowCell(LabelHtmlTableBuilder lb, LayoutComponentCompendiumData.CompendiumStatement compendiumStatement)
  {
    // A statement without texts adds no cells, so its row stays empty.
    if (compendiumStatement.CompendiumTexts.IsNullOrEmpty()) return;
    // Each language gets its own cell, built from the texts filtered to that single language id
    // and sized and aligned by the compendium settings.
    foreach (var languageId in AllLanguageIds.ToArray())
    {
      var columnSplit = new List<string>();
      columnSplit.Add(CreateConcatMultiLanguageFromTextArray(
        compendiumStatement.CompendiumTexts,
        new List<int> { languageId }));

      lb.AddTableCell(string.Join(", ", columnSplit),
        _layoutSettingsCompendium.Width, 
        _layoutSettingsCompendium.AlignmentEnum);
    }
  }

  #endregion
}
