/*
 * Shows a recipe's material constraints in a grid together with their cost constraint values, and
 * lets the user edit deviations, maximal costs and the use flag. The constructor loads the saved
 * view choice, then builds the filter dropdown, the grid definition and the fixed grid filter.
 * Rows exist only after a recipe is passed to OnAfterEntityOpen, and are rebuilt on each later
 * activation. The grid reads rows and filter through delegates, so replacing either one is picked
 * up without rebuilding the grid. Cell edits are collected per column into one argument, sent
 * through a shared function, and then reported to the controller.
 */
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Runtime.CompilerServices;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CostConstraints
{
    public class RecipeMaterialCostConstraintsViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Supplies the per-user setting keys and the translated enum token, and receives the
        /// notification after a cost constraint edit.
        /// </summary>
        private readonly IFormulaCompositionController _controller;
        /// <summary>
        /// Null until OnAfterEntityOpen runs. OnActivated checks for null, but BuildConstraintRows
        /// and CostConstraintsEdited assume it is set.
        /// </summary>
        private Recipe _recipe;
        private NorrorelMenuItemCollection _filterButtons;
        private NorrorelFilterDropdownContext _materialFilterDropDropdownContext;
        private NorrorelGridContext<MaterialCostConstraintRow> _materialCostConstraintsGridContext;
        private NorrorelFilter<MaterialCostConstraintRow> _gridFilter;
        /// <summary>
        /// Created eagerly so the grid's DynamicItems delegate returns a collection before any
        /// recipe is opened, and so BuildConstraintRows can clear it in place.
        /// </summary>
        private NorrorelObservableCollection<MaterialCostConstraintRow> _materialCostConstraintRows = new NorrorelObservableCollection<MaterialCostConstraintRow>();
        /// <summary>
        /// Name of the chosen BestmixMaterialCostConstraintFilter value. The same string is the
        /// single selected value in the dropdown and the value persisted in user settings.
        /// </summary>
        private string _materialViewName;
        /// <summary>
        /// Key under which the dropdown stores its selected values. It is assigned once, in
        /// BuildFilterButtons, before any lookup through it.
        /// </summary>
        private NorrorelEnum _materialViewToken;

        #endregion

        #region ViewModelBase overrides

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Materials;

        #endregion

        #region Properties

        public NorrorelMenuItemCollection FilterButtons
        {
            get => _filterButtons; 
            set
            {
                // Like the other setters here, an equal value returns early so no change
                // notification is raised.
                if (Equals(_filterButtons, value))
                {
                    return;
                }

                _filterButtons = value;
                OnPropertyChanged(nameof(FilterButtons));
            }
        }

        /// <summary>
        /// Private, yet it still raises change notification like the public properties.
        /// </summary>
        private NorrorelFilterDropdownContext MaterialFilterDropDropdownContext
        {
            get => _materialFilterDropDropdownContext; 
            set 
            {
                if (Equals(_materialFilterDropDropdownContext, value))
                {
                    return;
                }

                _materialFilterDropDropdownContext = value;
                OnPropertyChanged(nameof(MaterialFilterDropDropdownContext));
            }
        }

        public NorrorelGridContext<MaterialCostConstraintRow> MaterialCostConstraintsGridContext
        {
            get => _materialCostConstraintsGridContext; 
            set
            {
                if (Equals(_materialCostConstraintsGridContext, value))
                {
                    return;
                }

                _materialCostConstraintsGridContext = value;
                OnPropertyChanged(nameof(MaterialCostConstraintsGridContext));
            }
        }

        public NorrorelFilter<MaterialCostConstraintRow> GridFilter
        {
            get => _gridFilter; 
            set
            {
                if (Equals(_gridFilter, value))
                {
                    return;
                }

                _gridFilter = value;
                OnPropertyChanged(nameof(GridFilter));
            }
        }

        

        public NorrorelObservableCollection<MaterialCostConstraintRow> MaterialCostConstraintRows
        {
            get => _materialCostConstraintRows; 
            set
            {
                if (Equals(_materialCostConstraintRows, value))
                {
                    return;
                }

                _materialCostConstraintRows = value;
                OnPropertyChanged(nameof(MaterialCostConstraintRows));
            }
        }

        public string MaterialViewName
        {
            get => _materialViewName;
            set
            {
                // Ordinal comparison, matching the exact string compare used in SetGridFilter.
                if (string.Equals(_materialViewName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _materialViewName = value;
                OnPropertyChanged(nameof(MaterialViewName));
            }
        }

        public NorrorelEnum MaterialViewToken
        {
            get => _materialViewToken; 
            private set
            {
                if (Equals(_materialViewToken, value))
                {
                    return;
                }

                _materialViewToken = value;
                OnPropertyChanged(nameof(MaterialViewToken));
            }
        }

        #endregion

        public RecipeMaterialCostConstraintsViewModel(IFormulaCompositionController controller)
        {
            _controller = controller;

            // Reads the saved view name for the per-user template key, falling back to All when
            // nothing is stored.
            MaterialViewName = UserSettingsService.Data.GetValueForKey(_controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsRecipe_MaterialCostConstraintsFilter).Name)
                               ?? BestmixMaterialCostConstraintFilter.All.Name;

            // BuildFilterButtons preselects MaterialViewName, so the saved name must be loaded
            // first.
            BuildFilterButtons();
            CreateConstraintsGridContext();

            SetGridFilter();
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
            // Before a recipe has been opened there is nothing to build rows from.
            if (_recipe == null)
            {
                return;
            }

            // Rows are rebuilt from the recipe's current state on each activation, and the
            // dropdown is then refreshed the same way the filter methods refresh it.
            BuildConstraintRows();
            MaterialFilterDropDropdownContext?.FilterEdited();
        }

        public async Task OnAfterEntityOpen(Recipe recipe)
        {
            // Awaits an already completed task, so the rest runs synchronously: store the recipe,
            // then build its rows.
            await Task.CompletedTask;
            _recipe = recipe;
            BuildConstraintRows();
        }

        private void BuildFilterButtons()
        {
            var menu = new NorrorelMenuItemCollection();

            var filterContext = new NorrorelFilterDropdownContext();
            // Registers all filter values as OR check fields, preselects the current view via
            // GetByName, and routes changes to OnMaterialViewFilterEdited.
            filterContext.AddEnumFilterCheckFieldsOr(BestmixMaterialCostConstraintFilter.GetAll(),
                BestmixMaterialCostConstraintFilter.GetByName(MaterialViewName), 
                BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.UiLabel_Material),
                OnMaterialViewFilterEdited);

            // Same token as the label passed above. It becomes the dictionary key for the selected
            // values below.
            MaterialViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.UiLabel_Material);
            filterContext.DefaultFilterValues.Add(BestmixMaterialCostConstraintFilter.All);
            // The context is new, so the key is added here and then given the current view name.
            // The edit handler later clears and refills this set, which keeps it at one name.
            filterContext.SelectedFilterValues.Add(MaterialViewToken, new HashSet<string>());
            filterContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

            MaterialFilterDropDropdownContext = filterContext;
            var filterButton = new NorrorelMenuFilterButton(MaterialFilterDropDropdownContext);

            MaterialFilterDropDropdownContext.FilterEdited();

            menu.Add(filterButton);
            FilterButtons = menu;
        }

        /// <summary>
        /// Runs when the user picks a view in the dropdown.
        /// </summary>
        private Task OnMaterialViewFilterEdited(FilterArgs arg)
        {
            MaterialViewName = arg.FilterFieldName;

            // Clearing before adding keeps exactly one selected view name.
            MaterialFilterDropDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
            MaterialFilterDropDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

            // Persisted under the same per-user key the constructor reads, so the choice is
            // restored the next time the view model is created.
            UserSettingsService.Data.SetValueForKey(_controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsRecipe_MaterialCostConstraintsFilter).Name, MaterialViewName, false);

            // Replaces GridFilter. The grid reads it through DynamicFixedFilter, so the new filter
            // applies without rebuilding the grid.
            SetGridFilter();
            MaterialFilterDropDropdownContext.FilterEdited();
            
            return Task.CompletedTask;
        }

        private void SetGridFilter()
        {
            var filter = new NorrorelFilter<MaterialCostConstraintRow>();

            // Only the WithConstraints view adds conditions. Any other name, All included, leaves
            // the filter with no fields.
            if (MaterialViewName == BestmixMaterialCostConstraintFilter.WithConstraints.Name)
            {
                // The eight NotNull checks are OR-ed, so a row passes if any one value is set.
                // Example: a row with only VisualMaximalCostMaximum = 12.5 stays visible, while a
                // row with all eight values null is hidden.
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.MaterialConstraint.VisualMinimum, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.MaterialConstraint.VisualMaximum, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.MaterialConstraint.VisualLowerLimit, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.MaterialConstraint.VisualUpperLimit, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualDeviationMinimum, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualDeviationMaximum, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualMaximalCostMinimum, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualMaximalCostMaximum, NorrorelFilterOperator.NotNull, true);
            }

            GridFilter = filter;
        }

        private void BuildConstraintRows()
        {
            // The collection is cleared in place and refilled with one AddRange rather than being
            // replaced.
            MaterialCostConstraintRows.Clear();
            var rows = new List<MaterialCostConstraintRow>();

            // Keyed by MaterialTypedId. ToDictionary throws an ArgumentException if two cost
            // constraint values share an id.
            var costConstraints = _recipe.MaterialCostConstraintValues.ToDictionary(mcc => mcc.MaterialTypedId);
            // One row is built per material constraint. A cost constraint value whose material has
            // no material constraint gets no row.
            foreach (var materialConstraint in _recipe.MaterialConstraints)
            {
                var row = new MaterialCostConstraintRow(costConstraints.GetValueForKey(materialConstraint.MaterialTypedId), materialConstraint, _recipe);
                rows.Add(row);
            }

            // Every row gets the controller's translated enum token before the rows are published
            // to the grid.
            rows.ForEach(r => r.TranslatedEnumKey = _controller.TranslatedEnumHelper.Token);
            MaterialCostConstraintRows.AddRange(rows);
        }

        private void CreateConstraintsGridContext()
        {
            // Both decimal counts come from JSON user settings, defaulting to 4 for composition
            // and 2 for price. Composition decimals format the limit and deviation columns; price
            // decimals format the two maximal cost columns.
            var formulaCompositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
            var formulaPriceCalculationDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;

            var gridContext = new NorrorelGridContext<MaterialCostConstraintRow>();
            var applicationSettings = new ApplicationSettings(ClientContext);

            gridContext.ShowAutoFilterRow = false;

            gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code, x => x.Image);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.MaterialExtendedDescription).WithIsVisible(false);

            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
            // The status column is added only when either status setting is on, and even then it
            // is hidden by default.
            if (applicationSettings.UseRecipeStatuses || applicationSettings.UseStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }

            gridContext.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.MaterialConstraint.VisualMinimum, numberOfDecimals: formulaCompositionDecimals);
            gridContext.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.MaterialConstraint.VisualMaximum, numberOfDecimals: formulaCompositionDecimals);
            gridContext.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.MaterialConstraint.VisualLowerLimit, numberOfDecimals: formulaCompositionDecimals);
            gridContext.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.MaterialConstraint.VisualUpperLimit, numberOfDecimals: formulaCompositionDecimals);
            gridContext.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.TranslatedConstraintType);

            // Each editable column passes a field name string to CostConstraintsEdited. These
            // strings must match its case labels exactly; an unmatched name adds no values to the
            // argument.
            gridContext.AddFieldNumeric(BestmixToken.Field_DeviationMinimum, x => x.VisualDeviationMinimum, true, numberOfDecimals: formulaCompositionDecimals, onGridCellsUserEdited: x => CostConstraintsEdited(x, "DeviationMinimum"));
            gridContext.AddFieldNumeric(BestmixToken.Field_DeviationMaximum, x => x.VisualDeviationMaximum, true, numberOfDecimals: formulaCompositionDecimals, onGridCellsUserEdited: x => CostConstraintsEdited(x, "DeviationMaximum"));

            gridContext.AddFieldNumeric(BestmixToken.Field_MaxCostForMin, x => x.VisualMaximalCostMinimum, true, numberOfDecimals: formulaPriceCalculationDecimals, onGridCellsUserEdited: x => CostConstraintsEdited(x, "MaximalCostMinimum"));
            gridContext.AddFieldNumeric(BestmixToken.Field_MaxCostForMax, x => x.VisualMaximalCostMaximum, true, numberOfDecimals: formulaPriceCalculationDecimals, onGridCellsUserEdited: x => CostConstraintsEdited(x, "MaximalCostMaximum"));

            // The Use checkbox routes through the same handler, with nameof keeping the name
            // aligned with its case label.
            gridContext.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use, x => x.Use, true, x => CostConstraintsEdited(x, nameof(MaterialCostConstraintRow.Use)));

            // The grid's layout settings are stored per user template key, just like the view
            // choice.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_controller.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_MaterialCostConstraintsGrid));

            // Both are delegates, so the grid always sees the current collection and filter, even
            // after their properties are reassigned.
            gridContext.DynamicItems = () => MaterialCostConstraintRows;
            gridContext.DynamicFixedFilter = () => GridFilter;

            MaterialCostConstraintsGridContext = gridContext;
        }

        /// <summary>
        /// arg holds one entry per edited cell. Each cell's CurrentRow is cast to
        /// MaterialCostConstraintRow.
        /// </summary>
        private async Task CostConstraintsEdited(List<RowCellValue> arg, string fieldName)
        {
            // A single argument carries all edited rows for one column. Example: editing
            // DeviationMaximum on two rows to 3 and 5 yields FieldName "DeviationMaximum" with two
            // entries, (id1, 3, Use) and (id2, 5, Use).
            var costConstraintArg = new FormulaSetMaterialCostConstraintArg{FieldName = fieldName};
            foreach (var row in arg)
            {
                var cr = (MaterialCostConstraintRow)row.CurrentRow;
                // Takes the visual value of the edited column. For Use the value is null and only
                // the Use flag is sent.
                switch (fieldName)
                {
                    case "DeviationMinimum":
                        costConstraintArg.MaterialCostConstraintValues.Add(new FormulaSetMaterialCostConstraintArg.MaterialCostConstraintValue(cr.MaterialTypedId, cr.VisualDeviationMinimum, cr.Use));
                        break;
                    case "DeviationMaximum":
                        costConstraintArg.MaterialCostConstraintValues.Add(new FormulaSetMaterialCostConstraintArg.MaterialCostConstraintValue(cr.MaterialTypedId, cr.VisualDeviationMaximum, cr.Use));
                        break;
                    case "MaximalCostMinimum":
                        costConstraintArg.MaterialCostConstraintValues.Add(new FormulaSetMaterialCostConstraintArg.MaterialCostConstraintValue(cr.MaterialTypedId, cr.VisualMaximalCostMinimum, cr.Use));
                        break;
                    case "MaximalCostMaximum":
                        costConstraintArg.MaterialCostConstraintValues.Add(new FormulaSetMaterialCostConstraintArg.MaterialCostConstraintValue(cr.MaterialTypedId, cr.VisualMaximalCostMaximum, cr.Use));
                        break;
                    case nameof(MaterialCostConstraintRow.Use):
                        costConstraintArg.MaterialCostConstraintValues.Add(new FormulaSetMaterialCostConstraintArg.MaterialCostConstraintValue(cr.MaterialTypedId, null, cr.Use));
                        break;
                }
            }

            // The shared function runs even if no case matched and the argument is empty.
            await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSetMaterialCostConstraintValue, _recipe, costConstraintArg);
            // After the update, the recipe's optimization status is set back to Loaded and the
            // controller is told a constraint changed, with SingleFormulaChanges.None.
            _recipe.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
            _controller.OnMaterialConstraintEdited(_recipe, SingleFormulaChanges.None);
        }
    }
}
