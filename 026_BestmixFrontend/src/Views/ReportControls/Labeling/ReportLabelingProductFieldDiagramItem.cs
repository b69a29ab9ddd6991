/*
 * Places a labeling product field on the report designer surface with a fixed style, and always
 * opens a ReportLabelingProductFieldSmartTag built with the injected builder services when the
 * item's smart tag is requested.
 */
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Frontend.Reporting.Common;
using Norrorel.Framework.Frontend.Interfaces.Other;
using System.Windows;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

public class ReportLabelingProductFieldDiagramItem : NorrorelDiagramItemBase
{
    private readonly IBuilderServices _builderServices;

    public ReportLabelingProductFieldDiagramItem(IBuilderServices builderServices)
    {
        _builderServices = builderServices;
        // The style comes from a resource key; if it is missing or not a Style, the cast leaves
        // Style null.
        Style = FindResource("LabelingProductFieldSmartTagStyle") as Style;
    }


    protected override bool ShouldCreateSmartTag => true;

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        => new ReportLabelingProductFieldSmartTag(reportModel, _builderServices);


    /// <summary>
    /// The size is fixed at 100 by 23 whatever designer control is passed in.
    /// </summary>
    public static Size GetDefaultSize(XRDiagramControl ctrl)
    {
        return new Size(100, 23);
    }
}
