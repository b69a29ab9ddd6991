/*
 * Adds a GHS pictogram picture box to the report designer whose smart tag shows a form with one
 * numeric spinner for the pictogram index. The smart tag builds that form in its constructor,
 * binds it to itself and exposes it through FormContext, so the spinner reads and writes
 * PictogramIndex on the same instance.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Media;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    public class ReportGhsPictogramDiagramItem : NorrorelPictureBoxDiagramItemBase
    {
        public override ImageSource Icon => BestmixImage.GhsPictogram.ToImageSource(NorrorelImageSize.Px_100);

        protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        {
            return new ReportGhsPictogramSmartTag(reportModel);
        }
      

        /// <summary>
        /// Fixed 64 by 64 default; the control argument is not used.
        /// </summary>
        public static Size GetDefaultSize(XRDiagramControl ctrl) => new Size(64, 64);
        
    }

    public class ReportGhsPictogramSmartTag : XRPictureBoxSmartTagViewModel
    {
        /// <summary>
        /// This is null when the report data source is not a NorrorelReportDataSource.
        /// </summary>
        public NorrorelReportDataSource DataSource => ReportModel.DataSource as NorrorelReportDataSource;

        public INorrorelFormContext FormContext { get; set; }

        /// <summary>
        /// Stored through the view model's property store under its own name rather than in a
        /// field.
        /// </summary>
        public int PictogramIndex
        {
            get => (int)GetPropertyValue(nameof(PictogramIndex));
            set => SetPropertyValue(nameof(PictogramIndex), value);
        }

        public ReportGhsPictogramSmartTag(XtraReportDiagramItem reportModel)
            : base(reportModel)
        {
            // The spinner's range runs from min 1 to max 10.
            int min = 1;
            int max = 10;
            var formContext = new NorrorelFormContext<ReportGhsPictogramSmartTag>
            {
                LabelWidth = 275,
                MaxHeight = 300
            };
            formContext.AddFieldNumericSpin(BestmixToken.Field_GhsPictogramIndex, x => x.PictogramIndex, DisplayWidth.Px_150, min, max, 1, true);
            // Setting Entity to this makes the field's expression act on this smart tag.
            formContext.Entity = this;
            FormContext = formContext;
        }
    }
}
