/*
 * Holds the three options for a formula data equation run, fixed at construction.
 * FormulaDataAnalysisEquationScope reads its dry matter nutrient id and its editor flag.
 */
using System.Diagnostics.CodeAnalysis;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Scripting.RecipeInMultiblend;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Domain.Trackers.Multiblend;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Scripting.Interfaces;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Helpers;
using Bestmix.Business.Equations.ScriptValueConverters;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Calculation;
using Bestmix.ImportExport;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Equations;
using Norrorel.Framework.Scripting.Interfaces;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Equations
{
    public class FormulaDataEquationSettings
    {
        public FormulaDataEquationSettings(int? systemNutrientDryMatterId, bool runsInEditor, bool simulation)
        {
            SystemNutrientDryMatterId = systemNutrientDryMatterId;
            RunsInEditor = runsInEditor;
            Simulation = simulation;
        }

        /// <summary>
        /// When null, the scope looks up no dry matter analysis value and stores no per dry matter
        /// supply values.
        /// </summary>
        public int? SystemNutrientDryMatterId { get; }
        /// <summary>
        /// When true, CreateConverterFactory recalculates fixed nutrient expressions and analysis
        /// display values before it builds the converter factory.
        /// </summary>
        public bool RunsInEditor { get; }
        public bool Simulation { get; }
    }
}
