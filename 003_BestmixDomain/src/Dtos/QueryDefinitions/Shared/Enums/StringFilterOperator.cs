/*
 * Translatable comparison operators for text filters, twelve in all, with two factory methods that
 * each return a narrower subset for specific filter kinds.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

public class StringFilterOperator : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Equals")]
    public static StringFilterOperator EqualsString;

    [DefaultTranslation("Does not equal")]
    public static StringFilterOperator DoesNotEqual;

    [DefaultTranslation("Is greater than")]
    public static StringFilterOperator IsGreaterThan;

    [DefaultTranslation("Is greater than or equal to")]
    public static StringFilterOperator IsGreaterThanOrEqualTo;

    [DefaultTranslation("Is less than")]
    public static StringFilterOperator IsLessThan;

    [DefaultTranslation("Is less than or equal to")]
    public static StringFilterOperator IsLessThanOrEqualTo;

    [DefaultTranslation("Contains")]
    public static StringFilterOperator Contains;

    [DefaultTranslation("Does not contain")]
    public static StringFilterOperator DoesNotContain;

    [DefaultTranslation("Begins with")]
    public static StringFilterOperator BeginsWith;

    [DefaultTranslation("Ends with")]
    public static StringFilterOperator EndsWith;

    [DefaultTranslation("Is like")]
    public static StringFilterOperator IsLike;

    [DefaultTranslation("Is not like")]
    public static StringFilterOperator IsNotLike;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Returns 6 of the 12 operators: equality, inequality and the contains, begins-with and
    /// ends-with checks, leaving out the ordering and like operators; each call builds a new list.
    /// </summary>
    public static List<StringFilterOperator> GetTextOperators() => new List<StringFilterOperator>
    {
        EqualsString, DoesNotEqual, Contains, DoesNotContain, BeginsWith, EndsWith
    };

    /// <summary>
    /// GHS library filters offer only Contains and DoesNotContain, returned as a new list on each
    /// call.
    /// </summary>
    public static List<StringFilterOperator> GetGhsLibraryOperators() => new List<StringFilterOperator>
    {
        Contains, DoesNotContain
    };
}
