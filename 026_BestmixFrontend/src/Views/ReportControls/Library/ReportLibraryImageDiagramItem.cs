/*
 * Adds the picture-box designer item for library images and its smart tag. Unlike the text items,
 * it derives from NorrorelPictureBoxDiagramItemBase, uses a 100-size icon and has a 64 by 64
 * default size. Its smart tag limits the library lookup to image types and passes false for the
 * fixed-language option.
 */
using Norrorel.Framework;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Media;
using static Norrorel.Framework.Frontend.WpfControls.Helpers.ResourceExtensions;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.Views.ReportControls.Library;

//Diagram item
public class ReportLibraryImageDiagramItem : NorrorelPictureBoxDiagramItemBase
{
    /// <summary>
    /// Stored only for handing to each new smart tag.
    /// </summary>
    private readonly IBuilderServices _builderServices;
    private readonly IApplicationServices _appServices;

    public ReportLibraryImageDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
    {
        _builderServices = builderServices;
        _appServices = appServices;
    }

    /// <summary>
    /// Size100 here, where the text items request Size16.
    /// </summary>
    public override ImageSource Icon => BestmixImage.Library_Image.ToImageSource(NorrorelImageSize.Size100);

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) =>
         new ReportLibraryImageSmartTag(reportModel, _builderServices, _appServices);

    /// <summary>
    /// Returns a square 64 by 64 regardless of ctrl.
    /// </summary>
    public static Size GetDefaultSize(XRDiagramControl ctrl)
    {
        return new Size(64, 64);
    }

}

//Smart tag
public class ReportLibraryImageSmartTag : ReportLibrarySmartTagBase
{
    /// <summary>
    /// Image types and their field-list variant are the allowed libraries. false goes to
    /// BestmixLabelLanguageOption.GetAll as allowFixedLanguage, while the language fields
    /// themselves are still added.
    /// </summary>
    public ReportLibraryImageSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
            : base(reportModel, builderServices, appServices, [BestmixLibraryType.ImageType, BestmixLibraryType.ImageTypeFieldList], false)
    {
    }
}
