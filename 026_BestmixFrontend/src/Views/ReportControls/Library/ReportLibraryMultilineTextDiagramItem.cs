/*
 * Adds the designer item for plain multiline library text and its smart tag. It matches the
 * formatted-text item in base class, icon size and 300 by 23 default size. It differs in its icon
 * image and in the library types its smart tag accepts: Text and its field-list variant, with a
 * fixed label language allowed.
 */
using Norrorel.Framework;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Media;
using static Norrorel.Framework.Frontend.WpfControls.Helpers.ResourceExtensions;

namespace Bestmix.Frontend.Views.ReportControls.Library;

//Diagram item
public class ReportLibraryMultilineTextDiagramItem : NorrorelDiagramItemBase
{
    /// <summary>
    /// Held only for passing to each smart tag.
    /// </summary>
    private readonly IBuilderServices _builderServices;
    private readonly IApplicationServices _appServices;

    public ReportLibraryMultilineTextDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
    {
        _builderServices = builderServices;
        _appServices = appServices;
    }

    public override ImageSource Icon => BestmixImage.Library_MultilineText.ToImageSource(NorrorelImageSize.Size16);

    /// <summary>
    /// Fixed size; ctrl is not consulted.
    /// </summary>
    public static Size GetDefaultSize(XRDiagramControl ctrl)
    {
        return new Size(300, 23);
    }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) =>
        new ReportLibraryMultilineTextSmartTag(reportModel, _builderServices, _appServices);
}

//Smart tag
public class ReportLibraryMultilineTextSmartTag : ReportLibrarySmartTagBase
{
    /// <summary>
    /// Library lookup filtered to Text and TextTypeFieldList; true is forwarded to
    /// BestmixLabelLanguageOption.GetAll as allowFixedLanguage.
    /// </summary>
    public ReportLibraryMultilineTextSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
            : base(reportModel, builderServices, appServices, [BestmixLibraryType.Text, BestmixLibraryType.TextTypeFieldList], true)
    {
    }
}
