/*
 * Builds a selectable tree of formula items for the multiple-sites post-processing wizard, shows
 * it in a tree grid and requires at least one checked item before the page counts as valid.
 * OnInitialized creates the items and stores them in the shared wizard state, then restores their
 * saved checked states and ordering before creating the grid. OnActivated turns off evaluation
 * while the wizard syncs its pages. OnDeactivated writes the current check states back to the same
 * user-setting key, so they come back the next time the page is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateMultipleSitesProducts;

[AddToScope]
public class PostProcessingSelectionsViewModel : WizardExPageViewModelBase, IHasInfoMessage
{
    /// <summary>
    /// Shared wizard state: FormulaSelectionItems is replaced in OnInitialized and read by
    /// EvaluatePage and SaveUserSettings, so other pages using the same instance see this page's
    /// selections.
    /// </summary>
    private readonly ISharedCreateProductsMultipleSites _sharedCreateProductsMultipleSites;
    private INorrorelFormContext? _copyToSitesTypeFormContext;

    public INorrorelFormContext? CopyToSitesTypeFormContext
    {
        get => _copyToSitesTypeFormContext;
        private set
        {
            // Reference/equality guard so that assigning the same context again raises no change
            // notification.
            if (Equals(_copyToSitesTypeFormContext, value))
            {
                return;
            }

            _copyToSitesTypeFormContext = value;
            OnPropertyChanged(nameof(CopyToSitesTypeFormContext));
        }
    }


    private Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext? _gridContext;

    public Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext? GridContext
    {
        get => _gridContext;
        private set
        {
            if (Equals(_gridContext, value))
            {
                return;
            }

            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }


    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Selections;
    public NorrorelTranslateToken SelectionGridHeader => BestmixToken.UILabel_ItemSelection;

    private bool _infoMessageCompositionConstraintsIsVisible;

    public bool InfoMessageCompositionConstraintsIsVisible
    {
        get => _infoMessageCompositionConstraintsIsVisible;
        set
        {
            if (_infoMessageCompositionConstraintsIsVisible == value)
            {
                return;
            }

            _infoMessageCompositionConstraintsIsVisible = value;      
            // MessagePanelIsVisible is computed from the four flags and has no setter, so each
            // flag setter must raise its notification or the panel binding would not refresh.
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageCompositionConstraintsIsVisible));
        }
    }

    private bool _infoMessageNutrientConstraintsIsVisible;

    public bool InfoMessageNutrientConstraintsIsVisible
    {
        get => _infoMessageNutrientConstraintsIsVisible;
        set
        {
            if (_infoMessageNutrientConstraintsIsVisible == value)
            {
                return;
            }

            _infoMessageNutrientConstraintsIsVisible = value;
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageNutrientConstraintsIsVisible));
        }
    }

    private bool _infoMessageDeclarationSettingsIsVisible;

    public bool InfoMessageDeclarationSettingsIsVisible
    {
        get => _infoMessageDeclarationSettingsIsVisible;
        set
        {
            if (_infoMessageDeclarationSettingsIsVisible == value)
            {
                return;
            }

            _infoMessageDeclarationSettingsIsVisible = value;
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageDeclarationSettingsIsVisible));
        }
    }

    private bool _infoMessageListOfIngredientSettingsIsVisible;

    public bool InfoMessageListOfIngredientSettingsIsVisible
    {
        get => _infoMessageListOfIngredientSettingsIsVisible;
        set
        {
            if (_infoMessageListOfIngredientSettingsIsVisible == value)
            {
                return;
            }

            _infoMessageListOfIngredientSettingsIsVisible = value;
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageListOfIngredientSettingsIsVisible));
        }
    }

    /// <summary>
    /// True when at least one of the four info flags is set, e.g. only the nutrient flag true gives
    /// true; all four false gives false.
    /// </summary>
    public bool MessagePanelIsVisible =>
        InfoMessageCompositionConstraintsIsVisible ||
        InfoMessageNutrientConstraintsIsVisible ||
        InfoMessageDeclarationSettingsIsVisible ||
        InfoMessageListOfIngredientSettingsIsVisible;

    private bool _codeGenerationSwitchVisible;

    public bool CodeGenerationSwitchVisible
    {
        get => _codeGenerationSwitchVisible;
        set
        {
            if (_codeGenerationSwitchVisible == value)
            {
                return;
            }

            _codeGenerationSwitchVisible = value;
            OnPropertyChanged(nameof(CodeGenerationSwitchVisible));
        }
    }

    /// <summary>
    /// False only while OnActivated awaits SyncPages; during that time EvaluatePage returns false
    /// without running any checks.
    /// </summary>
    private bool _evaluate = true;

    public PostProcessingSelectionsViewModel(ISharedCreateProductsMultipleSites sharedConfiguration)
    {
        _sharedCreateProductsMultipleSites = sharedConfiguration;
        Header = BestmixToken.UiLabel_Selections;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        Wizard.CanFinish = false;
        Wizard.IsFinishEnabled = false;
        // Evaluation is suppressed around SyncPages so the page is not validated, and no selection
        // error is added, while the wizard rebuilds its pages.
        _evaluate = false;
        await Wizard.SyncPages();
        _evaluate = true;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The helper receives this page, which implements IHasInfoMessage, alongside the shared
        // items it later works on.
        var selectiveFormulaCopyHelper = new SelectiveFormulaCopyHelper<Domain.DomainObjects.Formulas.Recipe>(this);
        _sharedCreateProductsMultipleSites.FormulaSelectionItems = selectiveFormulaCopyHelper.CreateHierarchy(null, null,
            SelectiveFormulaCopyHelper<Domain.DomainObjects.Formulas.Recipe>.FormulaSelectionItemPopulationType.PostProcessingMultipleSites);

        // Reads the key that SaveUserSettings writes; it runs after the hierarchy exists and
        // before the grid is created, so the grid starts with the restored check states.
        await selectiveFormulaCopyHelper.ApplyUserSetting(
            UserSettingKey.UserSettingsRecipe_MultipleSitesPostProcessingSelectionItems.Name,
            _sharedCreateProductsMultipleSites.FormulaSelectionItems);

        // Sequence numbers are assigned before the grid is built, because the grid input is
        // ordered by DisplaySequence.
        selectiveFormulaCopyHelper.SetSequence(_sharedCreateProductsMultipleSites.FormulaSelectionItems);

        GridContext = selectiveFormulaCopyHelper.CreateTreeViewContext(_sharedCreateProductsMultipleSites.FormulaSelectionItems.OrderBy(x => x.DisplaySequence));
        selectiveFormulaCopyHelper.SetInfoTokenVisibility(_sharedCreateProductsMultipleSites.FormulaSelectionItems);
    }
    
    public override async Task<bool> EvaluatePage()
    {
        // Errors are cleared first, so a suppressed evaluation also leaves no stale messages
        // behind.
        Errors.Clear();

        if (!_evaluate)
        {
            return false;
        }

        await base.EvaluatePage();

        // IsSelected is nullable and only an explicit false counts as unselected: items {false,
        // null} raise no error, while {false, false} or an empty list do, since All is true on an
        // empty sequence.
        if (_sharedCreateProductsMultipleSites.FormulaSelectionItems.All(x => x.IsSelected == false))
        {
            Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
        }

        // The base result is discarded; validity depends only on whether Errors is empty,
        // including any errors the base call added.
        return !Errors.Any();
    }

    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);
        // Runs after the base deactivation on every deactivation, whether or not the wizard is
        // closing.
        SaveUserSettings();
    }
    
    private void SaveUserSettings()
    {
        // Tuple compares by value, so items that share both Id and IsSelected collapse into one
        // entry; e.g. two items (5, true) are stored once.
        var value = new HashSet<Tuple<int, bool?>>();
        foreach (var formulaSelectionItem in _sharedCreateProductsMultipleSites.FormulaSelectionItems)
            value.Add(new Tuple<int, bool?>(formulaSelectionItem.Id, formulaSelectionItem.IsSelected));
        UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_MultipleSitesPostProcessingSelectionItems.Name, value.ToList().ToJson(), false);
    }
}
