/*
 * Defines three rounding choices as a framework enum with translatable labels: plain rounding,
 * rounding up and rounding down.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixRoundingMethod : NorrorelEnum, IHasTranslateToken
{
    #region Enumerator members
    [DefaultTranslation("Rounding")]
    public static BestmixRoundingMethod Rounding;
    [DefaultTranslation("Up")]
    public static BestmixRoundingMethod Up;
    [DefaultTranslation("Down")]
    public static BestmixRoundingMethod Down;
    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region Get methods
    /// <summary>
    /// The `new` modifier hides the inherited member of the same name, so lookups by name and the
    /// full list come back typed as this class.
    /// </summary>
    public static new BestmixRoundingMethod GetByName(string name) { return (GetByName<BestmixRoundingMethod>(name)); }
    public static new List<BestmixRoundingMethod> GetAll() { return (GetAll<BestmixRoundingMethod>()); }
    #endregion
}
