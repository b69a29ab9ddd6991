/*
 * Lists the states a view can show when it has nothing to display, each with an image name.
 * HoldCurrentState is true only for Error.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelViewEmptyState : NorrorelEnum
{
    [ImageName("Empty")]
    public static NorrorelViewEmptyState Empty;

    [ImageName("NoPermission")]
    public static NorrorelViewEmptyState Blocked;

    [ImageName("NoResults")]
    public static NorrorelViewEmptyState NoResults;

    [ImageName("Broken")]
    public static NorrorelViewEmptyState Error;

    public virtual bool HoldCurrentState
    {
        get
        {
            // The check compares names, so any instance named like Error counts, and a subclass
            // may override the rule.
            return Name == Error.Name;
        }
    }

    public static NorrorelViewEmptyState? GetByName(string name) => GetByName<NorrorelViewEmptyState>(name);

    public static List<NorrorelViewEmptyState> GetAll() => GetAll<NorrorelViewEmptyState>();

    public static List<NorrorelViewEmptyState> GetAllDefault()
    {
        return[Empty, Blocked, NoResults, Error];
    }
}
