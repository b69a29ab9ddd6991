/*
 * Two translatable sources for a batch weight, recipe or multiblend, in a sealed class with typed
 * wrappers over the base name lookup and enumeration.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public sealed class BestmixBatchWeightSource : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("Recipe")]
    public static BestmixBatchWeightSource Recipe;
    [DefaultTranslation("Multiblend")]
    public static BestmixBatchWeightSource Multiblend;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    /// <summary>
    /// Returns the base GetByName result typed as BestmixBatchWeightSource.
    /// </summary>
    public static BestmixBatchWeightSource GetByName(string name)
    {
      return GetByName<BestmixBatchWeightSource>(name);
    }

    public static List<BestmixBatchWeightSource> GetAll()
    {
      return GetAll<BestmixBatchWeightSource>();
    }
  }
}
