/*
 * Fixes the options for one production-order optimization run at construction. These are the
 * sub-optimal setting, the constraints that must not be relaxed, whether combination constraints
 * are ignored overall or only for listed orders, and whether orders are handled one by one.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Solver;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrdersOptimizerSettings
{
    public ProductionOrdersOptimizerSettings(SubOptimal subOptimal, List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints = null, bool ignoreCombinationConstraints = false, HashSet<int> productionOrderIdsWithIgnoredCombinationConstraints = null, bool oneByOne = false)
    {
        SubOptimal = subOptimal;
        FormulaNoRelaxConstraints = formulaNoRelaxConstraints;
        IgnoreCombinationConstraints = ignoreCombinationConstraints;
        // A null set becomes an empty one, so membership checks never meet null.
        // FormulaNoRelaxConstraints gets no such default and can stay null.
        ProductionOrderIdsWithIgnoredCombinationConstraints = productionOrderIdsWithIgnoredCombinationConstraints ?? new HashSet<int>();
        OneByOne = oneByOne;
    }

    public SubOptimal SubOptimal { get; }

    public List<FormulaNoRelaxConstraint> FormulaNoRelaxConstraints { get; }
    
    public bool IgnoreCombinationConstraints { get; }

    public HashSet<int> ProductionOrderIdsWithIgnoredCombinationConstraints { get; }
    
    public bool OneByOne { get; }
}
