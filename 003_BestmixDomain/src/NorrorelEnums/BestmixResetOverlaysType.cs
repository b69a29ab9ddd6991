/*
 * Defines three choices for what a reset covers (analysis and price together, analysis only, price
 * only) as a framework enum with translatable labels, and derives the choices a user may pick from
 * two permission flags.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixResetOverlaysType : NorrorelEnum, IHasTranslateToken
{
    #region Enum members
    [DefaultTranslation("Analysis and price")]
    [DisplaySequence(1)]
    public static BestmixResetOverlaysType All;
    [DefaultTranslation("Analysis")]
    [DisplaySequence(2)]
    public static BestmixResetOverlaysType Analysis;
    [DefaultTranslation("Price")]
    [DisplaySequence(3)]
    public static BestmixResetOverlaysType Price;
    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region Get methods

    /// <summary>
    /// The list is built in DisplaySequence order, and All appears only when both flags are true.
    /// Both flags true gives [All, Analysis, Price], analysis only gives [Analysis], and neither
    /// gives an empty list rather than null.
    /// </summary>
    public static List<BestmixResetOverlaysType> GetWithPermissions(bool canResetAnalysis, bool canResetPrice)
    {
        var result = new List<BestmixResetOverlaysType>();
        if (canResetAnalysis && canResetPrice) result.Add(All);
        if (canResetAnalysis) result.Add(Analysis);
        if (canResetPrice) result.Add(Price);
        return result;
    }

    public static BestmixResetOverlaysType GetByName(string name) { return GetByName<BestmixResetOverlaysType>(name); }
    public static List<BestmixResetOverlaysType> GetAll() { return GetAll<BestmixResetOverlaysType>(); }
    #endregion
}
