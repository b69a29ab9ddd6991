/*
 * Renders the GHS hazard part of a label as an HTML string. The settings' component type name
 * picks one of three shapes: running text of statements or signal words, a column table of those
 * statements, or a table with one block of cells per ingredient. BuildLabelString is the entry
 * point: it clears the inherited Builder, adds the HTML from the chosen private builder, then
 * applies a style and optionally an alignment to the finished string. Statement data comes from
 * the data container given at construction, while delimiters, columns, visible columns and
 * language splitting come from the settings object. The table shapes place items through a
 * base-class position matrix whose filled slots index into the list being rendered.
 */
using System.Text;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;

namespace Bestmix.Reporting.Labeling.Builders.Html;

/// <summary>
/// Keeps no state besides the two constructor inputs and the type ranking, so the output depends
/// only on those and on the inherited helpers.
/// </summary>
public class LabelHtmlBuilderGhs : LabelHtmlBuilderBase
{
    #region PrivateMembers

    private readonly LayoutComponentGhsData _layoutComponentGhsData;
    private readonly LayoutSettingsGhs _layoutSettingsGhs;
    /// <summary>
    /// Fixed ranking of statement types used to sort groups: H, P, EUH, then signal word. A type
    /// missing from this list gets index -1 from IndexOf, so it sorts ahead of all listed types.
    /// </summary>
    private readonly List<string> _statementOrder;

    /// <summary>
    /// Any Format value other than the continuous name, including null, sends LabelStatement and
    /// SignalWords to the column table instead.
    /// </summary>
    private bool IsContinuous =>
        _layoutSettingsGhs.Format == LayoutComponentFormat.Continuous.Name;

    #endregion

    #region PublicMethods

    /// <summary>
    /// Builds a label for LayoutComponentGhs in html format.
    /// </summary>
    /// <param name="layoutComponentGhsData">LayoutComponentGhs Data container</param>
    /// <param name="layoutSettingsGhs">Json object containing layout settings for GHS in LayoutComponentGhs.</param>
    /// <param name="overrideStyle">Defaults to null: not used, use layout component. 
    /// OverrideStyle contains text format passed from the front end through the printserver 
    /// (not from the database as the other items!!!)</param>
    public LabelHtmlBuilderGhs(LayoutComponentGhsData layoutComponentGhsData, LayoutSettingsGhs layoutSettingsGhs, LabelStyle overrideStyle = null)
        : base(layoutComponentGhsData.PrintSettings, overrideStyle)
    {
        _layoutComponentGhsData = layoutComponentGhsData;
        _layoutSettingsGhs = layoutSettingsGhs;
        _statementOrder = new List<string>()
        {
            BestmixLibraryType.HStatement.Name,
            BestmixLibraryType.PStatement.Name,
            BestmixLibraryType.EuhStatement.Name,
            BestmixLibraryType.SignalWord.Name
        };
    }

    /// <summary>
    /// soloComponent only decides whether alignment is applied at the end; the HTML content and the
    /// chosen style do not depend on it.
    /// </summary>
    public override string BuildLabelString(bool soloComponent = true)
    {
        Builder.Clear();

        // LabelStatement and SignalWords share the same two builders and differ only in how
        // CreateContinuousLabelStatementOrSignalWord picks the delimiter near the end. An unknown
        // type name throws rather than producing an empty label.
        switch (_layoutSettingsGhs.GhsLayoutComponentTypeName)
        {
            case "LabelStatement":
                if (IsContinuous)
                {
                    Builder.AddHtml(BuildContinuousLabelStatementsOrSignalWords());
                }
                else
                {
                    Builder.AddHtml(BuildColumnsLabelStatementsOrSignalWords());
                }

                break;

            case "LabelStatementsIngredient":
                Builder.AddHtml(BuildLabelStatementsPerIngredient());
                break;

            case "SignalWords":
                if (IsContinuous)
                {
                    Builder.AddHtml(BuildContinuousLabelStatementsOrSignalWords());
                }
                else
                {
                    Builder.AddHtml(BuildColumnsLabelStatementsOrSignalWords());
                }

                break;

            default:
                throw new NorrorelException(NorrorelExceptionCode.DomainException, $"GhsLayoutComponentType: {_layoutSettingsGhs.GhsLayoutComponentTypeName} is not supported, did you forget to add it?");
        }

        string finalStr = Builder.ToString();

        // Style precedence: the caller's override wins only when the settings ask for the
        // label-definition font and an override was actually passed. Otherwise the ingredient
        // table gets a style that also covers its header row, and every other type gets the plain
        // label style. If LabelDefinition is requested but OverrideStyle is null, the component's
        // own style is used.
        if (_layoutSettingsGhs.UseFontFrom == LayoutComponentUseFontFrom.LabelDefinition.Name && OverrideStyle != null)
        {
            finalStr = finalStr.ApplyStyle(OverrideStyle);
        }
        else if (_layoutSettingsGhs.GhsLayoutComponentTypeName == "LabelStatementsIngredient") 
        {
            finalStr = finalStr.ApplyStyleHeaderTable(_layoutSettingsGhs.LabelStyle, _layoutSettingsGhs.HeaderLabelStyle);
        }
        else
        {
            finalStr = finalStr.ApplyStyle(_layoutSettingsGhs.LabelStyle);
        }

        // Alignment is taken only from OverrideStyle, so without an override a null alignment is
        // passed on.
        if (soloComponent)
            finalStr = finalStr.ApplyAlignment(OverrideStyle?.Alignment);

        return finalStr;
    }

