using System.Diagnostics.CodeAnalysis;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Common;
using Bestmix.Domain.Dtos.Diet;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Indexes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Scripting.CalculatorCriterion;
using Bestmix.Domain.Scripting.Diet;
using Bestmix.Domain.Scripting.DietMatrix;
using Bestmix.Domain.Scripting.Formula;
using Bestmix.Domain.Scripting.FormulaInDiet;
using Bestmix.Domain.Scripting.FormulaInOptimization;
using Bestmix.Domain.Scripting.FormulaInTransition;
using Bestmix.Domain.Scripting.Formulas;
using Bestmix.Domain.Scripting.RecipeInMultiblend;
using Bestmix.Domain.Scripting.Scaling;
using Bestmix.Domain.Trackers.Diet;
using Bestmix.Domain.Trackers.DietMatrix;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Domain.Trackers.FormulaInDiet;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Domain.Trackers.Optimization;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Scripting.Unit;
using Bestmix.Domain.Scripting.Norrorel;
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Scripting.Simulator;
using Norrorel.Framework.Scripting.Interfaces;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Scripting.CalculatorCriterionSettings;
using Bestmix.Business.Helpers;
using Bestmix.Business.Equations.ScriptValueConverters;
using Bestmix.Business.Indexes.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Calculation;
using Bestmix.Domain.FunctionImplementations.SolverTypes;
using Bestmix.Domain.FunctionImplementations.SolverTypes.Indexes;
using Bestmix.Business.Exess;
using Bestmix.Domain.Dtos.ExessImport;
using SolverVariable = Bestmix.Domain.FunctionImplementations.SolverTypes.SolverVariable;
using Bestmix.ImportExport;
using Bestmix.ImportExport.Blobs;
using Bestmix.Business.EvaluationConversion;
using Norrorel.Framework.Blobs;
using Domain.Dtos.Common;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Dtos.DietMatrix;
using Bestmix.Domain.Dtos.CalculatorCriterion;
using Bestmix.Domain.Dtos.CalculatorCriterionSettings;
using Bestmix.Domain.Dtos.Scaling;
using Bestmix.Domain.Dtos.FormulaInOptimization;
using Bestmix.Domain.Dtos.Optimization;
using Norrorel.Framework.Scripting.Interfaces;
using Bestmix.Domain.Dtos.ToleranceTable;
using Bestmix.Business.InModules;
using Bestmix.Domain.Dtos.AnalysisComparison;
using Bestmix.Business.Helpers.Batches;
using Bestmix.Business.Helpers.Batches.Processing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Enums;
using Norrorel.Framework.Entities.IdentityResolution;

namespace Bestmix.Business.Equations
{
    /// <summary>
    /// Options for running analysis equations on a formula. All values are fixed at construction
    /// and only read afterwards; the nullable ids stay null when no override or working data set
    /// applies.
    /// </summary>
    public class FormulaAnalysisEquationSettings
    {
        public FormulaAnalysisEquationSettings(int? systemNutrientDryMatterId, int? overrideCurrencyId, int? overridePriceWeightUnitId, WorkingDataSet? wds, int? unitSystemIdWds, string? compositionDisplayTypeNameWds, bool runsInEditor, bool simulation, bool recalculateTotal)
        {
            SystemNutrientDryMatterId = systemNutrientDryMatterId;
            OverrideCurrencyId = overrideCurrencyId;
            OverridePriceWeightUnitId = overridePriceWeightUnitId;
            Wds = wds;
            UnitSystemIdWds = unitSystemIdWds;
            CompositionDisplayTypeNameWds = compositionDisplayTypeNameWds;
            RunsInEditor = runsInEditor;
            Simulation = simulation;
            RecalculateTotal = recalculateTotal;
        }

        /// <summary>
        /// When null, no dry-matter analysis value is looked up, so values per dry matter cannot be
        /// derived from it.
        /// </summary>
        public int? SystemNutrientDryMatterId { get; }
        public int? OverrideCurrencyId { get; }
        public int? OverridePriceWeightUnitId { get; }
        /// <summary>
        /// Optional working data set; UnitSystemIdWds and CompositionDisplayTypeNameWds belong to
        /// it and may be null together with it.
        /// </summary>
        public WorkingDataSet? Wds { get; }
        public int? UnitSystemIdWds { get; }
        public string? CompositionDisplayTypeNameWds { get; }
        public bool RunsInEditor { get; }
        public bool Simulation { get; }
        /// <summary>
        /// Set when the total should be calculated again after the equation has run.
        /// </summary>
        public bool RecalculateTotal { get; }
    }
}
