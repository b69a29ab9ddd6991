/*
 * Report picture box that, at print time, loads the image bytes of the library entry chosen by
 * LibraryId from the report's Norrorel data source. It shows them scaled to fit. ImageSource is
 * built with an SVG flag, so vector and raster bytes share one path.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.Views.ReportControls.Labeling;
using Bestmix.Reporting;
using Bestmix.Reporting.Helpers;

namespace Bestmix.Frontend.Views.ReportControls;

/// <summary>
/// A Bestmix library control showing image on a report
/// </summary>
[ToolboxItem(true)]
[DisplayName("Library image box")]
[XRToolboxSubcategory(toolboxCategory: -1, subcategory: 41)]
public class ItemReportLibraryImageControl : XRPictureBox, IReportLibraryControl
{
    #region Properties

    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Library"), DisplayName("LibraryId")]
    public int LibraryId { get; set; }

    #endregion


    #region Public methods

    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        // Set on every print, so a sizing mode chosen in the designer is replaced with ZoomImage.
        Sizing = ImageSizeMode.ZoomImage;
        // With no Norrorel data source or no chosen entry, the control prints whatever image it
        // already holds.
        if (Report.DataSource is not NorrorelReportDataSource norrorelDatasource ||
            LibraryId == 0)
        {
            return;
        }

        var image = ReportLibraryValueHelper.GetPictureBytes(norrorelDatasource, LibraryId);
        // If no bytes come back, the image already on the control stays. Otherwise IsSvg decides
        // whether the bytes are treated as vector data.
        if (image != null)
            ImageSource = new ImageSource(image.IsSvg(), image);
    }

    #endregion
}
