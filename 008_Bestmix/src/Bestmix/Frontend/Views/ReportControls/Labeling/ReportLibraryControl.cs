/*
 * Two report controls show entries from a label library selected by LibraryId: one draws the
 * entry's picture, the other prints its multilingual text. Both read the entry from a
 * LabelDataSource's product data at print time. In the designer the text control shows the library
 * description. When rendering it shows the language-merged content, or a translated hint when the
 * preview data is incomplete.
 */
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.Utils.Serializing;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    [XRToolboxSubcategory(-1, 36)]
    [DisplayName("Library image box")]
    [ToolboxItem(true)]
    public class ReportLibraryImageControl : DevExpress.XtraReports.UI.XRPictureBox, IReportLibraryControl
    {
        [DisplayName("LibraryId")]
        [Category("Library")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int LibraryId { get; set; }
        protected override void OnBeforePrint(CancelEventArgs e)
        {
            base.OnBeforePrint(e);
            // Zoom sizing is set on every print, so the picture keeps its aspect ratio inside the
            // box whatever the designer setting.
            this.Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;
            if (this.Report.DataSource is LabelDataSource dataSource)
            {
                // SingleOrDefault throws if two entries share the LibraryId. With no entry or no
                // bytes, the current image is kept.
                var image = dataSource.ProductData?.LabelLibraryData?.SingleOrDefault(x => x.LibraryId == LibraryId)?.PictureBytes;
                if (image != null)
                {
                    // The IsSvg result tells the image source whether the bytes are vector or
                    // raster data.
                    this.ImageSource = new DevExpress.XtraPrinting.Drawing.ImageSource(image.IsSvg(), image);
                }
            }
        }
    }

    [XRToolboxSubcategory(-1, 34)]
    [DisplayName("Library text label")]
    [ToolboxItem(true)]
    public class ReportLibraryMultilineTextControl : DevExpress.XtraReports.UI.XRLabel, IReportLibraryControl
    {
        [DisplayName("LibraryId")]
        [Category("Library")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int LibraryId { get; set; }

        [Browsable(false)]
        public ListLibrary? Library
        {
            get
            {
                var dataSource = (LabelDataSource)this.Report.DataSource;
                // Returns null when there is no data source or LibraryId is 0. The cast above
                // expects any data source to be a LabelDataSource.
                return this.Report.DataSource == null || this.LibraryId == 0 ? null : dataSource.ListObjectRetriever.Get<ListLibrary>(this.LibraryId);
            }
        }

        [Browsable(false)]
        public override string Text => this.DesignMode ? GetDesignTimeText() : GetRunTimeValue();

        [DisplayName("LanguageId")]
        [Category("Library")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int? LanguageId { get; set; }

        /// <summary>
        /// LanguageId acts as the override language on top of the data source's print settings.
        /// </summary>
        [Browsable(false)]
        public LabelPrintSettings PrintSettings => LabelPrintSettings.CreatePrintSettings((this.Report.DataSource as LabelDataSource)?.PrintSettings, this.LabelLanguageOptionName, this.LanguageId);

        private string GetRunTimeValue()
        {
            // Any failure here, such as missing product data or duplicate library entries, yields
            // the translated hint instead of an exception.
            try
            {
                var dataSource = this.Report.DataSource as LabelDataSource;
                var library = dataSource?.ProductData.LabelLibraryData.SingleOrDefault(x => x.LibraryId == LibraryId);
                return PrintSettings.CreateConcatMultiLanguage(library?.TextContent, false);
            }
            catch
            {
                return BestmixToken.UiLabel_FillAllPreviewSettingsInOrderToPreview.TokenTranslatedValue;
            }
        }

        private string GetDesignTimeText()
        {
            return Library?.DescriptionOrNoDescription ?? "No data";
        }

        [DisplayName("LabelLanguageOptionName")]
        [Category("LayoutComponent")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string LabelLanguageOptionName { get; set; } = BestmixLabelLanguageOption.MainAndExtraLanguages.Name;
    }
}
