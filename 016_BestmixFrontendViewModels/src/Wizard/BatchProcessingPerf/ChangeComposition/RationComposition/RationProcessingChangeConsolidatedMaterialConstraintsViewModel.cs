/*
 * Wizard step view model that edits consolidated material constraints across several selected
 * rations. Row loading, constraint-type changes, value edits and saving all go through one
 * consolidated composition helper. The shared state supplies the concentrate type, the ingredient
 * whose constraints are used, and the translation helpers. After each load, the three grid views
 * are replaced together. Closing is blocked while the finisher is being switched.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Bestmix.Domain.NorrorelEnums;
using System.Collections.Generic;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition
{
    public class RationProcessingChangeConsolidatedMaterialConstraintsViewModel : RationProcessingChangeCompositionViewModel, IWizardDynamicFinisher
    {
        private readonly BatchProcessingRationChangeConsolidatedCompositionHelper _changeConsolidatedCompositionHelper;
        /// <summary>
        /// Set while the wizard switches its finisher; CanClose reads it and refuses to close
        /// during that time.
        /// </summary>
        private bool _isSwitchingFinisher;

        public bool IsSwitchingFinisher
        {
            get => _isSwitchingFinisher;
            set
            {
                // Assigning an equal value returns early, so bound views get no redundant change
                // notification.
                if (_isSwitchingFinisher == value)
                {
                    return;
                }
                _isSwitchingFinisher = value;
                OnPropertyChanged(nameof(IsSwitchingFinisher));
            }
        }

        public RationProcessingChangeConsolidatedMaterialConstraintsViewModel(
            IFormulaChangeCompositionSharedState sharedState,
            BatchProcessingRationChangeConsolidatedCompositionHelper changeConsolidatedCompositionHelper) : base(sharedState)
        {
            _changeConsolidatedCompositionHelper = changeConsolidatedCompositionHelper;
        }

        /// <summary>
        /// Both delegates point at the helper's consolidated methods, so this step's
        /// constraint-type and value edits go to the consolidated helper.
        /// </summary>
        protected override System.Action<int, NorrorelTypedId, string> SetMaterialConstraintType => _changeConsolidatedCompositionHelper.SetConsolidatedMaterialConstraintType;

        protected override System.Func<string, List<RowCellValue>, Task> SetFormulaMaterialValueTask => _changeConsolidatedCompositionHelper.SetFormulaConsolidatedConstraintValueTask;

        protected override async Task GetBatchProcessingRows()
        {
            // The concentrate type is looked up by name from the string held in the shared state.
            var data = await _changeConsolidatedCompositionHelper.GetRationConsolidatedCompositionRows(
                SelectedMaterialTypedIds,
                SelectedRations,
                BestmixConcentratedRationType.GetByName(_sharedState.ConcentrateRationCompositionType),
                _sharedState.UseConstraintsOfIngredientId,
                _sharedState.FormulaTranslatedEnumHelper,
                _sharedState.FormulaTranslatedInPercentEnumHelper);
            // All three views are taken from the same helper result, so the per-material,
            // per-ration and combined grids reflect one load.
            ViewPerMaterialRows = data.ValuesByMaterialsRows;
            ViewPerRationRows = data.ValuesByRationsRows;
            ViewPerRationAndMaterialRows = data.ValuesByRationsAndMaterialsRows;
        }

        public override async Task<bool> Save()
        {
            // The helper's boolean outcome is returned unchanged as the step's save result.
            return await _changeConsolidatedCompositionHelper.SaveChanges();
        }

        public override Task<bool> CanClose()
        {
            // While a finisher switch is under way, closing is refused outright without consulting
            // the base check.
            return IsSwitchingFinisher ? Task.FromResult(false) : base.CanClose();
        }
    }
}
