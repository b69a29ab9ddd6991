/*
 * Adds a formatted-text library item to the report designer. The diagram item supplies a 16 px
 * icon and a fixed default size. When the designer asks for its smart tag, it builds one limited
 * to the formatted-text library types and hands on the services it received.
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
    /// The two services are held only to pass them to each smart tag this item creates.
    /// </summary>
    public class ItemReportLibraryFormattedTextDiagramItem(IBuilderServices builderServices, IApplicationServices appServices) : NorrorelDiagramItemBase
    {
        private readonly IBuilderServices _builderServices = builderServices;
        private readonly IApplicationServices _appServices = appServices;

        public override ImageSource Icon => BestmixImage.Library_MultilineText_Formatted.ToImageSource(NorrorelImageSize.Px_16);

        /// <summary>
        /// Always 300 by 23, whatever control is passed.
        /// </summary>
        public static Size GetDefaultSize(XRDiagramControl ctrl) => new Size(300, 23);

        protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        {
            return new ItemReportLibraryFormattedTextSmartTag(reportModel, _builderServices, _appServices);
        }
    }

    public class ItemReportLibraryFormattedTextSmartTag : ReportLibrarySmartTagBase
    {
        /// <summary>
        /// Both formatted-text library types are passed to the base, with the field-list variant
        /// first.
        /// </summary>
        public ItemReportLibraryFormattedTextSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel, builderServices, appServices, new[] { Bestmix.Domain.NorrorelEnums.BestmixLibraryType.TextFormattedTypeFieldList, Bestmix.Domain.NorrorelEnums.BestmixLibraryType.TextFormatted }, false, false)
        {

        }
    }
}
