/*
 * Shared state handed to ParametricsOptimizationViewModel and its data view model. The abstract
 * base holds the formula, the parametrics target and the grid selection that started the run. It
 * also holds settable slots for the step range, the computed result rows and the allowed
 * composition value types. The two subclasses add either composition data or analysis data. Each
 * wraps a DTO and exposes its values through read-only forwarding properties.
 */
using System.Collections.Generic;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Domain.Dtos.Parametrics;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Optimization
{
    // Provides state needed for optimization parametrics operations
    public abstract class SharedOptimizationParametrics : ISharedPendingChanges
    {
        /// <summary>
        /// Only stores its arguments, with no null checks. The nullable selected value and nullable
        /// nutrient selection table id are kept as given.
        /// </summary>
        protected SharedOptimizationParametrics(Formula formula, BestmixFormulaParametricsTarget parametricsTarget, double? selectedGridFieldValue, NorrorelTranslateToken selectedGridFieldToken, string selectedMaterialDisplayValue, int? analysisGridNutrientSelectionTableId)
        {
            Formula = formula;
            ParametricsTarget = parametricsTarget;
            SelectedGridFieldValue = selectedGridFieldValue;
            SelectedGridFieldToken = selectedGridFieldToken;
            SelectedMaterialDisplayValue = selectedMaterialDisplayValue;
            AnalysisGridNutrientSelectionTableId = analysisGridNutrientSelectionTableId;
            
            // New shared state always starts with pending changes. Callers clear the flag through
            // the public setter.
            HasPendingChanges = true;
        }
        public Formula Formula { get; }
        public BestmixFormulaParametricsTarget ParametricsTarget { get; }
        public double? SelectedGridFieldValue { get; }
        public NorrorelTranslateToken SelectedGridFieldToken { get; }
        public string SelectedMaterialDisplayValue { get; }
        /// <summary>
        /// FromTillStep, OptimizationParametricsRows and PossibleCompositionValueTypes are not set
        /// by any constructor. They stay null or default until code assigns them, and the page's
        /// OnActivated reads OptimizationParametricsRows.
        /// </summary>
        public FromTillStep FromTillStep { get; set; }
        public int? AnalysisGridNutrientSelectionTableId { get; }
        
        public bool HasPendingChanges { get; set; }
        public FormulaOptimizationParametricsResult OptimizationParametricsRows { get; set; }
        public List<BestmixFormulaConsolidatedMaterialConstraintType> PossibleCompositionValueTypes { get; set; }        
        
    }

    // Stores composition-specific values
    public class SharedCompositionParametrics : SharedOptimizationParametrics
    {
        private readonly ParametricsCompositionDto _compositionValue;

        public SharedCompositionParametrics(
            Formula formula,
            BestmixFormulaParametricsTarget parametricsTarget,
            double? selectedGridFieldValue,
            NorrorelTranslateToken selectedGridFieldToken,
            string selectedMaterialDisplayValue,
            int? analysisGridNutrientSelectionTableId,
            ParametricsCompositionDto compositionValue)
            : base(formula, parametricsTarget, selectedGridFieldValue, selectedGridFieldToken, selectedMaterialDisplayValue, analysisGridNutrientSelectionTableId)
        {
            // The DTO is stored as given. Each forwarding property below reads from it on every
            // access.
            _compositionValue = compositionValue;
        }

        public NorrorelTypedId MaterialTypedId => _compositionValue.MaterialTypedId;
        public NorrorelTypedId ParentFormulaTypedId => _compositionValue.ParentFormulaTypedId;
        
        public bool IsConcentrate => _compositionValue.IsConcentrate;
    }

    // Provides state needed for analysis parametrics operations
    public class SharedAnalysisParametrics : SharedOptimizationParametrics
    {
        private readonly ParametricsAnalysisDto _analysisValue;

        public SharedAnalysisParametrics(
            Formula formula,
            BestmixFormulaParametricsTarget parametricsTarget,
            double? selectedGridFieldValue,
            NorrorelTranslateToken selectedGridFieldToken,
            string selectedMaterialDisplayValue,
            int? analysisGridNutrientSelectionTableId,
            ParametricsAnalysisDto analysisValue)
            : base(formula, parametricsTarget, selectedGridFieldValue, selectedGridFieldToken, selectedMaterialDisplayValue, analysisGridNutrientSelectionTableId)
        {
            _analysisValue = analysisValue;
        }

        /// <summary>
        /// Each property reads straight from the analysis DTO. The values are fixed for the life of
        /// this object, because the DTO has only getters.
        /// </summary>
        public int NutrientId => _analysisValue.NutrientId;
        
        public ListUnit Unit => _analysisValue.Unit;
        
        public int NumberOfDecimals => _analysisValue.NumberOfDecimals;
        
        public BestmixFormulaNutrientValueType NutrientValueType => _analysisValue.NutrientValueType;
    }
}
