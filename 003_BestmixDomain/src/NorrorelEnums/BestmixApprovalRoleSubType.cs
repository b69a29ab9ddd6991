/*
 * Three translatable approval role sub types, general, site specific and animal type specific,
 * ordered for display by DisplaySequence attributes.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  /// <summary>
  /// Unlike most enums in this folder, it has no typed GetByName or GetAll wrappers, so lookups go
  /// through the base class.
  /// </summary>
  public class BestmixApprovalRoleSubType : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("General"), DisplaySequence(1)]
    public static BestmixApprovalRoleSubType General;
    [DefaultTranslation("Site specific"), DisplaySequence(2)]
    public static BestmixApprovalRoleSubType SiteSpecific;
    [DefaultTranslation("Animal type specific"), DisplaySequence(2)]
    public static BestmixApprovalRoleSubType AnimalTypeSpecific;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion
  }
}
