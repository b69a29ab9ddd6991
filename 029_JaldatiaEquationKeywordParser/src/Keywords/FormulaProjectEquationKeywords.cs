/*
 * Supplies the keyword set for formula-project equations as a fixed sequence of 53 EquationKeyword
 * entries. Each entry pairs a pattern text with a second name such as "Site" or "Nutrient". The
 * getter is an iterator, so nothing is built until a caller enumerates Keywords, and each
 * enumeration constructs fresh instances in the listed order. The patterns are verbatim strings,
 * so \s* and \. reach the constructor unescaped. Read as regular expressions, they accept optional
 * whitespace around the dot, so "Sites . Get" fits as well as "Sites.Get".
 */
using System.Collections;
using System.Collections.Generic;
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;

namespace Jaldatia.EquationKeywordParser.Keywords
{
    /// <summary>
    /// The class is not static, but its only member is static, so callers use
    /// FormulaProjectEquationKeywords.Keywords without creating an instance.
    /// </summary>
    public class FormulaProjectEquationKeywords
    {
        /// <summary>
        /// Because the body uses yield return, each read of this property returns a new lazy
        /// sequence, and enumerating it twice yields two sets of distinct objects. A caller that
        /// needs stable identity or wants to avoid rebuilding should materialise the sequence once.
        /// </summary>
        public static IEnumerable<IEquationKeyword> Keywords
        {
            get
            {
                yield return new EquationKeyword(@"Sites\s*\.\s*Get", "Site");
                yield return new EquationKeyword(@"Customers\s*\.\s*Get", "Customer");
                yield return new EquationKeyword(@"Folders\s*\.\s*Get", "Folder");
                yield return new EquationKeyword(@"Equations\s*\.\s*Get", "Equation");
                // The four Parameters accessors share the second name "Parameter" and pass true as
                // the third argument. The other accessor-style entries below, Analysis and
                // Coefficients, do the same, while the Get lookups omit that argument.
                yield return new EquationKeyword(@"Parameters\s*\.\s*Value", "Parameter", true);
                yield return new EquationKeyword(@"Parameters\s*\.\s*Target", "Parameter", true);
                yield return new EquationKeyword(@"Parameters\s*\.\s*Minimum", "Parameter", true);
                yield return new EquationKeyword(@"Parameters\s*\.\s*Maximum", "Parameter", true);
                yield return new EquationKeyword(@"LookupTables\s*\.\s*Get", "LookupTable");
                yield return new EquationKeyword(@"AnimalTypes\s*\.\s*Get", "AnimalType");
                yield return new EquationKeyword(@"RecipeProjectTemplates\s*\.\s*Get", "RecipeProjectTemplate");
                yield return new EquationKeyword(@"RationProjectTemplates\s*\.\s*Get", "RationProjectTemplate");
                yield return new EquationKeyword(@"RecipeTemplates\s*\.\s*Get", "RecipeTemplate");
                yield return new EquationKeyword(@"RationTemplates\s*\.\s*Get", "RationTemplate");
                // Five Analysis accessors, one per basis: Absolute, OnProduct, OnDryMatter,
                // OnReferenceNutrient and InConcentrate. The AnalysisConstraints groups below
                // repeat the same five bases, so adding a basis means an entry here and a group of
                // six there to keep the lists parallel.
                yield return new EquationKeyword(@"Analysis\s*\.\s*Absolute", "Nutrient", true);
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnProduct", "Nutrient", true);
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnDryMatter", "Nutrient", true);
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnReferenceNutrient", "Nutrient", true);
                yield return new EquationKeyword(@"Analysis\s*\.\s*InConcentrate", "Nutrient", true);
                // Each AnalysisConstraints group has the same six accessors, Minimum, Maximum,
                // LowerLimit, UpperLimit, Target and Use, giving 30 entries across the five bases,
                // all mapped to "Nutrient" with true. The Analysis patterns above cannot match
                // these texts, because "Analysis" here is followed by "Constraints" rather than by
                // a dot.
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*Minimum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*Maximum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*LowerLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*UpperLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*Target", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*Use", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Minimum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Maximum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*LowerLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*UpperLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Target", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Use", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*Minimum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*Maximum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*LowerLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*UpperLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*Target", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*Use", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*Minimum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*Maximum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*LowerLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*UpperLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*Target", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*Use", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*Minimum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*Maximum", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*LowerLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*UpperLimit", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*Target", "Nutrient", true);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*Use", "Nutrient", true);
                yield return new EquationKeyword(@"Coefficients\s*\.\s*Value", "Coefficient", true);
                yield return new EquationKeyword(@"CoefficientSets\s*\.\s*Get", "CoefficientSet");
                // Nutrients.Get maps to "Nutrient" like the analysis entries above, but it omits
                // the third argument, as the other Get lookups do.
                yield return new EquationKeyword(@"Nutrients\s*\.\s*Get", "Nutrient");
                // The explicit false is needed because C# positional arguments cannot skip the
                // third parameter to reach the fourth. The entry maps to "Parameter" like the
                // Parameters accessors, but without their true.
                yield return new EquationKeyword(@"ParameterFieldListItems\s*\.\s*Get", "Parameter", false, 2); // 2, because it has two Enums
            }
        }
    }
}
