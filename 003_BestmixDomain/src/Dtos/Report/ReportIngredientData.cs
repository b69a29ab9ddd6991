/*
 * Bundles three report collections for one ingredient: production properties and two sets of
 * analysis values. The constructor runs InitializeLists, so a fresh instance holds empty
 * collections rather than null.
 */
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportIngredientData : IReportData
   {
      public ReportIngredientProductionPropertyCollection ReportIngredientProductionProperties { get; set; }
      public ReportIngredientAnalysisValueCollection ReportAnalysis { get; set; }
      public ReportIngredientAnalysisValueCollection NutrientPropertyLabelAnalysis { get; set; }

      public ReportIngredientData()
      {
         InitializeLists();
      }

      /// <summary>
      /// Replaces every collection with a new empty one, which drops any previous contents.
      /// </summary>
      public void InitializeLists()
      {
         ReportIngredientProductionProperties = new ReportIngredientProductionPropertyCollection();
         ReportAnalysis = new ReportIngredientAnalysisValueCollection();
         NutrientPropertyLabelAnalysis = new ReportIngredientAnalysisValueCollection();
      }
   }
}
