/*
 * Adds an image library item to the report designer as a picture box. The diagram item shows a 100
 * px icon, starts at 64 by 64, and creates a smart tag restricted to the image library types,
 * passing along the builder and application services.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Common;
using Bestmix.Frontend.Views.ReportControls.Labeling;
using Bestmix.Frontend.Views.ReportControls.Library;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Media;

namespace Bestmix.Frontend.Views.ReportControls
{
    /// <summary>
    /// Derives from the picture-box base rather than the plain diagram item base used by the text
    /// items.
    /// </summary>
    public class ItemReportLibraryImageDiagramItem(IBuilderServices builderServices, IApplicationServices appServices) : NorrorelPictureBoxDiagramItemBase
    {
        private readonly IBuilderServices _builderServices = builderServices;
        private readonly IApplicationServices _appServices = appServices;

        public override ImageSource Icon => BestmixImage.Library_Image.ToImageSource(NorrorelImageSize.Px_100);

        /// <summary>
        /// Square default of 64 by 64; the control argument does not affect it.
        /// </summary>
        public static Size GetDefaultSize(XRDiagramControl ctrl) => new Size(64, 64);

        protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        {
            return new ItemReportLibraryImageSmartTag(reportModel, _builderServices, _appServices);
        }
    }

    public class ItemReportLibraryImageSmartTag : ReportLibrarySmartTagBase
    {
        /// <summary>
        /// Here the plain image type comes before its field-list variant, the reverse of the
        /// formatted-text tag's order.
        /// </summary>
        public ItemReportLibraryImageSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel, builderServices, appServices, new[] { Bestmix.Domain.NorrorelEnums.BestmixLibraryType.ImageType, Bestmix.Domain.NorrorelEnums.BestmixLibraryType.ImageTypeFieldList }, false, false)
        {

        }
    }
}
