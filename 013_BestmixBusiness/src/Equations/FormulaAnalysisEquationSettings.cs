/*
 * Holds the options for an analysis equation run. They are the dry matter nutrient id, overrides
 * for currency and price weight unit, and a working data set with its own unit system id and
 * composition display type name. It also holds flags for editor use, simulation and total
 * recalculation, all fixed once the object is built.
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
    public class FormulaAnalysisEquationSettings
    {
        /// <summary>
        /// Each argument is stored as given, with no checks, so any nullable setting can stay null
        /// and every reader has to allow for that.
        /// </summary>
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

        public int? SystemNutrientDryMatterId { get; }
        public int? OverrideCurrencyId { get; }
        public int? OverridePriceWeightUnitId { get; }
        /// <summary>
        /// UnitSystemIdWds and CompositionDisplayTypeNameWds are passed in separately and are not
        /// read from Wds here, so nothing ties them to the working data set they describe.
        /// </summary>
        public WorkingDataSet? Wds { get; }
        public int? UnitSystemIdWds { get; }
        public string? CompositionDisplayTypeNameWds { get; }
        public bool RunsInEditor { get; }
        public bool Simulation { get; }
        public bool RecalculateTotal { get; }
    }
}
