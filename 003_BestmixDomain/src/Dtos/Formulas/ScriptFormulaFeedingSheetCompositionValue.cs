/*
 * A script-facing view of one feeding-sheet material, keyed by Id together with MaterialTypeName.
 * Its balance, robot-feeding and min/max values all come from the attached MaterialInfo, and the
 * limits are scaled by Factor.
 */
namespace Bestmix.Domain.Dtos.Formulas;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Blobs;

[ScriptTypeName("FeedingSheetMaterial")]
public class ScriptFormulaFeedingSheetCompositionValue : IMetaModelObject
{
    [DomainKeyField(1)]
    public int Id { get; set; }

    [DomainKeyField(2)]
    public string MaterialTypeName { get; set; }

    public int? CustomerId { get; set; }
    public int? SiteId { get; set; }
    public bool Concentrate { get; set; }
    public string Code { get; set; }
    public string Description { get; set; }

    public bool Balance => Material?.Balance ?? false;
    public bool RobotFeeding => Material?.RobotFeeding ?? false;

    public double? VisualMinimum
    {
        // The shown value is the stored limit times Factor, and the setter divides back. With
        // Factor 100, a Minimum of 0.05 shows as 5, and setting 10 stores 0.1. With no material,
        // reads give null and writes are ignored.
        get => Material?.Minimum * Factor;
        set
        {
            if (Material != null) Material.Minimum = value / Factor;
        }
    }

    public double? VisualMaximum
    {
        get => Material?.Maximum * Factor;
        set
        {
            if (Material != null) Material.Maximum = value / Factor;
        }
    }

    public MaterialInfo Material { get; set; }

    public double Factor { get; set; }
}
