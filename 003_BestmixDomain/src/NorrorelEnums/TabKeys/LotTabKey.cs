/*
 * Declares three lot tabs, General, Parameters and Analysis, with lookups through NorrorelEnum.
 * General is the only one reported as read-only.
 */
#region

using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;

#endregion

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

public class LotTabKey : BestmixTabKey
{
    [DefaultTranslation(@"General"), DisplaySequence(1)]
    public static LotTabKey General;

    [DefaultTranslation(@"Parameters"), DisplaySequence(2)]
    public static LotTabKey Parameters;

    [DefaultTranslation(@"Analysis"), DisplaySequence(3)]
    public static LotTabKey Analysis;

    public static LotTabKey GetByName(string name)
    {
        return NorrorelEnum.GetByName<LotTabKey>(name);
    }

    public static List<LotTabKey> GetAll()
    {
        return NorrorelEnum.GetAll<LotTabKey>();
    }

    public override bool IsReadOnly => Name == General.Name;
}
