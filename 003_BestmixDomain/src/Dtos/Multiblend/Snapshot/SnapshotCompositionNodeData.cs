/*
 * Copies the main absolute and percentage visual amounts of a composition node into a snapshot.
 * Unlike the analysis struct, the amounts stay settable after construction. A default instance
 * shows an empty DisplayValue, because only the constructor sets _initialized.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Snapshot;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct SnapshotCompositionNodeData : IHasDisplayValue, IVisualAmountsMainForNode
{
    private readonly bool _initialized;

    public SnapshotCompositionNodeData(VisualAmountsMainNodeData visualAmountsMain)
    {
        VisualAmountAbsoluteMain = visualAmountsMain.VisualAmountAbsoluteMain;
        VisualAmountPercentageMain = visualAmountsMain.VisualAmountPercentageMain;
        _initialized = true;
    }

    public double? VisualAmountAbsoluteMain { get; set; }
    public double? VisualAmountPercentageMain { get; set; }

    public string DisplayValue
    {
        get
        {
            if (!_initialized)
            {
                return string.Empty;
            }

            return $"VisualAmountAbsoluteMain: {VisualAmountAbsoluteMain}, VisualAmountPercentageMain: {VisualAmountPercentageMain}";
        }
    }
}