    #endregion

    /// <summary>
    /// Writes all statements as one run of text, ordered by type rank, each followed by the
    /// delimiter chosen for its position, and closes the run with the end character.
    /// </summary>
    private string BuildContinuousLabelStatementsOrSignalWords()
    {
        if (_layoutComponentGhsData.LabelStatements.IsNullOrEmpty()) 
            return Builder.ToString();

        // This is the total across all groups, because c keeps counting across groups; the
        // delimiter rule compares the running counter with this total, not with a group size.
        int count = _layoutComponentGhsData.LabelStatements.ToList().Count;
        int c = 0;

        StringBuilder sb = new StringBuilder();

        // GroupBy keeps types in first-seen order and keeps input order within each type; OrderBy
        // is stable, so only the type rank reorders the groups.
        IEnumerable<IGrouping<string, LayoutComponentGhsData.LabelStatement>> groupedLabelStatements =
            _layoutComponentGhsData.LabelStatements
            .GroupBy(x => x.Type);

        groupedLabelStatements =
            groupedLabelStatements
                .OrderBy(x => _statementOrder.IndexOf(x.Key));


        foreach (IGrouping<string, LayoutComponentGhsData.LabelStatement> sentence in groupedLabelStatements)
        {
            foreach (LayoutComponentGhsData.LabelStatement labelStatement in sentence)
            {
                c++;
                sb.Append(CreateContinuousLabelStatementOrSignalWord(labelStatement, c, count));
            }
        }

        // The end character is added once after the last statement, whether or not any delimiter
        // was written.
        sb.Append(_layoutSettingsGhs.EndCharacter);

        return sb.ToString();
    }

