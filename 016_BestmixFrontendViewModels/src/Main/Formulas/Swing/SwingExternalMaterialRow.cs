/*
 * Holds one editable swing row for an external material constraint, keyed by the id passed to the
 * constructor; the bounds, swing limits, deviation type and active flag are plain settable values.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Swing;

public class SwingExternalMaterialRow : OverwritableObjectWithListObjects
{
    private readonly int _ExternalMaterialId;

    public SwingExternalMaterialRow(int externalMaterialId)
    {
        _ExternalMaterialId = externalMaterialId;
    }

    /// <summary>
    /// Looked up again on every read from the stored id rather than held in a field.
    /// </summary>
    public ListExternalConstraint ExternalConstraint => GetListObject<ListExternalConstraint>(_ExternalMaterialId, true);

    public double? VisualLower { get; set; }

    public double? VisualUpper { get; set; }

    public bool Active { get; set; }

    public string SwingDeviationTypeName { get; set; }

    public BestmixSwingDeviationType SwingDeviationType
    {
        get => BestmixSwingDeviationType.GetByName(SwingDeviationTypeName);
        set => SwingDeviationTypeName = value?.Name;
    }

    public double? VisualreferenceValue { get; set; }

    public double? VisualSwingMinimum { get; set; }

    public double? VisualSwingMaximum { get; set; }
}
