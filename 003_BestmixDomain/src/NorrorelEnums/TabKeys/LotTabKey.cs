#region

using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;

#endregion

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

/// <summary>
/// Lot tabs; a lot has only these three.
/// </summary>
public class LotTabKey : BestmixTabKey
{
    [EnumField(DisplaySequence = 1, TitleTranslations = @"General")]
    public static LotTabKey General;

    [EnumField(DisplaySequence = 2, TitleTranslations = @"Parameters")]
    public static LotTabKey Parameters;

    [EnumField(DisplaySequence = 3, TitleTranslations = @"Analysis")]
    public static LotTabKey Analysis;

    public static LotTabKey GetByName(string name)
    {
        return NorrorelEnum.GetByName<LotTabKey>(name);
    }

    public static List<LotTabKey> GetAll()
    {
        return NorrorelEnum.GetAll<LotTabKey>();
    }

    /// <summary>
    /// Only General is read-only.
    /// </summary>
    public override bool IsReadOnly => Name == General.Name;
}
