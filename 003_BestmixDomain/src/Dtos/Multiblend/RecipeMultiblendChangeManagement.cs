/*
 * Groups the trackers for project changes, recipe changes, project phase and solver status. The
 * three reset methods clear nested subsets of them.
 */
using Bestmix.Domain.Enums;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Domain.Trackers.Multiblend;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendChangeManagement
    {
        public RecipeMultiblendChangeManagement()
        {
            this.ProjectChanges = new FormulaProjectChangesTracker();
            this.RecipeChanges = new FormulaChangesTracker();
            this.ProjectPhase = new FormulaProjectPhaseTracker();
            this.SolverStatus = new MultiblendSolverStatusTracker();
        }

        public FormulaProjectChangesTracker ProjectChanges { get; }
        public FormulaChangesTracker RecipeChanges { get; }
        public FormulaProjectPhaseTracker ProjectPhase { get; }
        public MultiblendSolverStatusTracker SolverStatus { get; }

        public void Reset()
        {
            this.ProjectChanges.Reset();
            // A full reset is the project-change reset plus everything the dimension-change reset
            // clears.
            this.ResetAfterDimensionChange();
        }

        public void ResetAfterDimensionChange()
        {
            this.RecipeChanges.Reset();
            // ClearDirty receives DataNotInSync for the phase and NotOptimized for the solver
            // status.
            this.ProjectPhase.ClearDirty(FormulaProjectPhase.DataNotInSync);
            this.SolverStatus.ClearDirty(MultiblendSolverStatus.NotOptimized);
        }

        public void ResetAfterLoadResults()
        {
            // Only recipe changes are cleared here; project changes, phase and solver status keep
            // their state.
            this.RecipeChanges.Reset();
        }
    }
}
