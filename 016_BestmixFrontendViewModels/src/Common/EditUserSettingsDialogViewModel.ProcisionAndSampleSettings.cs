/*
 * Lets the user edit settings in a dialog, grouped as ration project equations, production order
 * composition view, default constraint type, default lot analysis, snapshots, and ingredient and
 * sample options. For most groups a Create method reads the stored setting, falls back to a
 * default when the key has no value, and builds a form bound to this view model. Field callbacks
 * then update the backing properties, and the matching Apply method writes those properties back
 * under the same key. Booleans and ids are stored as JSON, while option names are stored as plain
 * strings.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings.Data;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;

namespace Bestmix.Frontend.ViewModels.Common
{
	public partial class EditUserSettingsDialogViewModel : DialogViewModelBase,
		ICanConfirm, ICanCancel
	{
		/// <summary>
		/// The method awaits a completed task only so that it fits the async callback shape. A null
		/// language clears the interface language code on the edited data set.
		/// </summary>
		private async Task UiLanguageChanged(UiLanguage o)
		{
			await Task.CompletedTask;
			CurrentUiLanguage = o;
			WdsEdit.InterfaceLanguageCode = CurrentUiLanguage?.Code;
		}

		public bool RationProjectAutomaticRunEquation
		{
			get => _rationProjectAutomaticRunEquation;
			set
			{
				// Assigning an equal value raises no change notification, so bound forms are not
				// refreshed for nothing.
				if (_rationProjectAutomaticRunEquation == value)
				{
					return;
				}

				_rationProjectAutomaticRunEquation = value;
				OnPropertyChanged(nameof(RationProjectAutomaticRunEquation));
			}
		}

		public void CreateRationProjectEquationsContext()
		{
			// If the key is missing or holds JSON null, automatic equations default to off.
			RationProjectAutomaticRunEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRationProject_AutomaticEquation.Name).FromJson<bool?>() ?? false;

			var form = new NorrorelFormContext<EditUserSettingsDialogViewModel>();

			form.AddFieldCheckBox(BestmixToken.Field_AutomaticRunRationProjectEquation, x => x.RationProjectAutomaticRunEquation, AutomaticRunRationProjectEquationChanged);

			// Binding the form to this view model lets the field's property expression read and
			// write RationProjectAutomaticRunEquation directly.
			form.Entity = this;
			form.LabelWidth = 250;

			RationProjectEquationsForm = form;
		}

		public void ApplyRationProjectAutomaticEquationSettings()
		{
			// The value is stored as JSON, so it reads back through FromJson<bool?> in
			// CreateRationProjectEquationsContext.
			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsRationProject_AutomaticEquation.Name, RationProjectAutomaticRunEquation.ToJson()
			);
		}

		/// <summary>
		/// This is the checkbox callback; it copies the new state into the property that
		/// ApplyRationProjectAutomaticEquationSettings later saves.
		/// </summary>
		private Task AutomaticRunRationProjectEquationChanged(bool arg)
		{
			RationProjectAutomaticRunEquation = arg;
			return Task.CompletedTask;
		}

		/// <summary>
		/// This only changes the in-memory choice; nothing is stored until
		/// ApplyChangeProductionOrderCompositionView runs.
		/// </summary>
		public void SwitchProductionOrderCompositionToggleView(HasCompositionToggleView view)
		{
			ProductionOrderCompositionToggleView = view;
		}
	
		public void ApplyChangeProductionOrderCompositionView()
		{
			// The enum is saved as its integer value, serialized to JSON, not as its name.
			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsProductionOrder_CompositionToggleView.Name, ((int)ProductionOrderCompositionToggleView).ToJson()
			);
		}


		public string ProcisionDefaultConstraintTypeName
		{
			get => _procisionDefaultConstraintTypeName;
			set
			{
				// Ordinal comparison means names differing only in letter case count as different
				// and raise a notification.
				if (string.Equals(_procisionDefaultConstraintTypeName, value, StringComparison.Ordinal))
				{
					return;
				}

				_procisionDefaultConstraintTypeName = value;
				OnPropertyChanged(nameof(ProcisionDefaultConstraintTypeName));
			}
		}

		private void ApplyProcisionDefaultConstraintTypes()
		{
			// The constraint type is stored as its plain name, not JSON, and must match a
			// DratavikVisualMaterialConstraintType name for the lookup to show it.
			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsProductionOrder_DefaultConstraintTypeName.Name, ProcisionDefaultConstraintTypeName
			);
		}

		private void ApplyProcisionDefaultAnalysisOnLotOverview()
		{
			// A cleared selection stores null through the null-conditional call instead of a JSON
			// number.
			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsLot_DefaultAnalysisOnLotOverview.Name, NutrientSelectionTableId?.ToJson()
			);

			// The analysis base is stored as its plain name;
			// ProcisionDefaultAnalysisOnLotOverviewChanged sets it to null when the table
			// selection is cleared.
			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsLot_AnalysisBase.Name, AnalysisBaseName
			);
		}
	
		public void CreateProcisionDefaultConstraintTypeFormContext()
		{
			// When nothing is stored, the form starts with the Amount constraint type preselected.
			ProcisionDefaultConstraintTypeName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_DefaultConstraintTypeName.Name) ??
			                                     DratavikVisualMaterialConstraintType.Amount.Name;

			var constraintTypes = DratavikVisualMaterialConstraintType.GetAll();

			var form = new NorrorelFormContext<EditUserSettingsDialogViewModel>();

			form.AddFieldTitle(BestmixToken.UiLabel_DefaultConstraintTypeForAddedPOMaterials);
			// The lookup lists every constraint type and binds the selected one by name to
			// ProcisionDefaultConstraintTypeName.
			form.AddFieldEnumLookup(BestmixToken.Field_Default,
				x => x.ProcisionDefaultConstraintTypeName, constraintTypes, ProcisionDefaultConstraintTypeChanged, DisplayWidth.Auto
			);

			form.Entity = this;
			form.LabelWidth = 250;

			ProcisionDefaultConstraintTypeForm = form;
		}

		public async Task CreateProcisionDefaultAnalysisOnLotOverviewContext()
		{
			// The stored id is parsed as a numeric int; the cast yields a nullable int so that an
			// unset setting stays null.
			NutrientSelectionTableId = (int?)UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsLot_DefaultAnalysisOnLotOverview.Name)
				.FromJson(NorrorelDataType.NumericInt);
			AnalysisBaseName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsLot_AnalysisBase.Name);

			var ctx = new NorrorelFormContext<EditUserSettingsDialogViewModel>();

			ctx.AddFieldTitle(BestmixToken.UiLabel_DefaultAnalysisOnLotOverview);
			// Validation stays enabled on this form, because the analysis base field below can
			// become required.
			ctx.NoValidationRequired = false;

			// Building the lookup grid is asynchronous, which is why this Create method returns a
			// Task while the others do not.
			var nutrientSelectionTableGrid =
				await CommonGridContexts.CreateGridContextForLookupEdit<ListNutrientSelectionTable>();
			// Tables the current user is blocked from by security are hidden, so they cannot be
			// picked as the default.
			nutrientSelectionTableGrid.HideEntitiesBlockedBySecurity = true;

			// The lookup binds to NutrientSelectionTable, and user edits go through
			// ProcisionDefaultAnalysisOnLotOverviewChanged, which keeps NutrientSelectionTableId
			// in step. The attached command opens an information dialog about this field.
			ctx.AddFieldLookupedit(BestmixToken.Field_NutrientSelectionTable,
				x => x.NutrientSelectionTable,
				nutrientSelectionTableGrid, DisplayWidth.Auto, onFieldUserEdited: ProcisionDefaultAnalysisOnLotOverviewChanged
			).WithInformationTokenDialogCommand(
				FieldInformationDialogViewModel
					.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_NutrientSelectionTable),
						BestmixToken.UiLabel_NutrientSelectionTable_Info, this));

			// The analysis base is shown and required only while IsNutrientSelectionTableSelected
			// is true, so it cannot be demanded without a chosen table.
			ctx.AddFieldEnumLookup(BestmixToken.Field_AnalysisBase,
				x => x.AnalysisBaseName, BestmixAnalysisBase.GetAll(), ProcisionAnalysisBaseChanged, DisplayWidth.Auto
			)
			.WithDynamicIsVisible(() => IsNutrientSelectionTableSelected)
			.WithDynamicIsRequired(() => IsNutrientSelectionTableSelected);

			ctx.Entity = this;
			ctx.LabelWidth = 250;

			ProcisionDefaultAnalysisOnLotOverview = ctx;
		}

		private Task ProcisionAnalysisBaseChanged(string arg)
		{
			AnalysisBaseName = arg;
			return Task.CompletedTask;
		}

		private Task ProcisionDefaultAnalysisOnLotOverviewChanged(ListNutrientSelectionTable arg)
		{
			// Clearing the table also clears the analysis base, so a base left over from an
			// earlier choice is not saved with no table.
			if (arg == null)
			{
				AnalysisBaseName = null;
			}

			NutrientSelectionTableId = arg?.Id;
			return Task.CompletedTask;
		}
		
		private Task ProcisionDefaultConstraintTypeChanged(string arg)
		{
			ProcisionDefaultConstraintTypeName = arg;
			return Task.CompletedTask;
		}
		public bool ProcisionTakeSnapshotAutomatically
		{
			get => _procisionTakeSnapshotAutomatically;
			set
			{
				if (_procisionTakeSnapshotAutomatically == value)
				{
					return;
				}

				_procisionTakeSnapshotAutomatically = value;
				OnPropertyChanged(nameof(ProcisionTakeSnapshotAutomatically));
			}
		}

		public void CreateProcisionTakeSnapshotAutomaticallyContext()
		{
			// Unlike the equations flag, automatic snapshots default to on when no value is
			// stored.
			ProcisionTakeSnapshotAutomatically = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_TakeSnapshotAutomatically.Name).FromJson<bool?>() ?? true;

			var form = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
			form.AddFieldTitle(BestmixToken.UiLabel_Snapshot);
			// The checkbox uses an inline callback in place of a named handler; it has the same
			// effect as the named handlers above.
			form.AddFieldCheckBox(BestmixToken.Field_AutomaticallyTakeSnapshot, x => x.ProcisionTakeSnapshotAutomatically, arg =>
			{
				ProcisionTakeSnapshotAutomatically = arg;
				return Task.CompletedTask;
			});
			

			form.Entity = this;
			form.LabelWidth = 250;

			ProcisionTakeSnapshotAutomaticallyForm = form;
		}

		public void ApplyProcisionTakeAutomaticallySnapshotSettings()
		{
			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsProductionOrder_TakeSnapshotAutomatically.Name, ProcisionTakeSnapshotAutomatically.ToJson()
			);
		}
		/// <summary>
		/// Holds the name of a show-analysis-values option, compared ordinally like the other name
		/// properties.
		/// </summary>
		public string SampleShowAnalysisValuesName
		{
			get => _sampleShowAnalysisValuesName;
			set
			{
				if (string.Equals(_sampleShowAnalysisValuesName, value, StringComparison.Ordinal))
				{
					return;
				}

				_sampleShowAnalysisValuesName = value;
				OnPropertyChanged(nameof(SampleShowAnalysisValuesName));
			}
		}
		public void CreateSampleShowAnalysisValueContext()
		{
			// The sample view defaults to the OnProductAndDm option when no name is stored.
			SampleShowAnalysisValuesName = UserSettingsService.Data.GetValueForKey(
				UserSettingKey.UserSettingsSample_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;

			var form = new NorrorelFormContext<EditUserSettingsDialogViewModel>();

			var options = BestmixShowAnalysisValues.GetAll();

			// The lookup offers every show-analysis-values option, with a small display width.
			form.AddFieldEnumLookup(BestmixToken.UiLabel_ShowAnalysisValues, x => x.SampleShowAnalysisValuesName
				, options, SampleShowAnalysisValuesChanged, DisplayWidth.Small
			);

			form.Entity = this;

			SampleShowAnalysisValueForm = form;
		}

		private async Task SampleShowAnalysisValuesChanged(string arg)
		{
			await Task.CompletedTask;
			// The chosen name is looked up again among the known options; if the lookup finds
			// none, the property becomes null.
			SampleShowAnalysisValuesName = BestmixShowAnalysisValues.GetByName(arg)?.Name;
		}

		/// <summary>
		/// Ingredient and sample settings are saved together: the two option names as plain
		/// strings, and the two site-specific flags as JSON booleans.
		/// </summary>
		public void ApplyIngredientAndSampleSettings()
		{
			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name, IngredientShowAnalysisValuesName
			);

			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsSample_ShowAnalysisValuesName.Name, SampleShowAnalysisValuesName
			);

			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific.Name, SaveAnalysisSiteSpecific.ToJson()
			);

			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific.Name, SavePricesSiteSpecific.ToJson()
			);
		}


		public void ApplyIngredientEquationsSettings()
		{

			// These three values are serialized with ToJson, so their readers must parse them as
			// JSON.
			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name, EquationsAlwaysExcecute.ToJson()
			);

			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsIngredient_EquationsShowIntermediateScreen.Name, ShowIntermediateScreen.ToJson()
			);

			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsIngredient_EquationId.Name, AlternativeEquationId.ToJson()
			);
		}

		public void ApplyIngredientFilterSettings()
		{
			// Both filter flags are stored as JSON booleans under their own ingredient keys.
			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsIngredient_ApplySiteAvailabilityFilter.Name, ApplySiteAvailabilityFilter.ToJson()
			);

			UserSettingsService.Data.SetValueForKey(
				UserSettingKey.UserSettingsIngredient_UseNameSystems.Name, UseNameSystems.ToJson()
			);
		}

		public void NavigateToNorrorel(string link)
		{
			// The link is handed directly to the process starter, with no check in this method.
			NorrorelProcess.Start(link);
		}

		public override Task Cleanup()
		{
			// The working data set validator is disposed before the base cleanup runs.
			_workingDataSetValidator.Dispose();
			return base.Cleanup();
		}
	}
}
