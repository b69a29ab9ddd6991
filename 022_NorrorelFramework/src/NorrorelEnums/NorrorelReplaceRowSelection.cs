/*
 * Two-choice enum for the rows a replace applies to, all or selected, each with a default
 * translation; the getters delegate to NorrorelEnum's generic lookups by name and for the full
 * list.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelReplaceRowSelection : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("All rows")]
    public static NorrorelReplaceRowSelection AllRows;

    [DefaultTranslation("Selected rows")]
    public static NorrorelReplaceRowSelection SelectedRows;

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region getters

    public static NorrorelReplaceRowSelection GetByName(string name)
    {
        return GetByName<NorrorelReplaceRowSelection>(name);
    }

    public static List<NorrorelReplaceRowSelection> GetAll()
    {
        return GetAll<NorrorelReplaceRowSelection>();
    }
    #endregion
}
