/*
 * Typed report collection of ingredient analysis values; the constructor adds no behaviour of its
 * own.
 */
using Norrorel.Framework.Reporting;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportIngredientAnalysisValueCollection : ReportValueCollection<ReportIngredientAnalysisValue>
   {
      public ReportIngredientAnalysisValueCollection()
      {

      }
   }
}
