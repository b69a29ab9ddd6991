/*
 * Four translatable corner positions for a chart legend, top or bottom and left or right, with
 * typed wrappers over the base name lookup and enumeration.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public class BestmixChartLegendPosition : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("Top left")]
    public static BestmixChartLegendPosition TopLeft;
    [DefaultTranslation("Top right")]
    public static BestmixChartLegendPosition TopRight;
    [DefaultTranslation("Bottom left")]
    public static BestmixChartLegendPosition BottomLeft;
    [DefaultTranslation("Bottom right")]
    public static BestmixChartLegendPosition BottomRight;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }
    #endregion

    /// <summary>
    /// Returns the base GetByName result typed as BestmixChartLegendPosition; the base class
    /// decides what a name outside the four corners produces.
    /// </summary>
    public static BestmixChartLegendPosition GetByName(string name)
    {
      return GetByName<BestmixChartLegendPosition>(name);
    }

    public static List<BestmixChartLegendPosition> GetAll()
    {
      return GetAll<BestmixChartLegendPosition>();
    }
  }
}
