/*
 * Enum-like holder whose only declared entry is Nothing, with the usual typed lookups by name and
 * for the full list.
 */
namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelSharedFunction : NorrorelEnum
{
    public static NorrorelSharedFunction Nothing;

    #region getters

    public static NorrorelSharedFunction GetByName(string name)
    {
        return GetByName<NorrorelSharedFunction>(name);
    }

    public static List<NorrorelSharedFunction> GetAll()
    {
        return GetAll<NorrorelSharedFunction>();
    }
    #endregion
}
