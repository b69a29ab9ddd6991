/*
 * Describes a parametric optimization run in one of two forms: around a material in a parent
 * formula, or around a nutrient of the main formula. Both public constructors chain to a private
 * one that checks the target name and the step range. A third private constructor takes every
 * stored value so JSON can rebuild either form. Only the target's name is stored, and
 * ParametricsTarget looks the target up again on each read.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Parametrics;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaOptimizationParametricsArg : CustomFunctionArgument
    {
        /// <summary>
        /// In the material form the nutrient fields stay empty: NutrientId 0, no value type name
        /// and 0 decimals. parametricsTarget.Name is read before the chained checks run, so a null
        /// target throws NullReferenceException rather than ArgumentNullException.
        /// </summary>
        public FormulaOptimizationParametricsArg(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId, BestmixFormulaParametricsTarget parametricsTarget, FromTillStep fromTillStep, bool isConcentrate, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation) : this(parametricsTarget.Name, fromTillStep, automaticRunEvaluationEquation, automaticRunFinancialEquation)
        {
            MaterialTypedId = materialTypedId ?? throw new ArgumentNullException(nameof(materialTypedId));
            ParentFormulaTypedId = parentFormulaTypedId ?? throw new ArgumentNullException(nameof(parentFormulaTypedId));
            IsConcentrate = isConcentrate;
            NutrientId = 0;
        }

        /// <summary>
        /// In the nutrient form MaterialTypedId stays null and IsConcentrate stays false. The main
        /// formula is stored as ParentFormulaTypedId.
        /// </summary>
        public FormulaOptimizationParametricsArg(NorrorelTypedId mainFormulaTypedId, int nutrientId, string nutrientValueTypeName, int nutrientNumberOfDecimals, BestmixFormulaParametricsTarget parametricsTarget, FromTillStep fromTillStep, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation) : this(parametricsTarget.Name, fromTillStep, automaticRunEvaluationEquation, automaticRunFinancialEquation)
        {
            ParentFormulaTypedId = mainFormulaTypedId ?? throw new ArgumentNullException(nameof(mainFormulaTypedId));
            NutrientId = nutrientId;
            NutrientValueTypeName = nutrientValueTypeName;
            NutrientNumberOfDecimals = nutrientNumberOfDecimals;
        }
        /// <summary>
        /// Parameter names match the property names so Newtonsoft can bind each one. The typed ids
        /// are not null-checked here, but the target name and FromTillStep still are, through the
        /// chained constructor.
        /// </summary>
        [JsonConstructor]
        private FormulaOptimizationParametricsArg(string parametricsTargetName, FromTillStep fromTillStep, bool isConcentrate, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation, NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId, int nutrientId, string nutrientValueTypeName, int nutrientNumberOfDecimals) : this(parametricsTargetName, fromTillStep, automaticRunEvaluationEquation, automaticRunFinancialEquation)
        {
            MaterialTypedId = materialTypedId;
            ParentFormulaTypedId = parentFormulaTypedId;
            IsConcentrate = isConcentrate;
            NutrientId = nutrientId;
            NutrientValueTypeName = nutrientValueTypeName;
            NutrientNumberOfDecimals = nutrientNumberOfDecimals;
        }

        /// <summary>
        /// Shared by all three constructors, so every instance has a non-null target name and
        /// FromTillStep.
        /// </summary>
        private FormulaOptimizationParametricsArg(string parametricsTargetName, FromTillStep fromTillStep, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation)
        {
            ParametricsTargetName = parametricsTargetName ?? throw new ArgumentNullException(nameof(parametricsTargetName));
            FromTillStep = fromTillStep ?? throw new ArgumentNullException(nameof(fromTillStep));
            AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
            AutomaticRunFinancialEquation = automaticRunFinancialEquation;
        }

        public string ParametricsTargetName { get; }

        /// <summary>
        /// Excluded from JSON, so only ParametricsTargetName is written.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaParametricsTarget ParametricsTarget => BestmixFormulaParametricsTarget.GetByName(ParametricsTargetName);

        public FromTillStep FromTillStep { get; }

        public bool AutomaticRunEvaluationEquation { get; }

        public bool AutomaticRunFinancialEquation { get; }

        public NorrorelTypedId MaterialTypedId { get; }

        public NorrorelTypedId ParentFormulaTypedId { get; }

        public bool IsConcentrate { get; }

        public int NutrientId { get; }

        public string NutrientValueTypeName { get; }

        public int NutrientNumberOfDecimals { get; }
    }
}
