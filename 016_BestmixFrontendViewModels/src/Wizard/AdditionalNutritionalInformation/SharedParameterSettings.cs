/*
 * Mutable state shared by the pages of a parameter-based additional-information wizard, the
 * parameter counterpart of the nutrient settings object. The constructor starts
 * SelectedParameterId at 0, shows values on the graph and creates an empty color-setting
 * collection. InfoDescription, chart type and argument scale type keep their defaults until a page
 * sets them.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.FormulaTemplate;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs.Charting;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation
{
    public class SharedParameterSettings : ISharedNutritionalInfo, ISharedPendingChanges
    {
        public SharedParameterSettings()
        {
            SelectedParameterId = 0;
            ShowValuesOnGraph = true;
            NutritionalInfoColorSettings = new ParameterChartColorSettingCollection();
        }

        public bool HasPendingChanges { get; set; }
        public MultiLanguageText InfoDescription { get; set; }
        public BestmixChartType ChartType { get; set; }
        public BestmixChartScaleType ArgumentScaleType { get; set; }
        public int SelectedParameterId { get; set; }
        public bool ShowValuesOnGraph { get; set; }
        public ParameterChartColorSettingCollection NutritionalInfoColorSettings { get; set; }
    }
}
