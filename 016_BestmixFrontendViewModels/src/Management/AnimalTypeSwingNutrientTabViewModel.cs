/*
 * Edits per-nutrient swing deviations (lower, upper and deviation type) for one animal type in a
 * grid, showing either all nutrients or those of a chosen nutrient selection table.
 * OnAfterEntityOpen hands over the animal type and builds the table picker. OnActivated and a
 * table selection then rebuild NutrientRows, copy stored deviations onto the rows and reapply the
 * view filter. Every grid edit rewrites the animal type's nutrient deviation collection from all
 * rows, keeping only non-default ones. The chosen table and the "all"/"with constraints" filter
 * are stored in user settings under the animal type category and read back on construction and
 * activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Swing;


namespace Bestmix.Frontend.ViewModels.Management
{
    public class AnimalTypeSwingNutrientTabViewModel : ViewModelBase, IHasNutrientSelectionTable
    {
        /// <summary>
        /// Null until OnAfterEntityOpen supplies it. OnActivated skips rebuilding while it is null,
        /// and RebuildRows and the edit write-back read it without a null check, so they depend on
        /// that call order.
        /// </summary>
        private AnimalType _animalType;
        /// <summary>
        /// Converts between stored deviation values and the values shown in the grid, and supplies
        /// each nutrient's decimal count and unit.
        /// </summary>
        private readonly AnimalTypeSwingVisualValueHelper _swingVisualValueHelper;
        /// <summary>
        /// Name of the active filter value; it drives ApplyFilterSwingNutrientRow and is written to
        /// user settings whenever the user changes it.
        /// </summary>
        private string _swingNutrientViewFilterName;
        /// <summary>
        /// Key into the dropdown's SelectedFilterValues, created in BuildSwingFilterButton and
        /// reused by OnSwingFilterEdited to replace the selection.
        /// </summary>
        private NorrorelEnum _swingNutrientViewFilterNameToken;
        public NorrorelGridContext<SwingNutrientRow> SwingNutrientContext { get; }
        private NorrorelFilterDropdownContext _swingFilterDropdownContext;
        private NorrorelFilterDropdownContext SwingFilterDropdownContext
        {
            get => _swingFilterDropdownContext;
            set
            {
                if (Equals(_swingFilterDropdownContext, value)) return;
                _swingFilterDropdownContext = value;
                NotifyOfPropertyChange(() => SwingFilterDropdownContext);
            }
        }
        
        /// <summary>
        /// The full row list, including rows hidden by the grid's fixed filter; the grid reads it
        /// through DynamicItems, and the write-back maps every entry.
        /// </summary>
        private List<SwingNutrientRow> _nutrientRows;
        public List<SwingNutrientRow> NutrientRows
        {
            get => _nutrientRows;
            private set
            {
                if (Equals(_nutrientRows, value)) return;
                _nutrientRows = value;
                NotifyOfPropertyChange(() => NutrientRows);
            }
        }
        
        private NorrorelMenuItemCollection _filterButtons;
        public NorrorelMenuItemCollection FilterButtons
        {
            get => _filterButtons;
            set
            {
                if (Equals(_filterButtons, value)) return;
                _filterButtons = value;
                NotifyOfPropertyChange(() => FilterButtons);
            }
        }

        private INorrorelFormContext _nutrientSelectionTableFormContext;

        public INorrorelFormContext NutrientSelectionTableFormContext
        {
            get => _nutrientSelectionTableFormContext;
            set
            {
                if (Equals(_nutrientSelectionTableFormContext, value)) return;
                _nutrientSelectionTableFormContext = value;
                NotifyOfPropertyChange(() => NutrientSelectionTableFormContext);
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Nutrients;

        private ListNutrientSelectionTable _nutrientSelectionTable;
        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get => _nutrientSelectionTable;
            set
            {
                if (Equals(_nutrientSelectionTable, value)) return;
                _nutrientSelectionTable = value;
                NotifyOfPropertyChange(() => NutrientSelectionTable);
            }
        }

        /// <summary>
        /// Reset to false on each initialisation.
        /// </summary>
        private bool _mandatoryNST;
        public bool MandatoryNST
        {
            get => _mandatoryNST;
            set
            {
                if (_mandatoryNST == value) return;
                _mandatoryNST = value;
                NotifyOfPropertyChange(() => MandatoryNST);
            }
        }

        /// <summary>
        /// The grid context is built first. The stored filter name is read before
        /// BuildSwingFilterButton because the dropdown preselects it, and a null setting falls back
        /// to the All filter.
        /// </summary>
        public AnimalTypeSwingNutrientTabViewModel(AnimalTypeSwingVisualValueHelper swingVisualValueHelper)
        {
            _swingVisualValueHelper = swingVisualValueHelper;
            SwingNutrientContext = CreateSwingNutrientsContext();

            _swingNutrientViewFilterName = GetDataFromUserSettings(BestmixUserSettingCategory.AnimalType, UserSettingKey.UserSettingsAnimalType_SwingNutrientViewFilter.Name)
                                           ?? BestmixSwingFilter.All.Name;

            BuildSwingFilterButton();
        }

        /// <summary>
        /// The working data set's table becomes the default only when no table was set earlier. A
        /// working data set without a table id leaves it null, so the rows then list all nutrients.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            MandatoryNST = false;

            if (NutrientSelectionTable is null)
            {
                var workingDataSet = new WorkingDataSet(ClientContext);
                if (workingDataSet.NutrientSelectionTableId is not null)  
                    NutrientSelectionTable = workingDataSet.NutrientSelectionTable; 
            }
        }

        /// <summary>
        /// Loads the candidate tables and picks the one matching the stored key. When none matches,
        /// the current NutrientSelectionTable is kept rather than cleared.
        /// </summary>
        private async Task SetNutrientSelectionTableFromUserSettings()
        {
            var analysisNstKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.AnimalType,
                UserSettingKey.UserSettingsAnimalType_NutrientSelectionTable.Name ?? "");

            var possibilities = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables();
            var possibleNutrientSelectionTables = await NutrientSelectionTableHelper.GetNutrientSelectionTables(this, possibilities);
            var nutrientSelectionTableFromUserSettings = NutrientSelectionTableHelper.GetNutrientSelectionTableFromUserSettings(analysisNstKey, possibleNutrientSelectionTables);
            if (nutrientSelectionTableFromUserSettings is not null) NutrientSelectionTable = nutrientSelectionTableFromUserSettings;
        }
        
        public override async Task OnActivated()
        {
            await base.OnActivated();
            // Before OnAfterEntityOpen there is no animal type to read deviations from, so
            // activation does nothing more.
            if (_animalType is null) return;
            
            // The stored table is resolved first so that RebuildRows builds rows from it.
            await SetNutrientSelectionTableFromUserSettings();
            await RebuildRows();
        }
        
        /// <summary>
        /// Stores the animal type and builds the picker form with SelectNutrientSelectionTable as
        /// its callback. Rows are rebuilt only when the tab is active; an inactive tab rebuilds on
        /// its next OnActivated.
        /// </summary>
        public async Task OnAfterEntityOpen(AnimalType animalType)
        {
            _animalType = animalType;
            var possibilities = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables();
            NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, possibilities, SelectNutrientSelectionTable);

            if (!IsActive) return;
            await RebuildRows();
        }
        
        private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
        {
            NutrientSelectionTable = nutrientSelectionTable;
            // Clears any user column sort so the rows appear in the order RebuildRows produces for
            // the new table.
            SwingNutrientContext?.ClearUserSorting?.Invoke();

            var analysisNutrientSelectionTableKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.AnimalType,
                UserSettingKey.UserSettingsAnimalType_NutrientSelectionTable.Name ?? "");

            // The table id is saved and then read back through the same lookup used on activation.
            // When a matching candidate is found, it replaces the table just assigned.
            UserSettingsService.Data.SetValueForKey(analysisNutrientSelectionTableKey.Name, nutrientSelectionTable?.Id.ToString());
            await SetNutrientSelectionTableFromUserSettings();
            await RebuildRows();            
        }

        /// <summary>
        /// Without a table, rows follow the order of the full nutrient list. With a table, the
        /// cached table's nutrient sequence for this animal type decides which nutrients appear and
        /// in what order.
        /// </summary>
        private async Task RebuildRows()
        {
            var nutrientSelectionTableId = NutrientSelectionTable?.Id;
            if (nutrientSelectionTableId is null)
            {
                var nutrients = await ApiClient.GetListObjects<ListNutrient>();
                NutrientRows = nutrients.Select(CreateSwingRow).ToList();
            }
            else
            {
                var nutrientSelectionTable = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(nutrientSelectionTableId.Value, true);
                var nutrients = await ApiClient.GetListObjects<ListNutrient>();
                var nutrientsDict = nutrients.ToDictionary(x => x.Id);

                // Ids of nutrients whose deviation differs from the default are passed to the
                // sequence lookup together with the animal type id. When there are no stored
                // deviations, an empty sequence is passed.
                IEnumerable<int> deviationNutrientIds = _animalType.SwingDeviations?.NutrientDeviations is null
                    ? Array.Empty<int>()
                    : _animalType.SwingDeviations.NutrientDeviations
                        .Where(x => !x.SwingDeviation.IsDefaultValue())
                        .Select(x => x.NutrientId);

                // Ids in the sequence that are missing from the nutrient list are dropped, so the
                // dictionary indexer in the Select never throws.
                NutrientRows = nutrientSelectionTable.NutrientSelectionValues
                    .GetNutrientSequenceForAnimalTypeWithTypeOnProduct(_animalType.Id, deviationNutrientIds)
                    .Where(nutrientId => nutrientsDict.ContainsKey(nutrientId))
                    .Select(nutrientId => CreateSwingRow(nutrientsDict[nutrientId]))
                    .ToList();
            }

            // Deviations are copied only after the rows exist. The filter is reapplied afterwards
            // because WithConstraints depends on the visual values just set.
            MapDeviationsToNutrientRows(_animalType.SwingDeviations?.NutrientDeviations, NutrientRows);
            ApplyFilterSwingNutrientRow(_swingNutrientViewFilterName);
        }        

        /// <summary>
        /// The two numeric columns show visual values using each row's own decimal count. Edits to
        /// them and to the type column all trigger a full write-back to the animal type.
        /// </summary>
        private NorrorelGridContext<SwingNutrientRow> CreateSwingNutrientsContext()
        {
            var context = new NorrorelGridContext<SwingNutrientRow>();
            
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Type);
            
            context.AddFieldNumeric(BestmixToken.Field_SwingLowerDeviation, x => x.VisualLower, true, 
                x => x.NumberOfDecimals, 
                cellValue => SwingDeviationChanged(cellValue));
         
            context.AddFieldNumeric(BestmixToken.Field_SwingUpperDeviation, x => x.VisualUpper, true, 
                x => x.NumberOfDecimals, 
                cellValue => SwingDeviationChanged(cellValue));
            
            context.AddFieldEnumLookup(BestmixToken.Field_SwingDeviationType,
                x => x.SwingDeviationType,
                BestmixSwingDeviationType.GetAll(), 
                (row, name) => SwingDeviationTypeChanged(row, name),
                false);
            
            
            // The lambda reads NutrientRows each time, so replacing the list in RebuildRows
            // reaches the grid without recreating this context.
            context.DynamicItems = () => NutrientRows;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.AnimalType_Swing_NutrientGrid);

            return context;
        }

        /// <summary>
        /// Builds a single-choice filter dropdown over the swing filter values, with All as the
        /// default and the stored name preselected. It wraps the dropdown in one menu filter button
        /// and publishes it through FilterButtons.
        /// </summary>
        private void BuildSwingFilterButton()
        {
            var buttons = new NorrorelMenuItemCollection();

            var context = new NorrorelFilterDropdownContext();
            context.AddEnumFilterCheckFieldsOr(BestmixSwingFilter.GetAll(), BestmixSwingFilter.GetByName(_swingNutrientViewFilterName),
                BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.UiLabel_Nutrient),
                OnSwingFilterEdited);
            context.DefaultFilterValues.Add(BestmixSwingFilter.All);

            _swingNutrientViewFilterNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.UiLabel_Nutrient);
            context.SelectedFilterValues.Add(_swingNutrientViewFilterNameToken, new HashSet<string>());
            context.SelectedFilterValues[_swingNutrientViewFilterNameToken].Add(_swingNutrientViewFilterName);
            SwingFilterDropdownContext = context;

            NorrorelMenuFilterButton filterButtonList = new(SwingFilterDropdownContext);
            // Notifies the filter context once so the dropdown reflects the preselected value.
            filterButtonList.Filtercontext.FilterEdited();

            buttons.Add(filterButtonList);

            FilterButtons = buttons;
        }

        /// <summary>
        /// The constructor treats a null result as "no stored value".
        /// </summary>
        private string? GetDataFromUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey)
        {
            var userSetting = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);
            return UserSettingsService.Data.GetValueForKey(userSetting.Name);
        }

        private void SetDataInUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey,
            string dataToSave)
        {
            var userSetting = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);
            UserSettingsService.Data.SetValueForKey(userSetting.Name, dataToSave);
        }

        /// <summary>
        /// Persists the chosen filter and applies it to the grid. It then resets the dropdown
        /// selection to just this value, so it stays a single choice, and notifies the button added
        /// in BuildSwingFilterButton.
        /// </summary>
        private Task OnSwingFilterEdited(FilterArgs arg)
        {
            _swingNutrientViewFilterName = arg.FilterFieldName;
            SetDataInUserSettings(BestmixUserSettingCategory.AnimalType, UserSettingKey.UserSettingsAnimalType_SwingNutrientViewFilter.Name, _swingNutrientViewFilterName);
            ApplyFilterSwingNutrientRow(_swingNutrientViewFilterName);
            SwingFilterDropdownContext.SelectedFilterValues[_swingNutrientViewFilterNameToken].Clear();
            SwingFilterDropdownContext.SelectedFilterValues[_swingNutrientViewFilterNameToken].Add(_swingNutrientViewFilterName);
            FilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Example: with WithConstraints, a row with VisualLower null and VisualUpper 2.5 passes,
        /// because the two IsNotNull conditions are joined by Or, while a row with both values null
        /// is hidden. Any other name, including All, sets an empty filter that hides nothing.
        /// </summary>
        private void ApplyFilterSwingNutrientRow(string swingFilterName)
        {
            var filter = new NorrorelFilter<SwingNutrientRow>();

            if (swingFilterName == BestmixSwingFilter.WithConstraints.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualLower, NorrorelFilterOperator.IsNotNull);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualUpper, NorrorelFilterOperator.IsNotNull);
            }

            SwingNutrientContext.FixedFilter = filter;
        }

        
        
        /// <summary>
        /// Each row uses the first deviation with the same nutrient id. A row with no match, or any
        /// row when the collection is null, gets SwingDeviation.CreateDefault(). Stored lower and
        /// upper values pass through the helper, with the type name and nutrient id, to become the
        /// shown values.
        /// </summary>
        private void MapDeviationsToNutrientRows(IReadOnlyCollection<SwingNutrientDeviation>? nutrientDeviations, List<SwingNutrientRow> nutrientRows)
        {
            foreach (var row in nutrientRows)
            {
                var swingDeviation = nutrientDeviations?.FirstOrDefault(x => x.NutrientId == row.Nutrient.Id);

                var item = swingDeviation?.SwingDeviation ?? SwingDeviation.CreateDefault();

                row.SwingDeviationTypeName = item.SwingDeviationTypeName;
                row.VisualLower = _swingVisualValueHelper.MapToNutrientVisualUpperLower(item.SwingDeviationTypeName, item.Lower, row.Nutrient.Id);
                row.VisualUpper = _swingVisualValueHelper.MapToNutrientVisualUpperLower(item.SwingDeviationTypeName, item.Upper, row.Nutrient.Id);
            }
        }
        
        
        /// <summary>
        /// Both edit handlers ignore their arguments and rebuild the whole collection from
        /// NutrientRows, so one code path serves both value edits and type edits.
        /// </summary>
        private Task SwingDeviationChanged(RowCellValue arg)
        {
            MapRowsToNutrientDeviations();
            return Task.CompletedTask;
        }

        private Task SwingDeviationTypeChanged(SwingNutrientRow arg, BestmixSwingDeviationType arg2)
        {
            MapRowsToNutrientDeviations();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Rows whose mapped deviation equals the default are left out, so resetting a row to
        /// default values removes its entry. The container is created when the animal type has none
        /// yet.
        /// </summary>
        private void MapRowsToNutrientDeviations()
        {
            var swingNutrientDeviations =
                NutrientRows
                    .Select(MapNutrientRowToDeviation)
                    .Where(x => !x.SwingDeviation.IsDefaultValue());
            _animalType.SwingDeviations ??= new SwingDeviations();
            _animalType.SwingDeviations.NutrientDeviations = new SwingNutrientDeviationCollection(swingNutrientDeviations);
        }

        /// <summary>
        /// Maps a row back to its stored form. The visual lower and upper values go through the
        /// helper with the row's type name and nutrient id, and the result is always marked Active.
        /// </summary>
        private SwingNutrientDeviation MapNutrientRowToDeviation(SwingNutrientRow row)
        {
            var swingDeviation = new SwingDeviation
            {
                SwingDeviationTypeName = row.SwingDeviationTypeName,
                Active = true
            };
            swingDeviation.Lower = _swingVisualValueHelper.MapFromNutrientVisualLowerUpper(swingDeviation.SwingDeviationTypeName, row.VisualLower, row.Nutrient.Id);
            swingDeviation.Upper = _swingVisualValueHelper.MapFromNutrientVisualLowerUpper(swingDeviation.SwingDeviationTypeName, row.VisualUpper, row.Nutrient.Id);

            return new SwingNutrientDeviation
            {
                NutrientId = row.Nutrient.Id,
                SwingDeviation = swingDeviation,
            };
        }
        
        /// <summary>
        /// Decimals and unit come from the helper for each nutrient id. The row stores the unit's
        /// description text, or its no-description form.
        /// </summary>
        private SwingNutrientRow CreateSwingRow(ListNutrient nutrient)
        {
            var(nutrientDecimals, unit) = _swingVisualValueHelper.GetNutrientDecimalsAndUnit(nutrient.Id);
                
            return new SwingNutrientRow(nutrient, nutrientDecimals, unit.DescriptionOrNoDescription);
        }
    }
}
