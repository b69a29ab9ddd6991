/*
 * Edits a NameSystem entity on a General tab and an Ingredients tab; the Ingredients tab is shown
 * only with the NameSystem_TabIngredients function permission. The Ingredients tab is a grid of
 * per-ingredient overlay values, whose code and descriptions the user can override. Initialization
 * loads all ingredients and then builds the view-filter dropdown, the folder navigation and the
 * grid context. The grid's fixed filter is an AND of the view, folder and site-availability
 * filters. A clone of the overlays is kept after each open and save; before a save, only changed
 * overlays are kept and checked by a server function against that clone.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement
{
    public class NameSystemEditViewModel : EditViewModelBase<NameSystem>, IHasTabIndexValidation
    {
        /// <summary>
        /// Name of the chosen ingredient view (matched against All, WithValue and WithoutValue in
        /// ApplyIngredientViewFilter); it is loaded from user settings in BuildIngredientsButtons
        /// and persisted again on each change.
        /// </summary>
        private string? _ingredientViewSelection;
        /// <summary>
        /// Key under which the dropdown stores the current selection in SelectedFilterValues; it is
        /// set in BuildIngredientsButtons and reused by IngredientViewFilterWasChanged.
        /// </summary>
        private NorrorelEnum _ingredientViewSelectionToken;
        /// <summary>
        /// Overlays as they were last opened or saved; they are sent as the JSON argument of the
        /// verification call in OnBeforeEntitySave.
        /// </summary>
        private NameSystemIngredientOverlayValueCollection? _savedOverlays;
        /// <summary>
        /// Assigned only when the site-availability check is on at initialization, otherwise left
        /// null. It is still passed into the AND filter, so callers of IngredientsFilter rely on
        /// NorrorelFilter handling that entry.
        /// </summary>
        private INorrorelFilter? _ingredientAvailabilityFilter;

        /// <summary>
        /// Backing field for SelectedTabIndex; OnInitialized sets it to one of the two tab
        /// constants below.
        /// </summary>
        private int _selectedTabIndex;

        /// <summary>
        /// The General tab is the only index for which GetFieldsOnTab returns bound fields.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexIngredients = 1;

        /// <summary>Required by IHasTabIndexValidation.</summary>
        public bool[] TabErrors { get; } = new bool[10];

        /// <summary>
        /// Raises a change notification only when the index actually changes.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set { if (_selectedTabIndex != value) { _selectedTabIndex = value; OnPropertyChanged(nameof(SelectedTabIndex)); } }
        }

        /// <summary>Controls visibility of the Ingredients tab based on permission.</summary>
        public bool IsIngredientsTabVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.NameSystem_TabIngredients);

        /// <summary>
        /// Builds a new combined filter on every read. The grid pulls it through
        /// DynamicFixedFilter, and both filter setters below raise a notification for this property
        /// so bindings pick up the new combination.
        /// </summary>
        public INorrorelFilter IngredientsFilter => new NorrorelFilter<NameSystemIngredientOverlayValue>(NorrorelBooleanOperator.And, IngredientViewFilter, IngredientOverlayFolderFilter, _ingredientAvailabilityFilter!);

        private INorrorelFilter? ingredientViewFilter;

        /// <summary>
        /// Set only by ApplyIngredientViewFilter; null stands for the All view, meaning no
        /// restriction by value.
        /// </summary>
        public INorrorelFilter? IngredientViewFilter
        {
            get => ingredientViewFilter;
            private set
            {
                if (Equals(ingredientViewFilter, value))
                    return;

                ingredientViewFilter = value;
                OnPropertyChanged(nameof(IngredientsFilter));
                OnPropertyChanged(nameof(IngredientViewFilter));
            }
        }

        private INorrorelFilter? ingredientOverlayFolderFilter;

        /// <summary>
        /// Set only by IngredientsFolderWasChanged; null means no folder restriction.
        /// </summary>
        public INorrorelFilter? IngredientOverlayFolderFilter
        {
            get => ingredientOverlayFolderFilter;
            private set
            {
                if (Equals(ingredientOverlayFolderFilter, value))
                    return;

                ingredientOverlayFolderFilter = value;
                OnPropertyChanged(nameof(IngredientsFilter));
                OnPropertyChanged(nameof(IngredientOverlayFolderFilter));
            }
        }

        private IControlUserSetting? ingredientsGridUserSettings;

        /// <summary>
        /// Grid-level user setting for the ingredients grid; the grid context gets its own,
        /// separate setting key in BuildIngredientsContext.
        /// </summary>
        public IControlUserSetting? IngredientsGridUserSettings
        {
            get => ingredientsGridUserSettings;
            private set
            {
                if (Equals(ingredientsGridUserSettings, value))
                    return;

                ingredientsGridUserSettings = value;
                OnPropertyChanged(nameof(IngredientsGridUserSettings));
            }
        }

        private NorrorelMenuItemCollection? ingredientsButtons;

        /// <summary>
        /// Holds the single filter button built by BuildIngredientsButtons;
        /// IngredientViewFilterWasChanged looks that button up again here.
        /// </summary>
        public NorrorelMenuItemCollection? IngredientsButtons
        {
            get => ingredientsButtons;
            private set
            {
                if (Equals(ingredientsButtons, value))
                    return;

                ingredientsButtons = value;
                OnPropertyChanged(nameof(IngredientsButtons));
            }
        }

        private IFolderNavigationViewModel<ListIngredient>? ingredientsFolders;

        /// <summary>
        /// Folder tree over all ingredients; it reports selections to IngredientsFolderWasChanged.
        /// </summary>
        public IFolderNavigationViewModel<ListIngredient>? IngredientsFolders
        {
            get => ingredientsFolders;
            private set
            {
                if (Equals(ingredientsFolders, value))
                    return;

                ingredientsFolders = value;
                OnPropertyChanged(nameof(IngredientsFolders));
            }
        }

        private INorrorelGridContext? ingredientsContext;

        public INorrorelGridContext? IngredientsContext
        {
            get => ingredientsContext;
            private set
            {
                if (Equals(ingredientsContext, value))
                    return;

                ingredientsContext = value;
                OnPropertyChanged(nameof(IngredientsContext));
            }
        }

        private NorrorelFilterDropdownContext? ingredientFilterDropdownContext;

        /// <summary>
        /// Unlike the other properties, this setter is public; its SelectedFilterValues is
        /// rewritten on every view change.
        /// </summary>
        public NorrorelFilterDropdownContext? IngredientFilterDropdownContext
        {
            get => ingredientFilterDropdownContext;
            set
            {
                if (Equals(ingredientFilterDropdownContext, value))
                    return;

                ingredientFilterDropdownContext = value;
                OnPropertyChanged(nameof(IngredientFilterDropdownContext));
            }
        }

        /// <summary>
        /// Order matters: BuildIngredientsButtons sets _ingredientViewSelection, which
        /// ApplyIngredientViewFilter then reads to pick the view filter.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The full ingredient list feeds only the folder navigation; grid rows come from the
            // entity's VisualIngredientOverlays.
            var allIngredients = await ApiClient.GetListObjects<ListIngredient>(null, false);

            // Open the Ingredients tab for an existing entity when it is visible, else the General tab
            SelectedTabIndex = IsNewlyCreatedEntity || !IsIngredientsTabVisible ? TabIndexGeneral : TabIndexIngredients;

            // Initialize grid user settings
            IngredientsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.NameSystem_Edit_IngredientsGrid);

            // Creation of dropdown-menu for ingredient view-filter
            IngredientsButtons = BuildIngredientsButtons();

            // The folder callback replaces IngredientOverlayFolderFilter, which in turn raises a
            // notification for IngredientsFilter.
            IngredientsFolders = new FolderNavigationViewModel<ListIngredient>(allIngredients, IngredientsFolderWasChanged);

            // The context reads its items and filter through lambdas, so assigning the view filter
            // afterwards still takes effect.
            IngredientsContext = BuildIngredientsContext();
            ApplyIngredientViewFilter();

            // Site ingredient availability check
            CreateIngredientAvailabilityFilter();
        }

        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();
            // The snapshot is taken through NorrorelCloner rather than kept as a reference, so
            // that later grid edits to the entity are not read as the saved state.
            _savedOverlays = NorrorelCloner.Clone(Entity!.IngredientOverlays);
        }

        public override async Task<bool> OnBeforeEntitySave()
        {
            // If the base check fails, its false is returned without touching the overlays or
            // calling the server.
            var result = await base.OnBeforeEntitySave();
            if (result)
            {
                // Clean up validation statusses first
                ResetResults();

                // Only send ingredient values that have a value. So filter empty values.
                Entity!.IngredientOverlays = new NameSystemIngredientOverlayValueCollection(Entity!.VisualIngredientOverlays.Where(x => x.HasChanges));

                //Check for double namesystem-codings
                var namesystemduplicates = ((await ExecuteFunction(ApiFunction.VerifyNameSystemIngredientOverlayValues, Entity!, new FunctionArgument().WithJsonObject(_savedOverlays!)))).Result.Json.FromJson<bool>();
                // The function's JSON result is a bool, and true means the check passed: true lets
                // the save go on, while false shows the coding error box and is returned as the
                // save result.
                if (!namesystemduplicates)
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ErrorInNameSystemCodingExist, null, MsgBoxButton.OK, MsgBoxImage.Error);
                }

                // This returns false whenever the error box was shown.
                return namesystemduplicates;
            }
            // This is reached only when the base check returned false.
            return result;
        }

        public override async Task OnAfterEntitySaved()
        {
            await base.OnAfterEntitySaved();

            // Refreshes the reference so the next verification compares against what was just
            // saved.
            _savedOverlays = NorrorelCloner.Clone(Entity!.IngredientOverlays);
        }

        /// <summary>
        /// Reads the stored view choice, falling back to BestmixEntityViewFilter.All.Name. It
        /// builds a dropdown listing every BestmixIngredientViewFilter with that choice
        /// preselected, and wires changes to IngredientViewFilterWasChanged.
        /// </summary>
        private NorrorelMenuItemCollection BuildIngredientsButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            _ingredientViewSelection = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsNameSystem_IngredientView.Name) ?? BestmixEntityViewFilter.All.Name;

            var ingredientFilterDropdownContext = new NorrorelFilterDropdownContext();
            ingredientFilterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixIngredientViewFilter.GetAll(),
                                                                       BestmixIngredientViewFilter.GetByName(_ingredientViewSelection),
                                                                       BestmixToken.UiLabel_IngredientView,
                                                                       IngredientViewFilterWasChanged);

            // All is registered as the dropdown's default value.
            ingredientFilterDropdownContext.DefaultFilterValues.Add(BestmixIngredientViewFilter.All);

            _ingredientViewSelectionToken = BestmixToken.UiLabel_IngredientView;
            // Seeds the selection set with exactly the stored choice, the same shape that
            // IngredientViewFilterWasChanged later rewrites.
            ingredientFilterDropdownContext.SelectedFilterValues.Add(_ingredientViewSelectionToken, new HashSet<string>());
            ingredientFilterDropdownContext.SelectedFilterValues[_ingredientViewSelectionToken].Add(_ingredientViewSelection);

            // Assigned before the button is created, because the button is built from this
            // property.
            IngredientFilterDropdownContext = ingredientFilterDropdownContext;

            var ingredientsViewFilterButton = new NorrorelMenuFilterButton(IngredientFilterDropdownContext);

            // Calls FilterEdited after seeding, the same call made after every later change.
            ingredientsViewFilterButton.Filtercontext.FilterEdited();

            buttons.Add(ingredientsViewFilterButton);

            return buttons;
        }

        /// <summary>
        /// Read-only columns show the check result with its tooltip, the base code, the description
        /// and a hidden extended description. Editable columns are the name system code (max 20)
        /// and the description and hidden extended description (max 100 each). Each editable column
        /// gets a colour decorator.
        /// </summary>
        private INorrorelGridContext BuildIngredientsContext()
        {
            var ingredientsContext = new NorrorelGridContext<NameSystemIngredientOverlayValue>();

            // Read-only fields
            ingredientsContext.AddFieldImageBoolean(NorrorelTranslateToken.Field_Result, x => x.HasErrors, NorrorelImage.Cancel, NorrorelImage.Ok)
                .WithDynamicTooltipBindingPath<NameSystemIngredientOverlayValue>(x => x.Tooltip.TokenTranslatedValue);
            // The null-forgiving access assumes every overlay row carries its Ingredient.
            ingredientsContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Ingredient!.BaseCode);
            ingredientsContext.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Ingredient!.BaseDescriptionText);
            ingredientsContext.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient!.BaseExtendedDescriptionText).WithIsVisible(false);

            // Editable fields
            ingredientsContext.AddFieldText(BestmixToken.Field_NameSystemCode, x => x.NameSystemCode, true).WithMaxLength(20)
                 .WithDecorator<NameSystemIngredientOverlayValue>(x => DetermineCodeCellColouring(x.CurrentRow));
            
            // Each decorator passes the base text and the overlay text for the same row to the
            // shared highlight rule.
            ingredientsContext.AddFieldMultiLanguage(BestmixToken.Field_NameSystemDescription, x => x.Description, true).WithMaxLength(100)
                .WithDecorator<NameSystemIngredientOverlayValue>(x => DetermineDescCellColouring(x.CurrentRow?.Ingredient?.BaseDescription, x.CurrentRow?.Description));

            ingredientsContext.AddFieldMultiLanguage(BestmixToken.Field_NameSystemExtendedDescription, x => x.ExtendedDescription, true)
                .WithMaxLength(100).WithIsVisible(false)
                .WithDecorator<NameSystemIngredientOverlayValue>(x => DetermineDescCellColouring(x.CurrentRow?.Ingredient?.BaseExtendedDescription, x.CurrentRow?.ExtendedDescription));

            // Evaluated on each call, so the grid always shows the entity's current overlays.
            ingredientsContext.DynamicItems = () => Entity!.VisualIngredientOverlays;
            ingredientsContext.DynamicFixedFilter = () => IngredientsFilter;

            // Uses a different user-setting key than IngredientsGridUserSettings.
            ingredientsContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.NameSystem_Edit_IngredientsContext);

            return ingredientsContext;
        }

        /// <summary>
        /// Highlights yellow only when a non-blank code differs from the base code. The comparison
        /// uses string !=, so it is case-sensitive: base "A12" with code "a12" is yellow, while a
        /// blank code is never coloured.
        /// </summary>
        private NorrorelGridCellDecoration DetermineCodeCellColouring(NameSystemIngredientOverlayValue ingredientOverlayValue)
        {
            var ingredientCode = ingredientOverlayValue.Ingredient!.BaseCode;
            var nameSystemCode = ingredientOverlayValue.NameSystemCode;

            if (!string.IsNullOrWhiteSpace(nameSystemCode) && ingredientCode != nameSystemCode)
            {
                return new NorrorelGridCellDecoration(BestmixColor.GridCellColorYellow);
            }

            return new NorrorelGridCellDecoration(NorrorelColor.None);
        }

        /// <summary>
        /// Maps the highlight decision to the yellow colour or to no colour.
        /// </summary>
        private NorrorelGridCellDecoration DetermineDescCellColouring(MultiLanguageTextDto? baseDesc, MultiLanguageText? nameSystemDesc)
        {
            var shouldHighlightDescriptionCell = ShouldHighlightDescriptionCell(baseDesc, nameSystemDesc);

            return new NorrorelGridCellDecoration(shouldHighlightDescriptionCell ? BestmixColor.GridCellColorYellow : NorrorelColor.None);
        }

        /// <summary>
        /// There is no highlight when the overlay text is missing or all blank. There is a
        /// highlight when the base text is empty. Otherwise each overlay language is compared
        /// case-insensitively with the base text for that language, treating null as empty. For
        /// example, base English "Salt" against overlay "salt" gives no highlight, but overlay
        /// Dutch "Zout" with no base Dutch text gives a highlight.
        /// </summary>
        private bool ShouldHighlightDescriptionCell(MultiLanguageTextDto? baseDesc, MultiLanguageText? nameSystemDesc)
        {
            if (nameSystemDesc.IsNullOrEmpty() || nameSystemDesc.All(x => string.IsNullOrWhiteSpace(x.Text)))
                return false;


            // (Sort-of custom rule) If base desc/extended desc of an ingredient is empty and the namesystem desc/extended desc is filled in,
            // color gridcell yellow, because it is missing in base ingredient and we want to draw attention to this.
            if (baseDesc.IsEmpty())
                return true;


            // Color gridcell yellow when the text is different from the base version
            return nameSystemDesc!.Any(x => string.Compare(x.Text ?? string.Empty, baseDesc!.GetText(x.LanguageId) ?? string.Empty, true) != 0);
        }

        /// <summary>
        /// Ignores repeats of the current choice. On a real change it persists the new choice,
        /// swaps the view filter and replaces the dropdown's selection with the single new value.
        /// </summary>
        private Task IngredientViewFilterWasChanged(FilterArgs ingredientViewFilter)
        {
            if (_ingredientViewSelection != ingredientViewFilter.FilterFieldName)
            {
                _ingredientViewSelection = ingredientViewFilter.FilterFieldName;
                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsNameSystem_IngredientView.Name, _ingredientViewSelection, false);

                ApplyIngredientViewFilter();

                IngredientFilterDropdownContext!.SelectedFilterValues[_ingredientViewSelectionToken].Clear();
                IngredientFilterDropdownContext!.SelectedFilterValues[_ingredientViewSelectionToken].Add(_ingredientViewSelection);

                // First() depends on BuildIngredientsButtons having added exactly one filter
                // button.
                IngredientsButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext!.FilterEdited();
            }
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null folder, or one with HierarchicalId -1, clears the folder restriction; any other
        /// folder keeps only ingredients whose FolderId equals folder.Id.
        /// </summary>
        private void IngredientsFolderWasChanged(NorrorelTranslateToken token, IFolder? folder, IEnumerable<int>? foldersIds) =>
            IngredientOverlayFolderFilter = folder != null && folder.HierarchicalId != -1 ? new NorrorelFilter<NameSystemIngredientOverlayValue>(x => x.Ingredient!.FolderId, folder.Id) : null;

        /// <summary>
        /// A name that matches none of the cases leaves the previous view filter in place.
        /// </summary>
        private void ApplyIngredientViewFilter()
        {
            switch (_ingredientViewSelection)
            {
                case nameof(BestmixIngredientViewFilter.All):
                    IngredientViewFilter = null;
                    break;

                case nameof(BestmixIngredientViewFilter.WithValue):
                    // WithValue keeps rows with HasChanges, which are the same rows
                    // OnBeforeEntitySave keeps for saving.
                    IngredientViewFilter = new NorrorelFilter<NameSystemIngredientOverlayValue>(x => x.HasChanges, NorrorelFilterOperator.IsEqualTo, true);
                    break;

                case nameof(BestmixIngredientViewFilter.WithoutValue):
                    IngredientViewFilter = new NorrorelFilter<NameSystemIngredientOverlayValue>(x => x.HasChanges, NorrorelFilterOperator.IsEqualTo, false);
                    break;
            }
        }

        /// <summary>
        /// Runs once during initialization, so toggling the helper's setting later does not change
        /// this filter.
        /// </summary>
        private void CreateIngredientAvailabilityFilter()
        {
            if (FilterHelper.IsIngredientSiteAvailabilityFilterChecked())
            {
                _ingredientAvailabilityFilter = new NorrorelFilter<NameSystemIngredientOverlayValue>(x => x.Ingredient!.IsAvailableForSelectedSite,
                                                                                        NorrorelFilterOperator.IsEqualTo,
                                                                                        true);
            }
        }

        /// <summary>
        /// Before each verification, sets IsUnique back to true on every overlay where it is false.
        /// </summary>
        private void ResetResults()
            => Entity!.VisualIngredientOverlays.Where(x => !x.IsUnique).ForEach(x => x.IsUnique = true);

        /// <summary>
        /// Only the General tab reports bound header fields; every other index gets an empty list.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            var result = new List<string>();

            switch (tabIndex)
            {
                case TabIndexGeneral:
                    result = TabValidator.GetBoundFields(HeaderFormContext);
                    break;
            }

            return result;
        }
    }
}
