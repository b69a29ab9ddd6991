/*
 * Wizard step view model that edits material constraints per ration across a batch of selected
 * rations. Before loading rows, it reads three default constraint types from user settings: one
 * for base materials, one for concentrates and one for percentual rations. It passes these
 * defaults to the composition helper along with the selected materials, the selected rations and
 * the shared-state options. Constraint-type changes, value edits and saving are routed to the same
 * helper. Closing is blocked while the finisher is being switched.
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
    public class RationProcessingChangeMaterialConstraintsViewModel : RationProcessingChangeCompositionViewModel, IWizardDynamicFinisher
    {
        private readonly BatchProcessingRationChangeCompositionHelper _changeCompositionHelper;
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

        public RationProcessingChangeMaterialConstraintsViewModel(IFormulaChangeCompositionSharedState sharedState, BatchProcessingRationChangeCompositionHelper changeCompositionHelper) : base(sharedState)
        {
            _changeCompositionHelper = changeCompositionHelper;
        }

        /// <summary>
        /// Both delegates point at the non-consolidated helper methods, so this step's edits reach
        /// the per-material composition helper.
        /// </summary>
        protected override System.Action<int, NorrorelTypedId, string> SetMaterialConstraintType => _changeCompositionHelper.SetMaterialConstraintType;

        protected override System.Func<string, List<RowCellValue>, Task> SetFormulaMaterialValueTask => _changeCompositionHelper.SetFormulaMaterialValueTask;

        protected override async Task GetBatchProcessingRows()
        {
            // Each default falls back to a fixed type only when the lookup returns null: Absolute
            // for base materials, AmountConcentrate for concentrates and Amount for percentual
            // rations. For example, with no concentrate setting stored, the name of
            // AmountConcentrate is passed on.
            var userSettingDefaultConstraintTypeMaterialBase = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name) ?? BestmixFormulaMaterialConstraintType.Absolute.Name;
            var userSettingDefaultConstraintTypeConcentrate = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name) ?? BestmixFormulaMaterialConstraintType.AmountConcentrate.Name;
            var userSettingDefaultConstraintTypePercentage = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name) ?? BestmixFormulaMaterialConstraintType.Amount.Name;
            // The concentrate type is resolved by name from the shared state before the call.
            var data = await _changeCompositionHelper.GetRationCompositionRows(userSettingDefaultConstraintTypeMaterialBase,
                userSettingDefaultConstraintTypeConcentrate, userSettingDefaultConstraintTypePercentage, SelectedMaterialTypedIds,
                SelectedRations, BestmixConcentratedRationType.GetByName(_sharedState.ConcentrateRationCompositionType),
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
            // The helper is called with true, and its boolean outcome is returned as the step's
            // save result.
            return await _changeCompositionHelper.SaveChanges(true);
        }

        public override Task<bool> CanClose()
        {
            // While a finisher switch is under way, closing is refused outright without consulting
            // the base check.
            return IsSwitchingFinisher ? Task.FromResult(false) : base.CanClose();
        }
    }
}
