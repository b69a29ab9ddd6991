/*
 * Enum-like alignment type with four translated values and typed lookups that forward to the
 * generic helpers of NorrorelEnum.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelAlignment : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Left")]
    public static NorrorelAlignment Left;
    [DefaultTranslation("Center")]
    public static NorrorelAlignment Center;
    [DefaultTranslation("Right")]
    public static NorrorelAlignment Right;
    [DefaultTranslation("Justify")]
    public static NorrorelAlignment Justify;
    
    public NorrorelTranslateToken TranslateToken { get; set; }
    
    /// <summary>
    /// Hides the base lookup with a version returning NorrorelAlignment, delegating to the generic
    /// GetByName.
    /// </summary>
    public static new NorrorelAlignment GetByName(string name)
    {
        var result = GetByName<NorrorelAlignment>(name);
        return result;
    }

    public static new List<NorrorelAlignment> GetAll()
    {
        return GetAll<NorrorelAlignment>();
    }

    public static List<NorrorelAlignment> GetGridFieldAlignments()
    {
        // Builds a new list of Left, Center and Right on each call and leaves out Justify, so a
        // caller can change the list without affecting others.
        var result = new[] { Left, Center, Right }.ToList();
        return result;
    }
}
