/*
 * Holds one part of a solver model: its own matrix created from the parent model's solver, along
 * with its columns, objective term and factor, named binary variables, attached constraints and
 * error state. The sub-optimal settings come from the parent model at construction.
 * SubOptimalConstraint compares by value over all five of its members, and WithConstraint groups a
 * constraint response with its sensitivity for one main entity.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Domain.Dtos.Solver;

public class SolverSubModel : IDisposable {

    /// <summary>
    /// LP solver for minimization of objective.
    /// </summary>
    public ISolverMatrix SolverMatrix { get; private set; }

    /// <summary>
    /// One of more SolverColumns
    /// </summary>
    public List<SolverColumn> Columns { get; } = new List<SolverColumn>();

    /// <summary>
    /// The SolverVariable (column Id) that represents the value of the objective in the calculation result columns.
    /// </summary>
    public SolverTerm Objective { get; set; }


    /// <summary>
    /// Set by the constructor, where it defaults to 1.
    /// </summary>
    public double ObjectiveFactor { get; set; }

    public List<WithConstraint> WithConstraint { get; } = [];

    /// <summary>
    /// Binary solver variables looked up by string key.
    /// </summary>
    public Dictionary<string, SolverVariable> Binaries { get; } = new Dictionary<string, SolverVariable>();
    public bool KeepProductionMinimaBinaries { get; set; } = false;

    public bool HasInteger { get; set; }

    public SubOptimal SubOptimal { get; }


    public TokenWithParameters Error { get; set; }
    public bool CalculatedPrices { get; set; } = false;

    public NorrorelTypedId EntityTypedId { get; set; }


    /// <summary>
    /// Each construction creates a fresh matrix from the parent's solver, so every sub-model gets
    /// its own.
    /// </summary>
    public SolverSubModel(SolverModel solverModel, double objectiveFactor = 1){
        SubOptimal = solverModel.SubOptimal;
        SolverMatrix = solverModel.Solver.CreateMatrix();
        ObjectiveFactor = objectiveFactor;
    }

    public void Dispose(){
        // Only drops the matrix reference, so later reads of SolverMatrix return null.
        SolverMatrix = null;
    }

}

public class SubOptimalConstraint : IHasRelaxType, IHasDomainKeyConstraint{
    public NorrorelTypedId MainEntityTypedId { get; }

    public NorrorelTypedId EntityTypedId { get; }

    public RelaxType RelaxType { get; set; }

    public string ConstraintDetailInfo { get; }

    public string DomainKeyConstraint { get; }

    public SubOptimalConstraint(NorrorelTypedId mainEntityTypedId, NorrorelTypedId entityTypedId, RelaxType relaxType, string constraintDetailInfo, string domainKeyConstraint){
        MainEntityTypedId = mainEntityTypedId;
        EntityTypedId = entityTypedId;
        RelaxType = relaxType;
        ConstraintDetailInfo = constraintDetailInfo;
        DomainKeyConstraint = domainKeyConstraint;
    }

    /// <summary>
    /// Value equality over all five members; the reference check is a shortcut that runs after the
    /// type test.
    /// </summary>
    public override bool Equals(object obj){
        if(obj is not SubOptimalConstraint subOptimalConstraint){
            return false;
        }

        if(ReferenceEquals(subOptimalConstraint, this)){
            return true;
        }

        return Equals(MainEntityTypedId, subOptimalConstraint.MainEntityTypedId) && Equals(EntityTypedId, subOptimalConstraint.EntityTypedId) && RelaxType == subOptimalConstraint.RelaxType && (ConstraintDetailInfo == subOptimalConstraint.ConstraintDetailInfo && DomainKeyConstraint == subOptimalConstraint.DomainKeyConstraint);
    }

    /// <summary>
    /// A constant hash keeps equal instances hashing alike even though the settable RelaxType takes
    /// part in Equals, so every instance lands in one bucket and hashed lookups fall back to
    /// Equals.
    /// </summary>
    public override int GetHashCode() => 0;

}

/// <summary>
/// Records a constraint response and its sensitivity for a main entity, with an optional mapped
/// dimension id.
/// </summary>
public class WithConstraint{
    public NorrorelTypedId MainEntityTypedId { get; set; }

    public int? MappedDimensionId { get; set; }

    public ConstraintResponse ConstraintResponse { get; set; }

    public IHasRestrictionSensitivity RestrictionSensitivity { get; set; }
    public string ConstraintDetailInfo { get; set; }

}
