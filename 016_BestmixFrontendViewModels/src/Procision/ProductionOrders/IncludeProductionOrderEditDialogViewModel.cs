/*
 * Edits an included production order in a dialog that sits on top of a parent production order
 * edit view model and reuses its view and tab manager. The parent decides whether OK can run and
 * which buttons are visible, and the dialog is read-only when the parent is read-only or its order
 * is approved or archived. A checkpoint of the included order is taken at construction so
 * UndoPendingChanges can return to it. Save only validates and writes nothing, and only material
 * constraints, nutrient constraints and parameter values count as pending changes.
 */
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Procision;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

/// <summary>
///     Is created from ProductionOrderNutrientControlViewModel or ProductionOrderEditViewModel
/// </summary>
[UseViewFrom(typeof(ProductionOrderEditViewModel))]
public sealed class IncludeProductionOrderEditDialogViewModel : ProductionOrderEditViewModel
{
    /// <summary>
    /// Parent editor that supplies the tab manager, CanSave and the access checks for the buttons.
    /// </summary>
    private readonly ProductionOrderEditViewModel _parentViewModel;

    /// <summary>
    /// Holds the included order's state from before any edit in this dialog, so it can be restored
    /// later.
    /// </summary>
    private readonly IncludeProductionOrderPendingChangesCheckpoint _pendingChangesCheckpoint;

    /// <param name="includeProductionOrder"></param>
    /// <param name="parentViewModel"></param>
    /// <param name="stateHelper"></param>
    public IncludeProductionOrderEditDialogViewModel(
        ProductionOrder includeProductionOrder,
        ProductionOrderEditViewModel parentViewModel,
        ProductionOrderStateHelper stateHelper)
        : base(stateHelper, parentViewModel.TabManager)
    {
        Entity = includeProductionOrder;
        _parentViewModel = parentViewModel;
        // Entity must be assigned first, because the checkpoint is built from it.
        _pendingChangesCheckpoint = ViewModelStateHelper.CreatePendingChangesCheckpointForInclude(Entity);
        // The dialog inherits read-only mode from the parent and also turns read-only when the
        // parent order is approved or archived.
        IsViewMode = parentViewModel.IsViewMode || parentViewModel.Entity.IsApproved || parentViewModel.Entity.IsArchived;
    }

    #region Properties

    /// <summary>
    /// Builds the title as code - description - Site site - Customer customer - Version n, leaving
    /// out the customer part when the product master's CustomerId is -1, and shows BusyLoading
    /// while Entity is null.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => Entity is null
        ? NorrorelTranslateToken.BusyLoading
        : ($"{Entity.ProductCode} - {Entity.ProductDescriptionOrNoDescription}" +
          $" - {BestmixToken.Field_Site.TokenTranslatedValue} {Entity.ProductMaster?.Site?.DescriptionOrNoDescription}" +
          (Entity.ProductMaster?.CustomerId == -1
              ? ""
              : $" - {BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.ProductMaster?.Customer?.DescriptionOrNoDescription}") +
          $" - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Entity.ProductVersion}").AsToken();

    /// <summary>
    /// HTML variant of the title with code and description in bold, version before site, and the
    /// customer in italics and parentheses, again omitted for CustomerId -1.
    /// </summary>
    protected override string DetailLine => 
        $"<b>{Entity.ProductCode} - {Entity.ProductDescriptionOrNoDescription}</b>" +
        $" - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Entity.ProductVersion}" +
        $" | {BestmixToken.Field_Site.TokenTranslatedValue} {Entity.ProductMaster?.Site?.DescriptionOrNoDescription}" +
        (Entity.ProductMaster?.CustomerId == -1
            ? ""
            : $"<i> ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.ProductMaster?.Customer?.DescriptionOrNoDescription})</i>");

    #endregion

    #region Overriden Methods ViewModelBase

    public override Task OnViewLoaded()
    {
        // Loads the included order that was handed to the constructor.
        return OpenEntity(Entity);
    }

    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        // Starts from an empty collection, so the bar holds only the buttons added by
        // CustomizeGroupedButtonBar.
        var buttonGroupsCollection = new NorrorelMenuItemGroupCollection();

        await CustomizeGroupedButtonBar(buttonGroupsCollection);

        return buttonGroupsCollection;
    }

    public override Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        var mainGroup = buttonGroupsCollection.GetOrCreateGroupWithPriority(10);

        // OK runs SaveAndClose on Ctrl+W, is enabled only outside view mode while the parent can
        // save, and is visible with the parent's save access.
        mainGroup.Add(new NorrorelMenuButton(NorrorelTranslateToken.Ok, NorrorelImage.Ok, CommandBuilder.CreateAsync(
                _ => SaveAndClose(),
                _ => !IsViewMode && _parentViewModel.CanSave,
                Key.W,
                ModifierKeys.Control,
                useFocusCleanerDuringCommand: true),
            () => _parentViewModel.HasAccessSave, 10));
        // Cancel has no can-execute condition, so it is always enabled, and it closes on Ctrl+F4
        // for anyone with read access on the parent.
        mainGroup.Add(new NorrorelMenuButton(NorrorelTranslateToken.Cancel, NorrorelImage.Cancel, CommandBuilder.CreateAsync(
                _ => TryCloseAsync(),
                null,
                Key.F4,
                ModifierKeys.Control,
                useFocusCleanerDuringCommand: true),
            () => _parentViewModel.HasAccessRead, 50));

        // The nutrient control button goes into group 40, opens on F8 and is enabled only once
        // Entity is set.
        if (HasFunctionNutrientControl)
        {
            buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuButton(
                BestmixToken.Button_NutrientControl, BestmixImage.NutrientControl, CommandBuilder.CreateAsync(
                    () => CanExecuteButtonMethod(ShowNutrientControl),
                    () => Entity != null,
                    Key.F8,
                    ModifierKeys.None,
                    useFocusCleanerDuringCommand: true),
                () => _parentViewModel.HasAccessRead, 120));
        }
        
        return Task.CompletedTask;
    }

    #endregion

    #region IDataWorkspace IDataErrorInfo IChangeManagement

    public override Task<bool> HasPendingChanges()
    {
        // In view mode nothing counts as pending; otherwise only the three listed change
        // categories are checked, and other dirty flags are ignored.
        return Task.FromResult(
            !IsViewMode
            && (ViewModelStateHelper.ChangeManagement.Changes.IsDirty(ProductionOrderChanges.MaterialConstraints)
             || ViewModelStateHelper.ChangeManagement.Changes.IsDirty(ProductionOrderChanges.NutrientConstraints)
             || ViewModelStateHelper.ChangeManagement.Changes.IsDirty(ProductionOrderChanges.ParameterValues)));
    }

    public override Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null,
        Func<Task>? denyAction = null)
    {
        // Always reports success without prompting, so closing the dialog never waits on a
        // pending-changes question.
        return Task.FromResult(true);
    }

    public override Task<bool> Save()
    {
        // On validation errors a save-failed message is shown and false is returned; otherwise
        // true is returned and the edits remain on the entity.
        if (HasValidationErrors)
        {
            ShowSaveFailedMessage(Entity);
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }
    
    #endregion

    #region Methods

    /// <summary>
    ///     Undo pending changes. Restore the original state of the include production order
    /// </summary>
    public void UndoPendingChanges()
    {
        // Brings the included order back to the checkpoint state taken in the constructor.
        _pendingChangesCheckpoint.Restore();
    }

    #endregion
}
