/*
 * Abstract base for report property diagram items. It only stores the builder and application
 * services, so subclasses can pass them on to the smart tags they create.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.Reporting.Common;

namespace Bestmix.Frontend.Reporting.Reporting.ReportProperty;

public abstract class NorrorelReportPropertyDiagramItemBase<TVal, TRef> : NorrorelDiagramItemBase
{
    protected readonly IBuilderServices _builderServices;
    protected readonly IApplicationServices _appServices;

    public NorrorelReportPropertyDiagramItemBase(IBuilderServices builderServices, IApplicationServices appServices)
    {
        _builderServices = builderServices;
        _appServices = appServices;
    }
}
