/*
 * Drives the processing step of the product substitution wizard: on activation it asks the server
 * to calculate substitution rows for the chosen materials, shows them in a grid, and on finish
 * decides whether post-processing may start. The grid context is built once in OnInitialized and
 * reads ProcessingRows through a delegate, so a refresh only has to replace the list and raise
 * change notification. Calculated rows are also stored in the shared state, which OnFinish reads.
 * OnFinish checks for missing price lists, rows to substitute and rights on linked recipes, then
 * may ask for a reason for change and lock the linked recipes, recording the outcome in
 * CanStartPostProcessing.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Substitute;

public class SubstituteProductsProcessingViewModel
    : WizardPageViewModelBase, IWizardFinisher
{
    /// <summary>
    /// Read for the selected materials and configuration, and written with the rows, the start
    /// flag, the lock helper and the reason.
    /// </summary>
    private readonly SharedSubstituteProductInfo _sharedState;
    private readonly NorrorelUserSettingKey _processingGridUserSettingKey;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Created once and bound to the reason-for-change dialog. Its text is copied to the shared
    /// state only when the dialog is confirmed.
    /// </summary>
    private readonly AuditTrailReasonForChange _reasonForChange;

    /// <summary>
    /// Both arguments are required, and a null for either throws ArgumentNullException.
    /// </summary>
    public SubstituteProductsProcessingViewModel(SharedSubstituteProductInfo sharedState, NorrorelUserSettingKey processingGridUserSettingKey)
    {
        _sharedState = sharedState ?? throw new ArgumentNullException(nameof(sharedState));
        _processingGridUserSettingKey = processingGridUserSettingKey ?? throw new ArgumentNullException(nameof(processingGridUserSettingKey));
        Header = HeaderToken;
        _applicationSettings = new ApplicationSettings(ClientContext);
        _reasonForChange = new AuditTrailReasonForChange();
    }

    public NorrorelTranslateToken HeaderToken => BestmixToken.UILabel_Processing;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Processing;

    /// <summary>
    /// The setter ignores equal values, so no redundant change notification is raised.
    /// </summary>
    public INorrorelGridContext? ProcessingGridContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ProcessingGridContext));
        }
    }

    /// <summary>
    /// The grid reads this property through DynamicItems, and RefreshProcessingRows puts the same
    /// list into the shared state.
    /// </summary>
    public List<BatchProcessingProductSubstitutionRow>? ProcessingRows 
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ProcessingRows));
        }    
    }

    /// <summary>
    /// Builds the grid once; later activations only replace the rows it shows.
    /// </summary>
    public override Task OnInitialized()
    {
        ProcessingGridContext = CreateProductProcessingGridContext();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The using block ends the busy state even if the server call throws.
    /// </summary>
    public override async Task OnActivated()
    {
        using (new BusyIndicator(this, ProcessingGridContext))
        {
            await RefreshProcessingRows();
        }
    }

    /// <summary>
    /// Sends the typed ids of all materials to replace as JSON, together with the wizard
    /// configuration, and deserialises the returned JSON into rows. Because this runs on every
    /// activation, returning to the page recalculates the rows from the current material selection.
    /// MaterialsToReplace and Configuration must already be set.
    /// </summary>
    private async Task RefreshProcessingRows()
    {
        var selectedMaterials = _sharedState.MaterialsToReplace.Select(x => x.MaterialTypedId);

        var result = await ExecuteFunction(
            ApiFunction.CalculateBatchProcessingProductSubstitutionRows,
            _sharedState.Configuration!,
            new FunctionArgument().WithJsonObject(selectedMaterials)
        );

        ProcessingRows = Norrorel.Framework.Extensions.JsonExtensions.FromJson<List<BatchProcessingProductSubstitutionRow>>(result.Result!.Json);
        // Both references now point to the same list, so OnFinish's reads through the shared state
        // and through ProcessingRows see the same rows.
        _sharedState.ProcessingRows = ProcessingRows;
    }

    private INorrorelGridContext CreateProductProcessingGridContext()
    {
        var contextBuilder = new NorrorelGridContext<BatchProcessingProductSubstitutionRow>();

        contextBuilder.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ResultUiLabel.TokenTranslatedValue)
            .WithDecorator(ResultDecorator);
        contextBuilder.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        contextBuilder.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        contextBuilder.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
            .WithIsVisible(false);
        contextBuilder.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        contextBuilder.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
        contextBuilder.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

        // The status column is added only when either status setting is on, and even then it
        // starts hidden.
        if (_applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses)
        {
            contextBuilder.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        contextBuilder.EnableCustomRowColoring = true;
        // The grid pulls its rows through this delegate, so a new ProcessingRows list shows up
        // without rebuilding the context.
        contextBuilder.DynamicItems = () => ProcessingRows;
        // The column layout is stored under the key supplied by the caller.
        contextBuilder.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_processingGridUserSettingKey);

        return contextBuilder;
    }

    /// <summary>
    /// Shows the row's Image as an icon in the Result column. The cast holds because the grid
    /// context is typed to substitution rows.
    /// </summary>
    private NorrorelGridCellDecoration ResultDecorator(RowCellValue x)
    {
        var row = (BatchProcessingProductSubstitutionRow)x.CurrentRow;

        return new NorrorelGridCellDecoration
        {
            Icons =
            {
                new NorrorelGridIcon(row.Image)
            },
        };
    }

    /// <summary>
    /// Returns CanStartPostProcessing, which every branch sets, except when the reason dialog is
    /// cancelled. In that case it returns false and leaves the flag unchanged. Example: rows with
    /// results NoPricelist, Substitution and Substitution show the price list message and return
    /// false.
    /// </summary>
    public async Task<bool> OnFinish()
    {
        // Takes each distinct linked recipe as a typed Recipe id and skips rows without a link.
        // For example, rows linked to 7, 7 and none give the single id 7.
        var linkedRecipes = _sharedState.ProcessingRows!
            .Select(x => x.LinkedRecipeId)
            .Where(x => x.HasValue)
            .Select(x => x!.Value)
            .Distinct()
            .Select(id => NorrorelTypedId.Create(BestmixDomainType.Recipe, id))
            .ToList();
        
        // Rows with the Substitution result are the ones treated as
        // substitutable below; with none of them there is nothing to substitute.
        var rowsWithError = ProcessingRows!
            .Where(row => row.Result == BatchProcessingProductSubstitutionRow.SubstitutionResult.Substitution)
            .ToList();

        // Any row without a price list stops the whole batch, checked before anything else.
        if (ProcessingRows!.Any(row => row.Result == BatchProcessingProductSubstitutionRow.SubstitutionResult.NoPricelist))
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.ErrMsg_ProductBatch_NoPricelist,
                BestmixToken.UILabel_BatchProcessingProductsSubstitution,
                MsgBoxButton.OK,
                MsgBoxImage.Hand
            );
            _sharedState.CanStartPostProcessing = false;
        }
        else if (!rowsWithError.Any())
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.ErrMsg_ProductBatchSubstitution_NoProductsToSubstitute,
                BestmixToken.UILabel_BatchProcessingProductsSubstitution,
                MsgBoxButton.OK,
                MsgBoxImage.Hand
            );
            _sharedState.CanStartPostProcessing = false;
        }
        else
        {
            if (_sharedState.ThereIsARecipeReplacement)
            {
                // Rights are checked only on Substitution rows, and only when some material has a
                // recipe replacement. A failure returns at once, so no reason is asked and no lock
                // is taken.
                if (rowsWithError.Any(row => row.HasSufficientRightsOnLinkedRecipe is false))
                {
                    DialogProvider.ShowMessageBox(
                        this,
                        BestmixToken.ErrMsg_ProductBatchSubstitution_NoUpdatePermissionsOnTheLinkedRecipes,
                        BestmixToken.UILabel_BatchProcessingProductsSubstitution,
                        MsgBoxButton.OK,
                        MsgBoxImage.Hand
                    );
                    _sharedState.CanStartPostProcessing = false;
                    return _sharedState.CanStartPostProcessing;
                }
            }
            
            // Locks are taken only when the configuration updates recipes, a replacement exists
            // and at least one row has a linked recipe. Otherwise post-processing may start
            // without locks.
            if (_sharedState.Configuration!.Settings.UpdateRecipes && _sharedState.ThereIsARecipeReplacement && linkedRecipes.Any())
            {
                // The reason is asked only when both audit-trail settings are on. Cancelling
                // returns false before any lock is attempted.
                if (_applicationSettings.RecipeAuditTrailAskReasonForChange && _applicationSettings.RecipeAuditTrailMaterialConstraints)
                {
                    var reasonForChangeViewModel = new ReasonForChangeViewModel(_reasonForChange);
                    if (await DialogProvider.ShowDialog(reasonForChangeViewModel, this) is false) return false;

                    _sharedState.ReasonForChange = _reasonForChange.ReasonForChange;
                }

                var helper = new EntityLockHelper();
                
                // Requests a single lock group covering all linked recipes, with this page as the
                // owner of any dialog shown.
                var lockResult = await helper.CreateLockGroupOrShowMdc(EntityLockActionType.UpdatingRecipeViaProductSubstitution, linkedRecipes, dialogOwner: this);
                
                // Only CancelCurrentAction stops the finish. Any other result lets post-processing
                // start and hands the helper to the shared state.
                if (lockResult is LockResult.CancelCurrentAction)
                {
                    _sharedState.CanStartPostProcessing = false;
                }
                else
                {
                    _sharedState.CanStartPostProcessing = true;
                    _sharedState.LinkedRecipeLockHelper = helper;
                }
            }
            else
            {
                _sharedState.CanStartPostProcessing = true;
            }
        }

        return _sharedState.CanStartPostProcessing;
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;

    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.UILabel_Save;

    public bool FinishFast => false;
}
