/*
 * Defines three translatable production-order audit-trail sub-tabs. Unlike the ingredient
 * sub-tabs, it keeps the default ToString.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class AuditTrailProductionOrderSubTabs : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Material constraints")]
    public static AuditTrailProductionOrderSubTabs MaterialConstraints;
    [DefaultTranslation("Lot constraints")]
    public static AuditTrailProductionOrderSubTabs LotConstraints;
    [DefaultTranslation("Nutrient constraints")]
    public static AuditTrailProductionOrderSubTabs NutrientConstraints;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
