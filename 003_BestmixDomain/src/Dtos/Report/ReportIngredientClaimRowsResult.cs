/*
 * Wraps a list of ingredient claim rows as a result object; the constructor stores the given list
 * reference without copying it, null included.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportIngredientClaimRowsResult
   {
      public ReportIngredientClaimRowsResult(List<ReportIngredientClaimRow> rawIngredientClaimRows)
      {
         RawIngredientClaimRows = rawIngredientClaimRows;
      }
      public List<ReportIngredientClaimRow> RawIngredientClaimRows { get; set; }
   }
}
