/*
 * Shows a recipe's materials as grid rows for swing editing and writes the user's edits back into
 * the recipe. Rows are rebuilt from the recipe's material constraints whenever a recipe is opened
 * or the tab is activated. Each rebuild then lays stored deviations, reference values and computed
 * swing limits from the swing helper over the rows. Edits to the deviation and Active cells are
 * copied back into the recipe's swing material deviations, constraints are recalculated and the
 * controller is told. A single filter choice, either all rows or only rows with swing limits, is
 * saved in user settings and applied as the grid's fixed filter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Norrorel.Framework.Extensions.DictionaryExtensions;
using static Bestmix.Domain.TranslateTokens.BestmixToken;
using static Bestmix.Frontend.ViewModels.Helpers.RecipeSwingHelper;
using static Bestmix.Frontend.ViewModels.Helpers.RecipeSwingHelper;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Swing
{
    /// <summary>
    /// Also reacts to SwingConstraintsChanged messages, but only by refreshing the reference and
    /// limit columns of rows that already exist.
    /// </summary>
    public sealed class RecipeSwingMaterialTabViewModel : ViewModelBase,
        IHandle<SwingConstraintsChanged>
    {
        private readonly RecipeSwingHelper _swingHelper;
        /// <summary>
        /// True unless the working data set bases swing on ToughestConstraint. It is read once, so
        /// a later setting change needs a new instance before the reference column appears or
        /// disappears.
        /// </summary>
        private readonly bool _showReference;
        private readonly IFormulaCompositionController _controller;
        private readonly RecipeSwingVisualValueHelper _swingVisualValueHelper;

        /// <summary>
        /// Name of the current swing filter. It comes from user settings, or All when nothing is
        /// saved, and OnSwingFilterEdited overwrites and saves it.
        /// </summary>
        private string _swingFilterName;
        /// <summary>
        /// Key into the dropdown's SelectedFilterValues. It is assigned in BuildSwingFilterButton,
        /// which must run before OnSwingFilterEdited can look it up.
        /// </summary>
        private NorrorelEnum _swingFilterNameToken;

        /// <summary>
        /// Stays null until OnAfterEntityOpen runs, so activation before then builds no rows.
        /// </summary>
        private Recipe _recipe;
        private List<SwingMaterialRow> _materialRows;
        private NorrorelMenuItemCollection _filterButtons;
        private NorrorelFilterDropdownContext _swingFilterDropdownContext;

        /// <summary>
        /// Created once in the constructor. Its DynamicItems delegate reads MaterialRows each time,
        /// so giving that property a new list is enough for the grid to show new rows.
        /// </summary>
        public NorrorelGridContext<SwingMaterialRow> SwingMaterialsContext { get; }


        public List<SwingMaterialRow> MaterialRows
        {
            get => _materialRows;
            private set
            {
                // List<T> compares by reference, so this skips only the same instance; RebuildRows
                // always passes a new list and so always raises the change.
                if (Equals(_materialRows, value))
                {
                    return;
                }

                _materialRows = value;

                OnPropertyChanged(nameof(MaterialRows));
            }
        }

        public NorrorelMenuItemCollection FilterButtons
        {
            get => _filterButtons;
            set
            {
                if (Equals(_filterButtons, value))
                {
                    return;
                }

                _filterButtons = value;

                OnPropertyChanged(nameof(FilterButtons));
            }
        }


        private NorrorelFilterDropdownContext SwingFilterDropdownContext
        {
            get => _swingFilterDropdownContext;
            set
            {
                if (Equals(_swingFilterDropdownContext, value))
                {
                    return;
                }

                _swingFilterDropdownContext = value;

                OnPropertyChanged(nameof(SwingFilterDropdownContext));
            }
        }

        public RecipeSwingMaterialTabViewModel(FormulaEditController controller,
            RecipeSwingHelper swingHelper,
            RecipeSwingVisualValueHelper swingVisualValueHelper)
        {
            // Registers HandleAsync for SwingConstraintsChanged, delivered on the UI thread.
            EventAggregator.SubscribeOnUIThread(this);

            _controller = controller;
            _swingHelper = swingHelper;
            _swingVisualValueHelper = swingVisualValueHelper;
            _showReference = new WorkingDataSet(ClientContext).SwingBasedOnTypeName != BestmixSwingBasedOnType.ToughestConstraint.Name;

            // A missing setting comes back as null, which selects the All filter.
            _swingFilterName = GetDataFromUserSettings(BestmixUserSettingCategory.Recipe, UserSettingKey.UserSettingsRecipe_RecipeSwingMaterialFilter.Name)
                               ?? BestmixSwingFilter.All.Name;

            // The grid context must exist before ApplyFilterSwingMaterialRow assigns its
            // FixedFilter, so these three calls keep this order.
            SwingMaterialsContext = CreateSwingMaterialsContext();

            ApplyFilterSwingMaterialRow(_swingFilterName);

            BuildSwingFilterButton();
        }



        public override NorrorelTranslateToken DisplayToken => Navigation_Materials;

        /// <summary>
        /// Rebuilds all rows on every activation once a recipe is loaded, picking up changes made
        /// while the tab was hidden.
        /// </summary>
        public override async Task OnActivated()
        {
            if (_recipe == null)
            {
                return;
            }

            await RebuildRows();
        }

        /// <summary>
        /// The helper is refreshed even while the tab is inactive; building rows then waits for
        /// OnActivated.
        /// </summary>
        public async Task OnAfterEntityOpen(Recipe recipe)
        {
            _recipe = recipe;
            _swingHelper.Refresh();

            if (!IsActive)
            {
                return;
            }

            await RebuildRows();
        }

        public async Task HandleAsync(SwingConstraintsChanged message, CancellationToken cancellationToken)
        {
            // A null MaterialRows means no rebuild has run yet, so there are no rows to update.
            if (!IsActive || MaterialRows == null)
            {
                return;
            }

            await UpdateReferencesAndConstraints();
        }

        /// <summary>
        /// Loads references and constraints, makes one row per material constraint, then overlays
        /// deviations, references and limits, and re-applies the filter last so it sees the new
        /// limit values.
        /// </summary>
        private async Task RebuildRows()
        {
            var swingReferences = await _swingHelper.GetSwingReferences();
            var swingConstraints = await _swingHelper.GetSwingConstraints();
            MaterialRows = new List<SwingMaterialRow>(_recipe.MaterialConstraints.Select(x => new SwingMaterialRow(x, _recipe)));


            var result = await _swingHelper.GetSwingDeviations(_recipe);
            // A null result reaches MapDeviationsToMaterialRows as null, which gives every row the
            // default deviation.
            MapDeviationsToMaterialRows(result?.MaterialDeviations);

            MapReferencesToMaterialRows(swingReferences);
            MapConstraintsToMaterialRows(swingConstraints);
            ApplyFilterSwingMaterialRow(_swingFilterName);
        }

        private async Task UpdateReferencesAndConstraints()
        {
            var swingReferences = await _swingHelper.GetSwingReferences();
            var swingConstraints = await _swingHelper.GetSwingConstraints();

            MapReferencesToMaterialRows(swingReferences);
            MapConstraintsToMaterialRows(swingConstraints);

            // Only for a formula opened as a multiblend main recipe, the recipe's own swing
            // material constraints are replaced by CopySwingCollection over the freshly loaded
            // constraints, with a factory for an empty list.
            if (_swingHelper.FormulaOpenFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe))
            {
                _recipe.SwingConstraints.MaterialConstraints =
                    CopySwingCollection<SwingMaterialConstraint, List<SwingMaterialConstraint>>(
                        swingConstraints.MaterialConstraints,
                        _recipe.SwingConstraints.MaterialConstraints,
                        () => new List<SwingMaterialConstraint>());
            }
        }

        /// <summary>
        /// Defines the grid columns. The Status column exists only when recipe statuses or statuses
        /// are in use, and starts hidden.
        /// </summary>
        private NorrorelGridContext<SwingMaterialRow> CreateSwingMaterialsContext()
        {
            var key = FormulaCompositionGridFieldKey.SwingReference;
            var materialDecimals = _swingVisualValueHelper.GetMaterialDecimals();
            var context = new NorrorelGridContext<SwingMaterialRow>
            {
                ShowAutoFilterRow = false
            };

            var appSettings = new ApplicationSettings(ClientContext);
            context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code, x => x.Image);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
            context.AddFieldLabel(Field_Site, x => x.Site);
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, false);
            context.AddFieldLabel(Field_Customer, x => x.Customer);
            if (appSettings.UseRecipeStatuses || appSettings.UseStatuses)
            {
                context.AddFieldLabel(Field_Status, x => x.Status).WithIsVisible(false);
            }

            // When swing comes from the animal type, the deviation columns pass false and no
            // change handler, so edits there are not written back. Otherwise they pass true and
            // route changes to the two handlers below.
            if (_swingHelper.SwingFromAnimalType)
            {
                context.AddFieldNumeric(Field_SwingLowerDeviation, x => x.VisualLower, false, materialDecimals);
                context.AddFieldNumeric(Field_SwingUpperDeviation, x => x.VisualUpper, false, materialDecimals);
                context.AddFieldEnumLookup(Field_SwingDeviationType, x => x.SwingDeviationType, BestmixSwingDeviationType.GetAll());
            }
            else
            {
                context.AddFieldNumeric(Field_SwingLowerDeviation, x => x.VisualLower, true, materialDecimals, SwingDeviationChanged);
                context.AddFieldNumeric(Field_SwingUpperDeviation, x => x.VisualUpper, true, materialDecimals, SwingDeviationChanged);
                context.AddFieldEnumLookup(Field_SwingDeviationType, x => x.SwingDeviationType, BestmixSwingDeviationType.GetAll(), SwingDeviationTypeChanged);
            }

            if (_showReference)
            {
                // The reference column gets the SwingReference field key on top of its label.
                context.AddFieldNumeric(Field_ReferenceValue, x => x.VisualReferenceValue, false, materialDecimals).Key = key;
            }

            context.AddFieldNumeric(Field_SwingMin, x => x.VisualSwingMinimum, false, materialDecimals);
            context.AddFieldNumeric(Field_SwingMax, x => x.VisualSwingMaximum, false, materialDecimals);

            // Active is wired to SwingDeviationChanged in both modes; in animal-type mode
            // MapMaterialRowToDeviation then copies only Active.
            context.AddFieldCheckBox(Field_Active, x => x.Active, true, SwingDeviationChanged);


            context.DynamicItems = () => MaterialRows;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_Swing_MaterialGrid);

            return context;
        }

        /// <summary>
        /// Builds the single filter button. Its dropdown offers every BestmixSwingFilter value, has
        /// All as the default and preselects the current name. The selected value set under
        /// _swingFilterNameToken holds just that one name, and the context is told about the edit
        /// once before the button is published.
        /// </summary>
        private void BuildSwingFilterButton()
        {
            var iconAndLabelFilterButtons = new NorrorelMenuItemCollection();
            var swingFilterDropdownContext = new NorrorelFilterDropdownContext();
            swingFilterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixSwingFilter.GetAll(), BestmixSwingFilter.GetByName(_swingFilterName), UiLabel_EntityView.WithParams(UiLabel_Material), OnSwingFilterEdited);
            swingFilterDropdownContext.DefaultFilterValues.Add(BestmixSwingFilter.All);
            // Built with the same call and parameters as the label passed to the dropdown above.
            _swingFilterNameToken = UiLabel_EntityView.WithParams(UiLabel_Material);
            swingFilterDropdownContext.SelectedFilterValues.Add(_swingFilterNameToken, new HashSet<string>());
            swingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Add(_swingFilterName);
            SwingFilterDropdownContext = swingFilterDropdownContext;
            var materialButton = new NorrorelMenuFilterButton(SwingFilterDropdownContext);
            materialButton.Filtercontext.FilterEdited();
            iconAndLabelFilterButtons.Add(materialButton);
            FilterButtons = iconAndLabelFilterButtons;
        }

        /// <summary>
        /// Both user-setting helpers build the full key from category and setting key through
        /// GetOrCreateKey, then read or write a plain string under its name.
        /// </summary>
        private string GetDataFromUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey)
        {
            var userSettingsRecipeKey = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);
            return UserSettingsService.Data.GetValueForKey(userSettingsRecipeKey.Name);
        }

        private void SetDataInUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey, string dataToSave)
        {
            var userSettingsRecipeKey = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);
            UserSettingsService.Data.SetValueForKey(userSettingsRecipeKey.Name, dataToSave);
        }

        /// <summary>
        /// Saves and applies the chosen filter, then clears the selected set and adds only the new
        /// name so exactly one value stays selected. First() relies on BuildSwingFilterButton
        /// having added a filter button.
        /// </summary>
        private Task OnSwingFilterEdited(FilterArgs arg)
        {
            _swingFilterName = arg.FilterFieldName;
            SetDataInUserSettings(BestmixUserSettingCategory.Recipe, UserSettingKey.UserSettingsRecipe_RecipeSwingMaterialFilter.Name, _swingFilterName);
            ApplyFilterSwingMaterialRow(_swingFilterName);

            SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Clear();
            SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Add(_swingFilterName);

            FilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only WithConstraints narrows the grid. A row passes if its swing minimum or maximum is
        /// not null, so a row with only a maximum still shows. Any other name, All included, sets
        /// an empty filter.
        /// </summary>
        private void ApplyFilterSwingMaterialRow(string swingFilterName)
        {
            var filter = new NorrorelFilter<SwingMaterialRow>();
            if (swingFilterName == BestmixSwingFilter.WithConstraints.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualSwingMinimum, NorrorelFilterOperator.IsNotNull);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualSwingMaximum, NorrorelFilterOperator.IsNotNull);
            }

            SwingMaterialsContext.FixedFilter = filter;
        }

        private void MapDeviationsToMaterialRows(IReadOnlyCollection<SwingMaterialDeviation> materialDeviations)
        {
            // ToDictionary throws on a duplicate MaterialTypedId among the deviations.
            var swingDeviationsDictionary = (materialDeviations ?? new List<SwingMaterialDeviation>()).ToDictionary(x => x.MaterialTypedId, x => x.SwingDeviation);


            foreach (var materialRow in MaterialRows)
            {
                // The lookup key has product ids replaced by the product master id, so rows of
                // products sharing a master read the same deviation. A material with no entry gets
                // SwingDeviation.CreateDefault().
                var swingDeviation = swingDeviationsDictionary.GetValueForKey(materialRow.MaterialTypedId.ReplaceProductIdsByProductMasterId(materialRow.Material))
                                     ?? SwingDeviation.CreateDefault();
                materialRow.Active = swingDeviation.Active;
                materialRow.SwingDeviationTypeName = swingDeviation.SwingDeviationTypeName;
                // Stored lower and upper bounds are converted to display values according to the
                // deviation type name.
                materialRow.VisualLower = _swingVisualValueHelper.MapToMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName, swingDeviation.Lower);
                materialRow.VisualUpper = _swingVisualValueHelper.MapToMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName, swingDeviation.Upper);
            }
        }

        /// <summary>
        /// Same as SwingDeviationTypeChanged. Rows are written into the recipe first, because
        /// CalculateConstraints works from the recipe's deviations; the controller then gets a
        /// MaterialConstraints change.
        /// </summary>
        private Task SwingDeviationChanged(RowCellValue arg)
        {
            MapRowsToMaterialDeviations();
            _swingHelper.CalculateConstraints(_recipe);
            _controller.OnMaterialConstraintEdited(_recipe, SingleFormulaChanges.MaterialConstraints);
            return Task.CompletedTask;
        }

        private Task SwingDeviationTypeChanged(SwingMaterialRow arg, BestmixSwingDeviationType arg2)
        {
            MapRowsToMaterialDeviations();
            _swingHelper.CalculateConstraints(_recipe);
            _controller.OnMaterialConstraintEdited(_recipe, SingleFormulaChanges.MaterialConstraints);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Rows whose deviation still equals the default are left out, and the recipe's deviation
        /// collection is replaced as a whole.
        /// </summary>
        private void MapRowsToMaterialDeviations()
        {
            var materialDeviations = MaterialRows.Select(MapMaterialRowToDeviation).Where(x => !x.SwingDeviation.IsDefaultValue());
            _recipe.SwingMaterialDeviations = new SwingMaterialDeviationCollection(materialDeviations);
        }

        /// <summary>
        /// Looks up the recipe's existing deviation by the master-id form of the row's id and
        /// changes that object in place. A default deviation is created only when none is found or
        /// the recipe has no collection.
        /// </summary>
        private SwingMaterialDeviation MapMaterialRowToDeviation(SwingMaterialRow row)
        {
            var rowTypedId = row.MaterialTypedId.ReplaceProductIdsByProductMasterId(row.Material);
            var materialDeviation = _recipe.SwingMaterialDeviations?.Find(rowTypedId.Id, rowTypedId.DomainTypeName);
            if (materialDeviation == null)
            {
                materialDeviation = new SwingMaterialDeviation { MaterialId = rowTypedId.Id, MaterialTypeName = rowTypedId.DomainTypeName, SwingDeviation = SwingDeviation.CreateDefault() };
            }

            var swingDeviation = materialDeviation.SwingDeviation;
            swingDeviation.Active = row.Active;
            // In animal-type mode the type and bounds are not taken from the row, so only Active
            // changes. Otherwise display values are converted back through the deviation type.
            if (!_swingHelper.SwingFromAnimalType)
            {
                swingDeviation.SwingDeviationTypeName = row.SwingDeviationTypeName;
                swingDeviation.Lower = _swingVisualValueHelper.MapFromMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName, row.VisualLower);
                swingDeviation.Upper = _swingVisualValueHelper.MapFromMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName, row.VisualUpper);
            }

            return materialDeviation;
        }

        /// <summary>
        /// Looks references up by the master-id form of the row's id and passes null to the display
        /// mapping when no reference exists.
        /// </summary>
        private void MapReferencesToMaterialRows(SwingReferences swingReferences)
        {
            foreach (var materialRow in MaterialRows)
            {
                var rowTypedId = materialRow.MaterialTypedId.ReplaceProductIdsByProductMasterId(materialRow.Material);
                var reference = swingReferences.GetMaterialReference(rowTypedId);
                materialRow.VisualReferenceValue = _swingVisualValueHelper.MapToMaterialVisualAbsolute(reference?.ReferenceValue);
            }
        }

        private void MapConstraintsToMaterialRows(SwingConstraints swingConstraints)
        {
            // Unlike references and deviations, constraints are matched on the raw MaterialTypedId
            // without the product master replacement. A duplicate id throws here.
            var swingConstraintsDictionary = swingConstraints.MaterialConstraints.ToDictionary(x => x.MaterialTypedId);
            foreach (var materialRow in MaterialRows)
            {
                var swingConstraint = swingConstraintsDictionary.GetValueForKey(materialRow.MaterialTypedId);
                // A row without a constraint passes null for both minimum and maximum.
                materialRow.VisualSwingMinimum = _swingVisualValueHelper.MapToMaterialVisualAbsolute(swingConstraint?.Minimum);
                materialRow.VisualSwingMaximum = _swingVisualValueHelper.MapToMaterialVisualAbsolute(swingConstraint?.Maximum);
            }
        }
    }
}
