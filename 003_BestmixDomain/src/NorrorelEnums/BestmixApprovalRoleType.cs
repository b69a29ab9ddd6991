/*
 * Two translatable approval role types, product and recipe workflow, built on
 * NorrorelDomainSubType rather than NorrorelEnum and declaring no TranslateToken property of its
 * own.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;

  public class BestmixApprovalRoleType : NorrorelDomainSubType
  {
    #region Translatable Properties

    [DefaultTranslation("Product"), DisplaySequence(1)]
    public static BestmixApprovalRoleType ProductType;
    [DefaultTranslation("Recipe workflow"), DisplaySequence(2)]
    public static BestmixApprovalRoleType RecipeWorkflowType;

    #endregion
  }
}
