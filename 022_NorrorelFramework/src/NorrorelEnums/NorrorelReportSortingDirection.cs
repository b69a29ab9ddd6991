/*
 * Ascending and descending sort directions with default translations. ToString returns the
 * translated token value, so binding or string formatting shows the localized text rather than the
 * Name.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelReportSortingDirection : NorrorelEnum, IHasTranslateToken
{
    #region statics

    [DefaultTranslation("Ascending")] public static NorrorelReportSortingDirection Ascending;

    [DefaultTranslation("Descending")] public static NorrorelReportSortingDirection Descending;

    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region getters

    public static NorrorelReportSortingDirection GetByName(string name)
    {
        return GetByName<NorrorelReportSortingDirection>(name);
    }

    public static List<NorrorelReportSortingDirection> GetAll()
    {
        return GetAll<NorrorelReportSortingDirection>();
    }
    #endregion

    public override string ToString()
    {
        return TranslateToken.TokenTranslatedValue;
    }
}
