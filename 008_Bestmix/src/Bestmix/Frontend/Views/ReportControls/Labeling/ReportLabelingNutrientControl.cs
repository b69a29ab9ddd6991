/*
 * Renders one nutrient's analysis property on a label report. It finds the analysis row whose
 * NutrientId matches the selected reference object and returns the chosen property as text, using
 * the language from LanguageId for multilingual values. Status strings take the place of the value
 * when the data source is absent or the property can't be read.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Reports.ReportProperty;
using DevExpress.XtraReports.UserDesigner;


namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    [ToolboxItem(true)]
    [DisplayName("Nutrient property label")]
    [XRToolboxSubcategory(-1, 18)]
    public class ReportLabelingNutrientControl : NorrorelReportPropertyControl<LabelAnalysisValue, ListNutrient>
    {
        public override string ForeignkeyPropertyName => nameof(LabelAnalysisValue.NutrientId);
        public override Size DefaultSize => new Size(200, 23);
        public override NorrorelImage Image => BestmixImage.Nutrient;

        /// <summary>
        /// Shows the reference code and property in brackets: code PROT and property Value give
        /// "[PROT].[Value]". With no reference object the first brackets are empty.
        /// </summary>
        public override string GetDesignTimeText() => $"[{ReferenceObject?.Code}].[{ReportPropertyName}]";

        protected override string GetVisualValue()
        {
            var values = (this.Report.DataSource as LabelDataSource)?.ProductData?.Analysis;
            if (values == null)
            {
                return "Datasource not set";
            }
            // When no row matches, data stays null, so the result below is null rather than an
            // error.
            var data = values.FirstOrDefault(x => x.NutrientId == this.ReferenceObjectId);
            try
            {
                var propertyValue = data?.GetPropertyValue(this.PropertyName);
                return propertyValue switch
                {
                    IMultiLanguageTextRead multi => multi.GetText(this.LanguageId),
                    _ => propertyValue?.ToString()
                };

            }
            catch
            {
                return "Wrong property";
            }
        }
    }
}
