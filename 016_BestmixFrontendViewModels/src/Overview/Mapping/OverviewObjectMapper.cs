/*
 * Wraps one AutoMapper instance, built once by the static constructor from
 * OverviewAutoMapperProfile and shared by every OverviewObjectMapper. The first Map creates a new
 * overview object; the second copies values into an existing one.
 */
using AutoMapper;

namespace Bestmix.Frontend.ViewModels.Overview.Mapping;

internal class OverviewObjectMapper : IOverviewObjectMapper
{
    private static readonly IMapper AutoMapper;

    static OverviewObjectMapper()
    {
        var mapperConfig = new MapperConfiguration(cfg =>
        {
            cfg.AddProfile<OverviewAutoMapperProfile>();
        });

        AutoMapper = mapperConfig.CreateMapper();
    }

    public TOverviewObject Map<TListObject, TOverviewObject>(TListObject listObject)
    {
        return AutoMapper.Map<TOverviewObject>(listObject);
    }

    public void Map<TListObject, TOverviewObject>(TListObject listObject, TOverviewObject overviewObject)
    {
        AutoMapper.Map(listObject, overviewObject);
    }
}
