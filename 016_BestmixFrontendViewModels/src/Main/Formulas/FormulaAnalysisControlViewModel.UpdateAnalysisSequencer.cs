using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel,
    IHasEntity, IHasNutrientSelectionTable,
    IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    // #####
    // ANALYSIS CONTEXT METHODS
    // #####

    public async Task<NorrorelSequencer<AnalysisRow, int>> UpdateAnalysisSequencer(AnalysisRowCollection analysis,
        NorrorelSequencer<AnalysisRow, int> analysisContextSequencer, List<int> nutrientWithConstraintsSequence)
    {
        // Without initialization or an analysis, the sequencer passed in is returned as it was, so
        // callers can always assign the result back.
        if (this.Initialized && analysis is not null)
        {
            // Determine what the nutrients with constraints are.
            var analysisContextNutrientSequence = this.GetNutrientsWithConstraintsSequence(analysis);

            // See if the analysis context and the current context has changed.
            var updateAnalysisContext = nutrientWithConstraintsSequence.IsNullOrEmpty() ||
                analysisContextNutrientSequence.Count != nutrientWithConstraintsSequence.Count ||
                nutrientWithConstraintsSequence.Except(analysisContextNutrientSequence).Any();

            // Update the analysis context
            if (updateAnalysisContext)
            {
                // Setup the default nutrient sequence of this analysis
                NutrientSelectionValueCollection? defaultNutrientSelectionTableValues = null;
                // The value -1 is passed on as it stands when a template has no selection table
                // yet. Otherwise the formula's animal type is used.
                int? animalTypeIdOverride;
                if (this.FormulaRelatedTemplate is not null &&
                    this.NutrientSelectionTable is null)
                {
                    // If the nutrient selection table is null, on a template, no record has been retrieved yet
                    // In this case there is a requirement to show all possible nutrients required (to set constraints on)
                    animalTypeIdOverride = -1;
                    // An empty, non-null collection is set here, but the sequence below still
                    // comes from all sequenced nutrients, because that branch checks only whether
                    // NutrientSelectionTable is null.
                    defaultNutrientSelectionTableValues = new NutrientSelectionValueCollection();
                }
                else
                {
                    // Get the animaltype ID from the formula
                    animalTypeIdOverride = this.Formula.AnimalTypeId;

                    // Define the nutrientSelectionTableId
                    var nutrientSelectionTableId = (this.NutrientSelectionTable?.Id) ?? (this.FormulaRelatedTemplate is not null
                        ? null
                        : this.WorkingDataSet.NutrientSelectionTableId);

                    // With no table id the values stay null. If NutrientSelectionTable is set, the
                    // sequencer is then built from an empty id list.
                    if (nutrientSelectionTableId is not null)
                    {
                        // The cached id and collection are always written together below, so a
                        // matching id means the stored collection belongs to this table. Both
                        // analysis methods share this cache.
                        if (nutrientSelectionTableId == this._nutrientSelectionTableId)
                        {
                            // Reuse existing collection:
                            defaultNutrientSelectionTableValues = this._nutrientSelectionValueCollection;
                        }
                        else
                        {
                            // Load the default nutrient selection table
                            this._nutrientSelectionTableId = nutrientSelectionTableId;

                            // Check if we can use a preloaded task copy:
                            NutrientSelectionTable? defaultNutrientSelectionTable = null;
                            // The preloaded task is awaited only when it was started for this same
                            // table id. A task that completes with null falls through to the
                            // domain object cache.
                            if (nutrientSelectionTableId == this._defaultNutrientSelectionTableId &&
                                this._getNutrientSelectionTableTask is not null)
                            {
                                // Awaiting a task that has already completed returns its stored
                                // result, so this and the ingoing method can both await it.
                                defaultNutrientSelectionTable = await this._getNutrientSelectionTableTask;
                            }

                            // The id is written to the cache field before these awaits. A call
                            // that arrives during an await with the same id will take the reuse
                            // branch and read the collection as it was before this load.
                            defaultNutrientSelectionTable ??= await ApplicationServices.SharedBusinessServices.DomainObjectCache
                                .Cache<NutrientSelectionTable>(nutrientSelectionTableId.Value, true);

                            // Set the default nutrient selection table
                            defaultNutrientSelectionTableValues = this._nutrientSelectionValueCollection = defaultNutrientSelectionTable.NutrientSelectionValues;
                        }
                    }
                }

                // Determine an analysisContext variable to create a sequencer
                nutrientWithConstraintsSequence = analysisContextNutrientSequence;
                // A table that yields no values leaves this list empty, and the sequencer is built
                // with no ids.
                var sequenceIds = new List<int>();

                // repopulate the table:
                if (this.NutrientSelectionTable == null)
                {
                    // With no selection table, every sequenced nutrient is shown, so all of them
                    // can receive constraints. Any table values loaded above are not used here.
                    sequenceIds = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds(true);
                }
                else if (defaultNutrientSelectionTableValues != null)
                {
                    // The ids come from the table values for the chosen animal type, given the
                    // nutrients that currently carry constraints.
                    sequenceIds = defaultNutrientSelectionTableValues.GetNutrientSequenceForAnimalTypeWithType(
                        animalTypeIdOverride, nutrientWithConstraintsSequence);
                }

                // Instantiate the sequencer with the sequence ids
                analysisContextSequencer = new(x => x.SequenceId, sequenceIds, null, true);
            }
        }

        // The rebuild test compares counts and set membership only. For example, [1, 2] against
        // [2, 1] gives no rebuild, and neither does [1, 1] against [1, 2], because Except removes
        // duplicates.
        return analysisContextSequencer;
    }

    /// <summary>
    /// Same flow as UpdateAnalysisSequencer, for ingoing analysis rows. Keep the two methods in
    /// step when either one changes.
    /// </summary>
    public async Task<NorrorelSequencer<IngoingAnalysisRow, int>> UpdateIngoingAnalysisSequencer(IngoingAnalysisRowCollection analysis,
        NorrorelSequencer<IngoingAnalysisRow, int> analysisContextSequencer, List<int> nutrientWithConstraintsSequence)
    {
        // Without initialization or an analysis, the sequencer passed in is returned unchanged.
        if (this.Initialized && analysis is not null)
        {
            // Determine what the nutrients with constraints are.
            var analysisContextNutrientSequence = this.GetNutrientsWithConstraintsSequence(analysis);

            // See if the analysis context and the current context has changed.
            var updateAnalysisContext = nutrientWithConstraintsSequence.IsNullOrEmpty() ||
                analysisContextNutrientSequence.Count != nutrientWithConstraintsSequence.Count ||
                nutrientWithConstraintsSequence.Except(analysisContextNutrientSequence).Any();

            // Update the analysis context
            if (updateAnalysisContext)
            {
                // Setup the default nutrient sequence of this analysis
                NutrientSelectionValueCollection? defaultNutrientSelectionTableValues = null;
                // The value -1 is used only for a template that has no selection table yet.
                int? animalTypeIdOverride;
                if (this.FormulaRelatedTemplate is not null &&
                    this.NutrientSelectionTable is null)
                {
                    // If the nutrient selection table is null, on a template, no record has been retrieved yet
                    // In this case there is a requirement to show all possible nutrients required (to set constraints on)
                    animalTypeIdOverride = -1;
                    // This empty collection is not read for the sequence, because
                    // NutrientSelectionTable is null and the all-nutrients branch below runs.
                    defaultNutrientSelectionTableValues = new NutrientSelectionValueCollection();
                }
                else
                {
                    // Get the animaltype ID from the formula
                    animalTypeIdOverride = this.Formula.AnimalTypeId;

                    // Define the nutrientSelectionTableId
                    var nutrientSelectionTableId = (this.NutrientSelectionTable?.Id) ?? (this.FormulaRelatedTemplate is not null
                        ? null
                        : this.WorkingDataSet.NutrientSelectionTableId);

                    // With no table id, no values are loaded.
                    if (nutrientSelectionTableId is not null)
                    {
                        // The id and collection fields are shared with the analysis method, so a
                        // table loaded there is reused here.
                        if (nutrientSelectionTableId == this._nutrientSelectionTableId)
                        {
                            // Reuse existing collection:
                            defaultNutrientSelectionTableValues = this._nutrientSelectionValueCollection;
                        }
                        else
                        {
                            // Load the default nutrient selection table
                            this._nutrientSelectionTableId = nutrientSelectionTableId;

                            // Check if we can use a preloaded task copy:
                            NutrientSelectionTable? defaultNutrientSelectionTable = null;
                            // The preloaded task is used only when its table id matches. A null
                            // result falls through to the cache.
                            if (nutrientSelectionTableId == this._defaultNutrientSelectionTableId &&
                                this._getNutrientSelectionTableTask is not null)
                            {
                                // The completed task can be awaited again without loading the
                                // table a second time.
                                defaultNutrientSelectionTable = await this._getNutrientSelectionTableTask;
                            }

                            // The id field is already set before this await, so a call that
                            // overlaps with it and has the same id reads the earlier collection.
                            defaultNutrientSelectionTable ??= await ApplicationServices.SharedBusinessServices.DomainObjectCache
                                .Cache<NutrientSelectionTable>(nutrientSelectionTableId.Value, true);

                            // Set the default nutrient selection table
                            defaultNutrientSelectionTableValues = this._nutrientSelectionValueCollection = defaultNutrientSelectionTable.NutrientSelectionValues;
                        }
                    }
                }

                // Determine an analysisContext variable to create a sequencer
                nutrientWithConstraintsSequence = analysisContextNutrientSequence;
                // This list stays empty when a table is set but yields no values.
                var sequenceIds = new List<int>();

                // repopulate the table:
                if (this.NutrientSelectionTable == null)
                {
                    // With no selection table, all sequenced nutrients are listed.
                    sequenceIds = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds(true);
                }
                else if (defaultNutrientSelectionTableValues != null)
                {
                    // The order comes from the table values for the animal type and the nutrients
                    // that carry constraints.
                    sequenceIds = defaultNutrientSelectionTableValues.GetNutrientSequenceForAnimalTypeWithType(
                        animalTypeIdOverride, nutrientWithConstraintsSequence);
                }

                // Instantiate the sequencer with the sequence ids
                analysisContextSequencer = new(x => x.SequenceId, sequenceIds, null, true);
            }
        }

        // Order changes alone do not rebuild the sequencer. The test looks only at count and
        // membership.
        return analysisContextSequencer;
    }
}
