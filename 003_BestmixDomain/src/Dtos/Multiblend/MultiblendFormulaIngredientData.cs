/*
 * Holds one ingredient column of a multiblend solve. Most values are read through from the wrapped
 * SolverColumn on each access, so they follow changes to that column. The main formula's site, the
 * forecast and the evaporation-adjusted forecast are supplied by the caller. Of these, only
 * ForecastWithEvaporation can be changed after construction.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class MultiblendFormulaIngredientData
    {
        private SolverColumn _solverColumn;
        public NorrorelTypedId IngredientTypedId => _solverColumn.MaterialConstraint.MaterialTypedId;
        public NorrorelTypedId FormulaTypedId => _solverColumn.EntityTypedId;
        public NorrorelTypedId FirstLevelFormulaTypedId => _solverColumn.FirstLevelEntityTypedId;
        public NorrorelTypedId MainFormulaTypedId => _solverColumn.MainEntityTypedId;
        public int SiteId => _solverColumn.SiteId;
        public int? MappedDimensionId => _solverColumn.MappedDimensionId;
        public int MainFormulaSiteId { get; }
        public double Forecast { get;}
        public double ForecastWithEvaporation { get; set; }
        public bool HasEvaporationTill =>_solverColumn.HasEvaporationTill;
        public List<Tuple<string, NorrorelTypedId>> EntityIdTree => _solverColumn.EntityIdTree;
        public SolverVariable SolverVariable => _solverColumn.SolverVariable;
        public Contract Contract => _solverColumn.Contract;
        public double ExtraCosts => _solverColumn.ExtraCosts;
        public bool NotAppliedAddedCostBecauseNoPrice => _solverColumn.NotAppliedAddedCostBecauseNoPrice;
        /// <summary>
        /// True when the column's first-level entity and main entity typed ids are equal.
        /// </summary>
        public bool MainLevelIngredient => MainFormulaTypedId == FirstLevelFormulaTypedId;

        public bool HasHistoricalPrice => _solverColumn.HasHistoricalPrice;

        public MultiblendFormulaIngredientData(SolverColumn solverColumn, int mainFormulaSiteId, double forecast, double forecastWithEvaporation)
        {
            // The column is kept by reference; a null column is not rejected here, but every
            // read-through property would then throw NullReferenceException.
            _solverColumn = solverColumn;
            MainFormulaSiteId = mainFormulaSiteId;
            Forecast = forecast;
            ForecastWithEvaporation = forecastWithEvaporation;
        }
    }
}
