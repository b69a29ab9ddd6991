/*
 * Handles opening a formula for editing, detecting unsaved changes and backing up material
 * constraints. Normal opening runs OnWhileEntityOpen, which creates the recipe swing helper and
 * adds the edit parts, and then OnAfterEntityOpened, which initializes the formula, stores the
 * pending-changes checkpoints, sets the reference and shows the first tab. The copy-wizard path
 * calls OnBeforeOpenFromWizard and then OpenCopiedEntityFromWizard, which drive the parts through
 * their before, while and after open steps. AreThereChangesSinceCheckpoint compares the current
 * entity with those checkpoints through a JSON diff. BackupEntity produces the constraints backup,
 * which ResetMaterialConstraints reads from Backup or from a pending BackupTask.
 */
#nullable enable

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Validation;
using Norrorel.Framework.JsonDiffPatch;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula> :
	EditViewModelBase<TFormula>,
	ISharedFormula,
	IFormulaCompositionViewModelConductor<TFormula>,
	IFormulaEditViewModel,
	IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
	where TFormula : Domain.DomainObjects.Formulas.Formula
{
    private FormulaBackupConstraintsManager? _backup;
    public FormulaBackupConstraintsManager? Backup
    {
        get => _backup;
        set
        {
            // The equality guard stops PropertyChanged from being raised when the same manager is
            // assigned again.
            if (Equals(_backup, value))
            {
                return;
            }
            _backup = value!;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Backup)));
        }
    }

    /// <summary>
    /// Holds a backup that is still being built; ResetMaterialConstraints awaits it once, moves the
    /// result into Backup and clears it.
    /// </summary>
    private Task<FormulaBackupConstraintsManager>? _backupTask;
    public Task<FormulaBackupConstraintsManager>? BackupTask
    {
        get => _backupTask;
        protected set
        {
            if (Equals(_backupTask, value))
            {
                return;
            }
            _backupTask = value!;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(BackupTask)));
        }
    }

	async Task<bool> AreThereChangesSinceCheckpoint()
	{
		// Starts as true only when neither checkpoint exists, so a formula with no stored
		// checkpoint counts as changed; with both null, neither branch below changes this value.
		bool hasChanges = _pendingChangesCheckpoint == null &&
		                  _dimensionPendingChangesCheckpoint == null;

		NorrorelJsonDiffPatcher diffPatcher = new NorrorelJsonDiffPatcher(NorrorelJsonMode.CreatePatch, false, true);
		// In dimension view only the formula dimension and the dimensions of included sub formulas
		// are compared, not the whole entity.
		if (IsInDimensionView && _dimensionPendingChangesCheckpoint != null)
		{
			hasChanges = diffPatcher.GetChanges(_dimensionPendingChangesCheckpoint, Entity.FormulaDimension).Count > 0;
			if (!hasChanges)
			{
				// The checkpoint's sub formulas are indexed by Id; ToDictionary throws if two of
				// them share an Id. The main checkpoint is always stored before the dimension
				// checkpoint when a formula opens.
				Dictionary<int, RecipeBase> checkpointSubFormulas = _pendingChangesCheckpoint!.IncludedSubFormulas.ToDictionary(x => x.Id);
				foreach (RecipeBase subFormula in Entity.IncludedSubFormulas)
				{
					// Sub formulas that have no dimension or are absent from the checkpoint are
					// skipped, so adding a sub formula alone does not count as a change here.
					if (subFormula.FormulaDimension != null &&
					    checkpointSubFormulas.TryGetValue(subFormula.Id, out RecipeBase? checkpointSubFormula))
					{
						hasChanges = diffPatcher.GetChanges(checkpointSubFormula.FormulaDimension, subFormula.FormulaDimension).Count > 0;
						if (hasChanges)
						{
							break;
						}
					}
				}
			}
		}
		else
		{
			// A formula can be completely different from the original if you change a material with or without dimension.
			if (_pendingChangesCheckpoint != null)
			{
				NorrorelJsonDiffPatch patch;
				if (Entity.FormulaDimension == null)
				{
					// If no dimension, we are always in default dimension view and the tab for dimension is not shown.
					patch = diffPatcher.GetChanges(_pendingChangesCheckpoint, Entity);
				}
				else
				{
					// If a dimension, the formula dimension is removed for the comparison and set again afterwards to avoid a change
					FormulaDimension? formulaDimension = Entity.FormulaDimension;
					// SetDimension needs both the formula dimension and its Dimension object, so
					// the Dimension is read from the cache before clearing and both are restored
					// after the diff.
					Dimension dimension = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<Dimension>(formulaDimension.DimensionId);
					Entity.SetDimension(null!, null!);
					patch = diffPatcher.GetChanges(_pendingChangesCheckpoint, Entity);
					Entity.SetDimension(formulaDimension, dimension);
				}
				hasChanges = patch.Count > 0;
			}

			// A dimension change still counts when the rest of the formula matches, e.g. only a
			// dimension value was edited in default view.
			if (!hasChanges && _dimensionPendingChangesCheckpoint != null)
			{
				hasChanges = diffPatcher.GetChanges(_dimensionPendingChangesCheckpoint, Entity.FormulaDimension)
					.Count > 0;
			}
		}

		// Multi-language text on library values is cleaned only when changes were found, so an
		// unchanged formula is left as it is.
		if (hasChanges)
		{
			CleanupEmptyLibraryValues();
		}

		return hasChanges;
	}

	/// <summary>
	/// A formula from the copy wizard that has not been saved must be saved before its ingredients
	/// or declaration tab is opened.
	/// </summary>
	protected override async Task ChangeActiveItemAsync(IScreen? newItem, bool closePrevious, CancellationToken cancellationToken)
	{
		if (this.FormulaOpenedFrom == FormulaOpenedFrom.CopyWizardWithoutSaving)
		{
			// Before going to ingredients tab or declaration tab, we must save the formula since ingredients from wizard is not saved yet.
			if (newItem is RecipeProductMastersViewModel || newItem is RecipeDeclarationViewModel)
			{
				// A dialog result of null counts as declining, so the screen re-activates the
				// current item and stays on the current tab.
				if (ShowSavePendingChangesDialog() ?? false)
				{
					await Save();
				}
				else
				{
					await base.ChangeActiveItemAsync(ActiveItem, closePrevious, cancellationToken);
					return;
				}
			}
		}

		await base.ChangeActiveItemAsync(newItem, closePrevious, cancellationToken);
	}

	void CleanupEmptyLibraryValues()
	{
		foreach (LibraryValue value in this.Entity.LibraryValues)
		{
			value.TextContent.CleanupEmptyMultiLanguage();
		}
	}

    /// <summary>
    /// No-op hook that derived formula view models can override.
    /// </summary>
    public virtual Task HandleSaveAsIngredientChanged(ListIngredient listIngredient)
	{
		return Task.CompletedTask;
	}

	public override Task OnBeforeEntityOpen()
	{
		FormulaPerformanceTimer.Report($"{GetType().Name}-OnBeforeEntityOpened-start");
		return base.OnBeforeEntityOpen();
	}

	/// <summary>
	/// Creates the swing helper only for recipes and only if none exists yet, using the same
	/// arguments as OnWhileEntityOpen, then adds the edit parts.
	/// </summary>
	public void OnBeforeOpenFromWizard(int formulaId, int? referenceRecipeId, bool useProductFromReferenceRecipe)
	{
		if (IsRecipe && RecipeSwingHelper == null)
		{
			this.RecipeSwingHelper = new RecipeSwingHelper(formulaId, referenceRecipeId, useProductFromReferenceRecipe, FormulaOpenedFrom,
				ApplicationServices.SharedBusinessServices.DomainObjectCache, ApiClient, Wds, EventAggregator);
		}

		AddFormulaEditViewModelParts();
	}

	/// <summary>
	/// Parts run each stage in parallel and each stage is awaited before the next starts:
	/// before-open, entity assignment, while-open, price calculation, OnAfterEntityOpened, then
	/// after-open.
	/// </summary>
	public async Task OpenCopiedEntityFromWizard(TFormula formula, IFormulaTemplate formulaTemplate)
	{
		await Task.WhenAll(EditViewModelParts.Select(x => x.BeforeEntityOpen()));

		Entity = formula;

		if (IsRecipe)
		{
			await ExecuteSharedFunction(SharedFunction.FormulaUpdateRelatedData);
			// The wizard's template is assigned after the related-data update has run, so this
			// assignment comes after anything that update sets.
			Entity.FormulaRelatedData.Template = formulaTemplate;
		}

		await Task.WhenAll(EditViewModelParts.Select(x => x.WhileEntityOpen()));
		await this.ExecuteSharedFunction(SharedFunction.FormulaCalculateUpdateAndCalculatePrices,
			Entity,
			new FormulaUpdatePriceDataArg(true, null, null)
		);
		await OnAfterEntityOpened();

		await Task.WhenAll(EditViewModelParts.Select(x => x.AfterEntityOpen()));

		// The tab validator is created only once, then set to listen for tab changes.
		TabValidator ??= new TabValidator<TFormula>(this);
		TabValidator.StartListeningToTabChanges();
	}

	/// <summary>
	/// Opening goes through OpenEntityUsingFetcher with Open(entityId) as the fetch step; the
	/// password argument is not passed on.
	/// </summary>
	public override async Task OpenEntity(int entityId, string entityPassword = null) =>
		await OpenEntityUsingFetcher(entityId, () => Open(entityId));

	public override async Task OnWhileEntityOpen(int entityId)
	{
		if (IsRecipe)
		{
			// Reference recipe and template come from the list object cache; if the recipe is not
			// cached, both stay null.
			ListRecipe? recipe = ApiClient.ListObjectCache.Get<ListRecipe>(entityId);
			int? referenceRecipeId = recipe?.ReferenceRecipeId;
			bool useProductFromReferenceRecipe = false;
			int? templateId = recipe?.TemplateId;
			if (templateId != null)
			{
				// Defaults to false when the recipe has no template or the template is not in the
				// cache.
				useProductFromReferenceRecipe =
					ApiClient.ListObjectCache.Get<ListRecipeTemplate>(templateId.Value)?.UseProductFromReferenceRecipe ??
					false;
			}

			if (RecipeSwingHelper == null)
			{
				this.RecipeSwingHelper = new RecipeSwingHelper(entityId, referenceRecipeId, useProductFromReferenceRecipe, FormulaOpenedFrom,
					ApplicationServices.SharedBusinessServices.DomainObjectCache, ApiClient, Wds, EventAggregator);
			}
		}
		FormulaPerformanceTimer.Report($"{GetType().Name}-OnWhileEntityOpen-start");

		AddFormulaEditViewModelParts();
		await base.OnWhileEntityOpen(entityId);
	}

	/// <summary>
	/// Awaits any pending backup first, so it always uses the finished manager; with no backup it
	/// does nothing.
	/// </summary>
	protected async Task ResetMaterialConstraints(bool saveConstraints, bool saveSwing)
	{
		if (BackupTask != null)
		{
			Backup = await BackupTask;
			BackupTask = null;
		}

		if (Backup != null)
		{
			Backup.ResetMaterialConstraints(Entity, saveConstraints, saveSwing);
			// After constraints are reset, the included sub recipes are updated to match the
			// entity.
			await ExecuteSharedFunction(SharedFunction.UpdateIncludedSubRecipes, Entity, new FunctionArgument());
		}
	}

	/// <summary>
	/// Clones the entity, runs FormulaChangeAllClonesToBase on the clone with a true flag, and
	/// wraps the clone in a constraints manager; the shared function runs on the clone, not on
	/// entity.
	/// </summary>
	protected virtual async Task<FormulaBackupConstraintsManager> BackupEntity(Domain.DomainObjects.Formulas.Formula entity)
	{
		Domain.DomainObjects.Formulas.Formula entityClone = entity.Clone();

		await ExecuteSharedFunction(SharedFunction.FormulaChangeAllClonesToBase, entityClone, new FunctionArgument().WithBool(true));
		return new FormulaBackupConstraintsManager(entityClone);
	}

	public override async Task OnAfterEntityOpened()
	{
		FormulaPerformanceTimer.Report($"{GetType().Name}-OnAfterEntityOpened-start");

		// The base step creates the screen's validator and re-runs tab validation when a field
		// error is removed, as in every other edit screen.
		await base.OnAfterEntityOpened();

		EnableButtons = true;

		bool materialsWithoutPermissionRemoved = false;

		List<Task> taskList = [];
		Task<bool>? lockEntitiesTask = null;
		// The lock result is awaited further down; if it returns false, the screen closes before
		// the initial tab is shown.
		if (ShouldLockEntities)
		{
			// We start locking, but we cannot wait until it's done, since reference composition must be in place first.
			lockEntitiesTask = Task.Run(() => TryGetLocks(false));
			taskList.Add(lockEntitiesTask);
		}

		FormulaExtraInformationViewModel<TFormula> extraInformationOnTopControl;
		using (NorrorelTracker.StartRequest("OnAfterEntityOpened GetData"))
		{
			// Formulas from the copy wizard skip loading client data and FormulaInitialize.
			if (FormulaOpenedFrom != FormulaOpenedFrom.CopyWizardWithoutSaving)
			{
				if (_formulaDataForClientResult != null)
				{
					await new SetFormulaRelatedDataHelper(SharedBusinessServices)
						.SetFormulaDataForClient(_formulaDataForClientResult, Entity, FormulaRelatedTemplate);
				}

				using (FormulaPerformanceTimer.CreateTimer($"{GetType().Name}-OnAfterEntityOpened-FormulaInitialize"))
				{

					// Products never remove materials without permission; other formulas do so
					// only when the app setting is on.
					bool removeMaterialsWithoutPermission = !IsProduct && _appSettings.RemoveFormulaMaterialsWithoutPermission;
					bool isFirstTabProject = this.FormulaOpenedFrom == FormulaOpenedFrom.Project;
					NorrorelUserSettingKey showValuesOnEndProductFormulaUserTemplateSettingKey =
						Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_ShowValuesOnEndProduct);
					NorrorelUserSettingKey updateConstraintsOptionUserTemplateSettingKey =
						Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_UpdateConstraintsOption);

					// The end-product values setting is offered in user settings except when the
					// formula is a Multiblend main or sub recipe.
					bool showShowValuesOnEndProductInUserSettings = this.FormulaOpenedFrom.IsNoneOf(
						FormulaOpenedFrom.Multiblend_MainRecipe,
						FormulaOpenedFrom.Multiblend_SubRecipe);

					FormulaInitializeArg formulaInitializeArg = FormulaInitializeArg.HydrateArg(Entity, IsRecipe, isFirstTabProject,
						removeMaterialsWithoutPermission, showValuesOnEndProductFormulaUserTemplateSettingKey,
						updateConstraintsOptionUserTemplateSettingKey, UserSettingsService, IsProduct, true,
						showShowValuesOnEndProductInUserSettings);
					// The shared function returns a JSON bool saying whether materials were
					// removed; the message about it is shown at the end of opening.
					materialsWithoutPermissionRemoved = (await ExecuteSharedFunction(SharedFunction.FormulaInitialize,
						Entity,
						formulaInitializeArg)).Result
						.Json!.FromJson<bool>();
				}
			}
			if (Entity is Recipe recipe)
			{
				RecipeSwingHelper?.SetSwingPeriod(recipe);
			}

			// Taken after initialization and the swing period, so changes made while opening are
			// part of the checkpoint and do not count as pending changes.
			_pendingChangesCheckpoint = await CreateEntityCheckpoint();

			if (Entity.FormulaDimension != null)
			{
				// A separate copy of the dimension without related data is what dimension-view
				// comparisons use.
				_dimensionPendingChangesCheckpoint = Entity.FormulaDimension.CloneWithoutRelatedData();
			}

			GetUserSettings();

			extraInformationOnTopControl = FormulaExtraInformationViewModel<TFormula>.CreateInstanceForFormula(Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_ExtraInfoVerticalFlow_Grid),
				Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_ExtraInfoHorizontalFlow_Grid), FormulaOpenedFrom);
			extraInformationOnTopControl.SetParentConductor(this);

			await InitializeEditableExtraInformationOnTop();
			ReferenceWasSet = Entity.FormulaComposition.Any(fc => fc.HasReference());
		}

		await Controller.OnEntityOpened(Entity, UserSettingsService);

		bool? showReferenceUserSetting = UserSettingsService.Data.GetValueForKey(Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_ShowReference).Name)
			.FromJson<bool?>();

		// The reference is set on open only for non-product formulas opened directly, not from a
		// new intermediate, when the template asks for it and the set-reference function is
		// available.
		if (!IsProduct && !IsOpenedFromOtherEntity && Entity.FormulaRelatedData.Template.SetReferenceWhenOpeningFormula && HasFunctionSetReference && !FromNewIntermediate)
		{
			await TryLockSubRecipesAndSetReference(EntityLockActionType.SettingReference, SharedFunction.FormulaSetReference);
		}

		// With no saved user setting the reference is shown, and the two toggles are set to show
		// only the opposite action.
		Controller.ShowReference = showReferenceUserSetting ?? true;
		IsVisibleShowReference = !Controller.ShowReference;
		IsVisibleHideReference = Controller.ShowReference;

		// The control built above is used only if no extra information view model exists yet;
		// otherwise the existing one stays.
		if (ExtraInformationViewModel == null)
		{
			ExtraInformationViewModel = extraInformationOnTopControl;
			ExtraInformationViewModel.SetParentConductor(this);
		}

		if (FormulaCompositionViewModel != null)
		{
			FormulaCompositionViewModel.IngredientIdsAssignedToSite = this.IngredientIdsAssignedToSite;
		}

		FormulaViewModelHelper = new FormulaViewModelHelper<TFormula>(Entity, this);

		using (FormulaPerformanceTimer.CreateTimer($"{GetType().Name}-InitializeExtraInformation"))
		{
			await InitializeExtraInformation();
		}

		// Only the lock task is ever in this list, so this waits for locking to finish.
		if (taskList.Any())
		{
			await Task.WhenAll(taskList);
			if (lockEntitiesTask != null && !await lockEntitiesTask)
			{
				await this.TryCloseAsync();
				return;
			}
		}

		// Liquid recipes need composition volume, analysis volume and density units; the first one
		// missing shows a message naming it and closes the screen.
		if (Entity.LiquidRecipe)
		{
			string recipeTypeName = Entity.GetTypedId().DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
			if (this.Wds.UnitSystem.CompositionVolumeUnitId == null)
			{
				string compositionVolumeUnitName = BestmixToken.Field_CompositionVolumeUnit.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
				DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_LiquidFeedMissingUnit.WithParamsToLower(recipeTypeName, compositionVolumeUnitName),
					NorrorelTranslateToken.NullToken);
				await this.TryCloseAsync();
				return;
			}

			if (this.Wds.UnitSystem.AnalysisVolumeUnitId == null)
			{
				string analysisVolumeUnitName = BestmixToken.Field_AnalysisVolumeUnit.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
				DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_LiquidFeedMissingUnit.WithParamsToLower(recipeTypeName, analysisVolumeUnitName),
					NorrorelTranslateToken.NullToken);
				await this.TryCloseAsync();
				return;
			}

			if (this.Wds.UnitSystem.DensityUnitId == null)
			{
				string densityUnitName = BestmixToken.Field_DensityUnit.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
				DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_LiquidFeedMissingUnit.WithParamsToLower(recipeTypeName, densityUnitName),
					NorrorelTranslateToken.NullToken);
				await this.TryCloseAsync();
				return;
			}
		}

		using (NorrorelTracker.StartRequest("OnAfterEntityOpened ShowInitialTab"))
		{
			await ShowInitialTab();
		}

		await Controller.InvalidateNutrientControl(true);

		FormulaPerformanceTimer.Report($"{GetType().Name}-OnAfterEntityOpened-end");

		// Shown after the initial tab so the user sees the message on the opened formula.
		if (materialsWithoutPermissionRemoved)
		{
			DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MaterialPermissionsMessage);
		}

		if (PriceComparisonViewModel != null)
		{
			using (NorrorelTracker.StartRequest("OnAfterEntityOpened SetPriceComparisonDataEntity"))
			{
				PriceComparisonViewModel.SetPriceComparisonDataEntity(Entity);
			}
		}
		// Set only when opening completes; any early close above leaves the screen uninitialized.
		_isInitialized = true;
	}
}
