/*
 * Report collection of ingredient production properties. Both constructors defer to the base, and
 * the second seeds it from any sequence of properties.
 */
using Norrorel.Framework.Reporting;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportIngredientProductionPropertyCollection : ReportValueCollection<IngredientProductionProperty>
   {
      public ReportIngredientProductionPropertyCollection() : base()
      {
      }

      public ReportIngredientProductionPropertyCollection(IEnumerable<IngredientProductionProperty> values) : base(values)
      {
      }
   }
}
