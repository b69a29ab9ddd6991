/*
 * Supplies the 15 keywords for ingredient equations as a lazily built iterator sequence, and each
 * enumeration creates new EquationKeyword instances in the listed order. The entries are the
 * shared lookups and Parameters accessors also found in the formula-project list, plus
 * Analysis.OnBase, which only this list has.
 */
using System.Collections;
using System.Collections.Generic;
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;

namespace Jaldatia.EquationKeywordParser.Keywords
{
    public static class IngredientEquationKeywords
    {
        public static IEnumerable<IEquationKeyword> Keywords
        {
            get
            {
                // Only three Analysis bases apply here, OnBase, OnProduct and OnDryMatter, and
                // this list has no AnalysisConstraints entries.
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnBase", "Nutrient", true);
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnProduct", "Nutrient", true);
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnDryMatter", "Nutrient", true);
                yield return new EquationKeyword(@"Coefficients\s*\.\s*Value", "Coefficient", true);
                yield return new EquationKeyword(@"CoefficientSets\s*\.\s*Get", "CoefficientSet");
                yield return new EquationKeyword(@"Sites\s*\.\s*Get", "Site");
                yield return new EquationKeyword(@"Customers\s*\.\s*Get", "Customer");
                yield return new EquationKeyword(@"Folders\s*\.\s*Get", "Folder");
                yield return new EquationKeyword(@"Equations\s*\.\s*Get", "Equation");
                yield return new EquationKeyword(@"Parameters\s*\.\s*Value", "Parameter", true);
                yield return new EquationKeyword(@"Parameters\s*\.\s*Target", "Parameter", true);
                yield return new EquationKeyword(@"Parameters\s*\.\s*Minimum", "Parameter", true);
                yield return new EquationKeyword(@"Parameters\s*\.\s*Maximum", "Parameter", true);
                yield return new EquationKeyword(@"LookupTables\s*\.\s*Get", "LookupTable");
                // This entry is identical to the formula-project one, including the explicit false
                // that is needed to reach the fourth argument.
                yield return new EquationKeyword(@"ParameterFieldListItems\s*\.\s*Get", "Parameter", false, 2); // 2, because it has two Enums
            }
        }
    }
}
