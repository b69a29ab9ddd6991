/*
 * Shows the materials of a multiblend recipe in a grid, filtered to one site, with one check-box
 * column for each bin allocation constraint and summary rows that hold the minimum, maximum and
 * used count for each bin. Every refresh goes through InitializeMaterials: the controller builds
 * the rows into the shared Materials collection and returns constraint ids per site, a new grid
 * context is built with one column per id for the current site, and ApplySiteFilter marks the
 * visible rows and restores the selection. Cell edits, additions and removals are sent to the
 * controller. Edits then patch the summary rows in place, while additions and removals rebuild
 * everything. A refresh requested while the view is inactive is deferred through a flag until the
 * next activation.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    public partial class MultiblendMaterialsBinAllocationControlViewModel : ViewModelBase, IMultiblendMaterialsBinAllocationControlViewModel
    {
        /// <summary>
        /// Decimals for every consumption column. The value is read once from the user settings in
        /// the constructor.
        /// </summary>
        private readonly int _consumptionDecimals;
        private readonly IMultiblendMaterialsController _controller;
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        private readonly NorrorelUserSettingKey _materialsGridSettingKey;
        /// <summary>
        /// Product consumption columns are added only when this is true and the UseProducts feature
        /// is enabled.
        /// </summary>
        private readonly bool _showCompareWithProductionColumns;

        /// <summary>
        /// True only for the duration of OnInitialized, so ApplySiteFilter also runs during the
        /// first load even if IsInitialized is not yet true at that point.
        /// </summary>
        private bool _isInitializing;
        /// <summary>
        /// Set by RefreshOnNextActivate when a refresh arrives while the view is inactive.
        /// OnActivated rebuilds and clears it.
        /// </summary>
        private bool _refreshMaterials;
        /// <summary>
        /// While true, SelectedMaterialChanged ignores the grid's selection events. This keeps
        /// SelectedItem changes made during a rebuild or refilter from overwriting the material the
        /// user last chose.
        /// </summary>
        private bool _disableRefresh;

        public MultiblendMaterialsBinAllocationControlViewModel(IMultiblendMaterialsController materialsController, RecipeMultiblendViewModelHelper viewModelHelper, NorrorelUserSettingKey materialsGridSettingKey, bool showCompareWithProductionColumns)
        {
            _controller = materialsController;
            _viewModelHelper = viewModelHelper;
            _materialsGridSettingKey = materialsGridSettingKey;

            // Both filters start at -1 until OnAfterSiteFilterSelected and
            // OnAfterDimensionFilterSelected supply ids. The site value is also the key used to
            // look up this site's bin columns.
            FormulaSiteIdForFilter = -1;
            DimensionIdForFilter = -1;

            var consumptionDecimalValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            // With no stored setting, `?.` yields null and the consumption columns fall back to 4
            // decimals.
            _consumptionDecimals = consumptionDecimalValue?.FromJson<int>() ?? 4;
            _showCompareWithProductionColumns = showCompareWithProductionColumns;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_BinAllocation;

        private NorrorelTypedId _selectedMaterialTypedId;
        /// <summary>
        /// Remembers the last material the user selected by its typed id, because the row objects
        /// and grid context are replaced on each rebuild. ApplySiteFilter uses it to select the
        /// same material again.
        /// </summary>
        public NorrorelTypedId SelectedMaterialTypedId
        {
            get => _selectedMaterialTypedId;
            private set
            {
                if (_selectedMaterialTypedId == value) return;
                _selectedMaterialTypedId = value;
                OnPropertyChanged();
            }
        }

        private NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow> _materialsContext;
        public NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow> MaterialsContext
        {
            get => _materialsContext;
            set
            {
                if (Equals(_materialsContext, value)) return;
                _materialsContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds material rows and summary rows (IsMaterial / IsSummary) for all sites. Only the
        /// site filter narrows what the grid shows.
        /// </summary>
        private RecipeMultiblendMaterialBinAllocationRowCollection _materials;
        public RecipeMultiblendMaterialBinAllocationRowCollection Materials
        {
            get => _materials;
            private set
            {
                if (Equals(_materials, value)) return;
                _materials = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The grid reads this through DynamicFixedFilter, so replacing it in ApplySiteFilter takes
        /// effect without rebuilding the context.
        /// </summary>
        private NorrorelFilter<RecipeMultiblendMaterialBinAllocationRow> _materialSiteFilter;
        public NorrorelFilter<RecipeMultiblendMaterialBinAllocationRow> MaterialSiteFilter
        {
            get => _materialSiteFilter;
            set
            {
                if (Equals(_materialSiteFilter, value)) return;
                _materialSiteFilter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Maps a site id to its ordered constraint ids. The position of an id in the list is its
        /// column index and the number in its "Bin n" header.
        /// </summary>
        private Dictionary<int, List<int>> _internalMaterialConstraintIdsBySiteId;
        public Dictionary<int, List<int>> InternalMaterialConstraintIdsBySiteId
        {
            get => _internalMaterialConstraintIdsBySiteId;
            set
            {
                if (Equals(_internalMaterialConstraintIdsBySiteId, value)) return;
                _internalMaterialConstraintIdsBySiteId = value;
                OnPropertyChanged();
            }
        }

        private int _formulaSiteIdForFilter;
        public int FormulaSiteIdForFilter
        {
            get => _formulaSiteIdForFilter;
            set
            {
                if (_formulaSiteIdForFilter == value) return;
                _formulaSiteIdForFilter = value;
                OnPropertyChanged();
            }
        }

        private int _dimensionIdForFilter;
        public int DimensionIdForFilter
        {
            get => _dimensionIdForFilter;
            set
            {
                if (_dimensionIdForFilter == value) return;
                _dimensionIdForFilter = value;
                OnPropertyChanged();
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            _isInitializing = true;

            // Starts from an empty collection, because InitializeMaterials hands Materials to the
            // controller and ApplySiteFilter iterates it.
            Materials = [];
            await InitializeMaterials();

            _isInitializing = false;
        }

        /// <summary>
        /// Performs a refresh that was deferred while the view was inactive.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (_refreshMaterials)
            {
                await InitializeMaterials();
                _refreshMaterials = false;
            }
        }

        /// <summary>
        /// Before initialization this does nothing, since OnInitialized performs the first load
        /// itself.
        /// </summary>
        public async Task OnAfterEntityRefresh()
        {
            if (IsInitialized)
            {
                await InitializeMaterials();
            }
        }

        /// <summary>
        /// The order matters: rows and constraint ids must exist before the context can create one
        /// column per id, and the filter flags must be set on the new rows before the selection is
        /// restored.
        /// </summary>
        private async Task InitializeMaterials()
        {
            // The BusyIndicator receives the context in place before the rebuild, which is null on
            // the first load.
            using (new BusyIndicator(this, MaterialsContext))
            {
                _disableRefresh = true;
                InternalMaterialConstraintIdsBySiteId = await _controller.BuildMaterialBinAllocationRows(Materials);
                // A new context is built on every refresh, so the number of bin columns follows
                // the current constraints. CreateMaterialsContext accepts a null list and adds no
                // bin columns in that case.
                MaterialsContext = CreateMaterialsContext(InternalMaterialConstraintIdsBySiteId.GetValueForKey(FormulaSiteIdForFilter));
                await ApplySiteFilter();
                _disableRefresh = false;
            }
        }

        /// <summary>
        /// Sets HasFormulasForSiteFilter on each row to SiteId == FormulaSiteIdForFilter and
        /// filters the grid on that flag. For example, with site 3 selected only rows whose SiteId
        /// is 3 stay visible. Work is synchronous, and nothing happens before initialization has
        /// started.
        /// </summary>
        private Task ApplySiteFilter()
        {
            if (_isInitializing || IsInitialized)
            {
                _disableRefresh = true;
                // The selection is cleared first so that a row hidden by the new filter does not
                // stay selected.
                MaterialsContext.SelectedItem = null;

                var materialSiteFilter = new NorrorelFilter<RecipeMultiblendMaterialBinAllocationRow>(x => x.HasFormulasForSiteFilter, NorrorelFilterOperator.Equals, true);
                Materials.ForEach(material => material.HasFormulasForSiteFilter = material.SiteId == FormulaSiteIdForFilter);
                MaterialSiteFilter = materialSiteFilter;

                // With _disableRefresh set, these assignments do not change
                // SelectedMaterialTypedId. If the remembered material is not on this site, the
                // first visible row is selected, but the remembered id is kept for a later site
                // switch.
                if (SelectedMaterialTypedId != null)
                { MaterialsContext.SelectedItem = Materials.SingleOrDefault(x => x.HasFormulasForSiteFilter && x.MaterialTypedId == SelectedMaterialTypedId); }

                if (MaterialsContext.SelectedItem == null)
                { MaterialsContext.SelectedItem = Materials.FirstOrDefault(x => x.HasFormulasForSiteFilter); }


                _disableRefresh = false;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Before initialization this only stores the site, and the first load in OnInitialized
        /// then uses it.
        /// </summary>
        public async Task OnAfterSiteFilterSelected(int siteId)
        {
            FormulaSiteIdForFilter = siteId;
            if (IsInitialized)
            {
                await InitializeMaterials();
            }
        }

        /// <summary>
        /// The stored dimension is passed to the controller by edit, add and remove calls. A change
        /// also triggers a full rebuild once the view is initialized.
        /// </summary>
        public async Task OnAfterDimensionFilterSelected(int dimensionId)
        {
            DimensionIdForFilter = dimensionId;

            if (IsInitialized)
            {
                await InitializeMaterials();
            }
        }

        public Task OnAfterDimensionChange()
        {
            return RefreshInstantlyOrDelayed();
        }

        /// <summary>
        /// Solution and global constraint changes rebuild now if visible, or later if not.
        /// </summary>
        public Task OnAfterSolutionChanged() => RefreshInstantlyOrDelayed();
        public Task OnGlobalMaterialBinAlloationConstraintChanged() => RefreshInstantlyOrDelayed();

        /// <summary>
        /// Flags a refresh only for an initialized view that is not active. Uninitialized views
        /// load everything in OnInitialized anyway.
        /// </summary>
        public void RefreshOnNextActivate()
        {
            if (IsInitialized && !IsActive)
                _refreshMaterials = true;
        }

        /// <summary>
        /// Rebuilds immediately when the view is initialized and active. Otherwise the work is
        /// deferred, and if the view is not yet initialized it is dropped.
        /// </summary>
        protected async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await InitializeMaterials();
                return;
            }

            RefreshOnNextActivate();
        }

        /// <summary>
        /// Adds the fixed columns, an optional hidden status column, the consumption column and the
        /// product comparison columns, then one bin column per constraint id. Items, filter and
        /// selection callback are wired as delegates so later reassignments of Materials and
        /// MaterialSiteFilter are read live.
        /// </summary>
        private NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow> CreateMaterialsContext(List<int> constraintIds)
        {
            ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);

            NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow> materialsContext = new NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow>
            {
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };
            materialsContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            materialsContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            materialsContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            materialsContext.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
            materialsContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
            materialsContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);

            // The status column exists if either status setting is on, but starts hidden.
            if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
                materialsContext.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus).WithIsVisible(false);

            materialsContext.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, numberOfDecimals: _consumptionDecimals);

            if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
            {
                materialsContext.AddFieldNumeric(BestmixToken.Field_ProductConsumption, x => x.VisualProductConsumption, numberOfDecimals: _consumptionDecimals);
                materialsContext.AddFieldNumeric(BestmixToken.Field_DiffProductConsumption, x => x.VisualProductConsumptionDiff, numberOfDecimals: _consumptionDecimals);
            }

            // Dynamically generate Bin Allocation columns
            for (int index = 0; index < (constraintIds?.Count ?? 0); index++)
            {
                // The index selects the entry in each row's BinAllocationValues and the header
                // number, while the id names the field and is captured by the edit, decorator and
                // remove callbacks. For constraintIds [12, 7], field BinAllocation12 reads
                // BinAllocationValues[0] under "Bin 1", and BinAllocation7 reads [1] under "Bin
                // 2".
                AddBinAllocationColumn(materialsContext, index, constraintIds[index]);
            }

            materialsContext.IsMultiSelect = false;
            materialsContext.DynamicItems = () => Materials;
            materialsContext.DynamicFixedFilter = () => MaterialSiteFilter;
            materialsContext.SelectedItemChanged = SelectedMaterialChanged;

            materialsContext.EnableCustomRowColoring = true;
            // Column layout settings are stored under the key given to the constructor.
            materialsContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsGridSettingKey);
            materialsContext.ShowAutoFilterRow = false;

            return materialsContext;
        }

        /// <summary>
        /// Adds the column of one bin allocation constraint. Each row's value at this index holds
        /// its own data type: a check box on material rows, a number on the summary rows. The
        /// header button removes the bin allocation.
        /// </summary>
        private void AddBinAllocationColumn(NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow> materialsContext, int index, int constraintId)
        {
            // Binding path into the row. Every row must have an entry at this index, because the
            // read-only check below indexes BinAllocationValues directly.
            var valuePath = $"{nameof(RecipeMultiblendMaterialBinAllocationRow.BinAllocationValues)}[{index}]";
            materialsContext.AddFieldVariableType($"BinAllocation{constraintId}",
                    NorrorelTranslateToken.FromText($"{BestmixToken.Field_Bin.TokenTranslatedValue} {index + 1}"),
                    $"{valuePath}.{nameof(RecipeMultiblendMaterialBinAllocationValue.Value)}",
                    $"{valuePath}.{nameof(RecipeMultiblendMaterialBinAllocationValue.DataTypeName)}",
                    null,
                    onGridCellUserEdited: rowCellValue => OnAllocationEdited(rowCellValue, constraintId))
                .WithDynamicIsReadonly<RecipeMultiblendMaterialBinAllocationRow>(x => x.BinAllocationValues[index].IsReadOnly)
                .WithDecorator(rowCellValue => InternalMaterialRestrictionDecorator(rowCellValue, constraintId))
                .WithHeaderButtons(new NorrorelMenuItemCollection
                {
                    new NorrorelMenuButton(BestmixToken.Button_RemoveMainComb, NorrorelImage.Delete,
                        CommandBuilder.CreateAsync(() => OnRemoveBinAllocation(constraintId)))
                });
        }

        /// <summary>
        /// Null rows (a cleared selection) are ignored, so the previous material id survives and
        /// can be restored.
        /// </summary>
        private async Task SelectedMaterialChanged(RecipeMultiblendMaterialBinAllocationRow row)
        {
            if (_disableRefresh) return;

            if (row != null)
                SelectedMaterialTypedId = row.MaterialTypedId;

            await Task.CompletedTask;
        }

        /// <summary>
        /// Only summary rows get a decoration; material rows return null. The constraint's minimum,
        /// maximum and used count are checked against the property that matches the summary row's
        /// type, and an unexpected row type throws.
        /// </summary>
        private NorrorelGridCellDecoration InternalMaterialRestrictionDecorator(RowCellValue rowCellValue, int constraintId)
        {
            NorrorelGridCellDecoration result = null;

            RecipeMultiblendMaterialBinAllocationRow row = (RecipeMultiblendMaterialBinAllocationRow)rowCellValue.CurrentRow;

            if (row.IsSummary)
            {
                double? min = row.SummaryRelatedDataById.GetValueForKey(constraintId).Minimum;
                double? max = row.SummaryRelatedDataById.GetValueForKey(constraintId).Maximum;
                double? numberUsed = row.SummaryRelatedDataById.GetValueForKey(constraintId).NumberUsed;

                string property = row.RowType switch
                {
                    CombConstraintFieldType.NumberUsed => "IngredientsUsed",
                    CombConstraintFieldType.Minimum => "VisualMinimum",
                    CombConstraintFieldType.Maximum => "VisualMaximum",
                    _ => throw new NotImplementedException($"{nameof(CombConstraintFieldType)} for {nameof(row.IsSummary)} {row.RowType}"),
                };

                result = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(property, min, max, null, null, numberUsed, row));
            }

            return result;
        }

        #region Cell Changed/Edited
        /// <summary>
        /// Material rows carry bool check boxes that assign the material to a bin. Summary rows
        /// carry numeric limits. Both edits go to the controller first, and the local rows are then
        /// patched without a full rebuild.
        /// </summary>
        private async Task OnAllocationEdited(RowCellValue rowCellValue, int constraintId)
        {
            RecipeMultiblendMaterialBinAllocationRow row = (RecipeMultiblendMaterialBinAllocationRow)rowCellValue.CurrentRow;

            #region On Material Allocation Edited
            if (row.IsMaterial)
            {
                var value = (bool)rowCellValue.CellValue;

                // The argument carries the active site and dimension filters and the helper's
                // ApplyStock flag, so the change applies to the currently filtered site.
                var globalMaterialBinAllocationConstraintValueArg = new RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg(constraintId, BestmixInternalMaterialConstraintType.MainComb.Name, row.MaterialTypedId, FormulaSiteIdForFilter, DimensionIdForFilter, value, _viewModelHelper.ApplyStock);
                // The controller returns the new used count for each constraint, and these counts
                // drive the summary updates below.
                Dictionary<int, int> numberUsedByConstraintId = await _controller.OnGlobalInternalMaterialConstraintValueEdited(globalMaterialBinAllocationConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.BinAllocation);

                // If the Material Allocation has been set to True, the other Material Bin Allocations should be set to false for this Material
                if (value)
                {
                    // Matching is by constraint Id rather than by column index, and only the
                    // edited row's local values are cleared.
                    foreach (var materialBinAllocationValue in row.BinAllocationValues.Where(x => x.Id != constraintId))
                        materialBinAllocationValue.Value = false;
                }

                // Updates the Used number for all summary rows of the active site
                var constraintIds = numberUsedByConstraintId.Keys.ToList();
                // Updates the NumberUsed values that InternalMaterialRestrictionDecorator reads.
                // Constraints missing from a summary row are skipped.
                foreach (RecipeMultiblendMaterialBinAllocationRow material in Materials.Where(x => x.SiteId == FormulaSiteIdForFilter && x.IsSummary))
                {
                    foreach (int constraintIdForSummary in constraintIds)
                    {
                        material.SummaryRelatedDataById.TryGetValue(constraintIdForSummary, out var summaryData);

                        if (summaryData is not null)
                        {
                            summaryData.NumberUsed = numberUsedByConstraintId[constraintIdForSummary];
                        }
                    }
                }

                // Updates "Ingredients Used" on the summary row of the active site
                Materials.First(x => x.SiteId == FormulaSiteIdForFilter && x.IsSummary && x.RowType == CombConstraintFieldType.NumberUsed)
                    .BinAllocationValues
                    .ForEach(x => x.Value = numberUsedByConstraintId[x.Id]);
            }
            #endregion On Material Allocation Edited

            #region On Summary Edited
            else if (row.IsSummary)
            {
                // An int or double cell value becomes a nullable double. Any other value,
                // including null, becomes null.
                double? newValue = rowCellValue.CellValue is int intValue ? intValue : rowCellValue.CellValue is double doubleValue ? doubleValue : null;

                // RowType tells the controller which limit of the constraint was edited.
                var globalMaterialBinAllocationConstraintSummaryArg = new RecipeMultiblendSetGlobalInternalMaterialConstraintSummaryArg(constraintId, row.RowType, BestmixInternalMaterialConstraintType.MainComb.Name, FormulaSiteIdForFilter, DimensionIdForFilter, newValue);
                await _controller.OnGlobalInternalMaterialConstraintSummaryEdited(globalMaterialBinAllocationConstraintSummaryArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.BinAllocation);

                // Updates the data for all rows by taking the Minimum, Maximum and NumberUsed values
                foreach (var dr in Materials.Where(x => x.SiteId == FormulaSiteIdForFilter && x.IsSummary))
                {
                    // Every summary row of the active site keeps its own copy of the constraint
                    // data, so each one is updated to keep the decorators consistent. For example,
                    // setting Maximum to 5 on constraint 12 sets Maximum = 5 in entry 12 of each
                    // of those rows. Other row types change nothing here.
                    var summary = dr.SummaryRelatedDataById[constraintId];

                    switch (row.RowType)
                    {
                        case CombConstraintFieldType.Minimum:
                            summary.Minimum = newValue;
                            break;
                        case CombConstraintFieldType.Maximum:
                            summary.Maximum = newValue;
                            break;
                    }
                }
            }
            #endregion On Summary Edited
        }
        #endregion Cell Changed/Edited

        /// <summary>
        /// A full rebuild follows so the new column appears.
        /// </summary>
        public async Task OnAddAllocation()
        {
            // Creates a Bin Allocation constraint based on what site is active
            await _controller.AddMaterialAllocation(FormulaSiteIdForFilter, DimensionIdForFilter);
            await InitializeMaterials();
        }

        /// <summary>
        /// Removes the constraint behind the clicked header, then rebuilds so its column
        /// disappears.
        /// </summary>
        private async Task OnRemoveBinAllocation(int id)
        {
            await _controller.RemoveMaterialAllocation(id, FormulaSiteIdForFilter, DimensionIdForFilter);
            await InitializeMaterials();
        }
    }
}
