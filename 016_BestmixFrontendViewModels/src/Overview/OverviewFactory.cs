using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Norrorel.Framework.ListObjects;
using Autofac;
using Bestmix.Frontend.ViewModels.Overview.Mapping;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview;

/// <summary>
/// Factory for creating different overview grid contexts
/// You now only have to implement the necessary classes e.g OverviewRation and OverviewRationGridContextBuilder
/// </summary>
public class OverviewFactory : IOverviewFactory
{
    /// <summary>
    /// Container scope used to build the closed generic builder and adapter types at runtime.
    /// </summary>
    private readonly ILifetimeScope _scope;

    public OverviewFactory(ILifetimeScope scope)
    {
        _scope = scope;
    }

    /// <summary>
    /// Throws when listObjectType has no matching Overview type, so check
    /// OverviewObjectTypeHelper.OverviewObjectExists first where that can happen.
    /// </summary>
    public IOverviewGridContextBuilder CreateOverviewGridContextBuilder(Type listObjectType)
    {
        Type overviewType = GetOverviewType(listObjectType);

        // CONSTRUCT THE GENERIC 'OverviewGridContextBuilderBase<TOverview>' WITHOUT HARDCODING THE TS
        Type gridContextBuilderType = typeof(OverviewGridContextBuilderBase<>).MakeGenericType(overviewType);

        // AUTOFAC INSTANTIATE
        return (IOverviewGridContextBuilder)_scope.Resolve(gridContextBuilderType);
    }

    /// <summary>
    /// The closed adapter type must be registered in or resolvable by the scope; the cast only
    /// holds because the adapter implements IOverviewGridContextAdapter&lt;TList&gt;.
    /// </summary>
    public IOverviewGridContextAdapter<TList> CreateGidContextAdapter<TList>() where TList : class, IListObject
    {
        Type listObjectType = typeof(TList);
        Type overviewType = GetOverviewType(listObjectType);

        // CONSTRUCT THE GENERIC 'OverviewGridContextAdapter<TList, TOverview>' WITHOUT HARDCODING THE TS
        Type gridContextAdapterType = typeof(OverviewGridContextAdapter<,>).MakeGenericType(listObjectType, overviewType);

        // AUTOFAC INSTANTIATE
        return (IOverviewGridContextAdapter<TList>)_scope.Resolve(gridContextAdapterType);
    }

    /// <summary>
    /// Shared lookup for both factory methods; a null mapping is turned into an exception here so
    /// callers never get a null type.
    /// </summary>
    private Type GetOverviewType(Type listObjectType)
    {
        Type? overviewType = OverviewObjectTypeHelper.GetOverviewObjectTypeOrNull(listObjectType);

        if (overviewType == null)
            throw new Exception("Cannot construct an IOverviewGridContextAdapter for list object type " + listObjectType.Name);

        return overviewType;
    }
}
