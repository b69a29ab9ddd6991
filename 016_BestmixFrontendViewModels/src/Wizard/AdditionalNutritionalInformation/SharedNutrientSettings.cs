/*
 * Mutable state shared by the pages of a nutrient-based additional-information wizard,
 * implementing the nutritional-info and pending-change contracts. The constructor makes the three
 * collections start empty rather than null and turns graph values on by default. Every other
 * property keeps its type default until a page sets it.
 */
using System.Collections.Generic;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.FormulaTemplate;
using Norrorel.Framework.Blobs;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation
{
    public class SharedNutrientSettings : ISharedNutritionalInfo, ISharedPendingChanges
    {
        public SharedNutrientSettings()
        {
            NutrientInformationValues = new List<ExtraNutrientInformationValue>();
            NutritionalInfoColorSettings = new NutrientNutritionalInfoColorSettingCollection();
            // Maps each constraint property to an int sequence value and starts with no entries.
            PropertiesWithSequence = new Dictionary<BestmixNutrientConstraintProperty, int>();
            ShowValuesOnGraph = true;
        }

        /// <summary>
        /// Set by pages to flag edits not yet applied; starts false.
        /// </summary>
        public bool HasPendingChanges { get; set; }
        public MultiLanguageText InfoDescription { get; set; }
        public BestmixFormulaNutrientValueType ConstraintType { get; set; }
        public BestmixChartType ChartType { get; set; }
        public bool ShowValuesOnGraph { get; set; }
        public List<ExtraNutrientInformationValue> NutrientInformationValues { get; set; }
        public NutrientNutritionalInfoColorSettingCollection NutritionalInfoColorSettings { get; set; }
        public Dictionary<BestmixNutrientConstraintProperty, int> PropertiesWithSequence { get; set; }
    }
}
