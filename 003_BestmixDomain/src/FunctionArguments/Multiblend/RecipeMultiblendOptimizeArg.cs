/*
 * Holds the settings for one optimize call: the solver kinds for single-blend and multiblend,
 * parallel and one-by-one execution, a solver options string, whether redundant fixed quadratic
 * constraints are removed, and the optimization type, which is Standard when omitted.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public sealed class RecipeMultiblendOptimizeArg:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizeArg(SolverKind solverKindSingleblend, SolverKind solverKindMultiblend, bool inParallel, bool oneByOne, string optimizationSolverOptions, bool removeRedundantFixedQuadraticConstraints, OptimizationType optimizationType = OptimizationType.Standard)
        {
            SolverKindSingleblend = solverKindSingleblend;
            SolverKindMultiblend = solverKindMultiblend;
            InParallel = inParallel;
            OneByOne = oneByOne;
            OptimizationSolverOptions = optimizationSolverOptions;
            RemoveRedundantFixedQuadraticConstraints = removeRedundantFixedQuadraticConstraints;
            OptimizationType = optimizationType;
            // SubOptimal, IgnoreBinAllocation and IgnorePriorityRule have no constructor
            // parameter. They start false and, like OneByOne, can only be changed through their
            // setters after construction.
            SubOptimal = false;
            IgnoreBinAllocation = false;
            IgnorePriorityRule = false;
        }
        
        public SolverKind SolverKindSingleblend { get; }
        public SolverKind SolverKindMultiblend { get; }
        public bool InParallel { get; }
        public bool OneByOne { get; set; }
        public string OptimizationSolverOptions { get; }
        public bool RemoveRedundantFixedQuadraticConstraints { get; }
        public OptimizationType OptimizationType { get; }
        public bool SubOptimal { get; set; }
        public bool IgnoreBinAllocation { get; set; }
        public bool IgnorePriorityRule { get; set; }
    }
}
