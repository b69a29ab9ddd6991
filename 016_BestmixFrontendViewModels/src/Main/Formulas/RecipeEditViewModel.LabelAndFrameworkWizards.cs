/*
 * Starts the recipe editor's label-creation, push-framework and pull-framework wizards, and builds
 * the combo contexts for recipe status and version. Each wizard method runs its checks in order,
 * shows a warning and returns at the first one that fails, and only then builds its pages around a
 * shared state object and opens the wizard. The push wizard first calls CanStartProcess, which
 * needs a saved recipe and resolves pending edits, possibly through RevertChanges. After a
 * successful pull, the composition, analysis, price comparison and controller notifications are
 * refreshed, and the material constraints are marked dirty.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;
using Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
	public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, ICanSaveAs
	{
		/// <summary>
		/// Backing field for IsCompareRecipeShown; when set true, the label wizard closes the
		/// compare dialog before it continues.
		/// </summary>
		private bool _isCompareRecipeShown;

		private bool _includedIngredientEdited;

		/// <summary>
		/// The setter returns early on an equal value, so PropertyChanged fires only on a real
		/// change.
		/// </summary>
		private bool IsCompareRecipeShown
		{
			get
			{
				return this._isCompareRecipeShown;
			}
			set
			{
				if (this._isCompareRecipeShown == value)
				{
					return;
				}
				this._isCompareRecipeShown = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsCompareRecipeShown)));
			}
		}

		private bool IncludedIngredientEdited
		{
			get
			{
				return this._includedIngredientEdited;
			}
			set
			{
				if (this._includedIngredientEdited == value)
				{
					return;
				}
				this._includedIngredientEdited = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IncludedIngredientEdited)));
			}
		}

		/// <summary>
		/// Object.Equals means assigning the same instance, or null over null, raises no
		/// notification.
		/// </summary>
		private CompareRecipeDialogViewModel? CompareRecipeDialog
		{
			get
			{
				return this._compareRecipeDialogViewModel;
			}
			set
			{
				if (global::System.Object.Equals(this._compareRecipeDialogViewModel, (object?)value))
				{
					return;
				}
				this._compareRecipeDialogViewModel = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompareRecipeDialog)));
			}
		}

		/// <summary>
		/// The checks run in a fixed order: edit rights, status setting, server label data, compare
		/// dialog close, 100% composition, optimization status, then the post-processing checks.
		/// The first failure ends the method before any wizard opens.
		/// </summary>
		private async Task ShowCreateLabelWizard()
		{
			if (!HasAccessUpdate || base.IsViewMode)
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_CannotCreateRecipeLabelsViewMode, BestmixToken.Button_CreateRecipeLabel, MsgBoxButton.OK, MsgBoxImage.Warning, false, false);
				return;
			}
			if (!Bestmix.Domain.Helpers.StatusSettingsHelper.CanGenerateLabels((IHasStatus)base.Entity))
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_MissingStatusSetting_CannotCreateLabel, BestmixToken.Button_CreateRecipeLabel, MsgBoxButton.OK, MsgBoxImage.Warning, false, false);
				return;
			}
			// Fetches label data from the server for the current recipe Id, then deserializes the
			// JSON result into RecipeGetCreateLabelsDataResult.
			FunctionResponse response = await ((ViewModelBase)this).ExecuteFunction(ApiFunction.RecipeGetCreateLabelsData, (IDomainObject)(object)new Recipe(), new FunctionArgument().WithInt(((DomainObject)base.Entity).Id), (IProgressNotificationHandler?)null);
			RecipeGetCreateLabelsDataResult recipeGetCreateLabelsDataResult = ((string)response.Result.Json).FromJson<RecipeGetCreateLabelsDataResult>((JsonSerializerSettings)null);
			if (!recipeGetCreateLabelsDataResult.HasRecipeLabelSettings)
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_CannotCreateRecipeLabelsBecauseNoDeclarationSettingsAreSelected, BestmixToken.Button_CreateRecipeLabel, MsgBoxButton.OK, MsgBoxImage.Warning, false, false);
				return;
			}
			// Runs only once the server data shows label settings exist, so the compare dialog
			// stays open when that check fails.
			if (IsCompareRecipeShown && CompareRecipeDialog != null)
			{
				await ((Screen)CompareRecipeDialog).TryCloseAsync(default(bool?));
			}
			if (!Check100Percent(base.Entity))
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_CannotCreateRecipeLabelsTheCompositionNot100Percent.WithParams(((DomainObjectWithCodeDesc)base.Entity).Code), BestmixToken.Button_CreateRecipeLabel, MsgBoxButton.OK, MsgBoxImage.Warning, false, false);
				return;
			}
			if (!CheckOptimizationStatus())
			{
				// The translated name of the configured minimal status is lowercased so it can be
				// inserted into the warning text.
				string arg = _applicationSettings.PostProcessingMinimalOptimizationStatus.TranslateToken.TokenTranslatedValue.ToLower();
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_CreateRecipeLabelsMinimalOptimizationStatusNotMet.WithParams(arg), BestmixToken.Button_CreateRecipeLabel, MsgBoxButton.OK, MsgBoxImage.Warning, false, false);
				return;
			}
			// A false result from either post-processing check ends the method without a message
			// from this method.
			if (!(await ExecutePostProcessingChecks(base.Entity, false, false)))
			{
				return;
			}
			if (!(await DoPostProcessingProductMasterCheck(base.Entity, false, false)))
			{
				return;
			}
			// The same shared state goes to both pages, so the selection page and the preview
			// finisher work on one object; the product master rows come from the server result.
			SharedCreateLabels sharedState = new SharedCreateLabels(base.Entity, CreateLabelType.RecipeLabel);
			List<IWizardExPageViewModel> steps = new List<IWizardExPageViewModel>
			{
				(IWizardExPageViewModel)new SelectCreateRecipeLabelsViewModel(sharedState, recipeGetCreateLabelsDataResult.CreateLabelsProductMasterRows),
				(IWizardExPageViewModel)new RecipeLabelPreviewFinisherViewModel(sharedState)
			};
			// The window size is read from, or created in, the user settings under its own key,
			// defaulting to 1400 by 800.
			WizardExSettings settings = new WizardExSettings(BestmixToken.UiLabel_RecipeLabelFor.WithParams(((DomainObject)base.Entity).DisplayValue), BestmixImage.Label, ((ViewModelBase)this).UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.CreateLabels_Wizard_Window, 1400.0, 800.0), UserSettingKey.WizardProgressBarIsCollapsed);
			// With CloseWizardOnSuccessFullFastFinish set false, the wizard stays open after a
			// successful fast finish.
			WizardExContext context = new WizardExContext((IList<IWizardExPageViewModel>)steps, (IWizardExSettings)(object)settings)
			{
				CloseWizardOnSuccessFullFastFinish = false
			};
			// Recipe labels are reloaded only when the wizard returns true and the declaration
			// view model is a RecipeDeclarationViewModel.
			if (await ((ViewModelBase)this).DialogProvider.ShowWizardExtended(context, (INorrorelViewModel)(object)this, true) && FormulaDeclarationViewModel is RecipeDeclarationViewModel recipeDeclarationViewModel)
			{
				await recipeDeclarationViewModel.ReloadRecipeLabels();
			}
		}

		private bool CheckOptimizationStatus()
		{
			return ((Formula)base.Entity).OptimizationStatus.DoesStatusMeetMinimalRequirement(_applicationSettings.PostProcessingMinimalOptimizationStatusName);
		}

		/// <summary>
		/// Sums AmountAbsolute with null counted as 0; a total within 1e-6 of zero fails. With an
		/// absolute composition the target is the sum itself, so any non-zero sum passes. Otherwise
		/// the sum must match EvaporationFactor within 1e-6. For example, 0.6 + 0.38 = 0.98 passes
		/// against a factor of 0.98 but fails against 1.0 (difference 0.02).
		/// </summary>
		private static bool Check100Percent(Recipe recipe)
		{
			double num = recipe.Composition.Sum((CompositionValue x) => x.AmountAbsolute ?? 0.0);
			if (Math.Abs(num) < 1E-06)
			{
				return false;
			}
			double num2 = (((Formula)recipe).HasAbsoluteComposition ? num : ((Formula)recipe).EvaporationFactor);
			return Math.Abs(num - num2) <= 1E-06;
		}

		/// <summary>
		/// Every failure here shows a message with a Hand image and returns before CanStartProcess
		/// or the wizard is reached.
		/// </summary>
		private async Task ShowPushFrameworkWizard()
		{
			if (!base.Entity.PushPullFrameworkId.HasValue)
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_PushFrameworkNotSelected, BestmixToken.UiLabel_PushFramework, MsgBoxButton.OK, MsgBoxImage.Hand, false, false);
				return;
			}
			if (!((Formula)base.Entity).PushPullFramework.HasReadPermission)
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_PushFrameworkNoRights, BestmixToken.UiLabel_PushFramework, MsgBoxButton.OK, MsgBoxImage.Hand, false, false);
				return;
			}
			if (Wds.DimensionId.HasValue)
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_PushPullFrameworkDimensionNotPossible, BestmixToken.UiLabel_PushFramework, MsgBoxButton.OK, MsgBoxImage.Hand, false, false);
				return;
			}
			// Because && short-circuits, the framework is fetched from the API only when the
			// composition has a historical product. The push is refused only when
			// AddMissingMaterials is set on that framework.
			if (base.Entity.Composition.Any((CompositionValue x) => x.IsHistoricalProduct) && (await ((ViewModelBase)this).ApiClient.Get<PushPullFramework>(base.Entity.PushPullFrameworkId.Value, false, (string?)null)).FormulaPushPullSettings.AddMissingMaterials)
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_PushFrameworkRecipeIncludesProductVersion, BestmixToken.UiLabel_PushFramework, MsgBoxButton.OK, MsgBoxImage.Hand, false, false);
				return;
			}
			// Pending-change handling can run RevertChanges, which reopens the entity, so the
			// framework id is checked again on the current entity afterwards.
			if (!(await CanStartProcess(BestmixToken.UiLabel_PushFramework)))
			{
				return;
			}
			if (!base.Entity.PushPullFrameworkId.HasValue)
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_PushFrameworkNotSelected, BestmixToken.UiLabel_PushFramework, MsgBoxButton.OK, MsgBoxImage.Hand, false, false);
				return;
			}
			// One shared state links the settings page and the push page; the push page also gets
			// this view model.
			PushFrameworkSharedState sharedState = new PushFrameworkSharedState();
			List<IWizardPageViewModel> steps = new List<IWizardPageViewModel>
			{
				(IWizardPageViewModel)new PushFrameworkSettingsViewModel(((Formula)base.Entity).PushPullFramework, sharedState),
				(IWizardPageViewModel)new PushFrameworkPushViewModel(sharedState, base.Entity, this)
			};
			WizardSettings settings = new WizardSettings(BestmixToken.UiLabel_PushFrameworkValues.WithParams(((DomainObject)base.Entity).GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), ((DomainObject)base.Entity).DisplayValue), BestmixImage.PushRecipe, ((ViewModelBase)this).UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.PushFramework_Wizard_Window, 1400.0, 800.0), UserSettingKey.WizardProgressBarIsCollapsed);
			WizardContext context = new WizardContext((IList<IWizardPageViewModel>)steps, (IWizardSettings)(object)settings);
			// The wizard's result is not used here.
			await ((ViewModelBase)this).DialogProvider.ShowWizard(context, (INorrorelViewModel)(object)this, true);
		}

		/// <summary>
		/// A new recipe gets a save-first prompt and false. For an existing recipe with pending
		/// changes, HandlePendingChanges gets no save callback and RevertChanges as the revert
		/// callback. A false result from it blocks the process.
		/// </summary>
		private async Task<bool> CanStartProcess(NorrorelTranslateToken actionTopicToken)
		{
			if (((DomainObject)base.Entity).IsNew)
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(actionTopicToken.TokenTranslatedValue), BestmixToken.MsgBox_SaveItemBeforeAction_Title.WithParams(actionTopicToken.TokenTranslatedValue), MsgBoxButton.OK, MsgBoxImage.Question, false, false);
				return false;
			}
			if (await base.HasPendingChanges() && !(await ((ViewModelBase)this).HandlePendingChanges((Func<Task>?)null, (Func<Task>)RevertChanges)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The pending-changes checkpoint is reset before the entity is reopened by its Id, and the
		/// data is refreshed only after the reopen completes.
		/// </summary>
		public async Task RevertChanges()
		{
			((ViewModelBase)this).ApiClient.ResetPendingChangesCheckpoint<Recipe>(base.Entity);
			await OpenEntity(((DomainObject)base.Entity).Id, (string?)null);
			await RefreshData(false, false);
		}

		/// <summary>
		/// Only the dimension check happens here; lock strategy, view mode and update rights go to
		/// the page itself.
		/// </summary>
		private async Task ShowPullFrameworkWizard()
		{
			if (Wds.DimensionId.HasValue)
			{
				((ViewModelBase)this).DialogProvider.ShowMessageBox((INorrorelViewModel)(object)this, BestmixToken.ErrMsg_PushPullFrameworkDimensionNotPossible, BestmixToken.UiLabel_PushPullFramework, MsgBoxButton.OK, MsgBoxImage.Hand, false, false);
				return;
			}
			List<IWizardExPageViewModel> steps = new List<IWizardExPageViewModel>
			{
				(IWizardExPageViewModel)new PullFrameworkViewModel(base.Entity, Controller.FormulaEditLockStrategy, base.IsViewMode, HasAccessUpdate)
			};
			WizardExSettings settings = new WizardExSettings(BestmixToken.UiLabel_PullFrameworkValues.WithParams(((DomainObject)base.Entity).GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), ((DomainObject)base.Entity).DisplayValue), BestmixImage.PullRecipe, ((ViewModelBase)this).UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.PullFramework_Wizard_Window, 1400.0, 800.0), UserSettingKey.WizardProgressBarIsCollapsed, true, true);
			WizardExContext context = new WizardExContext((IList<IWizardExPageViewModel>)steps, (IWizardExSettings)(object)settings);
			// Everything below runs only when the wizard returns true, meaning framework values
			// may have changed the material constraints.
			if (await ((ViewModelBase)this).DialogProvider.ShowWizardExtended(context, (INorrorelViewModel)(object)this, true))
			{
				// Converts the pulled material constraints before the composition is rebuilt and
				// its rows are told to re-read MaterialConstraint.
				SharedFormulaHelper.ConvertAmountRecipe2Amount(((Formula)base.Entity).MaterialConstraints);
				if (FormulaCompositionViewModel != null)
				{
					await FormulaCompositionViewModel.BuildComposition(false);
					NotifyCompositionRowMaterialConstraints();
				}
				// The analysis control is read and null-checked separately for the rebind and for
				// the view/filter reset.
				FormulaAnalysisControlViewModel<Recipe>? formulaAnalysisControl = FormulaAnalysisControl;
				if (formulaAnalysisControl != null)
				{
					formulaAnalysisControl.RebindAnalysis();
				}
				FormulaAnalysisControlViewModel<Recipe>? formulaAnalysisControl2 = FormulaAnalysisControl;
				if (formulaAnalysisControl2 != null)
				{
					formulaAnalysisControl2.SetViewAndFilterAnalysis();
				}
				RefreshPriceComparisonData();
				// The controller is told about both material and nutrient constraint edits, with
				// SingleFormulaChanges.None for the material call.
				Controller.OnMaterialConstraintEdited((Formula)(object)base.Entity, SingleFormulaChanges.None);
				Controller.OnNutrientConstraintEdited((Formula)(object)base.Entity);
				if (FormulaCompositionViewModel != null)
				{
					await FormulaCompositionViewModel.RefreshCompositionAndAnalysis(false);
				}
				((Formula)base.Entity).ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.MaterialConstraints);
				// Marks the automatic equations to be run again after the constraint changes.
				AutomaticEquationsNeedToRun = true;
			}
		}

		/// <summary>
		/// Raises a change for MaterialConstraint on each row of the total composition, so bindings
		/// re-read values that the row objects do not announce themselves. Does nothing when there
		/// is no total composition control.
		/// </summary>
		public void NotifyCompositionRowMaterialConstraints()
		{
			FormulaCompositionControlViewModel<Recipe>? formulaTotalCompositionControl = FormulaCompositionViewModel.FormulaTotalCompositionControl;
			if (formulaTotalCompositionControl == null)
			{
				return;
			}
			formulaTotalCompositionControl.Composition.ForEach(delegate(CompositionRow r)
			{
				((OverwritableObject)r).NotifyOfPropertyChange("MaterialConstraint");
			});
		}

		private SelectFromComboFormContext CreateStatusComboFormContext()
		{
			// The combo is usable only outside view mode and with update rights.
			SelectFromComboFormContext result = new SelectFromComboFormContext(delegate
			{
				if (!base.IsViewMode)
				{
					return HasAccessUpdate;
				}
				return false;
			})
			{
				// Choosing a status sets StatusId at once and marks the General changes dirty.
				// When both recipe versions and recipe statuses are enabled, the item's Value,
				// read as a bool with null meaning false, decides whether this version becomes the
				// default. Returning true accepts the selection.
				ComboBoxTitle = BestmixDomainType.Status.TranslateToken,
				OnItemSelectionAttempt = delegate(ComboFormItem selectedStatus)
				{
					((Formula)base.Entity).StatusId = selectedStatus.Id;
					if (_applicationSettings.UseRecipeVersions && _applicationSettings.UseRecipeStatuses)
					{
						bool makeDefault = selectedStatus.Value != null && (bool)selectedStatus.Value;
						FormulaGeneralViewModel.SetDefaultVersion(makeDefault);
					}
					((Formula)base.Entity).ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.General);
					return Task.FromResult(true);
				}
			};
			return result;
		}

		/// <summary>
		/// Does nothing when no status combo context exists. Otherwise it refreshes
		/// WorkflowButtonToken and selects the status by Id, passing int.MinValue for a null
		/// status.
		/// </summary>
		private Task SetSelectedItemForStatusComboFormContext(ListStatus? selectedStatus)
		{
			if (RecipeStatusComboFormContext == null)
			{
				return Task.CompletedTask;
			}
			this.NotifyOfPropertyChange("WorkflowButtonToken");
			RecipeStatusComboFormContext.SetSelectedItem(((ListObject?)selectedStatus)?.Id ?? int.MinValue);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Same enable rule as the status combo. Picking a version calls SwitchEntity with that
		/// version's Id, and the form button opens the versions manager.
		/// </summary>
		private SelectFromComboFormContext CreateVersionsComboFormContext()
		{
			SelectFromComboFormContext result = new SelectFromComboFormContext(delegate
			{
				if (!base.IsViewMode)
				{
					return HasAccessUpdate;
				}
				return false;
			})
			{
				ComboBoxTitle = NorrorelTranslateToken.UILabel_Version,
				FormButtonTitle = NorrorelTranslateToken.Button_ManageVersions,
				FormButtonImage = BestmixImage.RecipeVersion,
				OnItemSelectionAttempt = (ComboFormItem x) => SwitchEntity(x.Id),
				OnFormButtonPressed = OpenEntityVersionsManager
			};
			return result;
		}
	}
}
