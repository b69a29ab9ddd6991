/*
 * Edit view model for a declaration set, split across partial class files. It exposes bindable
 * properties for the tab toolbars, grids and filter dropdown, and each tab's visibility comes from
 * function permissions. The button builders for ingredients and categories share one filter path:
 * CreateFilterButton loads the saved alternative-set selection, builds the dropdown and stores the
 * counts, then UpdateFilterButton reads those counts to style the button. Because the counts and
 * DeclarationSetFilterDropdownContext are single fields, whichever filter button is built last
 * defines them. CreateFilterButton must therefore run before UpdateFilterButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Frontend.ViewModels.Builders;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
{
    /// <summary>
    /// Replaced on every CreateFilterButton call, so after both toolbars are built it holds the
    /// context of the one built last.
    /// </summary>
    private NorrorelFilterDropdownContext _declarationSetFilterDropdownContext;
    private NorrorelMenuFilterButton _declarationIngredientsFilterButton;
    private NorrorelMenuFilterButton _declarationCategoriesFilterButton;
    private NorrorelEnum _alternativeSetsToken;
    private NorrorelMenuItemCollection _declarationCategoriesButtons;
    private NorrorelMenuItemCollection _declarationIngredientsButtons;
    private NorrorelMenuItemCollection _addendaButtons;
    private NorrorelMenuItemCollection _declarationMethodsButtons;
    private NorrorelMenuItemCollection _parameterButtons;
    private NorrorelGridContext<Bestmix.Frontend.ViewModels.Dtos.DeclarationCategoryRow> _declarationCategoriesGridContext;
    private NorrorelGridContext<Bestmix.Frontend.ViewModels.Dtos.DeclarationIngredientRow> _declarationIngredientsGridContext;
    private NorrorelGridContext<AddendaValue> _addendaGridContext;
    private INorrorelGridContext _declarationMethodsGridContext;

    #region WhereVisibilityAndAccessChecksAreDone
    /// <summary>
    /// Each visibility flag is evaluated on every read against the current function permissions,
    /// with nothing cached.
    /// </summary>
    public bool IsDeclarationIngredientsVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.DeclarationSet_TabDeclarationIngredients);
    public bool IsDeclarationCategoriesVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.DeclarationSet_TabDeclarationCategories);
    public bool IsAddendaVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.DeclarationSet_TabAddenda);
    public bool IsLinkedIngredientsVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.DeclarationSet_TabLinkedIngredients);
    public bool IsDeclarationMethodsVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.DeclarationSet_TabDeclarationMethods);
    public bool IsParametersVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.DeclarationSet_TabParameters);
    #endregion

    /// <summary>
    /// Both translated texts are read when the property is read and joined by a newline into one
    /// free-text token.
    /// </summary>
    public NorrorelTranslateToken DescriptionInfoToken => NorrorelTranslateToken.FromText(
        BestmixToken.UILabel_HighlightAllergenModal.TokenTranslatedValue + "\n" +
        BestmixToken.UiLabel_FixedText_Info.TokenTranslatedValue);

    /// <summary>
    /// Like the other bindable properties here, the setter skips assignment and change notification
    /// when the new value equals the current one.
    /// </summary>
    public NorrorelFilterDropdownContext DeclarationSetFilterDropdownContext
    {
        get => _declarationSetFilterDropdownContext;
        private set
        {
            if (Equals(_declarationSetFilterDropdownContext, value)) return;
            _declarationSetFilterDropdownContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelMenuFilterButton IngredientsFilterButton
    {
        get => _declarationIngredientsFilterButton;
        private set
        {
            if (Equals(_declarationIngredientsFilterButton, value)) return;
            _declarationIngredientsFilterButton = value;
            OnPropertyChanged();
        }
    }

    public NorrorelMenuFilterButton CategoriesFilterButton
    {
        get => _declarationCategoriesFilterButton;
        private set
        {
            if (Equals(_declarationCategoriesFilterButton, value)) return;
            _declarationCategoriesFilterButton = value;
            OnPropertyChanged();
        }
    }

    public NorrorelEnum AlternativeSetsToken
    {
        get => _alternativeSetsToken;
        set
        {
            if (Equals(_alternativeSetsToken, value)) return;
            _alternativeSetsToken = value;
            OnPropertyChanged();
        }
    }

    public NorrorelMenuItemCollection DeclarationCategoriesButtons
    {
        get => _declarationCategoriesButtons;
        private set
        {
            if (Equals(_declarationCategoriesButtons, value)) return;
            _declarationCategoriesButtons = value;
            OnPropertyChanged();
        }
    }

    public NorrorelMenuItemCollection DeclarationIngredientsButtons
    {
        get => _declarationIngredientsButtons;
        private set
        {
            if (Equals(_declarationIngredientsButtons, value)) return;
            _declarationIngredientsButtons = value;
            OnPropertyChanged();
        }
    }

    public NorrorelMenuItemCollection AddendaButtons
    {
        get => _addendaButtons;
        private set
        {
            if (Equals(_addendaButtons, value)) return;
            _addendaButtons = value;
            OnPropertyChanged();
        }
    }

    public NorrorelMenuItemCollection DeclarationMethodsButtons
    {
        get => _declarationMethodsButtons;
        private set
        {
            if (Equals(_declarationMethodsButtons, value)) return;
            _declarationMethodsButtons = value;
            OnPropertyChanged();
        }
    }

    public NorrorelMenuItemCollection ParameterButtons
    {
        get => _parameterButtons;
        private set
        {
            if (Equals(_parameterButtons, value)) return;
            _parameterButtons = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<Bestmix.Frontend.ViewModels.Dtos.DeclarationCategoryRow> DeclarationCategoriesGridContext
    {
        get => _declarationCategoriesGridContext;
        set
        {
            if (Equals(_declarationCategoriesGridContext, value)) return;
            _declarationCategoriesGridContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<Bestmix.Frontend.ViewModels.Dtos.DeclarationIngredientRow> DeclarationIngredientsGridContext
    {
        get => _declarationIngredientsGridContext;
        private set
        {
            if (Equals(_declarationIngredientsGridContext, value)) return;
            _declarationIngredientsGridContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<AddendaValue> AddendaGridContext
    {
        get => _addendaGridContext;
        private set
        {
            if (Equals(_addendaGridContext, value)) return;
            _addendaGridContext = value;
            OnPropertyChanged();
        }
    }

    public INorrorelGridContext DeclarationMethodsGridContext
    {
        get => _declarationMethodsGridContext;
        set
        {
            if (Equals(_declarationMethodsGridContext, value)) return;
            _declarationMethodsGridContext = value;
            OnPropertyChanged();
        }
    }

    #region TabIndex Constants

    /// <summary>
    /// Fixed tab positions from General (0) to Parameters (6), seven tabs in all.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexDeclarationIngredients = 1;
    private const int TabIndexDeclarationCategories = 2;
    private const int TabIndexAddenda = 3;
    private const int TabIndexLinkedIngredients = 4;
    private const int TabIndexDeclarationMethods = 5;
    private const int TabIndexParameters = 6;

    #endregion

    /// <summary>
    /// Both counts are written by CreateFilterButton: the number of readable alternative sets, and
    /// the number of saved selections that still match an available set.
    /// </summary>
    private int _defaultFilterCount;
    private int _selectedFilterCount;
    private int _selectedTabIndex;
    private int _previousSelectedTabIndex;
    private IList<ListNutrient> _nutrients;
    private NorrorelGridContext<ListParameter> _parameterGridContext;

    /// <summary>
    /// Compared with == because it is a plain int, so setting the same index raises no
    /// notification.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged();
        }
    }

    public IList<ListNutrient> Nutrients
    {
        get => _nutrients;
        private set
        {
            if (Equals(_nutrients, value)) return;
            _nutrients = value;
            OnPropertyChanged();
        }
    }

    private DeclarationSetLinkedIngredientsViewModel _declarationSetLinkedIngredientsViewModel;
    public DeclarationSetLinkedIngredientsViewModel DeclarationSetLinkedIngredientsViewModel
    {
        get => _declarationSetLinkedIngredientsViewModel;
        private set
        {
            if (Equals(_declarationSetLinkedIngredientsViewModel, value)) return;
            _declarationSetLinkedIngredientsViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The base header customization runs first, then a checkbox bound to CategoryAsDefault is
    /// added with a command that opens an information dialog about the default category.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<DeclarationSet> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        var categoryAsDefaultInformationCommand = FieldInformationDialogViewModel.CreateDialogCommand(
            BestmixImage.DeclarationSet,
            BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CategoryAsDefault),
            BestmixToken.UiLabel_DefaultCategoryInformationText, this);

        formContext.AddFieldCheckBox(BestmixToken.Field_CategoryAsDefault, x => x.CategoryAsDefault)
            .WithInformationTokenDialogCommand(categoryAsDefaultInformationCommand);
    }

    /// <summary>
    /// Rebuilds the rows from the entity: clearing first keeps repeated calls from duplicating
    /// rows, each domain ingredient is wrapped in a row object, and the grid is refreshed last so
    /// it shows the new list. DeclarationIngredientsGridContext must be assigned before this is
    /// called.
    /// </summary>
    public void RefreshDeclarationIngredients()
    {
        DeclarationIngredients.Clear();
        DeclarationIngredients.AddRange(Entity.DeclarationIngredients.Select(x =>
            new Bestmix.Frontend.ViewModels.Dtos.DeclarationIngredientRow(x)));
        DeclarationIngredientsGridContext.RefreshData();
    }

    /// <summary>
    /// Same clear, rebuild and refresh sequence as for ingredients, applied to declaration
    /// categories. DeclarationCategoriesGridContext must already be assigned.
    /// </summary>
    public void RefreshDeclarationCategories()
    {
        DeclarationCategories.Clear();
        DeclarationCategories.AddRange(Entity.DeclarationCategories.Select(x => new Bestmix.Frontend.ViewModels.Dtos.DeclarationCategoryRow(x)));
        DeclarationCategoriesGridContext.RefreshData();
    }

    /// <summary>
    /// Builds the ingredients toolbar in order: an optional create button, then the filter button
    /// and the actions button. With update access that is three items, without it two.
    /// </summary>
    private void CreateDeclarationIngredientsButtons()
    {
        var result = new NorrorelMenuItemCollection();

        // The actions button has no command of its own and is always enabled; its entries come
        // from the grid's context menu below.
        var actionsButton = new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true);

        // This call also overwrites the shared filter counts and dropdown context, which
        // UpdateFilterButton reads on the very next line.
        IngredientsFilterButton = CreateFilterButton(OnDeclarationIngredientFilterEdited, "DeclarationIngredients");
        UpdateFilterButton(IngredientsFilterButton);

        // If the grid context is not yet set, the null-conditional leaves the actions button with
        // null items.
        actionsButton.Items = DeclarationIngredientsGridContext?.ContextMenuItems;

        if (HasAccessUpdate)
        {
            // Always enabled once shown; the command runs CreateNewDeclarationIngredient
            // asynchronously.
            var toggleActiveState = new NorrorelMenuButton(
                BestmixToken.Button_CreateDeclarationIngredient,
                NorrorelImage.CreateNew,
                CommandBuilder.CreateAsync(_ => CreateNewDeclarationIngredient()),
                () => true);

            result.Add(toggleActiveState);
        }

        result.Add(IngredientsFilterButton, actionsButton);

        DeclarationIngredientsButtons = result;
    }

    /// <summary>
    /// Mirrors the ingredients toolbar for categories. Building it after the ingredients toolbar
    /// replaces the shared counts and DeclarationSetFilterDropdownContext with the values for the
    /// categories prefix.
    /// </summary>
    private void CreateDeclarationCategoriesButtons()
    {
        var result = new NorrorelMenuItemCollection();

        var actionsButton = new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true);

        CategoriesFilterButton = CreateFilterButton(OnDeclarationCategoryFilterEdited, "DeclarationCategories");
        UpdateFilterButton(CategoriesFilterButton);

        actionsButton.Items = DeclarationCategoriesGridContext?.ContextMenuItems;

        if (HasAccessUpdate)
        {
            var toggleActiveState = new NorrorelMenuButton(
                BestmixToken.Button_CreateDeclarationCategory,
                NorrorelImage.CreateNew,
                CommandBuilder.CreateAsync(_ => CreateNewDeclarationCategory()),
                () => true);

            result.Add(toggleActiveState);
        }

        result.Add(CategoriesFilterButton, actionsButton);

        DeclarationCategoriesButtons = result;
    }

    /// <summary>
    /// Builds a single plus button that opens a searchable picker of libraries and attaches the
    /// chosen ones to this declaration set through an API function.
    /// </summary>
    private void CreateAddendaButtons()
    {
        var typeToken = BestmixDomainType.Library.TranslateToken.TokenTranslatedValue;
        // The title is the "add" label filled with the library type name, lower-cased according to
        // the UI language's capitalization rules.
        var baseTitle = BestmixToken.UILabel_Add.WithParams(typeToken.ToLowerWithUiLanguageCapitalization());

        // A single condition restricts the picker to libraries whose sub-type equals the text
        // library type; as the first and only field it takes no boolean operator or parentheses.
        var filter = new NorrorelFilter<ListLibrary>();
        filter.AddFilterField(
            NorrorelBooleanOperator.None,
            x => x.DomainSubTypeName,
            NorrorelFilterOperator.Equal,
            BestmixLibraryType.Text,
            NorrorelFilterFieldParenthesisMode.None);

        var selectEntity = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListLibrary>(null);
        selectEntity.Filter = filter;

        // All picked libraries go to the server in one call as an id list; picking libraries 4 and
        // 9 sends [4, 9].
        selectEntity.EntitiesSelected += async (_, args) =>
        {
            await ExecuteFunction(
                ApiFunction.AddTextLibraryToDeclarationSet,
                Entity,
                new FunctionArgument().WithIntList(args.Entities.Select(e => e.Id)));
        };

        var result = new NorrorelMenuItemCollection();

        result.Add(NorrorelPlusButtonBuilder.Create(baseTitle, selectEntity));

        AddendaButtons = result;
    }

    /// <summary>
    /// Styles the button from the counts stored by the latest CreateFilterButton call. When the
    /// selected count equals the number of available set ids, the button shows a plain funnel with
    /// no tooltip and no override. Otherwise it is highlighted as filtered. For example, with 3
    /// available sets, 3 selected gives the plain style and 2 selected gives the highlighted one.
    /// With no saved selection the count is 0, so any non-empty set list shows as filtered.
    /// </summary>
    public void UpdateFilterButton(NorrorelMenuFilterButton filterButton)
    {
        if (_selectedFilterCount == Entity.AvailableAlternativeSets.EntityIds.Count)
        {
            filterButton.Filtercontext.Image = NorrorelImage.Funnel;
            filterButton.Filtercontext.BackgroundColor = NorrorelColor.Transparent;
            filterButton.Filtercontext.Tooltip = NorrorelTranslateToken.NullToken;
            filterButton.Filtercontext.IsFilterEnabledOverride = false;
        }
        else
        {
            filterButton.Filtercontext.Image = NorrorelImage.FunnelInvertedWithBackground;
            filterButton.Filtercontext.BackgroundColor = NorrorelColor.ButtonBackgroundBlue;
            filterButton.Filtercontext.Tooltip = NorrorelTranslateToken.UILabel_TooltipDataFilterApplied;
            filterButton.Filtercontext.IsFilterEnabledOverride = true;
        }
    }

    /// <summary>
    /// The saved selection is looked up under the given prefix, so ingredients and categories keep
    /// separate choices.
    /// </summary>
    public NorrorelMenuFilterButton CreateFilterButton(
        Func<IList<FilterArgs>, Task> OnFilterEdited, string userSettingsKeyPrefix)
    {
        var selectedSetIds = GetFilteredAlternativeSets(userSettingsKeyPrefix);
        HashSet<IListObject> selectedSets = [];

        // With no saved ids the selection stays empty. Otherwise the join keeps only available
        // sets whose Id appears in the saved list, which drops stale ids: saved [2, 5, 7] against
        // available 1, 2, 5 gives {2, 5}. ToHashSet removes any repeats that duplicate saved ids
        // would produce.
        if (selectedSetIds != null)
        {
            selectedSets = Entity.AvailableAlternativeSets.ListObjects.Join(selectedSetIds, set => set.Id, selected => selected, (set, selected) => set).ToHashSet();
        }

        var filterContext = new NorrorelFilterDropdownContext(true, true);

        // Only sets the user may read are offered, in ascending Id order. The query is deferred
        // and is enumerated again by Count() below.
        var availableAlternativeSets = Entity.AvailableAlternativeSets.ListObjects
            .Where(x => x.HasReadPermission)
            .OrderBy(x => x.Id);

        filterContext.AddFilterCheckFieldsAnd(
            availableAlternativeSets,
            selectedSets,
            BestmixToken.UILabel_AlternativeSetsToShow, OnFilterEdited);

        // The default count covers only readable sets, while UpdateFilterButton compares against
        // all available set ids.
        _defaultFilterCount = availableAlternativeSets.Count();
        _selectedFilterCount = selectedSets.Count;

        DeclarationSetFilterDropdownContext = filterContext;

        // The last argument is true only when at least one alternative set is available,
        // regardless of read permission.
        return new NorrorelMenuFilterButton(DeclarationSetFilterDropdownContext, null, Entity.AvailableAlternativeSets.ListObjects.Any());
    }
}
