/*
 * Configures an optimization run over a production order project: the solver kind, whether to
 * initialize, the production rules, a SubOptimal setting and two optional switches.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectOptimizeArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectOptimizeArg"/> class.
    /// </summary>
    public ProductionOrderProjectOptimizeArg(SolverKind solverKind, bool initialize, List<ProductionRule> productionRules, SubOptimal subOptimal, bool ignoreCombinationConstraint = false, bool oneByOne = false)
    {
        this.SolverKind = solverKind;
        this.Initialize = initialize;
        // Only the rule list is null-checked, and an empty list is allowed.
        this.ProductionRules = productionRules ?? throw new ArgumentNullException(nameof(productionRules));
        this.SubOptimal = subOptimal;
        // The two optional switches default to false when omitted; unlike the other properties,
        // they have public setters, so callers can flip them after construction.
        this.IgnoreCombinationConstraint = ignoreCombinationConstraint;
        this.OneByOne = oneByOne;
    }

    #endregion Constructors

    #region Properties

    public SolverKind SolverKind { get; }
    public bool Initialize { get; }
    public List<ProductionRule> ProductionRules { get; }
    public SubOptimal SubOptimal { get; }
    public bool IgnoreCombinationConstraint { get; set; }
    public bool OneByOne { get; set; }

    #endregion Properties
}
