/*
 * Defines two translatable origins for analysis values, with typed lookup by name and listing.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixAnalysisOrigin : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("BESTMIX® Recipe Management")]
    public static BestmixAnalysisOrigin Bestmix;
    [DefaultTranslation("IMPORT")]
    public static BestmixAnalysisOrigin Import;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Delegates to the base name lookup typed to this class.
    /// </summary>
    public static BestmixAnalysisOrigin GetByName(string name)
    {
        return GetByName<BestmixAnalysisOrigin>(name);
    }

    public static List<BestmixAnalysisOrigin> GetAll()
    {
        return GetAll<BestmixAnalysisOrigin>();
    }
}
