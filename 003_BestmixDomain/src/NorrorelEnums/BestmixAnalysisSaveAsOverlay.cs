/*
 * Defines two translatable ways to save an analysis as an overlay, ordered by a display sequence,
 * with typed lookup and listing.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixAnalysisSaveAsOverlay : NorrorelEnum, IHasTranslateToken
{
    /// <summary>
    /// DisplaySequence orders the choices: full analysis at 1.0 before differences from parent at
    /// 2.0.
    /// </summary>
    [DefaultTranslation("As overlay"), DisplaySequence(1.0)]
    public static BestmixAnalysisSaveAsOverlay FullAnalysis;
    [DefaultTranslation("As overlay when different from parent"), DisplaySequence(2.0)]
    public static BestmixAnalysisSaveAsOverlay DifferencesFromParent;

    public NorrorelTranslateToken TranslateToken { get; set; }

    public static BestmixAnalysisSaveAsOverlay GetByName(string name)
    {
        return GetByName<BestmixAnalysisSaveAsOverlay>(name);
    }

    public static List<BestmixAnalysisSaveAsOverlay> GetAll()
    {
        return GetAll<BestmixAnalysisSaveAsOverlay>();
    }
}
