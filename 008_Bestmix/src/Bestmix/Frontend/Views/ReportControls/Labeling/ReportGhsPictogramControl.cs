/*
 * Picture box that, at print time, shows one GHS pictogram from the label's product data, zoomed
 * to fit. The pictogram is chosen by a one-based PictogramIndex.
 */
using Bestmix.Domain.Dtos.Labeling;
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraReports.UI;
using System.ComponentModel;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

    [DisplayName("GHS pictogram control")]
    [ToolboxItem(true)]
    [DevExpress.XtraReports.UserDesigner.XRToolboxSubcategory(-1, 30)]
    public class ReportGhsPictogramControl : XRPictureBox
    {
        [DisplayName("PictogramIndex")]
        [Category("LayoutComponent")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int PictogramIndex { get; set; } = 1;

        protected override void OnBeforePrint(CancelEventArgs e)
        {
            base.OnBeforePrint(e);
            Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;

            if (Report.DataSource is LabelDataSource labelDataSource)
            {
                var pictograms = labelDataSource.ProductData?.LabelPictogramInfo;
                // Converts the one-based setting to a list index, so the default of 1 selects
                // element 0.
                int index = PictogramIndex - 1;

                // An index outside the list, a missing list or an entry without SVG bytes leaves
                // the current image unchanged.
                if (pictograms != null && pictograms.Count > index && index >= 0
                                       && pictograms[index]?.PictogramSvg is byte[] image)
                {
                    ImageSource = new ImageSource(true, image);
                }
            }
        }
    }
