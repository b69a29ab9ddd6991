/*
 * Carries a request to set one named field of nutrient values on a formula, as a list of
 * per-nutrient entries, plus a flag for whether clones are updated too.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaFoodSetNutrientValueArg : CustomFunctionArgument
    {
        public class ValueArg
        {
            public int NutrientId { get; set; }
            public string ConstraintTypeName { get; set; }
            /// <summary>
            /// Typed as object, so any value is accepted, and nothing here checks it against the
            /// constraint type.
            /// </summary>
            public object NewValue { get; set; }
        }

        /// <summary>
        /// Leaves every property null or false for the caller or a serializer to fill in.
        /// </summary>
        public FormulaFoodSetNutrientValueArg()
        {
        }

        public FormulaFoodSetNutrientValueArg(string fieldName, List<ValueArg> valueArgs, bool updateClones)
        {
            FieldName = fieldName;
            ValueArgs = valueArgs;
            UpdateClones = updateClones;
        }

        public string FieldName { get; set; }
        public List<ValueArg> ValueArgs { get; set; }
        public bool UpdateClones { get; set; }
    }
}
