/*
 * Defines three translatable answers about allergen cross-contamination and exposes them as a
 * typed list.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums;

public class AllergenCrossContamination : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Yes")]
    public static AllergenCrossContamination Yes;
    [DefaultTranslation("No")]
    public static AllergenCrossContamination No;
    [DefaultTranslation("Unknown")]
    public static AllergenCrossContamination Unknown;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Wraps the generic base lookup so callers get a list typed to this class without naming the
    /// type argument.
    /// </summary>
    public static List<AllergenCrossContamination> GetAll()
    {
        return GetAll<AllergenCrossContamination>();
    }
}
