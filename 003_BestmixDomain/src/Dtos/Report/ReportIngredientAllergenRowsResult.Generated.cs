/*
 * Wraps the list of allergen rows built for a report; the constructor stores the given list
 * reference as it is, and the setter can replace it later.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.Report
{
    public class ReportIngredientAllergenRowsResult
    {
        public ReportIngredientAllergenRowsResult(List<ReportIngredientAllergenRow> rawIngredientAllergenRows)
        {
            RawIngredientAllergenRows = rawIngredientAllergenRows;
        }

        public List<ReportIngredientAllergenRow> RawIngredientAllergenRows { get; set; }
    }
}
