/*
 * Manages pending changes for a declaration set being edited, keeps ingredient rows in step with
 * category notifications, and builds the grids, context menus and add buttons for declaration
 * methods and parameters. Changes count as pending when category or ingredient rows have edits or
 * the base check finds any. Discarding restores the category and ingredient lists from their
 * initial copies and undoes addenda and parameter edits. Method and parameter changes go through
 * dialogs or API functions and are followed by a refresh. Both grids read their rows through
 * delegates, so a refresh reloads the source.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
{
    /// <summary>
    /// Returns true when nothing is pending or the user chose to discard, false on cancel, and
    /// otherwise the result of Save, so callers can decide whether to go on closing or navigating.
    /// </summary>
    public override async Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
    {
        if (!await HasPendingChanges())
        {
            return true;
        }

        // The entity type's translated name, cased for the UI language, and the entity's display
        // value fill the message text.
        var msgBody = NorrorelTranslateToken.MsgBox_SavePendingChanges_WithArgumentEntityTypeAndDisplayValue.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization(),
            Entity?.DisplayValue);

        var msgTitle = NorrorelTranslateToken.MsgBox_SavePendingChangesTitle;

        var boxResult = DialogProvider.ShowMessageBox(this, msgBody, msgTitle, SavePendingChangesButtons);

        // The message box result has three states: null means cancel, false means discard, true
        // means save.
        if (boxResult == null)
        {
            // Nothing is reverted on cancel, so the edits stay in place.
            return false; // Cancel
        }

        if (boxResult == false)
        {
            // The caller's deny action runs before any list is reset.
            if (denyAction != null)
            {
                await denyAction();
            }

            // Each list is cleared and refilled from its initial snapshot, and the matching undo
            // method for that section runs after it.
            Entity.DeclarationCategories.Clear();
            Entity.DeclarationCategories.AddRange(Entity.InitialDeclarationCategories);
            UndoChangesForDeclarationCategories();

            Entity.DeclarationIngredients.Clear();
            Entity.DeclarationIngredients.AddRange(Entity.InitialDeclarationIngredients);
            UndoChangesForDeclarationIngredients();

            UndoChangesForAddenda();
            UndoChangesForParameters();

            return true;
        }

        // The confirm action runs before Save, and Save's result becomes the return value.
        if (confirmAction != null)
        {
            await confirmAction();
        }

        return await Save(); // Yes
    }

    public override async Task<bool> HasPendingChanges()
    {
        // Row-level changes are checked only with update access; without it, only the base check
        // applies.
        if (HasAccessUpdate)
        {
            if (Entity.GetDeclarationCategoriesWithChanges().Any() || Entity.GetDeclarationIngredientsWithChanges().Any())
            {
                return true;
            }
        }

        return await base.HasPendingChanges();
    }

    public override async Task CloseEntity()
    {
        // Changed category rows are saved first, then ingredient rows, and both finish before the
        // base close runs.
        await SaveDeclarationCategoriesWithChanges();
        await SaveDeclarationIngredientsWithChanges();

        await base.CloseEntity();
    }

    public override Task HandleAsync(EntityNotification entityNotification, CancellationToken cancellationToken)
    {
        // Only category notifications that carry a JSON payload are handled here; every other
        // notification goes straight to the base handler.
        if (entityNotification.DomainObjectType == BestmixDomainType.DeclarationCategory.Name && entityNotification.EntityJson != null)
        {
            // The payload is unzipped and deserialised into a list object so its Id can be
            // matched.
            var declarationCategory = entityNotification.EntityJson.Unzip().FromJson<ListDeclarationCategory>();
            // Ingredient rows whose categories include that id raise a change for their category
            // display text, so the grid shows the updated name.
            DeclarationIngredients.Where(x => x.Categories.EntityIds.Contains(declarationCategory.Id)).ForEach(x => { x.NotifyOfPropertyChange(nameof(DeclarationIngredientRow.CategoriesDisplayValue)); });
        }

        return base.HandleAsync(entityNotification, cancellationToken);
    }

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        // Only tab 0, the header form, has bound fields to validate; every other index returns an
        // empty list.
        if (tabIndex == 0)
        {
            return TabValidator.GetBoundFields(HeaderFormContext);
        }

        return [];
    }

    #region DeclarationMethods
    private void CreateDeclarationMethodsButtons()
    {
        var btns = new NorrorelMenuItemCollection();
        // Without update access the collection is still assigned, just empty, so no create button
        // appears.
        if (HasAccessUpdate)
        {
            var createDeclarationMethodButton = new NorrorelMenuButton(BestmixToken.Button_CreateDeclarationMethod, NorrorelImage.CreateNew,
                CommandBuilder.CreateAsync(_ => CreateNewDeclarationMethod()), () => true);

            btns.Add(createDeclarationMethodButton);
        }

        DeclarationMethodsButtons = btns;
    }

    private async Task CreateNewDeclarationMethod()
    {
        // A new set has no stored id yet, so a method cannot be linked to it and a warning is
        // shown instead.
        if (Entity.IsNew)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DeclarationMethodDeclarationSetIsNew, BestmixToken.UILabel_CreateNewDeclarationMethod, MsgBoxButton.OK, MsgBoxImage.Warning);
        }
        else
        {
            var vm = new DeclarationMethodCreateViewModel(this);
            // The create call receives a function that links the new method to this set's id.
            await vm.CreateNew([new(ApiFunction.SetDeclarationSetForDeclarationMethod, new FunctionArgument().WithInt(Entity.Id))]);

            await DialogProvider.ShowWindow(vm, true, this);
        }
    }

    public void CreateDeclarationMethodsGridContext()
    {
        // The grid reads the entity's method list objects through a delegate, so RefreshData
        // reloads them from the entity.
        var ctx = CommonGridContexts.CreateGridContextForEntityIdBlobCollection(() => Entity.DeclarationMethods.ListObjects,
            Entity.DeclarationMethods.DomainType.ListObjectType) as NorrorelGridContext<IListObject>;

        ctx.HideEntitiesBlockedBySecurity = true;

        DeclarationMethodsGridContext = ctx;

        ctx.RowDoubleClicked += RowDoubleClicked;

        var contextMenuItems = new NorrorelMenuItemCollection();

        // Delete is enabled when a row is selected, is bound to the Delete key, and is shown only
        // with update access.
        contextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_DeleteDeclarationMethods, NorrorelImage.Delete,
            CommandBuilder.CreateAsync(async () => { await RemoveDeclarationMethods(ctx.SelectedItems); }, () => ctx.SelectedItem != null, Key.Delete), () => HasAccessUpdate));

        // Edit is enabled only when exactly one row is selected (SelectedItem set and fewer than
        // two selected) and is shown with read access.
        contextMenuItems.Add(new NorrorelMenuButton(
            BestmixToken.Button_Edit_WithParams.WithParams(NorrorelDomainType.GetByType<DeclarationMethod>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), NorrorelImage.Edit,
            CommandBuilder.CreateAsync(async () => { await RowDoubleClicked(ctx.SelectedItem); }, () => ctx.SelectedItem != null && ctx.SelectedItems.Count < 2), () => HasAccessRead)
        {
            AutomationTokenParams = [NorrorelDomainType.GetByType<DeclarationMethod>().TranslateToken]
        });

        ctx.ContextMenuItems = contextMenuItems;
    }

    private async Task RemoveDeclarationMethods(NorrorelObservableCollection<IListObject> selectedItems)
    {
        // The ids come from the same selection that is handed to the confirmation dialog.
        IEnumerable<int> idsToRemove = selectedItems.Select(x => x.Id);

        var dlg = ViewModelFactory.CreateDeleteConfirmationDialogViewModel(BestmixDomainType.DeclarationMethod, TabManager, selectedItems);
        await DialogProvider.ShowWindow(dlg, true, this);

        // The API call and the refresh run only when the dialog reports a confirmed delete.
        if (dlg is DeleteConfirmationViewModel { DeleteConfirmed: true })
        {
            await ApiClient.ExecuteFunction(ApiFunction.RemoveDeclarationMethodsInDeclarationSet, Entity, new FunctionArgument().WithIntList(idsToRemove));
            RefreshDeclarationMethods();
        }
    }

    private async Task RowDoubleClicked(IListObject declarationMethodRow)
    {
        // The converted domain object is wrapped in a new DeclarationMethod, which becomes the
        // dialog's entity.
        var declarationMethod = new DeclarationMethod(declarationMethodRow.ConvertToDomainObject() as DeclarationMethod);

        var vm = new DeclarationMethodEditViewModel(this)
        {
            Entity = declarationMethod
        };

        // The view model is initialised for the opened entity before its window is shown.
        await vm.OnAfterEntityOpened();

        await DialogProvider.ShowWindow(vm, true, this);

        await Task.CompletedTask;
    }

    public void RefreshDeclarationMethods()
    {
        DeclarationMethodsGridContext.RefreshData();
    }

    #endregion

    #region Parameters

    private NorrorelGridContext<ListParameter> _parametersGridContext;
    public NorrorelGridContext<ListParameter> ParametersGridContext
    {
        get => _parametersGridContext;
        // The setter is private and raises a change only when a different context instance is
        // assigned.
        private set
        {
            if (Equals(_parametersGridContext, value))
            {
                return;
            }

            _parametersGridContext = value;
            OnPropertyChanged(nameof(ParametersGridContext));
        }
    }

    /// <summary>
    /// Holds the rows the parameters grid reads through DynamicItems; RefreshParameters replaces
    /// the whole list.
    /// </summary>
    private List<ListParameter>? _parameters;
    public List<ListParameter>? Parameters
    {
        get => _parameters;
        set
        {
            if (Equals(_parameters, value))
            {
                return;
            }

            _parameters = value;
            OnPropertyChanged(nameof(Parameters));
        }
    }

    public void CreateParametersGridContext()
    {
        // The list is loaded before the grid is built, so the grid has rows from the start.
        RefreshParameters();

        var parametersGridContext = new NorrorelGridContext<ListParameter>();

        // All columns are read-only, and the extended description column starts hidden.
        parametersGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DescriptionOrNoDescription).WithIsEditable(false);
        parametersGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code).WithIsEditable(false);
        parametersGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionOrNoDescription).WithIsEditable(false);
        parametersGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText).WithIsEditable(false).WithIsVisible(false);
        parametersGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.DisplayValue).WithIsEditable(false);

        var contextMenuItems = new NorrorelMenuItemCollection();
        // Removal is enabled only when a row is selected, can be triggered with the Delete key,
        // and is shown with update access.
        contextMenuItems.Add(new NorrorelMenuButton(BestmixToken.MsgBox_RemoveSelectedParametersTitle, NorrorelImage.Delete,
            CommandBuilder.CreateAsync(RemoveParameters, () => ParametersGridContext.SelectedItem != null, Key.Delete), () => HasAccessUpdate));
        parametersGridContext.ContextMenuItems = contextMenuItems;

        // The grid pulls rows through this delegate, so a newly assigned Parameters list is picked
        // up without rebuilding the grid.
        parametersGridContext.DynamicItems = () => Parameters;

        ParametersGridContext = parametersGridContext;
    }

    private void CreateParametersButtons()
    {
        var addParametersToken = BestmixToken.UILabel_Add.WithParams(BestmixDomainType.Parameter.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            
        var parametersSelectOptionsFilter = new NorrorelFilter<ListParameter>();
        // The filter groups two subtype checks in parentheses: (subtype is TextFieldListParameter
        // OR MultiLanguageTextFieldListParameter) AND IsReportParameter is false.
        parametersSelectOptionsFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixParameterType.TextFieldListParameter.Name,
            NorrorelFilterFieldParenthesisMode.Open);
        
        parametersSelectOptionsFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.DomainSubTypeName, NorrorelFilterOperator.Equal,
            BestmixParameterType.MultiLanguageTextFieldListParameter.Name,
            NorrorelFilterFieldParenthesisMode.Close);

        parametersSelectOptionsFilter.AddFilterField(NorrorelBooleanOperator.AND, x => x.IsReportParameter, NorrorelFilterOperator.Equal, false);

        ISelectModelsFromSearchableFlyoutViewModel parameterSelector = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
        parameterSelector.Filter = parametersSelectOptionsFilter;

        // The selected ids are added to the set through the API, and the list is then rebuilt from
        // the entity.
        parameterSelector.EntitiesSelected += async (sender, args) =>
        {
            await ExecuteFunction(ApiFunction.AddParametersToDeclarationSet, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            RefreshParameters();
        };

        var buttonWhiteList = new NorrorelMenuItemCollection();
        buttonWhiteList.Add(NorrorelPlusButtonBuilder.Create(addParametersToken, parameterSelector));
        ParameterButtons = buttonWhiteList;
    }

    public void RefreshParameters()
    {
        // The current list is cleared in place before a new list is assigned.
        Parameters!.Clear();

        // A new list instance differs from the old one, so the setter raises a change and the grid
        // updates.
        Parameters = Entity.Parameters.ListObjects.OfType<ListParameter>().ToList();
    }

    #endregion
}
