/*
 * Offers where a batch weight comes from, the default or the formula, and adapts the formula
 * option's text to a ration or recipe formula type.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;
  using Bestmix.Domain.DomainTypes;

  public class BestmixBatchWeightOptions : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("From default")]
    public static BestmixBatchWeightOptions Default;
    [DefaultTranslation("From {0}")]
    public static BestmixBatchWeightOptions Formula;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    public static BestmixBatchWeightOptions GetByName(string name)
    {
      return GetByName<BestmixBatchWeightOptions>(name);
    }

    public static List<BestmixBatchWeightOptions> GetAll()
    {
      return GetAll<BestmixBatchWeightOptions>();
    }

    /// <summary>
    /// Always returns two entries with Default first; the second is null when formulaType is
    /// neither the ration nor the recipe name.
    /// </summary>
    public static List<BestmixBatchWeightOptions> GetAllForFormulaType(string formulaType)
    {
      return new List<BestmixBatchWeightOptions>() { Default, GetFormulaTypedOption(formulaType) };
    }

    /// <summary>
    /// Only for the Name of BestmixDomainType.Ration or Recipe: it overwrites the TranslateToken of
    /// the shared static Formula with the token of the BestmixCompositionLoadingSheetOption named
    /// "From" plus that name, then returns Formula. Every holder of Formula sees the last token
    /// set, and any other type gives null.
    /// </summary>
    public static BestmixBatchWeightOptions GetFormulaTypedOption(string formulaType)
    {
      if (formulaType == BestmixDomainType.Ration.Name || formulaType == BestmixDomainType.Recipe.Name)
      {
        Formula.TranslateToken = BestmixCompositionLoadingSheetOption.GetByName("From" + formulaType).TranslateToken;
        return Formula;
      }

      return null;
    }
  }
}
