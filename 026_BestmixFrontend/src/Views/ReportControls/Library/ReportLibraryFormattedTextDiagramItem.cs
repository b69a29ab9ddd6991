/*
 * Adds the designer item for formatted library text and its smart tag. The item stores the builder
 * and application services, reports a 16-size icon and a fixed default size, and hands the
 * services to a new smart tag per report model. The smart tag restricts the library lookup to
 * formatted-text types and passes true for allowing a fixed label language.
 */
using Norrorel.Framework;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Media;
using static Norrorel.Framework.Frontend.WpfControls.Helpers.ResourceExtensions;

namespace Bestmix.Frontend.Views.ReportControls.Library;

//Diagram item
public class ReportLibraryFormattedTextDiagramItem : NorrorelDiagramItemBase
{
    /// <summary>
    /// Kept only to pass into each smart tag created by GetSmartTagViewModel.
    /// </summary>
    private readonly IBuilderServices _builderServices;
    private readonly IApplicationServices _appServices;

    public ReportLibraryFormattedTextDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
    {
        _builderServices = builderServices;
        _appServices = appServices;
    }

    public override ImageSource Icon => BestmixImage.Library_MultilineText_Formatted.ToImageSource(NorrorelImageSize.Size16);

    /// <summary>
    /// Ignores ctrl and always returns 300 by 23.
    /// </summary>
    public static Size GetDefaultSize(XRDiagramControl ctrl)
    {
        return new Size(300, 23);
    }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) =>
        new ReportLibraryFormattedTextSmartTag(reportModel, _builderServices, _appServices);
}

//Smart tag
public class ReportLibraryFormattedTextSmartTag : ReportLibrarySmartTagBase
{
    /// <summary>
    /// Offers only the formatted-text library types, including the field-list variant. true is
    /// forwarded as allowFixedLanguage to BestmixLabelLanguageOption.GetAll, and the language
    /// fields are added through the default showLanguageOptions.
    /// </summary>
    public ReportLibraryFormattedTextSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
            : base(reportModel, builderServices, appServices, [ BestmixLibraryType.TextFormattedTypeFieldList, BestmixLibraryType.TextFormatted ], true)
    {
    }
}
