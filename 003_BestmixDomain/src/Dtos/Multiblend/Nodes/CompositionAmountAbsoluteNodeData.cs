/*
 * Copies the absolute amount and amount base of a composition value into a node display item.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct CompositionAmountAbsoluteNodeData : IHasDisplayValue
{
    private readonly bool _initialized;

    public CompositionAmountAbsoluteNodeData(CompositionValue compositionValue)
    {
        AmountAbsolute = compositionValue.AmountAbsolute;
        AmountBaseName = compositionValue.AmountBaseName;
        AmountOnBase = compositionValue.AmountOnBase;
        _initialized = true;
    }

    public double? AmountAbsolute { get; set; }

    public string AmountBaseName { get; set; }

    public double? AmountOnBase { get; set; }

    /// <summary>
    /// A default instance shows an empty string. With the Absolute base only Abs appears; otherwise
    /// the base name and the on-base amount follow, as in "Abs: …; Base X: …" for a base named X.
    /// </summary>
    public string DisplayValue
        => !_initialized
            ? string.Empty
            : AmountBaseName == BestmixAmountBase.Absolute.Name
                ? $"Abs: {FormatterHelper.Format(AmountAbsolute, 2)}"
                : $"Abs: {FormatterHelper.Format(AmountAbsolute, 2)}; Base {AmountBaseName}: {FormatterHelper.Format(AmountOnBase, 2)}";
}
