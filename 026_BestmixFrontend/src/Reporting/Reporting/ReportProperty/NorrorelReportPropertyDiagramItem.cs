/*
 * Generic diagram item for a report property whose values refer to TRef list objects. It keeps the
 * reference filter given at construction. It hands that filter, together with the inherited
 * builder and application services, to each NorrorelReportPropertySmartTag it creates.
 */
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.ListObjects;
using Bestmix.Frontend.Reporting.Common;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.ReportProperty;

public class NorrorelReportPropertyDiagramItem<TVal, TRef> : NorrorelReportPropertyDiagramItemBase<TVal, TRef> where TRef : class, IListObject
{
    /// <summary>
    /// Can be null; the smart tag then falls back to an empty filter.
    /// </summary>
    private readonly NorrorelFilter<TRef> _referenceFilter;

    public NorrorelReportPropertyDiagramItem(IBuilderServices builderServices, IApplicationServices appServices, NorrorelFilter<TRef> referenceFilter) : base(builderServices, appServices)
    {
        _referenceFilter = referenceFilter;
    }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new NorrorelReportPropertySmartTag<TVal, TRef>(reportModel, _builderServices, _appServices, _referenceFilter);
    }
}
