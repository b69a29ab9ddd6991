/*
 * A report designer toolbox label that shows one property of a ParameterValue, matched to a
 * ListParameter through the ParameterId foreign key. It supplies only the key name, a 200 by 23
 * default size, the parameter icon and the design-time text.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Reports.ReportProperty;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using System;
using System.ComponentModel;
using System.Drawing;
using NorrorelImage = Norrorel.Framework.NorrorelEnums.NorrorelImage;

namespace Bestmix.Frontend.Views.ReportControls
{
    [ToolboxItem(true)]
    [DisplayName("Parameter property label")]
    [XRToolboxSubcategory(-1,2)]
    public class ReportParameterControl : NorrorelReportPropertyControl<ParameterValue, ListParameter>
    {
        public override String ForeignkeyPropertyName
        {
            get { return "ParameterId"; }
        }

        public override Size DefaultSize
        {
            get { return new Size(200, 23); }
        }
        /// <summary>
        /// Gets the image to be displayed for this control.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public override NorrorelImage Image
        {
            get { return BestmixImage.Parameter; }
        }

        public override string GetDesignTimeText()
        {
            // Example: BindingName "Params", reference Code "P1" and ReportPropertyName "Value"
            // give "Params.[P1].[Value]"; a null reference object leaves "Params.[].[Value]".
            return $"{BindingName}.[{ReferenceObject?.Code}].[{ReportPropertyName}]";
        }
    }
}
