/*
 * Wraps an ISolver and builds one model from sub-models. The constructor creates the solver's
 * model and applies the option text. Each CommitSubModel then pushes a sub-model's matrix into the
 * solver and merges its objective, columns, WithConstraint entries and integer flag here. Lookups
 * per main entity and mapped dimension group these lazily, priority terms are kept per such pair,
 * and Dispose clears the solver's model.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;
using System.Collections.Concurrent;

namespace Bestmix.Domain.Dtos.Solver;

public class SolverModel : IDisposable
{
    private readonly List<SolverColumn> _columns;
    /// <summary>
    /// Guards CommitSubModel only; the lazy lookups, Constraints and the priority terms are used
    /// without it.
    /// </summary>
    private readonly object _lock;
    /// <summary>
    /// Receives exceptions from the constructor and CommitSubModel. They are not rethrown, and with
    /// a null handler nothing sees them.
    /// </summary>
    private Action<Exception> _errorHandler;
    /// <summary>
    /// Built once, on the first lookup, from the columns committed by then. It is keyed (dimension,
    /// entity), the reverse of the WithConstraint grouping.
    /// </summary>
    private Dictionary<(int?, NorrorelTypedId), List<SolverColumn>> _columnsPerMainEntity;
    private Dictionary<(NorrorelTypedId, int?), List<WithConstraint>> _withConstraintsPerMainEntity;
    public ISolver Solver { get; }

    public SubOptimal SubOptimal { get; }

    public bool OptimizeMinPricePerRefNutr { get; }

    public ApplicationSettings ApplicationSettings { get; }

    public SolverTerm Objective { get; set; }

    /// <summary>
    /// Constraints built up row by row (name, coefficients, relation, target) before they are
    /// added to a sub-model's matrix, and the warnings met while building, each message once.
    /// </summary>
    public List<SolverConstraint> Constraints { get; } = new List<SolverConstraint>();

    /// <summary>
    /// Returns a fresh constraint without adding it to Constraints.
    /// </summary>
    public SolverConstraint CreateNewConstraint() => new SolverConstraint();

    public ConcurrentDictionary<string, InformationMessage> InformationMessages { get; } = new ConcurrentDictionary<string, InformationMessage>();

    public List<SolverColumn> ColumnsForMainEntity(int? mappedDimensionId, NorrorelTypedId mainEntityTypedId)
    {
        if (_columnsPerMainEntity == null)
        {
            _columnsPerMainEntity = _columns.GroupBy(x => (x.MappedDimensionId, x.MainEntityTypedId)).ToDictionary(x => x.Key, x => x.ToList());
        }

        // Example: columns under (1, F) and (null, F) form two groups, so asking for (null, F)
        // returns only the second. A miss returns a new list that is not stored.
        if (!_columnsPerMainEntity.TryGetValue((mappedDimensionId, mainEntityTypedId), out var materialTypes))
        {
            materialTypes = new List<SolverColumn>();
        }

        return materialTypes;
    }

    //Kan voor verschillende combinaties worden geroepen; voor dezelfde entity is het (dimensionId,mainentity) het zelfde
    public List<(List<(double, SolverVariable)>, List<(double, SolverVariable)>)> DeclarationPriorityTermsForEntity(int? mappedDimensionId, NorrorelTypedId mainEntityTypedId, bool add)
    {
        // With add, a factory that builds an empty list is supplied for the pair; without add, no
        // factory is given.
        if (add)
        {
            return _declarationPriorityTerms.GetOrAddValueForKey((mappedDimensionId, mainEntityTypedId),
                () => new List<(List<(double, SolverVariable)>, List<(double, SolverVariable)>)>());
        }

        return _declarationPriorityTerms.GetValueForKey((mappedDimensionId, mainEntityTypedId));
    }

    public List<SolverVariable> ProductionMinimaBinaries { get; set; }

    public List<WithConstraint> WithConstraint { get; }

    public List<WithConstraint> WithConstraintForMainEntity(NorrorelTypedId mainEntityTypedId, int? mappedDimensionId)
    {
        // Same build-once grouping, keyed entity first as in this method's parameters; a miss
        // returns an empty list that is not stored.
        if (_withConstraintsPerMainEntity == null)
        {
            _withConstraintsPerMainEntity = WithConstraint.GroupBy(x => (x.MainEntityTypedId, x.MappedDimensionId)).ToDictionary(x => x.Key, x => x.ToList());
        }

        if (!_withConstraintsPerMainEntity.TryGetValue((mainEntityTypedId, mappedDimensionId), out var withs))
        {
            withs = new List<WithConstraint>();
        }

        return withs;
    }

    /// <summary>
    /// Starts false and stays true once any committed sub-model reports integers.
    /// </summary>
    public bool HasInteger { get; private set; }

    /// <summary>
    /// Each commit overwrites it, so it holds the last committed sub-model's value.
    /// </summary>
    public double ObjectiveFactor { get; set; }
    public ConcurrentDictionary<SolverVariable, (int?, int, int, double, double)> OverlayPrices { get; set; }

    //per combinatie van dimensionid en main entity wordt het declaratie priority terms voor bericht 375 beoordeling bijgehouden per main entity; er kunnen meerdere prilist worden gemaakt per druppel en dus voor verschillende main entities
    private readonly Dictionary<(int?, NorrorelTypedId), List<(List<(double, SolverVariable)>, List<(double, SolverVariable)>)>> _declarationPriorityTerms = new();

    public SolverModel(ISolver solver, SubOptimal subOptimal, bool optimizeMinPricePerRefNutr, ApplicationSettings applicationSettings, Action<Exception> errorHandler, string optimizationSolverOptions = null)
    {
        // Any exception here goes to the handler and construction still returns; assignments after
        // the throwing step are skipped.
        try
        {
            _lock = new object();
            _errorHandler = errorHandler;
            Solver = solver;
            SubOptimal = subOptimal;
            OptimizeMinPricePerRefNutr = optimizeMinPricePerRefNutr;
            ApplicationSettings = applicationSettings;
            Solver.CreateModel();
            Solver.SetParameters(optimizationSolverOptions);
            _columns = new List<SolverColumn>();
            WithConstraint = new List<WithConstraint>();
            HasInteger = false;
        }
        catch (Exception e)
        {
            _errorHandler?.Invoke(e);
        }
    }

    public void CommitSubModel(SolverSubModel solverSubModel)
    {
        try
        {
            // Concurrent commits merge one at a time. If CommitMatrix throws, nothing else from
            // that sub-model is merged.
            lock (_lock)
            {
                Solver.CommitMatrix(solverSubModel.SolverMatrix);
                if (solverSubModel.Objective != null)
                {
                    if (Objective == null)
                    {
                        Objective = solverSubModel.Objective;
                    }
                    else
                    {
                        // SolverTerm.Add takes a ref, and a property can't be passed by ref, so
                        // the sum goes through a local.
                        var objective = Objective;
                        SolverTerm.Add(ref objective, solverSubModel.Objective);
                        Objective = objective;
                    }
                }

                // Entries added after a lazy lookup has been built don't appear in that lookup.
                _columns.AddRange(solverSubModel.Columns);
                WithConstraint.AddRange(solverSubModel.WithConstraint);
                HasInteger |= solverSubModel.HasInteger;
                ObjectiveFactor = solverSubModel.ObjectiveFactor;
            }
        }
        catch (Exception e)
        {
            _errorHandler?.Invoke(e);
        }
    }

    public void Dispose()
    {
        Solver.ClearModel();
    }
}
