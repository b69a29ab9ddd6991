/*
 * Adds a "save selection" button to a query wizard that turns the current result list into a new
 * stored selection. When pressed, it syncs the wizard pages, reads the result item ids, and
 * creates a selection through the API whose subtype matches the query definition type. It then
 * shows a save dialog for that selection over the current wizard page. The button is enabled only
 * while the result view model is the current page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

public class SaveSelectionPlugin : IWizardPlugin
{
    #region Fields

    private readonly FindEntityResultViewModel _findEntityResultViewModel;
    /// <summary>
    /// Decides which selection subtype gets created; only ingredient, recipe and ration definitions
    /// map to one.
    /// </summary>
    private readonly BestmixQueryDefinitionType _bestmixQueryDefinitionType;

    #endregion

    #region Constructors

    public SaveSelectionPlugin(FindEntityResultViewModel findEntityResultViewModel,
        BestmixQueryDefinitionType bestmixQueryDefinitionType,
        int sequence = 1)
    {
        // Both values are used on every execution, so a null fails here instead of when the button
        // is pressed.
        _findEntityResultViewModel = findEntityResultViewModel ?? throw new ArgumentNullException(nameof(findEntityResultViewModel));
        _bestmixQueryDefinitionType = bestmixQueryDefinitionType ?? throw new ArgumentNullException(nameof(bestmixQueryDefinitionType));

        ButtonText = BestmixToken.UILabel_SaveSelection;
        
        // The command argument is ignored; availability depends only on whether the results page
        // is current.
        CanExecute = _ => _findEntityResultViewModel.IsCurrentPage;
        ExecuteAsync = _ => ExecutePlugin();

        // No keyboard shortcut is bound to this button.
        Key = Key.None;
        Modifiers = ModifierKeys.None;
        Sequence = sequence;
        IsVisible = true;
    }

    #endregion

    #region IWizardPlugin implementation

    public NorrorelTranslateToken ButtonText { get; }
    
    public Func<object, Task> ExecuteAsync { get; }

    public Func<object, bool> CanExecute { get; }
    
    public Key Key { get; }
    public ModifierKeys Modifiers { get; }
    public int Sequence { get; }
    public bool IsVisible { get; }

    #endregion

    #region Methods

    private async Task ExecutePlugin()
    {
        // Pages are synced before any result ids are read.
        await _findEntityResultViewModel.Wizard.SyncPages(true);

        var selection = await CreateAndGetSelection();
        await _findEntityResultViewModel.DialogProvider
            .ShowDialog(new SaveSelectionViewModel(selection), _findEntityResultViewModel.Wizard.CurrentPage);
    }

    private async Task<Selection> CreateAndGetSelection()
    {
        var selectionType = GetSelectionTypeBasedOnQueryDefinitionType();
        var ids = _findEntityResultViewModel.GetResultItemsIds();

        // The new selection is flagged as a dummy and given the selection type's Name as its
        // subtype; a recipe query definition, for example, yields the RecipeSelection name.
        var functions = new ApiFunctionWithArgumentCollection
        {
            new ApiFunctionWithArgument(NorrorelApiFunction.SetIsDummy, new FunctionArgument().WithBool(true)),
            new ApiFunctionWithArgument(NorrorelApiFunction.SetDomainSubType, new FunctionArgument().WithString(selectionType.Name))
        };
        // With no result ids the selection is still created, just without the AddIdsToSelections
        // step.
        if (!ids.IsNullOrEmpty())
        {
            functions.Add(new ApiFunctionWithArgument(ApiFunction.AddIdsToSelections, new FunctionArgument().WithIntList(ids!)));
        }
        
        // All functions are folded into one chained argument, so a single Create call applies them
        // together.
        var createFunctionArgument = functions.ComposeChainedFunctionArgument();
        return await _findEntityResultViewModel.ApiClient.Create<Selection>(createFunctionArgument);
    }

    private BestmixSelectionType GetSelectionTypeBasedOnQueryDefinitionType()
    {
        if (_bestmixQueryDefinitionType == BestmixQueryDefinitionType.IngredientQueryDefinition)
        {
            return BestmixSelectionType.IngredientSelection;
        }
        
        if (_bestmixQueryDefinitionType == BestmixQueryDefinitionType.RecipeQueryDefinition)
        {
            return BestmixSelectionType.RecipeSelection;
        }
        
        if (_bestmixQueryDefinitionType == BestmixQueryDefinitionType.RationQueryDefinition)
        {
            return BestmixSelectionType.RationSelection;
        }

        // Any other definition type throws here, which only happens when the button is pressed,
        // not at construction.
        throw new ArgumentOutOfRangeException();
    }

    #endregion
}
