/*
 * Wires the overview grid infrastructure into Autofac: the factory and the object mapper behind
 * their interfaces, the open generic grid context adapter, the grid context builders found by
 * scanning this assembly, and two caches.
 */
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;
using Bestmix.Frontend.ViewModels.Overview;
using Bestmix.Frontend.ViewModels.Overview.Mapping;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Helpers;
using Autofac.Features.Scanning;
using Autofac;

namespace Bestmix.Frontend.ViewModels.AutofacModules;

public class OverviewModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<OverviewFactory>().As<IOverviewFactory>();
        builder.RegisterGeneric(typeof(OverviewGridContextAdapter<,>)).As(typeof(OverviewGridContextAdapter<,>));
        // Registers each concrete type in this assembly that closes
        // OverviewGridContextBuilderBase<> as that closed type, so a new builder subclass needs no
        // registration of its own.
        builder.RegisterAssemblyTypes(this.GetType().Assembly).AsClosedTypesOf(typeof(OverviewGridContextBuilderBase<>));

        builder.RegisterType<OverviewObjectMapper>().As<IOverviewObjectMapper>();

        // A single instance, so all consumers share one cache for the container's lifetime.
        builder.RegisterType<AllProductsCache>().SingleInstance();
        builder.RegisterType<CustomProductionOrdersCache>().SingleInstance();
    }
}
