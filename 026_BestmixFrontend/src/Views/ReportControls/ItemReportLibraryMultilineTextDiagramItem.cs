/*
 * Adds a multiline text library item to the report designer, built the same way as the
 * formatted-text item. It has a 16 px icon, a 300 by 23 default size, and a smart tag built on
 * demand that allows only plain text library types.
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
    /// Keeps the injected services solely to forward them when the designer requests a smart tag.
    /// </summary>
    public class ItemReportLibraryMultilineTextDiagramItem(IBuilderServices builderServices, IApplicationServices appServices) : NorrorelDiagramItemBase
    {
        private readonly IBuilderServices _builderServices = builderServices;
        private readonly IApplicationServices _appServices = appServices;

        public override ImageSource Icon => BestmixImage.Library_MultilineText.ToImageSource(NorrorelImageSize.Px_16);

        public static Size GetDefaultSize(XRDiagramControl ctrl) => new Size(300, 23);

        /// <summary>
        /// Each call builds a new smart tag bound to the given report model.
        /// </summary>
        protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        {
            return new ItemReportLibraryMultilineTextSmartTag(reportModel, _builderServices, _appServices);
        }
    }

    public class ItemReportLibraryMultilineTextSmartTag : ReportLibrarySmartTagBase
    {
        /// <summary>
        /// Text and its field-list variant are the library types this tag accepts.
        /// </summary>
        public ItemReportLibraryMultilineTextSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel, builderServices, appServices, new[] { Bestmix.Domain.NorrorelEnums.BestmixLibraryType.Text, Bestmix.Domain.NorrorelEnums.BestmixLibraryType.TextTypeFieldList }, false, false)
        {

        }
    }
}
