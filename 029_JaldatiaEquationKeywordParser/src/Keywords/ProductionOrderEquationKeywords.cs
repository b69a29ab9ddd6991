/*
 * Lists the keyword definitions for production order equations as pattern and category pairs,
 * exposed lazily through the static Keywords property. The Analysis, AnalysisConstraintsOnProduct,
 * Parameters, Sites and Equations entries also appear in the label catalogue. This list adds
 * OnDryMatter, table parameters, coefficients and production-specific Get entries, and it has
 * Folders where the label list has RecipeFolders.
 */
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;
using System.Collections.Generic;

namespace Jaldatia.EquationKeywordParser.Keywords
{
    public class ProductionOrderEquationKeywords
    {
        /// <summary>
        /// Each enumeration reruns the iterator and yields fresh instances in declaration order.
        /// </summary>
        public static IEnumerable<IEquationKeyword> Keywords
        {
            get
            {
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnProduct", "Nutrient");
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnDryMatter", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Minimum", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Maximum", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*LowerLimit", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*UpperLimit", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Target", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Use", "Nutrient");

                // Both TableParameters entries use the "Parameter" category. They differ only in
                // the member name and in the trailing numbers: 1 and 1 here, 2 and 2 on the next
                // entry.
                yield return new EquationKeyword(@"TableParameters\s*\.\s*Table", "Parameter", false, 1, 1);
                yield return new EquationKeyword(@"TableParameters\s*\.\s*Parameter", "Parameter", false, 2, 2);

                // Coefficients.Value uses the short form with only a pattern and a category.
                // CoefficientSets.Get below uses the extended form.
                yield return new EquationKeyword(@"Coefficients\s*\.\s*Value", "Coefficient");

                yield return new EquationKeyword(@"CoefficientSets\s*\.\s*Get", "CoefficientSet", false, 1, 1);

                yield return new EquationKeyword(@"Sites\s*\.\s*Get", "Site", false, 1, 1);

                yield return new EquationKeyword(@"Folders\s*\.\s*Get", "Folder", false, 1, 1);

                yield return new EquationKeyword(@"Equations\s*\.\s*Get", "Equation", false, 1, 1);

                yield return new EquationKeyword(@"Parameters\s*\.\s*Value", "Parameter");
                yield return new EquationKeyword(@"Parameters\s*\.\s*Target", "Parameter");
                yield return new EquationKeyword(@"Parameters\s*\.\s*Minimum", "Parameter");
                yield return new EquationKeyword(@"Parameters\s*\.\s*Maximum", "Parameter");

                // These two Get entries carry their own category names, which match no other entry
                // in either list.
                yield return new EquationKeyword(@"ProductionOrderTemplates\s*\.\s*Get", "ProductionOrderTemplate", false, 1, 1);
                yield return new EquationKeyword(@"ProductionLines\s*\.\s*Get", "ProductionLine", false, 1, 1);
                // This is the only entry in either list whose two trailing numbers differ, 2 then
                // 1. Every other extended entry repeats the same number twice. It is also filed
                // under "Parameter" rather than under a category of its own.
                yield return new EquationKeyword(@"ParameterFieldListItems\s*\.\s*Get", "Parameter", false, 2, 1);
            }
        }
    }
}
