/*
 * Wizard page that lists copy-active-product results for each recipe selected in the shared state,
 * then executes them on save. On activation it maps each selected recipe id to its active product
 * master id, asks the backend for rows and exposes them to a grid through a DynamicItems delegate.
 * OnFinish may first ask for an audit-trail reason. Save sends that reason with every error-free
 * row and, when RefreshRecipes is on, also queues a backend refresh of those recipes as a running
 * task. RefreshRecipes is read from user settings in the constructor and written back on
 * deactivation.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Business.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Business.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

// ReSharper disable InconsistentNaming
public class CopyActiveProductProcessingViewModel : WizardPageViewModelBase, ICanSave, IWizardFinisher
{
    /// <summary>
    /// Its flags decide which optional grid columns appear and whether OnFinish asks for a reason.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Supplies the configuration used for every backend call and the recipe selection.
    /// </summary>
    protected readonly IFormulaChangeCompositionSharedState ChangeCompositionSharedState;

    private NorrorelObservableCollection<BatchProcessingCopyActiveProductRow>? _processingRows;
    private NorrorelFormContext2<CopyActiveProductProcessingViewModel>? _formContext;
    private INorrorelGridContext? _gridContext;
    /// <summary>
    /// Backing field for the checkbox that decides whether Save queues a recipe refresh.
    /// </summary>
    private bool _refreshRecipes;
    /// <summary>
    /// Passed to the reason dialog in OnFinish; its text is sent with the rows in Save.
    /// </summary>
    private AuditTrailReasonForChange _reasonForChange;

    #region Properties

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    /// <summary>
    /// Stays null until the first activation loads rows. Save reads it without a null check, so it
    /// relies on OnActivated having run.
    /// </summary>
    public NorrorelObservableCollection<BatchProcessingCopyActiveProductRow>? ProcessingRows
    {
        get => _processingRows;
        set
        {
            if (Equals(_processingRows, value)) return;
            _processingRows = value;
            OnPropertyChanged(nameof(ProcessingRows));
        }
    }

    public NorrorelFormContext2<CopyActiveProductProcessingViewModel>? FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    public INorrorelGridContext? GridContext
    {
        get => _gridContext;
        set
        {
            if (Equals(_gridContext, value)) return;
            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    public bool RefreshRecipes
    {
        get => _refreshRecipes;
        set
        {
            if (_refreshRecipes == value) return;
            _refreshRecipes = value;
            OnPropertyChanged(nameof(RefreshRecipes));
        }
    }

    /// <summary>
    /// Private because it is filled only through the reason dialog and read by Save.
    /// </summary>
    private AuditTrailReasonForChange ReasonForChange
    {
        get => _reasonForChange;
        set
        {
            if (Equals(_reasonForChange, value)) return;
            _reasonForChange = value;
            OnPropertyChanged(nameof(ReasonForChange));
        }
    }

    /// <summary>
    /// Rebuilt on each access from the recipe domain type name and the property name. The same key
    /// is used to read the setting in the constructor and to write it in OnDeactivated.
    /// </summary>
    public NorrorelUserSettingKey RefreshRecipesSettingKey => UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name, null, null, nameof(RefreshRecipes));

    #endregion

    #region Constructor

    public CopyActiveProductProcessingViewModel(IFormulaChangeCompositionSharedState sharedState)
    {
        Header = BestmixToken.UILabel_Processing;
        ChangeCompositionSharedState = sharedState;
        // The stored setting read next overrides this value.
        RefreshRecipes = true;
        string? setting = UserSettingsService.Data.GetValueForKey(RefreshRecipesSettingKey.Name);
        // A missing setting counts as true; otherwise the stored text is parsed. For example, a
        // stored "false" turns the option off.
        RefreshRecipes = setting == null || setting.ToBool();
        ReasonForChange = new AuditTrailReasonForChange();

        // Read when the grid is built and in OnFinish.
        _applicationSettings = new ApplicationSettings(this.ClientContext);
    }

    #endregion

    #region  Methods

    public override async Task OnInitialized()
    {
        // Both contexts exist before base initialization runs.
        FormContext = CreateProcessingFormContext();
        GridContext = CreateProcessingGridContext();
        await base.OnInitialized();
    }

    public override async Task OnActivated()
    {
        // Recalculates only when no rows are loaded or the shared state has pending changes.
        // Otherwise rows from an earlier activation are kept.
        if (ProcessingRows.IsNullOrEmpty() || ChangeCompositionSharedState.HasPendingChanges)
            ProcessingRows = await ExecuteCalculateBatchProcessingRows();
        await base.OnActivated();
    }

    public async Task<NorrorelObservableCollection<BatchProcessingCopyActiveProductRow>?> ExecuteCalculateBatchProcessingRows()
    {
        // Builds a recipe id to active product master id map from the first selection collection,
        // for example {5: 12, 8: 20}. ToDictionary throws if the same recipe id appears twice.
        var productMasterIdsPerRecipeId =
            ChangeCompositionSharedState
                .Configuration.Selections.ObjectCollection1.ListObjects.Cast<ListRecipe>()
                .ToDictionary(x => x.Id, x => x.ActiveProductProductMasterId);
        
        // The whole map is sent as a single JSON object.
        var arg = new FunctionArgument().WithJsonObject(productMasterIdsPerRecipeId);
        var response = await ExecuteFunction(ApiFunction.CalculateBatchProcessingCopyActiveProductRows, ChangeCompositionSharedState.Configuration, arg);
        return new NorrorelObservableCollection<BatchProcessingCopyActiveProductRow>(response.Result.Json!
            .FromJson<List<BatchProcessingCopyActiveProductRow>>()!);
    }

    #region CreateProcessingFormContext

    private NorrorelFormContext2<CopyActiveProductProcessingViewModel> CreateProcessingFormContext()
    {
        NorrorelFormContext2<CopyActiveProductProcessingViewModel> formContext = new NorrorelFormContext2<CopyActiveProductProcessingViewModel>(this);
        // Binds the checkbox to RefreshRecipes, so toggling it changes what Save does.
        formContext.AddFieldCheckBox(BestmixToken.RefreshRecipes, x => x.RefreshRecipes);
        return formContext;
    }
    #endregion

    #region CreateProcessingGridContext

    private INorrorelGridContext CreateProcessingGridContext()
    {
        NorrorelGridContext<BatchProcessingCopyActiveProductRow> gridContext = new NorrorelGridContext<BatchProcessingCopyActiveProductRow>();
        // The result column shows a per-row image with a per-row tooltip at a fixed width of 60
        // pixels.
        gridContext.AddFieldImage(NorrorelTranslateToken.Field_Result, x => x.Image)
            .WithDynamicTooltipBindingPath<BatchProcessingCopyActiveProductRow>(x => x.ToolTip)
            .WithWidthInPixels(60);
        
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText)
            .WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Recipe.Folder.DisplayValue);
        gridContext.AddFieldLabel(BestmixToken.Field_Template, x => x.Recipe.RecipeTemplate.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.Recipe.AnimalType.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.Site.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.Customer.DescriptionOrNoDescription);
        
        // The version column is added only when recipe versions are enabled. The status column is
        // added only when statuses are enabled, and it starts hidden.
        if (_applicationSettings.UseRecipeVersions)
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
        if (_applicationSettings.UseRecipeStatuses)
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Recipe.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        
        gridContext.AddFieldLabel(BestmixToken.Field_ActiveProduct, x => x.Product.DisplayValue);
        gridContext.ShowAutoFilterRow = true;
        // The delegate reads ProcessingRows each time it is called, so a collection replaced on
        // activation is seen without rebuilding the grid context.
        gridContext.DynamicItems = () => ProcessingRows;
        // The grid layout is stored under a fixed name scoped to the recipe processing page.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name, null, null, "CopyActiveProductGridContext"));
        return gridContext;
    }

    #endregion

    public async Task<bool> OnFinish()
    {
        // The reason dialog appears only when both audit-trail settings are on. Cancelling it
        // returns false, which keeps the wizard from finishing.
        if (_applicationSettings.RecipeAuditTrailAskReasonForChange && _applicationSettings.RecipeAuditTrailComposition)
        {
            ReasonForChangeViewModel vm = new ReasonForChangeViewModel(ReasonForChange);
            if (await DialogProvider.ShowDialog(vm, this) == false)
                return false;
        }

        return true;
    }

    public override Task OnDeactivated(bool close)
    {
        // Stored as JSON text so the constructor can parse it back with ToBool.
        UserSettingsService.Data.SetValueForKey(RefreshRecipesSettingKey.Name, RefreshRecipes.ToJson());
        return base.OnDeactivated(close);
    }

    #endregion

    #region IWizardFinisher

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    /// <summary>
    /// The finisher never takes the fast path.
    /// </summary>
    public bool FinishFast => false;

    public async Task<bool> Save()
    {
        // Rows with errors are left out. Because Where is lazy, the filter runs again each time
        // the sequence is enumerated: for the JSON argument and for the refresh id list.
        IEnumerable<BatchProcessingCopyActiveProductRow> rowsToProcess = ProcessingRows!.Where(x => x.HasErrors == false);
        
        var arg = new FunctionArgument()
                .WithJsonObject(rowsToProcess)
                .WithString(ReasonForChange?.ReasonForChange);
        
        var response = await ExecuteFunction(ApiFunction.ExecuteBatchProcessingCopyActiveProductRows, ChangeCompositionSharedState.Configuration, arg);
        // The refresh is queued after the execute call returns, whatever its Success value.
        if (RefreshRecipes)
        {
            using (WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(this))
                {
                    var refreshArg = new FunctionArgument()
                        .WithIntList(rowsToProcess.Select(x => x.RecipeId));
                    // The refresh is enqueued, not awaited to completion. Its task is handed to
                    // the task manager, so the wait cursor and busy indicator cover only the
                    // enqueue.
                    var job = await QueuedBackendClient.EnqueueFunction(
                        BestmixDomainType.Recipe,
                        ApiFunction.BatchProcessingRecipeRefresh,
                        refreshArg);
                    ApplicationServices.TaskManager.RegisterRunningTask(BestmixToken.Button_BatchProcessingRecipes_Refresh, job.Task);
                }
            }
        }   
        // Reports only the execute call's outcome; the queued refresh does not affect it.
        return response.Success;
    }

    /// <summary>
    /// Saving is always allowed; filtering happens inside Save itself.
    /// </summary>
    public bool CanSave => true;

    #endregion
}
