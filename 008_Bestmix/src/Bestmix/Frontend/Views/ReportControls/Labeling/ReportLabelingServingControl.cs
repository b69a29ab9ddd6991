/*
 * Renders a serving property on a label report. Properties listed in GeneralProperties describe
 * the serving as a whole, so they are read from the first serving row. Any other property is read
 * from the row whose NutrientId matches the selected nutrient. Multilingual values show in
 * LanguageId's language, and status strings replace the value when data or the property is
 * missing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Reports.ReportProperty;
using DevExpress.XtraReports.UserDesigner;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    [ToolboxItem(true)]
    [DisplayName("Serving property label")]
    [XRToolboxSubcategory(-1, 19)]
    public class ReportLabelingServingControl : NorrorelReportPropertyControl<LabelServingValue, ListNutrient>
    {
        public override string ForeignkeyPropertyName => nameof(LabelServingValue.NutrientId);
        public override Size DefaultSize => new Size(200, 23);
        public override NorrorelImage Image => BestmixImage.Serving;

        /// <summary>
        /// Membership is tested by exact, case-sensitive property name, since the default string
        /// comparer is used.
        /// </summary>
        public static readonly HashSet<string> GeneralProperties = new HashSet<string>
        {
            nameof(LabelServingValue.ServingCode),
            nameof(LabelServingValue.PortionCode),
            nameof(LabelServingValue.PortionDescription),
            nameof(LabelServingValue.PortionWeightFormatted),
            nameof(LabelServingValue.PortionUnit),
            nameof(LabelServingValue.WeightDilutorFormatted),
            nameof(LabelServingValue.UnitDilutor),
            nameof(LabelServingValue.ServingWeightFormatted)
        };

        public override string GetDesignTimeText() => $"[{ReferenceObject?.Code}].[{ReportPropertyName}]";

        protected override string GetVisualValue()
        {
            var values = (this.Report.DataSource as LabelDataSource)?.ProductData?.Servings;
            if (values == null)
            {
                return "Datasource not set";
            }
            // For PortionCode the predicate is true on every row, so the first serving is taken
            // whatever nutrient is selected. For a nutrient property only a row with the same
            // NutrientId qualifies, and if none does, data is null.
            var data = values.FirstOrDefault(x => GeneralProperties.Contains(this.PropertyName) || x.NutrientId == this.ReferenceObjectId);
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
