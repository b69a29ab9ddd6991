/*
 * Units for a proportional composition change, percentage, batch or ingoing weight; the ingoing
 * weight text carries a {0} placeholder. A clone method gives callers a separate instance to
 * translate.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public class BestmixChangeCompositionProportionallyValueType : NorrorelEnum, IHasTranslateToken
  {
    #region Properties

    [DefaultTranslation("%")]
    public static BestmixChangeCompositionProportionallyValueType Percentage;
    [DefaultTranslation("Batch")]
    public static BestmixChangeCompositionProportionallyValueType Batch;
    [DefaultTranslation("Ingoing weight ({0})")]
    public static BestmixChangeCompositionProportionallyValueType IngoingWeight;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    /// <summary>
    /// Builds a new instance with the same TranslateToken value and, through InternalSetName, the
    /// same Name. Assigning a different token to the clone leaves the property of the shared static
    /// field unchanged.
    /// </summary>
    public BestmixChangeCompositionProportionallyValueType ToNonStaticCloneForTranslation()
    {
      BestmixChangeCompositionProportionallyValueType returnvalue = new BestmixChangeCompositionProportionallyValueType { TranslateToken = TranslateToken };
      returnvalue.InternalSetName(Name);
      return returnvalue;
    }

    public static BestmixChangeCompositionProportionallyValueType GetByName(string name)
    {
      return GetByName<BestmixChangeCompositionProportionallyValueType>(name);
    }

    public static List<BestmixChangeCompositionProportionallyValueType> GetAll()
    {
      return GetAll<BestmixChangeCompositionProportionallyValueType>();
    }
  }
}
