/*
 * Wizard page for choosing which ingredient items a copy includes. On initialization the helper
 * builds the item hierarchy, applies stored user settings to it, stores it on the shared copy
 * context and builds the tree grid context from that context. When the page closes, the helper
 * saves the current selection back as user settings. Evaluation rejects the page when no item is
 * selected. On leaving, a selective copy sends the selection to a server function and keeps the
 * returned copy argument on the context.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Ingredients;
/// <summary>
/// The view is taken from the generic selective formula view model.
/// </summary>
[UseViewFrom(typeof(SelectiveFormulaViewModel<>))]
public class SelectiveIngredientViewModel
    : WizardPageViewModelBase, IHasInfoMessage
{
    /// <summary>
    /// Created with this instance so the helper can work against this view model.
    /// </summary>
    private readonly SelectiveIngredientViewModelHelper _selectiveHelper;
    [Breadcrumb]
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Selection;
    private IngredientCopyContext<Ingredient>? _IngredientCopyContext;
    public IngredientCopyContext<Ingredient> IngredientCopyContext
    {
        get { return _IngredientCopyContext; }
        set
        {
            // Raises a change for IsAnyItemSelected as well, because that value is read from the
            // context's selection items.
            if (Equals(_IngredientCopyContext, value)) return;
            _IngredientCopyContext = value;
            OnPropertyChanged(nameof(IsAnyItemSelected));
            OnPropertyChanged(nameof(IngredientCopyContext));
        }
    }
    private INorrorelGridContext? _GridContext;
    public INorrorelGridContext? GridContext
    {
        get { return _GridContext; }
        set
        {
            if (Equals(_GridContext, value)) return;
            _GridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }
    /// <summary>
    /// True when the item list exists and no item has IsSelected equal to true, which includes an
    /// empty list. False when the list is null. EvaluatePage reports an error when this is true.
    /// </summary>
    public bool IsAnyItemSelected =>
        IngredientCopyContext.IngredientSelectionItems?.All(x => x.IsSelected != true) == true;
    
    private bool _InfoMessageCompositionConstraintsIsVisible;
    public bool InfoMessageCompositionConstraintsIsVisible
    {
        get => _InfoMessageCompositionConstraintsIsVisible;
        set
        {
            if (_InfoMessageCompositionConstraintsIsVisible == value)
                return;
            _InfoMessageCompositionConstraintsIsVisible = value;
            // Each of the four info-message setters also notifies MessagePanelIsVisible, since
            // that value is derived from all four flags.
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageCompositionConstraintsIsVisible));
        }
    }
    private bool _InfoMessageNutrientConstraintsIsVisible;
    public bool InfoMessageNutrientConstraintsIsVisible
    {
        get => _InfoMessageNutrientConstraintsIsVisible;
        set
        {
            if (_InfoMessageNutrientConstraintsIsVisible == value)
                return;
            _InfoMessageNutrientConstraintsIsVisible = value;
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageNutrientConstraintsIsVisible));
        }
    }
    private bool _InfoMessageDeclarationSettingsIsVisible;
    public bool InfoMessageDeclarationSettingsIsVisible
    {
        get => _InfoMessageDeclarationSettingsIsVisible;
        set
        {
            if (_InfoMessageDeclarationSettingsIsVisible == value) 
                return;
            _InfoMessageDeclarationSettingsIsVisible = value;
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageDeclarationSettingsIsVisible));
        }
    }
    private bool _InfoMessageListOfIngredientSettingsIsVisible;
    public bool InfoMessageListOfIngredientSettingsIsVisible
    {
        get => _InfoMessageListOfIngredientSettingsIsVisible;
        set
        {
            if (_InfoMessageListOfIngredientSettingsIsVisible == value) 
                return;
            _InfoMessageListOfIngredientSettingsIsVisible = value;
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageListOfIngredientSettingsIsVisible));
        }
    }

    /// <summary>
    /// Shows the panel while at least one info message is visible.
    /// </summary>
    public bool MessagePanelIsVisible => 
        InfoMessageCompositionConstraintsIsVisible || 
        InfoMessageNutrientConstraintsIsVisible ||
        InfoMessageDeclarationSettingsIsVisible || 
        InfoMessageListOfIngredientSettingsIsVisible;    



    public SelectiveIngredientViewModel(IngredientCopyContext<Ingredient> ingredientCopyContext)
    {
        // The helper is created before IngredientCopyContext is assigned.
        _selectiveHelper = new SelectiveIngredientViewModelHelper(this);
        
        Header = BestmixToken.UILabel_ItemSelection;
        // Goes through the setter, so change notifications are raised here too.
        IngredientCopyContext = ingredientCopyContext;
    }
    
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        
        // The helper builds the hierarchy for either customer-specific or general ingredients,
        // then applies saved settings before the items are placed on the context.
        var allClasses = _selectiveHelper.CreateHierarchy(IngredientCopyContext.IsCustomerSpecific);
        _selectiveHelper.ApplyUserSettings(allClasses);
        IngredientCopyContext.IngredientSelectionItems = allClasses;
        // The grid is built last, so it reads the items that were just stored on the context.
        GridContext = _selectiveHelper.CreateTreeViewContext(IngredientCopyContext);
    }

    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);
        // Settings are saved only when the page closes, not when it is simply deactivated.
        if (close)
           _selectiveHelper.SetUserSettings(IngredientCopyContext.IngredientSelectionItems); 
    }
    
    public override async Task<bool> EvaluatePage()
    {
        if (!await base.EvaluatePage()) 
            return false;
        // Before initialization there are no items to check, so the page passes.
        if (!IsInitialized)
            return true;
        // Clears errors left from an earlier evaluation so only current ones remain.
        Errors.Clear();
        if (IsAnyItemSelected)
        {
            Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
            return false;
        }
        // Errors was cleared above and nothing else adds to it here, so this returns true.
        return Errors.Any() == false;
    }
    public override async Task<bool> OnLeave(Norrorel.Framework.Frontend.Classes.Wizard.WizardPageDirection direction)
    {
        // Non-selective copies skip the server call and use the base behavior.
        if (IngredientCopyContext.IsSelectiveCopy)
        {
            // Maps each item's HierarchicalId to its selection state. IsSelected may be null, and
            // a duplicate HierarchicalId makes ToDictionary throw.
            var itemsSelectionDictionary = IngredientCopyContext.IngredientSelectionItems.ToDictionary(
                item => item.HierarchicalId,
                item => item.IsSelected);
            var response = await ExecuteFunction(
                ApiFunction.IngredientCopySelectiveToNew,
                entity: IngredientCopyContext.TargetEntity,
                arg: new FunctionArgument().WithJsonObject(itemsSelectionDictionary));
            // On failure the page returns false and CopyArgument is left unchanged.
            if (!response.Success)
                return false;
            // The JSON result is deserialized into the argument that later copy steps read from
            // the context.
            IngredientCopyContext.CopyArgument = response.Result.Json.FromJson<CopyIngredientArgument>();
            return true;
        }
        return await base.OnLeave(direction);
    }
}
