/*
 * Defines the two sample states, New and Processed, as a framework enum with translatable labels
 * and typed lookups by name.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixSampleStatus : NorrorelEnum, IHasTranslateToken
{
    #region Enum members
    [DefaultTranslation("New")]
    public static NorrorelEnum New;
    [DefaultTranslation("Processed")]
    public static NorrorelEnum Processed;
    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region Get methods
    /// <summary>
    /// Both lookups delegate to the base generic helpers, with this class as the type argument.
    /// </summary>
    public static BestmixSampleStatus GetByName(string name) { return GetByName<BestmixSampleStatus>(name); }
    public static List<BestmixSampleStatus> GetAll() { return GetAll<BestmixSampleStatus>(); }
    #endregion
}
