/*
 * Two translatable actions offered during batch approval, approve and proceed, with no lookup
 * helpers of its own.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public class BestmixBatchApprovalAction : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    /// <summary>
    /// The field is named Approval, while its default text is the verb "Approve".
    /// </summary>
    [DefaultTranslation("Approve")]
    public static BestmixBatchApprovalAction Approval;
    [DefaultTranslation("Proceed")]
    public static BestmixBatchApprovalAction Proceed;

    #endregion

    #region Properties
    
    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion
  }
}
