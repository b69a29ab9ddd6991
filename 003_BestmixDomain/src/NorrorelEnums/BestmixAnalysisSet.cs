/*
 * Defines three translatable analysis sets (total, basis, concentrate) with typed lookup by name
 * and listing.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixAnalysisSet : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Total")]
    public static BestmixAnalysisSet Total;
    [DefaultTranslation("Basis")]
    public static BestmixAnalysisSet Basis;
    [DefaultTranslation("Concentrate")]
    public static BestmixAnalysisSet Concentrate;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Delegates to the base name lookup typed to this class.
    /// </summary>
    public static BestmixAnalysisSet GetByName(string name)
    {
        return GetByName<BestmixAnalysisSet>(name);
    }

    public static List<BestmixAnalysisSet> GetAll()
    {
        return GetAll<BestmixAnalysisSet>();
    }
}
