/*
 * Two immutable carriers bundle what a composition tab and a consolidated composition tab pass on.
 * Each holds expression trees that yield row sets and filters (plus a sequencer for analyses), and
 * the row selected in each grid. Every value comes in through the constructor and is exposed
 * through get-only properties, so to change any part a new instance must be built.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.Dtos.Formulas;

// ReSharper disable once CheckNamespace
namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    /// <summary>
    /// Pairs the composition grid's sources and selection with the analysis grid's sources and
    /// selection for one tab.
    /// </summary>
    public class FormulaNutrientControlCompositionTabData
    {
        /// <summary>
        /// Stores each argument as given with no null check, so a null passed here is exactly what
        /// the matching property later returns.
        /// </summary>
        public FormulaNutrientControlCompositionTabData(
            Expression<Func<IEnumerable<CompositionRow>>> dynamicCompositionRows,
            Expression<Func<INorrorelFilter>> dynamicCompositionFilter,
            CompositionRow selectedCompositionRow,
            Expression<Func<IEnumerable<AnalysisRow>>> dynamicAnalysisRows,
            Expression<Func<INorrorelFilter>> dynamicAnalysisFilter,
            Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer,
            AnalysisRow selectedAnalysisRow)
        {
            DynamicCompositionRows = dynamicCompositionRows;
            DynamicCompositionFilter = dynamicCompositionFilter;
            SelectedCompositionRow = selectedCompositionRow;
            DynamicAnalysisRows = dynamicAnalysisRows;
            DynamicAnalysisFilter = dynamicAnalysisFilter;
            DynamicAnalysisSequencer = dynamicAnalysisSequencer;
            SelectedAnalysisRow = selectedAnalysisRow;
        }

        /// <summary>
        /// Held as an expression tree of a parameterless lambda rather than as a row list, so the
        /// reader decides when to compile and run it, and each run evaluates the lambda body again.
        /// </summary>
        public Expression<Func<IEnumerable<CompositionRow>>> DynamicCompositionRows { get; }
        public Expression<Func<INorrorelFilter>> DynamicCompositionFilter { get; }
        /// <summary>
        /// A plain row reference, not an expression, so it is fixed at construction and does not
        /// follow later changes in what DynamicCompositionRows yields.
        /// </summary>
        public CompositionRow SelectedCompositionRow { get; }
        public Expression<Func<IEnumerable<AnalysisRow>>> DynamicAnalysisRows { get; }
        public Expression<Func<INorrorelFilter>> DynamicAnalysisFilter { get; }
        /// <summary>
        /// Only the analysis side carries a sequencer; the composition side has a filter alone.
        /// </summary>
        public Expression<Func<INorrorelSequencer>> DynamicAnalysisSequencer { get; }
        public AnalysisRow SelectedAnalysisRow { get; }
    }

    /// <summary>
    /// Same layout as the class above with composition rows replaced by consolidated composition
    /// rows; the four analysis members match it one for one.
    /// </summary>
    public class FormulaNutrientControlConsolidatedCompositionTabData
    {
        public FormulaNutrientControlConsolidatedCompositionTabData(
            Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> dynamicConsolidatedCompositionRows,
            Expression<Func<INorrorelFilter>> dynamicConsolidatedCompositionFilter,
            ConsolidatedCompositionRow selectedConsolidatedCompositionRow,
            Expression<Func<IEnumerable<AnalysisRow>>> dynamicAnalysisRows,
            Expression<Func<INorrorelFilter>> dynamicAnalysisFilter,
            Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer,
            AnalysisRow selectedAnalysisRow)
        {
            DynamicConsolidatedCompositionRows = dynamicConsolidatedCompositionRows;
            DynamicConsolidatedCompositionFilter = dynamicConsolidatedCompositionFilter;
            SelectedConsolidatedCompositionRow = selectedConsolidatedCompositionRow;
            DynamicAnalysisRows = dynamicAnalysisRows;
            DynamicAnalysisFilter = dynamicAnalysisFilter;
            DynamicAnalysisSequencer = dynamicAnalysisSequencer;
            SelectedAnalysisRow = selectedAnalysisRow;
        }

        public Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> DynamicConsolidatedCompositionRows { get; }
        public Expression<Func<INorrorelFilter>> DynamicConsolidatedCompositionFilter { get; }
        /// <summary>
        /// Like SelectedCompositionRow above, captured once when the instance is built.
        /// </summary>
        public ConsolidatedCompositionRow SelectedConsolidatedCompositionRow { get; }
        public Expression<Func<IEnumerable<AnalysisRow>>> DynamicAnalysisRows { get; }
        public Expression<Func<INorrorelFilter>> DynamicAnalysisFilter { get; }
        public Expression<Func<INorrorelSequencer>> DynamicAnalysisSequencer { get; }
        public AnalysisRow SelectedAnalysisRow { get; }
    }
}
