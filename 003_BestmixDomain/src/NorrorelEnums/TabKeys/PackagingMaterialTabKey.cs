/*
 * Lists the tabs of the packaging material screen as enum values with a display sequence and a
 * default caption, with typed lookups and an IsReadOnly override.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

public class PackagingMaterialTabKey : BestmixTabKey
{
    #region System values

    [DisplaySequence(1)]
    [DefaultTranslation("General")]
    public static PackagingMaterialTabKey General;

    [DisplaySequence(2)]
    [DefaultTranslation("Parameters")]
    public static PackagingMaterialTabKey Parameters;

    [DisplaySequence(2)]
    [DefaultTranslation("Packaging properties")]
    public static PackagingMaterialTabKey PackagingProperties;

    #endregion

    public static PackagingMaterialTabKey GetByName(string name)
    {
        return GetByName<PackagingMaterialTabKey>(name);
    }

    public static List<PackagingMaterialTabKey> GetAll()
    {
        return GetAll<PackagingMaterialTabKey>();
    }

    public override bool IsReadOnly
    {
        get
        {
            // Compares names rather than references, so only an instance named like General
            // reports read-only, while Parameters and PackagingProperties return false.
            return Name == General.Name;
        }
    }
};
