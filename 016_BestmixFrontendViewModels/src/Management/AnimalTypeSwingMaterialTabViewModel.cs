/*
 * Shows and edits the per-material swing deviations of one animal type in a grid, together with a
 * filter dropdown and a plus button for adding ingredients, recipes and, where allowed, product
 * masters. The rows are built from the animal type's material deviations when an entity is opened
 * or the tab is activated. Every grid edit or addition writes all rows back into a new deviation
 * collection on the animal type. Removal takes the matching deviations out of that collection
 * directly. The chosen filter name is kept in user settings and turned into a fixed filter on the
 * grid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.Swing;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class AnimalTypeSwingMaterialTabViewModel : ViewModelBase
    {
        string _swingFilterName;
        NorrorelEnum _swingFilterNameToken;
        Bestmix.Domain.DomainObjects.AnimalType _animalType;
        /// <summary>
        /// Converts between stored deviation bounds and the values shown in the grid, depending on
        /// the deviation type, and supplies the grid's decimal count.
        /// </summary>
        readonly AnimalTypeSwingVisualValueHelper _swingVisualValueHelper;
        readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Evaluated on each call against the current animal type, so it follows whichever entity
        /// was opened last.
        /// </summary>
        bool HasAccessRead => Permissions.HasDataPermission(_animalType, EntityPermission.Read);

        /// <summary>
        /// Created once in the constructor; its items come from MaterialRows through a lambda, so
        /// replacing that collection needs no new context.
        /// </summary>
        public NorrorelGridContext<AnimalTypeSwingMaterialRow> SwingMaterialsContext { get; }
        public NorrorelObservableCollection<AnimalTypeSwingMaterialRow> MaterialRows
        {
            get => _materialRows;
            private set
            {
                if (Equals(_materialRows, value))
                    return;
                _materialRows = value;
                OnPropertyChanged(nameof(MaterialRows));
            }
        }

        /// <summary>
        /// Holds the plus button first and the filter button second; OnSwingFilterEdited finds the
        /// filter button by type.
        /// </summary>
        public NorrorelMenuItemCollection FilterButtons
        {
            get => _filterButtons;
            set
            {
                if (Equals(_filterButtons, value))
                    return;
                _filterButtons = value;
                OnPropertyChanged(nameof(FilterButtons));
            }
        }

        NorrorelFilterDropdownContext SwingFilterDropdownContext
        {
            get => _swingFilterDropdownContext;
            set
            {
                if (Equals(_swingFilterDropdownContext, value))
                    return;
                _swingFilterDropdownContext = value;
                OnPropertyChanged(nameof(SwingFilterDropdownContext));
            }
        }

        NorrorelObservableCollection<AnimalTypeSwingMaterialRow> _materialRows;
        NorrorelMenuItemCollection _filterButtons;
        NorrorelFilterDropdownContext _swingFilterDropdownContext;
        /// <summary>
        /// Material ids picked in a flyout that are waiting to become rows; kept without duplicates
        /// and emptied after each processing pass.
        /// </summary>
        List<NorrorelTypedId> _materialsToAdd = new List<NorrorelTypedId>();

        public AnimalTypeSwingMaterialTabViewModel(AnimalTypeSwingVisualValueHelper swingVisualValueHelper, ApplicationSettings applicationSettings)
        {
            _swingVisualValueHelper = swingVisualValueHelper;
            _applicationSettings = applicationSettings;
            // With no stored setting the filter starts as the All filter, which shows every row.
            _swingFilterName = GetDataFromUserSettings(BestmixUserSettingCategory.AnimalType, UserSettingKey.UserSettingsAnimalType_SwingMaterialFilter.Name) ??
                               BestmixSwingFilter.All.Name;

            // The context must exist before ApplyFilterSwingMaterialRow, which writes its
            // FixedFilter.
            SwingMaterialsContext = CreateSwingMaterialsContext();
            ApplyFilterSwingMaterialRow(_swingFilterName);

            BuildSwingFilterButton();
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Materials;

        public override async Task OnActivated()
        {
            // No entity has been opened yet, so there is nothing to build rows from.
            if (_animalType is null)
                return;

            await RebuildRows();
        }

        /// <summary>
        /// Stores the entity even while the tab is inactive; OnActivated builds the rows later from
        /// the stored value.
        /// </summary>
        public async Task OnAfterEntityOpen(Bestmix.Domain.DomainObjects.AnimalType animalType)
        {
            _animalType = animalType;

            if (!this.IsActive)
                return;

            await RebuildRows();
        }


        async Task RebuildRows()
        {
            // Missing deviation containers are created here, so the code after this can use
            // SwingDeviations and MaterialDeviations without null checks.
            _animalType.SwingDeviations ??= new SwingDeviations();
            _animalType.SwingDeviations.MaterialDeviations ??= new SwingMaterialDeviationCollection();
            MaterialRows = new NorrorelObservableCollection<AnimalTypeSwingMaterialRow>(_animalType.SwingDeviations.MaterialDeviations.Select(x => new AnimalTypeSwingMaterialRow(x)));
            // Rows built from the deviations are then filled with their type and visual bounds,
            // converted through the helper.
            MapDeviationsToMaterialRows(_animalType.SwingDeviations.MaterialDeviations);
            // Reapplied because the filter is evaluated over the new collection.
            ApplyFilterSwingMaterialRow(_swingFilterName);
            await Task.FromResult(true);
        }

        NorrorelGridContext<AnimalTypeSwingMaterialRow> CreateSwingMaterialsContext()
        {
            // The same decimal count is used for both editable bound columns.
            int nbrDecimals = _swingVisualValueHelper.GetMaterialDecimals();

            var ctx = new NorrorelGridContext<AnimalTypeSwingMaterialRow>
            {
                ShowAutoFilterRow = false
            };

            ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.MaterialCode, x => x.Image);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);

            // A user edit of either bound calls SwingDeviationChanged, which writes every row back
            // to the animal type.
            ctx.AddFieldNumeric(BestmixToken.Field_SwingLowerDeviation, x => x.VisualLower, isEditable: true, numberOfDecimals: nbrDecimals, onGridCellUserEdited: SwingDeviationChanged);
            ctx.AddFieldNumeric(BestmixToken.Field_SwingUpperDeviation, x => x.VisualUpper, isEditable: true, numberOfDecimals: nbrDecimals, onGridCellUserEdited: SwingDeviationChanged);
            // Choosing a different deviation type also triggers a full write-back of all rows.
            ctx.AddFieldEnumLookup(BestmixToken.Field_SwingDeviationType, x => x.SwingDeviationType, BestmixSwingDeviationType.GetAll(), selectedItemChanged: SwingDeviationTypeChanged);
            ctx.DynamicItems = () => MaterialRows;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.AnimalType_Swing_MaterialGrid);

            // The Delete key runs the same removal as the context menu entry, acting on the rows
            // selected when it fires.
            var removeMaterialCommand = CommandBuilder.Create(
                               o => RemoveMeterials(ctx.SelectedItems),
               canExecute: null,
               key: Key.Delete,
               modifier: ModifierKeys.None);

            ctx.ContextMenuItems = new NorrorelMenuItemCollection(
                new NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete, removeMaterialCommand, () => HasAccessRead));

            ctx.HideEntitiesBlockedBySecurity = true;

            return ctx;
        }

        void RemoveMeterials(NorrorelObservableCollection<AnimalTypeSwingMaterialRow> entitiesToRemove)
        {
            // An empty selection shows no dialog and changes nothing.
            if (entitiesToRemove.Count > 0)
            {
                var confirm = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterials,
                    BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.YesNo, MsgBoxImage.QuestionMark);
                if (confirm == true)
                {
                    // Each pass takes the item at index 0, so the loop ends only once
                    // entitiesToRemove is empty.
                    while (entitiesToRemove.Count > 0)
                    {
                        AnimalTypeSwingMaterialRow entity = entitiesToRemove[0];
                        MaterialRows.Remove(entity);
                        // Matches on both id and domain type name, because an ingredient and a
                        // recipe can share an id.
                        var materialToRemove = _animalType.SwingDeviations.MaterialDeviations
                            .FirstOrDefault(x => x.MaterialId == entity.MaterialTypedId.Id && x.MaterialTypeName == entity.MaterialTypedId.DomainTypeName);
                        if (materialToRemove != null)
                            _animalType.SwingDeviations.MaterialDeviations.Remove(materialToRemove);
                    }
                }
            }
        }

        void BuildSwingFilterButton()
        {
            var filterButtonCollection = new NorrorelMenuItemCollection();

            // The tooltip names active products only when the product feature is on, matching
            // whether the product master flyout is created.
            var toolTipToken = Permissions.HasFeature(BestmixFeature.UseProducts, false)
                ? BestmixToken.Tooltip_Add_Ingredient_Recipe_ActiveProduct_Insert
                : BestmixToken.Tooltip_Add_Ingredient_Recipe_Insert;

            var selectModelCollection = CreateSearchableMaterialsFlyoutViewModels();

            var plusButton = NorrorelPlusButtonBuilder.Create(toolTipToken, selectModelCollection);

            filterButtonCollection.Add(plusButton);

            var filterCtx = new NorrorelFilterDropdownContext();

            // One value may be chosen from the swing filters; the preselected value is the one
            // loaded from user settings or the All default.
            filterCtx.AddEnumFilterCheckFieldsOr(BestmixSwingFilter.GetAll(), BestmixSwingFilter.GetByName(_swingFilterName), BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.UiLabel_Material), OnSwingFilterEdited);
            filterCtx.DefaultFilterValues.Add(BestmixSwingFilter.All);

            // The same token is used as the key in SelectedFilterValues, so OnSwingFilterEdited
            // can reach this entry later.
            _swingFilterNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.UiLabel_Material);
            filterCtx.SelectedFilterValues.Add(_swingFilterNameToken, new HashSet<string>());
            filterCtx.SelectedFilterValues[_swingFilterNameToken].Add(_swingFilterName);

            SwingFilterDropdownContext = filterCtx;

            var filterButton = new NorrorelMenuFilterButton(SwingFilterDropdownContext);

            // Called once so the button shows the preselected filter from the start.
            filterButton.Filtercontext.FilterEdited();

            filterButtonCollection.Add(filterButton);

            FilterButtons = filterButtonCollection;
        }

        /// <summary>
        /// The product master entry is null without the product feature and is dropped, leaving two
        /// or three flyouts.
        /// </summary>
        ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels() => new List<ISelectModelsFromSearchableFlyoutViewModel>
        {
            CreateSearchableIngredientsFlyoutViewModel(),
            CreateSearchableRecipesFlyoutViewModel(),
            CreateSearchableProductMastersFlyoutViewModel()
        }.Where(x => x is not null).ToArray();

        ISelectModelsFromSearchableFlyoutViewModel CreateSearchableIngredientsFlyoutViewModel()
        {
            var model = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListIngredientWrapper>
            (
                async () => await GetFormulaListIngredientWrapper(),
                null,
                null,
                false,
                true,
                null,
                true,
                null
            );

            model.ListViewInvalidator = DetermineIngredientStatus;
            // Picked ingredients are tagged with the ingredient type name before they join the
            // pending list.
            model.EntitiesSelected += ((_, args) => OnMaterialsSelected(BestmixDomainType.Ingredient.Name, args.Entities));

            return model;
        }

        void OnMaterialsSelected(string materialTypeName, IEnumerable<IHasId> entities)
        {
            // Each selected entity becomes a typed id, so id 5 picked as a recipe and id 5 picked
            // as an ingredient stay distinct.
            List<NorrorelTypedId> materialTypedIds = entities.Select(x => NorrorelTypedId.Create(materialTypeName, x.Id)).ToList();
            // Distinct keeps an id that is selected twice before processing from being queued
            // twice.
            _materialsToAdd = _materialsToAdd.Concat(materialTypedIds).Distinct().ToList();

            ProcessMaterialsToAdd();
        }

        void ProcessMaterialsToAdd()
        {
            if (_materialsToAdd.Any())
            {
                // Iterates over a copy so that _materialsToAdd can be emptied afterwards without
                // changing the collection being looped over.
                List<NorrorelTypedId> materialIdsToProcess = _materialsToAdd.ToList();

                _animalType.SwingDeviations.MaterialDeviations ??= new SwingMaterialDeviationCollection();
                foreach (NorrorelTypedId materialToProcess in materialIdsToProcess)
                {
                    // Materials already present in the stored deviations get no second row; new
                    // rows use default deviation values.
                    var swingDeviationExist =
                        _animalType.SwingDeviations.MaterialDeviations.Any(x => x.MaterialId == materialToProcess.Id && x.MaterialTypeName == materialToProcess.DomainTypeName);
                    if (!swingDeviationExist)
                    {
                        var materialDeviation = new SwingMaterialDeviation()
                        {
                            MaterialId = materialToProcess.Id,
                            MaterialTypeName = materialToProcess.DomainTypeName,
                            SwingDeviation = SwingDeviation.CreateDefault()
                        };

                        AnimalTypeSwingMaterialRow newRow = new AnimalTypeSwingMaterialRow(materialDeviation);

                        MaterialRows.Add(newRow);
                    }
                }

                // Only the processed ids are removed, and the write-back then stores the new rows
                // on the animal type.
                materialIdsToProcess.ForEach(x => _materialsToAdd.Remove(x));

                MapRowsToMaterialDeviations();
            }
        }

        ISelectModelsFromSearchableFlyoutViewModel CreateSearchableRecipesFlyoutViewModel()
        {
            var model = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListRecipeWrapper>
            (
                async () => await GetFormulaListRecipeWrappers(),
                null,
                null,
                true,
                true,
                null,
                true,
                null
            );

            // The recipe flyout lists only recipes whose ActiveVersion is true.
            model.FlyoutFilter = new NorrorelFilter<FormulaListRecipeWrapper>(x => x.ActiveVersion, NorrorelFilterOperator.Equals, true);
            model.ListViewInvalidator = DetermineRecipeStatus;
            model.EntitiesSelected += ((_, args) => OnMaterialsSelected(BestmixDomainType.Recipe.Name, args.Entities));

            return model;
        }

        async Task<List<FormulaListRecipeWrapper>> GetFormulaListRecipeWrappers()
        {
            // Sorting on CustomerId != -1 in descending order puts wrappers with a customer before
            // those with -1, then orders by site description and code.
            var objs1 = (await ApiClient.GetListObjects<ListRecipe>(null))
                .Select(r => new FormulaListRecipeWrapper(r.Id, BestmixToken.Field_Available.TokenTranslatedValue))
                .OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.Site.DescriptionOrNoDescription)
                .ThenBy(x => x.Code).ToList();

            return objs1;
        }

        ISelectModelsFromSearchableFlyoutViewModel CreateSearchableProductMastersFlyoutViewModel()
        {
            // Without the product feature no product master flyout exists, and the plus button
            // offers only ingredients and recipes.
            bool visible = Permissions.HasFeature(BestmixFeature.UseProducts, false);
            if (!visible)
                return null;

            var model = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListProductMasterWrapper>
            (
                async () => await GetFormulaListProductMasterWrappers(),
                BestmixDomainType.ActiveProduct.Image,
                BestmixDomainType.ActiveProduct.TranslateToken,
                true,
                false,
                null,
                true,
                null
            );

            // Picked product masters are stored under the ProductMaster type name, even though the
            // flyout shows the ActiveProduct image and token.
            model.EntitiesSelected += ((_, args) => OnMaterialsSelected(BestmixDomainType.ProductMaster.Name, args.Entities));

            return model;
        }

        /// <summary>
        /// Uses the same order as the recipe list: wrappers with a customer first, then site
        /// description, then code.
        /// </summary>
        async Task<List<FormulaListProductMasterWrapper>> GetFormulaListProductMasterWrappers() =>
            (await ApiClient.GetListObjects<ListProductMaster>())
                .Select(r => new FormulaListProductMasterWrapper(r.Id))
                .OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.Site.DescriptionOrNoDescription)
                .ThenBy(x => x.Code).ToList();

        /// <summary>
        /// Ingredients keep the order in which the API returns them.
        /// </summary>
        async Task<List<FormulaListIngredientWrapper>> GetFormulaListIngredientWrapper() =>
            (await ApiClient.GetListObjects<ListIngredient>())
            .Select(x => new FormulaListIngredientWrapper(x.Id, null, BestmixToken.Field_Available.TokenTranslatedValue))
            .ToList();

        /// <summary>
        /// Returns true for every argument.
        /// </summary>
        object DetermineIngredientStatus(object arg)
        {
            return true;
        }

        object DetermineRecipeStatus(object arg)
        {
            return true;
        }
        /// <summary>
        /// The edited cell itself is not read; all rows are mapped again.
        /// </summary>
        Task SwingDeviationChanged(RowCellValue arg)
        {
            MapRowsToMaterialDeviations();
            return Task.CompletedTask;
        }

        Task SwingDeviationTypeChanged(AnimalTypeSwingMaterialRow arg, BestmixSwingDeviationType arg2)
        {
            MapRowsToMaterialDeviations();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces the whole deviation collection, so its content and order always follow
        /// MaterialRows at the moment of the call.
        /// </summary>
        void MapRowsToMaterialDeviations()
        {
            var materialDeviations = MaterialRows.Select(MapMaterialRowToDeviation);
            _animalType.SwingDeviations ??= new SwingDeviations();
            _animalType.SwingDeviations.MaterialDeviations = new SwingMaterialDeviationCollection(materialDeviations);
        }

        SwingMaterialDeviation MapMaterialRowToDeviation(AnimalTypeSwingMaterialRow row)
        {
            // Each written deviation is marked active, whatever its bounds.
            var deviation = new SwingDeviation()
            {
                SwingDeviationTypeName = row.SwingDeviationTypeName,
                Active = true
            };

            // The type name is set before the bounds, because the helper converts the visual value
            // differently for each deviation type.
            deviation.Lower = _swingVisualValueHelper.MapFromMaterialVisualLowerUpper(deviation.SwingDeviationTypeName, row.VisualLower);
            deviation.Upper = _swingVisualValueHelper.MapFromMaterialVisualLowerUpper(deviation.SwingDeviationTypeName, row.VisualUpper);
            var materialDeviation = new SwingMaterialDeviation()
            {
                MaterialId = row.MaterialTypedId.Id,
                MaterialTypeName = row.MaterialTypedId.DomainTypeName,
                SwingDeviation = deviation
            };

            return materialDeviation;
        }

        string GetDataFromUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey)
        {
            // The key is built from the category and the key name, and its Name is the string used
            // to look up the stored value.
            var key = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);
            // Returns whatever the service stores for the key; the constructor treats null as no
            // saved filter.
            var data = UserSettingsService.Data.GetValueForKey(key.Name);

            return data;
        }

        void SetDataInUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey, string dataToSave)
        {
            var key = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);
            UserSettingsService.Data.SetValueForKey(key.Name, dataToSave);
        }

        Task OnSwingFilterEdited(FilterArgs arg)
        {
            // Persisted right away, so the next instance of this tab starts with the same filter.
            _swingFilterName = arg.FilterFieldName;
            SetDataInUserSettings(BestmixUserSettingCategory.AnimalType, UserSettingKey.UserSettingsAnimalType_SwingMaterialFilter.Name, _swingFilterName);

            ApplyFilterSwingMaterialRow(_swingFilterName);

            // Cleared before adding, so the dropdown always holds exactly one selected filter
            // name.
            SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Clear();
            SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Add(_swingFilterName);

            // Takes the first filter button in FilterButtons, which BuildSwingFilterButton adds
            // after the plus button.
            FilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            return Task.CompletedTask;
        }

        void ApplyFilterSwingMaterialRow(string swingFilterName)
        {
            var filter = new NorrorelFilter<AnimalTypeSwingMaterialRow>();

            // Only WithConstraints narrows the grid, to rows whose visual lower or upper bound is
            // not null; any other name leaves the filter empty and shows all rows.
            if (swingFilterName == BestmixSwingFilter.WithConstraints.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.VisualLower, NorrorelFilterOperator.IsNotNull);
                filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.VisualUpper, NorrorelFilterOperator.IsNotNull);
            }

            SwingMaterialsContext.FixedFilter = filter;
        }

        void MapDeviationsToMaterialRows(IReadOnlyCollection<SwingMaterialDeviation> materialDeviations)
        {
            foreach (var row in MaterialRows)
            {
                // A row with no matching deviation, or a null collection, gets default deviation
                // values.
                var materialDeviation = materialDeviations != null ? materialDeviations.FirstOrDefault(x => x.MaterialTypedId == row.MaterialTypedId) : null;

                var swingDeviation = materialDeviation == null
                    ? SwingDeviation.CreateDefault()
                    : materialDeviation.SwingDeviation;

                row.SwingDeviationTypeName = swingDeviation.SwingDeviationTypeName;
                // Stored bounds are converted to grid values according to the row's deviation
                // type, which is the reverse of MapMaterialRowToDeviation.
                row.VisualLower = _swingVisualValueHelper.MapToMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName, swingDeviation.Lower);
                row.VisualUpper = _swingVisualValueHelper.MapToMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName, swingDeviation.Upper);
            }
        }
    }
}
