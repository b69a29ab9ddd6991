/*
 * Defines how a value in a sequence comparison is shown (the value itself, its difference, or the
 * difference as a percentage) as a framework enum with labels and display order.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixSequenceComparisonValue : NorrorelEnum, IHasTranslateToken
{
    #region Enum members
    /// <summary>
    /// DisplaySequence 1 to 3 keeps Value, Difference and Difference % in this order wherever
    /// display order is used.
    /// </summary>
    [DefaultTranslation("Value")]
    [DisplaySequence(1)]
    public static BestmixSequenceComparisonValue Value;
    [DefaultTranslation("Difference")]
    [DisplaySequence(2)]
    public static BestmixSequenceComparisonValue Difference;
    [DefaultTranslation("Difference %")]
    [DisplaySequence(3)]
    public static BestmixSequenceComparisonValue DifferencePercentage;
    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region Get methods
    public static BestmixSequenceComparisonValue GetByName(string name) { return GetByName<BestmixSequenceComparisonValue>(name); }
    public static List<BestmixSequenceComparisonValue> GetAll() { return GetAll<BestmixSequenceComparisonValue>(); }
    #endregion
}
