/*
 * Bundles the options for one formula optimization run. Eight required values come first, followed
 * by optional ones, so callers pass only what differs from the defaults.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.Formulas {
    public sealed class FormulaOptimizeArg : CustomFunctionArgument {
        /// <summary>
        /// Omitted optional arguments give these values: the previous-solution flags and
        /// FromEquation false, integer restrictions and local lower and upper limits true, the
        /// swing override and batch weight override null, the no-relax constraints null rather than
        /// an empty list, and OptimizationType.Standard.
        /// </summary>
        public FormulaOptimizeArg(SubOptimal subOptimal, bool calculateVisualSensitivity, bool executeEvaluationEquationAfter, bool takeSnapShot, bool automaticRunEvaluationEquation, 
            bool automaticRunFinancialEquation, int? overrideCurrencyId, int? overridePriceWeightUnitId, 
            bool alwaysSetPreviousSolution = false, bool alwaysSavePreviousSolution = false, bool fromEquation = false, 
            bool useIntegerRestrictions = true, bool useLocalLowerUpperLimits = true, bool? useSwingConstraintsOverride = default, 
            double? batchWeightOverride = default, 
            List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints = null,
            OptimizationType optimizationType = OptimizationType.Standard) {
            SubOptimal = subOptimal;
            CalculateVisualSensitivity = calculateVisualSensitivity;
            ExecuteEvaluationEquationAfter = executeEvaluationEquationAfter;
            TakeSnapShot = takeSnapShot;
            AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
            AutomaticRunFinancialEquation = automaticRunFinancialEquation;
            OverrideCurrencyId = overrideCurrencyId;
            OverridePriceWeightUnitId = overridePriceWeightUnitId;
            AlwaysSetPreviousSolution = alwaysSetPreviousSolution;
            AlwaysSavePreviousSolution = alwaysSavePreviousSolution;
            FromEquation = fromEquation;
            FormulaNoRelaxConstraints = formulaNoRelaxConstraints;
            UseIntegerRestrictions = useIntegerRestrictions;
            UseLocalLowerUpperLimits = useLocalLowerUpperLimits;
            UseSwingConstraintsOverride = useSwingConstraintsOverride;
            BatchWeightOverride = batchWeightOverride;
            OptimizationType = optimizationType;
        }

        /// <summary>
        /// Members up to OverridePriceWeightUnitId have private setters, and the two
        /// previous-solution flags are getter-only, so all of these are fixed after construction.
        /// Members from FromEquation on have public setters, so whoever holds the argument can
        /// change them.
        /// </summary>
        public SubOptimal SubOptimal { get; private set; }
        
        public bool CalculateVisualSensitivity { get; private set; }

        public bool ExecuteEvaluationEquationAfter { get; private set; }

        public bool TakeSnapShot { get; private set; }
        
        public bool AutomaticRunEvaluationEquation { get; private set; }
        
        public bool AutomaticRunFinancialEquation { get; private set; }
        
        public int? OverrideCurrencyId { get; private set; }
        
        public int? OverridePriceWeightUnitId { get; private set; }
        
        public bool AlwaysSetPreviousSolution { get; }
        
        public bool AlwaysSavePreviousSolution { get; }
        
        public bool FromEquation { get; set; }
        
        public bool UseIntegerRestrictions { get; set; }
        
        public bool UseLocalLowerUpperLimits { get; set; }
        
        /// <summary>
        /// Nullable, so null is kept distinct from an explicit false.
        /// </summary>
        public bool? UseSwingConstraintsOverride { get; set; }
        
        public double? BatchWeightOverride { get; set; }
        
        public OptimizationType OptimizationType { get; set; }

        /// <summary>
        /// May be null when the constructor argument was omitted, so readers must handle null as
        /// well as an empty list.
        /// </summary>
        public List<FormulaNoRelaxConstraint> FormulaNoRelaxConstraints { get; set; }
    }
}