    /// <summary>
    /// Worked example with four statements: items 1 and 2 get Delimiter, item 3 gets the
    /// multilingual EndDelimiter, and item 4 gets nothing and is followed by the caller's
    /// EndCharacter. For the SignalWords type the first branch never fires, so item 3 gets
    /// Delimiter too. A single item (counter 1, total 1) gets no delimiter at all.
    /// </summary>
    private string CreateContinuousLabelStatementOrSignalWord(LayoutComponentGhsData.LabelStatement labelStatement, int counter, int totalCount)
    {
        StringBuilder sb = new StringBuilder();

        if (_layoutSettingsGhs.ShowStatementCode)
            sb.Append(labelStatement.GhsCode);
        // The space is written even when the code is hidden, so each piece then starts with a
        // space.
        sb.Append(" ");
        sb.Append(CreateConcatMultiLanguageFromTextArray(labelStatement.GhsStatements, AllLanguageIds));

        if (counter == totalCount - 1 && _layoutSettingsGhs.GhsLayoutComponentTypeName != BestmixGhsLayoutComponentType.SignalWords.Name)
        {
            sb.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsGhs.EndDelimiter, AllLanguageIds));
        }
        else if (counter < totalCount)
        {
            sb.Append(_layoutSettingsGhs.Delimiter);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Null or empty statements give an empty string, so no empty table tags are written.
    /// </summary>
    private string BuildColumnsLabelStatementsOrSignalWords()
    {
        if (_layoutComponentGhsData.LabelStatements.IsNullOrEmpty())
            return string.Empty;
        
        var lb = new LabelHtmlTableBuilder();

        IEnumerable<IGrouping<string, LayoutComponentGhsData.LabelStatement>> groupedLabelStatements =
            _layoutComponentGhsData.LabelStatements
                .GroupBy(x => x.Type);

        groupedLabelStatements =
            groupedLabelStatements
                .OrderBy(x => _statementOrder.IndexOf(x.Key));

        // All statement types share this one table; each type's group fills its own rows below the
        // previous group.
        lb.AddTableStart();

        foreach (IGrouping<string, LayoutComponentGhsData.LabelStatement> groupSentence in groupedLabelStatements)
        {
            List<LayoutComponentGhsData.LabelStatement> sentenceList = groupSentence.ToList();

            // A fresh matrix is built per group and sized from that group's count, so its indices
            // point into sentenceList, not into the full statement list. Null slots are skipped,
            // so a last row that is not full gets fewer cells.
            int?[,] array = CreatePositionMatrixForColumns(sentenceList.Count, _layoutSettingsGhs.NumberOfColumns);

            for (int x = 0; x < array.GetLength(0); x++)
            {
                lb.AddTableRowStart();

                for (int y = 0; y < array.GetLength(1); y++)
                {
                    int? sentence = array[x, y];

                    if (sentence == null)
                        continue;

                    CreateTableRowCellsPerStatement(lb, sentenceList[sentence.Value]);
                }

                lb.AddTableRowEnd();
            }
        }

        lb.AddTableEnd();

        return lb.ToString();
    }

    /// <summary>
    /// Writes the cells for one statement inside the current row. The code prefix, when shown, ends
    /// in a space and is repeated in front of every cell this method writes.
    /// </summary>
    private void CreateTableRowCellsPerStatement(LabelHtmlTableBuilder lb, LayoutComponentGhsData.LabelStatement labelStatement)
    {
        string code = string.Empty;

        if (_layoutSettingsGhs.ShowStatementCode)
            code = labelStatement.GhsCode + " ";

        // With separate language columns, one cell is written per language id, each holding only
        // that language's text; otherwise all languages are concatenated into a single cell.
        if (_layoutSettingsGhs.SeparateLanguageColumns)
        {
            foreach (int lang in AllLanguageIds.ToArray())
            {
                lb.AddTableCell(code + CreateConcatMultiLanguageFromTextArray(labelStatement.GhsStatements, new List<int>() { lang }), NorrorelAlignment.Left);
            }
        }
        else
        {
            lb.AddTableCell(code + CreateConcatMultiLanguageFromTextArray(labelStatement.GhsStatements, AllLanguageIds), NorrorelAlignment.Left);
        }
    }

    /// <summary>
    /// Builds the per-ingredient table: an optional header row, then rows of ingredient blocks
    /// placed by the position matrix, so several ingredients can sit side by side. Returns an empty
    /// string when there are no ingredient rows.
    /// </summary>
    private string BuildLabelStatementsPerIngredient()
    {
        if (_layoutComponentGhsData.GhsRows.IsNullOrEmpty())
            return string.Empty;

        var lb = new LabelHtmlTableBuilder();

        lb.AddTableStart();

        if (_layoutSettingsGhs.ShowHeader)
        {
            int?[,] headerArray = 
                CreatePositionMatrixForColumns(_layoutComponentGhsData.GhsRows.Count, _layoutSettingsGhs.NumberOfColumns);

            lb.AddTableRowStart();

            // Only the first matrix row is looked at. For every filled slot in that row, one
            // complete header set is written, so there are as many header sets side by side as
            // ingredient blocks the first row can hold. The slot count comes from
            // GhsRows.Count, so it matches the ingredient blocks below.
            for (int y = 0; y < headerArray.GetLength(1); y++)
            {
                int? firstRowOnly = headerArray[0, y];

                if (firstRowOnly == null)
                    continue; // We're only interested in the first row.

                CreateTableRowHeaders(lb, _layoutComponentGhsData);
            }

            lb.AddTableRowEnd();
        }

        // Built with the same arguments as the header matrix, so the ingredient blocks line up
        // under the header sets.
        int?[,] array = CreatePositionMatrixForColumns(_layoutComponentGhsData.GhsRows.Count, _layoutSettingsGhs.NumberOfColumns);

        for (int x = 0; x < array.GetLength(0); x++)
        {
            lb.AddTableRowStart();

            for (int y = 0; y < array.GetLength(1); y++)
            {
                int? val = array[x, y];

                if (val == null)
                    continue;

                CreateTableRowCellsPerIngredient(lb, _layoutComponentGhsData.GhsRows[val.Value]);
            }

            lb.AddTableRowEnd();
        }

        lb.AddTableEnd();

        return lb.ToString();
    }

    /// <summary>
    /// Writes one ingredient's cells in visible-column order. CreateTableRowHeaders builds the same
    /// list with the same filter and sort, so header and body cells line up only while both lists
    /// and both language-splitting rules stay alike.
    /// </summary>
    private void CreateTableRowCellsPerIngredient(LabelHtmlTableBuilder lb, LayoutComponentGhsData.GhsRow ghsRow)
    {
        IEnumerable<GhsLayoutComponentColumnOrder> list = 
            new List<GhsLayoutComponentColumnOrder>()
            {
                _layoutSettingsGhs.CasNumberColumnOrder,
                _layoutSettingsGhs.GhsDescriptionColumnOrder,
                _layoutSettingsGhs.EgNumberColumnOrder,
                _layoutSettingsGhs.EuIdNumberColumnOrder,
                _layoutSettingsGhs.HStateColumnOrder,
                _layoutSettingsGhs.PStateColumnOrder,
                _layoutSettingsGhs.EuhStateColumnOrder,
                _layoutSettingsGhs.PercentColumnOrder,
                _layoutSettingsGhs.SignalWordColumnOrder
            }.Where(x => x.Show);

        // Columns with equal Sequence keep the order of the list above, since OrderBy is stable.
        IOrderedEnumerable<GhsLayoutComponentColumnOrder> showList = 
                list.OrderBy(x => x.Sequence);
                
        // Each visible entry is compared with the settings properties in turn, and the first one
        // that compares equal decides the cell content.
        foreach (GhsLayoutComponentColumnOrder columnOrder in showList)
        {
            if (columnOrder == _layoutSettingsGhs.CasNumberColumnOrder)
            {
                lb.AddTableCell(ghsRow.CasNumber, columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.GhsDescriptionColumnOrder)
            {
                if (_layoutSettingsGhs.SeparateLanguageColumns)
                {
                    foreach (int lang in AllLanguageIds.ToArray())
                    {
                        lb.AddTableCell(CreateConcatMultiLanguageFromTextArray(ghsRow.GhsDescription, new List<int>() { lang }), 
                            columnOrder.Width, columnOrder.AlignmentEnum);
                    }
                }
                else
                {
                    lb.AddTableCell(CreateConcatMultiLanguageFromTextArray(ghsRow.GhsDescription, AllLanguageIds), 
                        columnOrder.Width, columnOrder.AlignmentEnum);
                }
            }
            else if (columnOrder == _layoutSettingsGhs.EgNumberColumnOrder)
            {
                lb.AddTableCell(ghsRow.EgNumber, columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.EuIdNumberColumnOrder)
            {
                lb.AddTableCell(ghsRow.EuIdNumber, columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.HStateColumnOrder)
            {
                // Only the dictionary keys are shown, joined by comma and space; an empty
                // dictionary gives an empty cell.
                lb.AddTableCell(string.Join(", ", ghsRow.HStatementsDict.Keys), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.PStateColumnOrder)
            {
                lb.AddTableCell(string.Join(", ", ghsRow.PStatementsDict.Keys), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.EuhStateColumnOrder)
            {
                lb.AddTableCell(string.Join(", ", ghsRow.EuhStatementsDict.Keys), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.PercentColumnOrder)
            {
                // Format returns null for a missing value, and that null is passed to the cell as
                // is.
                lb.AddTableCell(Format(ghsRow.Value), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.SignalWordColumnOrder)
            {
                // When an ingredient has no signal words, empty cells are written so that the row
                // has as many cells as the header, which always writes the signal-word column.
                if (ghsRow.SignalWordsDict.IsNullOrEmpty())
                {
                    int emptyCells = _layoutSettingsGhs.SeparateLanguageColumns ? AllLanguageIds.ToArray().Length : 1;
                    for (int i = 0; i < emptyCells; i++)
                        lb.AddTableCell(string.Empty, columnOrder.Width, columnOrder.AlignmentEnum);
                    continue;
                }

                // For each language id, every signal word's text in that language is collected and
                // joined into one cell, giving the same cell count as the per-language signal-word
                // headers.
                if (_layoutSettingsGhs.SeparateLanguageColumns)
                {
                    foreach (int lang in AllLanguageIds.ToArray())
                    {
                        List<string> list2 = new List<string>();

                        foreach(var dictItem in ghsRow.SignalWordsDict)
                        {
                            list2.Add(CreateConcatMultiLanguageFromTextArray(dictItem.Value, new List<int>() { lang }));
                        }

                        lb.AddTableCell(string.Join(", ", list2), columnOrder.Width, columnOrder.AlignmentEnum);
                    }
                }
                else
                {
                    List<string> list2 = new List<string>();

                    foreach (var dictItem in ghsRow.SignalWordsDict)
                    {
                        list2.Add(CreateConcatMultiLanguageFromTextArray(dictItem.Value, AllLanguageIds));
                    }

                    lb.AddTableCell(string.Join(", ", list2), columnOrder.Width, columnOrder.AlignmentEnum);
                }
            }
        }
    }
    
    /// <summary>
    /// Header texts are looked up in HeaderRows under the settings property name that nameof
    /// yields, for example the key "CasNumberColumnOrder", so renaming a settings property changes
    /// the key looked up. Only the description and signal-word headers are split per language,
    /// mirroring CreateTableRowCellsPerIngredient.
    /// </summary>
    private void CreateTableRowHeaders(LabelHtmlTableBuilder lb, LayoutComponentGhsData layoutComponentGhsData)
    {
        IEnumerable<GhsLayoutComponentColumnOrder> list = new List<GhsLayoutComponentColumnOrder>()
        {
            _layoutSettingsGhs.CasNumberColumnOrder,
            _layoutSettingsGhs.GhsDescriptionColumnOrder,
            _layoutSettingsGhs.EgNumberColumnOrder,
            _layoutSettingsGhs.EuIdNumberColumnOrder,
            _layoutSettingsGhs.HStateColumnOrder,
            _layoutSettingsGhs.PStateColumnOrder,
            _layoutSettingsGhs.EuhStateColumnOrder,
            _layoutSettingsGhs.PercentColumnOrder,
            _layoutSettingsGhs.SignalWordColumnOrder               
        }.Where(x => x.Show);

        IOrderedEnumerable<GhsLayoutComponentColumnOrder> showList = 
            list.OrderBy(x => x.Sequence);

        foreach (GhsLayoutComponentColumnOrder columnOrder in showList)
        {
            if (columnOrder == _layoutSettingsGhs.CasNumberColumnOrder)
            {
                lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(nameof(_layoutSettingsGhs.CasNumberColumnOrder)), AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.GhsDescriptionColumnOrder)
            {
                if (_layoutSettingsGhs.SeparateLanguageColumns)
                {
                    foreach (int lang in AllLanguageIds.ToArray())
                    {
                        lb.AddTableHeader(
                            CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(nameof(_layoutSettingsGhs.GhsDescriptionColumnOrder)), 
                                new List<int>() { lang }), columnOrder.Width, columnOrder.AlignmentEnum);
                    }
                }
                else
                {
                    lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(nameof(_layoutSettingsGhs.GhsDescriptionColumnOrder)), AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
                }
            }
            else if (columnOrder == _layoutSettingsGhs.EgNumberColumnOrder)
            {
                lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(nameof(_layoutSettingsGhs.EgNumberColumnOrder)), AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.EuIdNumberColumnOrder)
            {
                lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(nameof(_layoutSettingsGhs.EuIdNumberColumnOrder)), AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.HStateColumnOrder)
            {
                lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(
                    nameof(_layoutSettingsGhs.HStateColumnOrder)), AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.PStateColumnOrder)
            {
                lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(
                    nameof(_layoutSettingsGhs.PStateColumnOrder)), AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.EuhStateColumnOrder)
            {
                lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(
                    nameof(_layoutSettingsGhs.EuhStateColumnOrder)), AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.PercentColumnOrder)
            {
                lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(
                    nameof(_layoutSettingsGhs.PercentColumnOrder)), AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
            }
            else if (columnOrder == _layoutSettingsGhs.SignalWordColumnOrder)
            {
                if (_layoutSettingsGhs.SeparateLanguageColumns)
                {
                    foreach (int lang in AllLanguageIds.ToArray())
                    {
                        lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(
                            nameof(_layoutSettingsGhs.SignalWordColumnOrder)),
                                new List<int> { lang }), columnOrder.Width, columnOrder.AlignmentEnum);
                    }
                }
                else
                {
                    lb.AddTableHeader(CreateConcatMultiLanguageFromTextArray(layoutComponentGhsData.HeaderRows.GetValueForKey(
                        nameof(_layoutSettingsGhs.SignalWordColumnOrder)), AllLanguageIds), columnOrder.Width, columnOrder.AlignmentEnum);
                }
            }            
        }
    }

    /// <summary>
    /// Multiplies the value by 100 before formatting: 0.125 becomes 12.5 and is then passed to the
    /// formatter with both numeric arguments set to 2. A null value stays null and skips
    /// formatting.
    /// </summary>
    private string? Format(double? val)
    {
        if (val == null)
            return null;
        val *= 100;
        return NumberFormatter.ConvertDoubleToString(val, 2, 2);
    }
}
