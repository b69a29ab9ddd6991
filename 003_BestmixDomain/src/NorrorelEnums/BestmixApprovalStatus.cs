/*
 * Four translatable approval states, pending, partially approved, approved and rejected, with
 * typed wrappers over the base class name lookup and enumeration.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public class BestmixApprovalStatus : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("Pending")]
    public static BestmixApprovalStatus Pending;
    [DefaultTranslation("Partially approved")]
    public static BestmixApprovalStatus PartiallyApproved;
    [DefaultTranslation("Approved")]
    public static BestmixApprovalStatus Approved;
    [DefaultTranslation("Rejected")]
    public static BestmixApprovalStatus Rejected;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    /// <summary>
    /// Delegates to the base generic GetByName with this type, so callers get a
    /// BestmixApprovalStatus without casting; the base lookup decides what an unknown name
    /// produces.
    /// </summary>
    public static BestmixApprovalStatus GetByName(string name)
    {
      return GetByName<BestmixApprovalStatus>(name);
    }

    public static List<BestmixApprovalStatus> GetAll()
    {
      return GetAll<BestmixApprovalStatus>();
    }
  }
}
