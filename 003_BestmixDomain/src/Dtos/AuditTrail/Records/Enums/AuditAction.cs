/*
 * Enum-style class on the framework's enum base listing the audit actions add, update and remove,
 * each with a default translation, plus a translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Enums;

public class AuditAction : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Add")]
    public static AuditAction Add;

    [DefaultTranslation("Update")]
    public static AuditAction Update;

    [DefaultTranslation("Remove")]
    public static AuditAction Remove;


    public NorrorelTranslateToken TranslateToken { get; set; }
}
