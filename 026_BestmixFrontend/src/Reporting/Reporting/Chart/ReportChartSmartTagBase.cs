/*
 * Serves as the shared base for chart smart tag view models. It keeps the grid context builder,
 * the form context the view displays, and a list of libraries loaded on first use from the
 * application's API client.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.ListObjects;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;

namespace Bestmix.Frontend.Reporting.Reporting.Chart;

public abstract class ReportChartSmartTagBase : SmartTagViewModelBase
{
    public readonly IGridContextBuilder CtxBuilder;

    /// <summary>
    /// Stays null until the first GetTexts call, then caches the result for this smart tag.
    /// </summary>
    private IList<ListLibrary>? _libraries;

    public ReportChartSmartTagBase(XtraReportDiagramItem reportModel, IBuilderServices builderServices) : base(reportModel)
    {
        CtxBuilder = builderServices.GridContextBuilder;
    }

    public INorrorelFormContext? FormContext { get; set; }
    
    public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// Applies a common label width and maximum height of 300 to a derived tag's form.
    /// </summary>
    public void InitializeBaseControls<T>(NorrorelFormContext<T> ctx) where T : ReportChartSmartTagBase
    {
        ctx.LabelWidth = 300;
        ctx.MaxHeight = 300;
    }

    public IList<ListLibrary> GetTexts()
    {
        // Blocks the calling thread on the API request the first time, and later calls return the
        // cached list.
        return _libraries ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListLibrary>());
    }
}
