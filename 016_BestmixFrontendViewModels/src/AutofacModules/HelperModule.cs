/*
 * Registers the frontend helper services in an Autofac container; the queued backend client can be
 * resolved only through its interface.
 */
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.QueuedBackend;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Autofac;

namespace Bestmix.Frontend.ViewModels.AutofacModules;

public class HelperModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<QueuedBackendClient>()
            .As<IQueuedBackendClient>().SingleInstance();

        // Registered with no lifetime, so each resolve builds a new instance, whereas the next
        // line's helper is shared across the container.
        builder.RegisterType<ProductProcessingWizardHelper>();
        builder.RegisterType<ProductProcessingViewModelHelper>().SingleInstance();

        builder.RegisterType<FrontEndReportHelper>();

        builder.RegisterType<ProductReportProcessor>();
    }
}
