/*
 * Maps a list object to an overview object, either returning a new target or filling one that is
 * passed in.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Mapping;

public interface IOverviewObjectMapper
{
    TOverviewObject Map<TListObject, TOverviewObject>(TListObject listObject);

    void Map<TListObject, TOverviewObject>(TListObject listObject, TOverviewObject overviewObject);
}
