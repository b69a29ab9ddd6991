/*
 * Defines three translatable presence answers for allergens, with the same field set and GetAll
 * shape as AllergenCrossContamination.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums;

public class AllergenPresent : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Yes")]
    public static AllergenPresent Yes;
    [DefaultTranslation("No")]
    public static AllergenPresent No;
    [DefaultTranslation("Unknown")]
    public static AllergenPresent Unknown;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Delegates to the generic base lookup typed to this class.
    /// </summary>
    public static List<AllergenPresent> GetAll()
    {
        return GetAll<AllergenPresent>();
    }
}
