/*
 * Displays an absolute amount with its percentage in the sub recipe. It renders as short labelled
 * text, or as two fixed-width columns when PrettyPrint is set.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct VisualAmountAbsoluteAndPercentage : IHasDisplayValue
{
    private const int _columnWidth = 10;
    private const string _mainHeader = @"Absolute";
    private const string _subHeader = @"% in Sub";

    private readonly bool _initialized;

    public VisualAmountAbsoluteAndPercentage(double? visualAmountAbsolute, double? visualAmountPercentage)
    {
        PrettyPrint = false;

        VisualAmountAbsolute = visualAmountAbsolute;
        VisualAmountPercentage = visualAmountPercentage;
        _initialized = true;
    }

    public readonly double? VisualAmountAbsolute { get; }

    public readonly double? VisualAmountPercentage { get; }

    public bool PrettyPrint { readonly get; set; }

    /// <summary>
    /// With PrettyPrint set, a default instance yields the header row: each 8-character header is
    /// right-aligned in 10 characters, giving two leading spaces apiece. Values longer than 10
    /// characters are not cut.
    /// </summary>
    public string DisplayValue
        => !PrettyPrint
            ? !_initialized
                ? string.Empty
                : $"Abs: {FormatterHelper.Format(VisualAmountAbsolute, 2)}; %Sub: {FormatterHelper.Format(VisualAmountPercentage, 2)}"
            : !_initialized
                ? $"{_mainHeader,_columnWidth}{_subHeader,_columnWidth}"
                : $"{FormatterHelper.Format(VisualAmountAbsolute, 2),_columnWidth}{FormatterHelper.Format(VisualAmountPercentage, 2),_columnWidth}";
}
