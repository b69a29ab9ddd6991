/*
 * A toolbox label that shows one property of a ReportFormulaAnalysisValue, matched to a
 * ListNutrient through NutrientId, with a 200 by 23 default size, the nutrient icon and
 * design-time text.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.Report.ProductionOrder;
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
    /// <summary>
    /// ReportRecipeNutrientControl uses the same value and list types and the same display name.
    /// Only the subcategory index, 6 here and 4 there, tells the two apart in the toolbox.
    /// </summary>
    [ToolboxItem(true)]
    [DisplayName("Nutrient property label")]
    [XRToolboxSubcategory(-1,6)]
    public class ReportProductNutrientControl : NorrorelReportPropertyControl<ReportFormulaAnalysisValue, ListNutrient>
    {
        public override String ForeignkeyPropertyName
        {
            get { return "NutrientId"; }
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
            get { return BestmixImage.Nutrient; }
        }

        public override string GetDesignTimeText()
        {
            // A null ReferenceObject gives empty middle brackets, for example
            // "Binding.[].[Value]", rather than an exception.
            return $"{BindingName}.[{ReferenceObject?.Code}].[{ReportPropertyName}]";
        }
    }
}
