/*
 * Enum-like set of grid field keys with a translate token; IsNotDynamicColumn is false only for
 * the entry named '__DynamicColumn', and the getters delegate to NorrorelEnum's generic lookups.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelGridFieldKey : NorrorelEnum, IHasTranslateToken
{
    const string DynamicColumnKey = $"__DynamicColumn";
    public bool IsNotDynamicColumn => Name != DynamicColumnKey;
    public NorrorelTranslateToken TranslateToken { get; set; }

    #region getters

    public static NorrorelGridFieldKey GetByName(string name)
    {
        return GetByName<NorrorelGridFieldKey>(name);
    }

    public static List<NorrorelGridFieldKey> GetAll()
    {
        return GetAll<NorrorelGridFieldKey>();
    }

    #endregion
}
