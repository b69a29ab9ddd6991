/*
 * Displays a percentage in the main recipe and in the sub recipe. It renders as labelled text, or
 * as two fixed-width columns when PrettyPrint is set.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct VisualAmountPercentageInMainAndSubNodeData : IHasDisplayValue
{
    private const int _columnWidth = 10;
    private const string _mainHeader = @"% in Main";
    private const string _subHeader = @"% in Sub";

    private readonly bool _initialized;

    public VisualAmountPercentageInMainAndSubNodeData(
        double? visualAmountPercentageInMain,
        double? visualAmountPercentageInSubRecipe)
    {
        PrettyPrint = false;

        VisualAmountPercentageInMain = visualAmountPercentageInMain;
        VisualAmountPercentageInSubRecipe = visualAmountPercentageInSubRecipe;
        _initialized = true;
    }

    public readonly double? VisualAmountPercentageInMain { get; }

    public readonly double? VisualAmountPercentageInSubRecipe { get; }

    /// <summary>
    /// Defaults to false, including in the constructor, so set it on each instance that should
    /// render in columns.
    /// </summary>
    public bool PrettyPrint { readonly get; set; }

    /// <summary>
    /// Under PrettyPrint an uninitialized instance gives the header row. "% in Main" has 9
    /// characters, so it gets one leading space in its 10-wide column, while "% in Sub" gets two.
    /// </summary>
    public string DisplayValue
        => !PrettyPrint
            ? !_initialized
                ? string.Empty
                : $"%: {FormatterHelper.Format(VisualAmountPercentageInMain, 2)}; %Sub: {FormatterHelper.Format(VisualAmountPercentageInSubRecipe, 2)}"
            : !_initialized
                ? $"{_mainHeader,_columnWidth}{_subHeader,_columnWidth}"
                : $"{FormatterHelper.Format(VisualAmountPercentageInMain, 2),_columnWidth}{FormatterHelper.Format(VisualAmountPercentageInSubRecipe, 2),_columnWidth}";
}
