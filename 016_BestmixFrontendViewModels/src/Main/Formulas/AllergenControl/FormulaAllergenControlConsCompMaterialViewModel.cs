#nullable enable
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.AllergenControl
{
    using System.Collections.Generic;
    using System.Linq;
    using Norrorel.Framework.Frontend.Classes.Grid;
    using Norrorel.Framework.Frontend.ViewModels.Base;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.UserSettings.Controls;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.Dtos.AllergenControl;
    using Bestmix.Domain.Dtos.Formulas;
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.TranslateTokens;
    using Dtos.Formulas;

    /// <summary>
    /// Represents the view model for displaying and managing allergen control information related to consolidated composition at the material level within a
    /// formula.
    /// </summary>
    /// <remarks>This view model provides properties and methods for interacting with both the consolidated
    /// composition and allergen grids, enabling UI components to display and filter data according to material selection
    /// and allergen control settings. It is designed for scenarios where users need to review, analyze, or modify
    /// allergen control data in the context of a formula.</remarks>
    public class FormulaAllergenControlConsCompMaterialViewModel : ViewModelBase
    {
        private bool _reloadData;
        private List<AllergenControlConsCompAllergenValue>? _allergenControlValues;
        private readonly ConsolidatedCompositionRow? _selectedItem;
        private readonly int _compositionDecimals;

        /// <summary>
        /// Gets the recipe or formula entity associated with the current context.
        /// </summary>
        public RecipeBase Entity
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the header that displays allergen information for the current context.
        /// </summary>
        public NorrorelTranslateToken AllergensHeader
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the grid context used for displaying and managing consolidated composition rows.
        /// </summary>
        public NorrorelGridContext<ConsolidatedCompositionRow> ConsolidatedCompositionContext
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the grid context that provides access to allergen information for the current context.
        /// </summary>
        public NorrorelGridContext<AllergenValue> AllergensContext
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the user setting control used to configure the layout for allergen control consolidated composition material.
        /// </summary>
        public ControlUserSetting LayoutControlUserSetting
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Initializes a new instance of the FormulaAllergenControlConsCompMaterialViewModel class using the specified recipe data,
        /// consolidated composition, and compositional precision.
        /// </summary>
        /// <param name="entity">The recipe or formula entity containing ingredient and allergen data to be displayed in the view model.</param>
        /// <param name="consolidatedCompositionTabData">The data structures used to configure the consolidated composition grids and filters for ingredient analysis.</param>
        /// <param name="allergenControlValues">A list of allergen control values per ingredient.</param>
        /// <param name="compositionDecimals">The number of decimal places to use when displaying compositional values.</param>
        public FormulaAllergenControlConsCompMaterialViewModel(RecipeBase entity,
            FormulaAllergenControlConsolidatedCompositionTabData consolidatedCompositionTabData,
            List<AllergenControlConsCompAllergenValue>? allergenControlValues, int compositionDecimals)
        {
            Entity = entity;
            // The layout setting is stored under the user-setting category of the entity's mapped
            // domain type, so each kind of recipe keeps its own layout.
            var userSettingKey = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_AllergenControlConsolidatedComposition_MaterialView_Layout.Name);
            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);
            _allergenControlValues = allergenControlValues;
            // This selection is kept for the lifetime of the view model and is reapplied every
            // time the composition grid is rebuilt, including rebuilds from UpdateEntity.
            _selectedItem = consolidatedCompositionTabData.SelectedConsolidatedCompositionRow;
            _compositionDecimals = compositionDecimals;
            CreateConsolidatedCompositionContext(consolidatedCompositionTabData.DynamicConsolidatedCompositionRows, consolidatedCompositionTabData.DynamicConsolidatedCompositionFilter);
            CreateAllergensContext(consolidatedCompositionTabData.DynamicAllergensFilter, consolidatedCompositionTabData.DynamicAllergensSequencer);
            // The grids are built but not yet filled with allergen values; the first activation
            // performs the initial load through ReloadData.
            _reloadData = true;

        }

        /// <summary>
        /// Performs any asynchronous operations required when the view becomes active.
        /// </summary>
        /// <remarks>Reloads the data when it was invalidated while the view was inactive.</remarks>
        /// <returns>A task that represents the asynchronous activation operation.</returns>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            if (_reloadData)
                await ReloadData();
        }

        /// <summary>
        /// Updates the entity used by the view model and refreshes data grids with the specified recipe information.
        /// </summary>
        /// <remarks>This method triggers re-creation of consolidated composition and allergens grid contexts
        /// based on the current filters and sequencers of the existing grids. Use this method when switching the active entity
        /// to ensure all grids and collections reflect the correct data for the new recipe.</remarks>
        /// <param name="entity">The recipe entity to assign to the view model. The entity must not be null.</param>
        public void UpdateEntity(RecipeBase entity)
        {
            Entity = entity;
            // The existing grids' row, filter and sequencer expressions are carried over, so only
            // the entity and the columns that depend on it change; the null-conditionals cover a
            // grid that was never created.
            var dynamicRows = ConsolidatedCompositionContext?.DynamicItems;
            var dynamicFilter = ConsolidatedCompositionContext?.DynamicFixedFilter;
            CreateConsolidatedCompositionContext(dynamicRows, dynamicFilter);

            var dynamicFilterAllergens = AllergensContext?.DynamicFixedFilter;
            var dynamicSequencerAllergens = AllergensContext?.DynamicSequencer;
            CreateAllergensContext(dynamicFilterAllergens, dynamicSequencerAllergens);
        }

        /// <summary>
        /// Asynchronously invalidates the current allergen control state using the specified allergen values and reloads
        /// data if the view is active.
        /// </summary>
        /// <remarks>If the view is active, this method immediately reloads relevant data to reflect the new
        /// allergen control state. Otherwise, it sets a flag so that data is reloaded the next time the view becomes
        /// active. This method is typically used to refresh the view in response to changes in allergen control
        /// settings.</remarks>
        /// <param name="allergenControlValues">A list of allergen control values to apply. Can be null.</param>
        /// <returns>A task that represents the asynchronous invalidation operation.</returns>
        public async Task Invalidate(List<AllergenControlConsCompAllergenValue>? allergenControlValues)
        {
            // The new values are stored even when the view is inactive, so the deferred reload
            // uses the latest list and not the one that was current when the view was hidden.
            _allergenControlValues = allergenControlValues;
            // An inactive view only records that its data is stale; OnActivated performs the
            // reload, so hidden views do no grid work.
            if (IsActive)
                await ReloadData();
            else
                _reloadData = true;

        }

        /// <summary>
        /// Asynchronously reloads all data required for consolidated composition grids.
        /// </summary>
        /// <returns>A task that represents the asynchronous reload operation.</returns>
        public async Task ReloadData()
        {
            // The flag is cleared first, so an Invalidate that arrives during the reload sets it
            // again and is not lost.
            _reloadData = false;
            ConsolidatedCompositionRow? selectedItem = ConsolidatedCompositionContext?.SelectedItem;
            if (selectedItem == null && ConsolidatedCompositionContext != null)
            {
                // With nothing selected, the first row of the current dynamic rows is picked and
                // pushed into the grid, so the allergen grid always shows a material when the list
                // is not empty; on an empty list the selection stays null and SelectMaterial
                // leaves the allergen grid as it is.
                selectedItem = ConsolidatedCompositionContext.DynamicItems?.Compile().Invoke().FirstOrDefault();
                ConsolidatedCompositionContext.SelectedItem = selectedItem;
            }
            await SelectMaterial(selectedItem);
            // The composition grid is refreshed only after the allergen values have been attached
            // for the selected material, so both grids show the same state.
            ConsolidatedCompositionContext!.RefreshData();
        }

        /// <summary>
        /// Configures and initializes the grid context for consolidated composition material with the specified
        /// dynamic rows and filter.
        /// </summary>
        /// <remarks>This method sets up grid columns for general ingredient properties and composition amounts
        /// according to the formula's composition display type. Use this method to prepare the grid
        /// context before displaying or interacting with consolidated composition data.</remarks>
        /// <param name="dynamicRows">An expression that provides a collection of consolidated composition rows to be displayed in the grid.</param>
        /// <param name="dynamicFilter">An expression that defines the dynamic filter to apply to the consolidated composition grid.</param>
        private void CreateConsolidatedCompositionContext(
            System.Linq.Expressions.Expression<System.Func<IEnumerable<ConsolidatedCompositionRow>>>? dynamicRows,
            System.Linq.Expressions.Expression<System.Func<Norrorel.Framework.DynamicQueries.INorrorelFilter>>? dynamicFilter)
        {

            ApplicationSettings applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            NorrorelGridContext<ConsolidatedCompositionRow> gridContext = new NorrorelGridContext<ConsolidatedCompositionRow>();

            // General Ingredient Properties
            gridContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);
            // The status column exists only when statuses are in use, so its saved layout applies
            // only in that case.
            if (applicationSettings.UseStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }

            // Composition amounts
            WorkingDataSet workingDataSet = new WorkingDataSet(ClientContext);
            // Without a unit system or composition unit, the caption receives an empty unit
            // instead of failing.
            string unit = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            gridContext.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Unit.WithParams(unit), x => x.VisualAmountAbsolute, false, _compositionDecimals);
            // The casts to Formula require that Entity is a Formula, and any other RecipeBase
            // throws here. The percentage column is captioned as batch when the display type is
            // OnBatchWeight, while its value still comes from VisualAmountPercentage.
            var useOnBatchWeight = ((Formula)Entity).CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
            gridContext.AddFieldNumeric(useOnBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.VisualAmountPercentage, false, _compositionDecimals);

            // User settings
            NorrorelUserSettingKey userSettingKey = ((Formula)Entity).HasAbsoluteComposition ? UserSettingKey.Formula_AllergenControlConsolidatedComposition_MaterialView_AbsoluteCompositionGrid : UserSettingKey.Formula_AllergenControlConsolidatedComposition_MaterialView_PercentageCompositionGrid;
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);
            gridContext.DynamicItems = dynamicRows;
            gridContext.DynamicFixedFilter = dynamicFilter;
            // Every change of selection in the composition grid refills the allergen columns for
            // the new material.
            gridContext.SelectedItemChanged = SelectMaterial;
            // The grid starts with no selection other than the initial row passed to the
            // constructor, if there is one.
            gridContext.SelectedItems.Clear();
            if (_selectedItem != null)
            {
                gridContext.SelectedItems.Add(_selectedItem);
                gridContext.SelectedItem = _selectedItem;
            }

            ConsolidatedCompositionContext = gridContext;
        }

        /// <summary>
        /// Updates the displayed allergen information based on the specified consolidated composition row.
        /// </summary>
        /// <remarks>If the specified row is not null, the allergen grid and header are refreshed to reflect
        /// allergens present in the selected row. Allergen values are also updated according to the available allergen
        /// control data, if present. After updating, the grid is refreshed to display the new selection.</remarks>
        /// <param name="arg">The consolidated composition row to select. Allergen information is updated based on this row. If null,
        /// nothing is updated.</param>
        private async Task SelectMaterial(ConsolidatedCompositionRow? arg)
        {
            if (arg != null)
            {
                AllergensHeader = NorrorelTranslateToken.FromText(arg.Ingredient.Code + " - " + arg.Ingredient.DescriptionOrNoDescription);
                // When no allergen control values are loaded at all, the rows keep whatever values
                // they already hold and only the header changes.
                if (_allergenControlValues != null)
                {
                    // Only the first entry with a matching ingredient id is used, so duplicates in
                    // the list after the first are ignored.
                    AllergenControlConsCompAllergenValue? actValue = _allergenControlValues.FirstOrDefault(x => x.IngredientId == arg.MaterialId);
                    // A material without allergen control data gets an empty allergen set, so
                    // every allergen row below is reset to null instead of keeping the previous
                    // material's values.
                    if (actValue == null)
                    {
                        actValue = new AllergenControlConsCompAllergenValue
                        {
                            Allergens = []
                        };
                    }

                    // ToDictionary throws on a duplicate AllergenId within one ingredient, so each
                    // allergen may appear only once per ingredient.
                    Dictionary<int, AllergenControlAllergenValue> acpVAlues =
                        actValue.Allergens.ToDictionary(x => x.AllergenId, x => x);
                    
                    // The values are written onto the AllergenValue objects of the entity itself,
                    // so they stay attached until the next selection overwrites them.
                    foreach (var value in AllergensContext.DynamicItems!.Compile()())
                    {
                        // On a miss TryGetValue yields null, which clears the value of an allergen
                        // that the material does not carry.
                        acpVAlues.TryGetValue(value.AllergenId, out AllergenControlAllergenValue? acpValue);
                        value.AllergenControlAllergenValue = acpValue;
                    }
                }

                // This completes synchronously; the Task signature lets the method be used as the
                // grid's SelectedItemChanged callback.
                await Task.CompletedTask;
                AllergensContext.RefreshData();
            }
        }

        /// <summary>
        /// Creates and configures the allergens data grid context using the specified dynamic filter and sequencer.
        /// </summary>
        /// <param name="dynamicAllergensFilter">An expression that returns a dynamic filter to apply to the allergens grid. Can be null to indicate no additional filtering.</param>
        /// <param name="dynamicAllergensSequencer">An expression that returns a dynamic sequencer to define the initial sorting order of the allergens grid. Can be null
        /// to indicate default sorting.</param>
        private void CreateAllergensContext(System.Linq.Expressions.Expression<System.Func<Norrorel.Framework.DynamicQueries.INorrorelFilter>>? dynamicAllergensFilter,
            System.Linq.Expressions.Expression<System.Func<Norrorel.Framework.DynamicQueries.INorrorelSequencer>>? dynamicAllergensSequencer)
        {
            NorrorelGridContext<AllergenValue> gridContext = new NorrorelGridContext<AllergenValue>();

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Allergen.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Allergen.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Allergen.ExtendedDescriptionText).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Allergen.Unit.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_CalculatedStatus, x => x.DisplayCalculatedStatus.TranslateToken.TokenTranslatedValue).WithDecorator(AllergenValueDecorator);
            // These columns read through AllergenControlAllergenValue, which is null for allergens
            // that the selected material does not carry.
            gridContext.AddFieldLabel(BestmixToken.Field_Present, x => x.AllergenControlAllergenValue.Present);
            gridContext.AddFieldLabel(BestmixToken.Field_CrossContamination, x => x.AllergenControlAllergenValue.CrossContamination);

            // All columns added so far go into an unnamed first band, so the two banded groups
            // below line up beside them. This must happen before the banded numeric fields are
            // added, or those would be moved into the empty band too.
            gridContext.GridBands = [];
            NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken);
            gridContext.GridFields.ForEach(x => x.Band = emptyBand);
            gridContext.GridBands.Add(emptyBand);

            NorrorelGridBand acValueBand = new NorrorelGridBand(NorrorelTranslateToken.Field_Value);
            // In the value band, the ingredient's own value, the recipe concentration and the
            // material's absolute and percentage contribution appear side by side.
            gridContext.AddFieldNumeric(BestmixToken.Field_Ingredient, x => x.AllergenControlAllergenValue.DisplayValue, false, _compositionDecimals).WithBand(acValueBand);
            gridContext.AddFieldNumeric(BestmixToken.Field_Recipe, x => x.DisplayConcentrationValue, false, _compositionDecimals).WithBand(acValueBand);
            gridContext.AddFieldNumeric(BestmixToken.Field_ContributionAbsolute, x => x.AllergenControlAllergenValue.DisplayValueContributionAbsolute, false, _compositionDecimals).WithBand(acValueBand);
            gridContext.AddFieldNumeric(BestmixToken.Field_ContributionPercentage, x => x.AllergenControlAllergenValue.ValueContributionPercentage, false, _compositionDecimals).WithBand(acValueBand);
            gridContext.GridBands.Add(acValueBand);

            // This band mirrors the value band for maximum cross-contamination: ingredient value,
            // recipe value and the material's contributions.
            NorrorelGridBand ccValueBand = new NorrorelGridBand(BestmixToken.Field_MaxCcValue);
            gridContext.AddFieldNumeric(BestmixToken.Field_Ingredient, x => x.AllergenControlAllergenValue.DisplayMaxCcValue, false, _compositionDecimals).WithBand(ccValueBand);
            gridContext.AddFieldNumeric(BestmixToken.Field_Recipe, x => x.DisplayMaxCcValue, false, _compositionDecimals).WithBand(ccValueBand);
            gridContext.AddFieldNumeric(BestmixToken.Field_ContributionAbsolute, x => x.AllergenControlAllergenValue.DisplayMaxCcValueContributionAbsolute, false, _compositionDecimals).WithBand(ccValueBand);
            gridContext.AddFieldNumeric(BestmixToken.Field_ContributionPercentage, x => x.AllergenControlAllergenValue.MaxCcValueContributionPercentage, false, _compositionDecimals).WithBand(ccValueBand);
            gridContext.GridBands.Add(ccValueBand);

            // The lambda reads Entity each time it runs, so after UpdateEntity the rows come from
            // the new entity without a rebuild.
            gridContext.DynamicItems = () => Entity.AllergenValues;
            gridContext.DynamicSequencer = dynamicAllergensSequencer;
            // The allergen grid uses a single layout key, unlike the composition grid, whose key
            // depends on the composition type.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_AllergenControlConsolidatedComposition_MaterialView_AllergensGrid);
            gridContext.DynamicFixedFilter = dynamicAllergensFilter;
            AllergensContext = gridContext;
        }

        /// <summary>
        /// Provides a decorator for an allergen value grid cell, indicating when the status is calculated based on an
        /// equation.
        /// </summary>
        /// <remarks>This method is typically used in grid rendering scenarios to visually distinguish
        /// allergen values that are determined by equations from those set manually. The returned decoration includes an
        /// image and tooltip when the status is calculated.</remarks>
        /// <param name="row">The grid cell value containing the allergen value data to evaluate for decoration. Cannot be null.</param>
        /// <returns>An NorrorelGridCellDecoration that specifies the appearance of the grid cell. If the allergen value's status
        /// was calculated using an equation, the decoration includes a special image and tooltip; otherwise, the cell uses
        /// a transparent color with no special image or tooltip.</returns>
        private NorrorelGridCellDecoration AllergenValueDecorator(RowCellValue row)
        {
            // The cast assumes this decorator is attached only to the allergen grid, whose rows
            // are AllergenValue.
            AllergenValue allergenValue = (AllergenValue)row.CurrentRow;
            // Only a status that came from an equation gets the icon and tooltip; every other cell
            // gets a transparent background and no icon.
            if (allergenValue.CalculatedStatusNameFromEquation == null)
            {
                return new NorrorelGridCellDecoration(NorrorelColor.Transparent);
            }
            return new NorrorelGridCellDecoration(NorrorelColor.Transparent, BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation);
        }
    }
}
