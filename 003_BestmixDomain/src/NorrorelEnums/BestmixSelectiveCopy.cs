/*
 * Defines the two copy modes, full and selective, as a framework enum with translatable labels and
 * typed lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixSelectiveCopy : NorrorelEnum, IHasTranslateToken
{
    #region Enum members
    [DefaultTranslation("Full")]
    public static BestmixSelectiveCopy Full;
    [DefaultTranslation("Selective")]
    public static BestmixSelectiveCopy Selective;
    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region Get methods
    /// <summary>
    /// Both lookups delegate to the base generic helpers, with this class as the type argument.
    /// </summary>
    public static BestmixSelectiveCopy GetByName(string name) { return GetByName<BestmixSelectiveCopy>(name); }
    public static List<BestmixSelectiveCopy> GetAll() { return GetAll<BestmixSelectiveCopy>(); }
    #endregion
}
