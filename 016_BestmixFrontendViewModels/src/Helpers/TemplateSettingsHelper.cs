/*
 * Builds editable grid contexts for template settings and turns stored settings back into template
 * setting lists. The settings cover which form fields appear on new and edit forms and which are
 * mandatory, which composition and analysis grid columns are shown, and which tabs are available
 * and which is the default. Each pair of Create overloads has a generic one that converts a
 * settings collection into rows through FromSettings and a list-based one that defines the
 * columns, attaches the user settings and sets a fixed filter. Feature flags from the
 * PermissionSet hide rows by adding NotEqual filters on the key name, joined with And. Checkbox
 * handlers change the shared row objects in place, and the Get methods project a settings
 * collection into form or grid template settings.
 */
using Bestmix.Domain.Attributes;
using Norrorel.Framework.NorrorelEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Norrorel.Framework.Extensions;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Holds no fields: every method works only on its arguments, and the checkbox handlers keep
    /// state only through the rows and lists captured in their closures.
    /// </summary>
    public static class TemplateSettingsHelper
    {
        /// <summary>
        /// Converts the stored settings into rows for the given domain type and subtype, letting
        /// the optional override provider adjust them, then hands the rows to the list-based
        /// overload. Domain type, subtype and provider are not passed on, so they only affect how
        /// the rows are created.
        /// </summary>
        public static NorrorelGridContext<FormPropertySettingRow> CreateFieldConfigurationSettingsGridContext<TFormFieldKey>(
            FormPropertySettingCollection formPropertySettings, IControlUserSetting controlUserSetting,
            PermissionSet permissionSet, NorrorelDomainType domainType = null, NorrorelDomainSubType subType = null,
            bool hasCreate = true, NorrorelFilter<FormPropertySettingRow> customFilter = null,
            IRuntimeFormFieldSettingOverrideProvider runtimeOverrideProvider = null)
            where TFormFieldKey : BestmixFormFieldKey
        {
            // Build FormPropertySettingRow objects using FromSettings
            List<FormPropertySettingRow> formPropertySettingRows =
                FormPropertySettingRow.FromSettings<TFormFieldKey>(formPropertySettings, domainType, subType, runtimeOverrideProvider);

            return CreateFieldConfigurationSettingsGridContext(formPropertySettingRows, controlUserSetting, permissionSet, hasCreate,
                                                               customFilter);
        }

        /// <summary>
        /// Builds a grid with a field label column and checkbox columns for edit availability and
        /// mandatory, plus new-form availability when hasCreate is true. The same row list is both
        /// the grid's items and the lookup list given to the edit handlers, so changes to linked
        /// rows act on the objects being displayed.
        /// </summary>
        public static NorrorelGridContext<FormPropertySettingRow> CreateFieldConfigurationSettingsGridContext(
            List<FormPropertySettingRow> formPropertySettingRows, IControlUserSetting controlUserSetting,
            PermissionSet permissionSet, bool
            hasCreate = true, NorrorelFilter<FormPropertySettingRow> customFilter = null)
        {
            // Initialize the Grid Context
            NorrorelGridContext<FormPropertySettingRow>
                gridContext = new NorrorelGridContext<FormPropertySettingRow>();

            // Setting up the columns for the grid
            gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Key.DisplayToken.TokenTranslatedValue).WithIsSortable(false);
            // With hasCreate false the new-form column is not added at all, so SettingForNewEdited
            // is never wired for this grid.
            if (hasCreate)
            {
                // The cell is read-only for a row whose IsSettingReadOnlyForNew is true; checking
                // it runs SettingForNewEdited with the full row list so linked fields follow.
                gridContext.AddFieldCheckBox(BestmixToken.Field_AvailableCreateNewForm, x => x.Setting.IsVisibleNew, true,
                                             async o => await SettingForNewEdited(o, formPropertySettingRows)).WithIsSortable(false)
                     .WithDynamicIsReadonly<FormPropertySettingRow>(x => x.IsSettingReadOnlyForNew);
            }

            // Edit availability is present whatever hasCreate is; its read-only rule and
            // linked-row behaviour mirror the new-form column.
            gridContext.AddFieldCheckBox(BestmixToken.Field_AvailableEditForm, x => x.Setting.IsVisibleEdit, true,
                                         async o => await SettingForEditEdited(o, formPropertySettingRows)).WithIsSortable(false)
                       .WithDynamicIsReadonly<FormPropertySettingRow>(x => x.IsSettingReadOnlyForEdit);
            // Checking mandatory also sets visibility through UserMandatoryEdited; unchecking
            // leaves visibility as it was.
            gridContext.AddFieldCheckBox(BestmixToken.Field_Mandatory, x => x.Setting.IsUserMandatory, true,
                                         async o => await UserMandatoryEdited(o, formPropertySettingRows)).WithIsSortable(false)
                       .WithDynamicIsReadonly<FormPropertySettingRow>(x => x.IsMandatoryReadonly);
            // Items is the caller's list itself, so the handlers' in-place changes are what the
            // grid shows and what the caller reads back afterwards.
            gridContext.Items = formPropertySettingRows;

            // Setting up the settings for the grid
            gridContext.UserSettings = controlUserSetting;

            // Setting up the filter for the grid
            List<INorrorelFilter> filters = new List<INorrorelFilter>();
            // A custom filter is ANDed with the feature exclusions below rather than replaced by
            // them.
            if (customFilter != null)
            {
                filters.Add(customFilter);
            }

            // Feature flags are read once here and baked into the filter, so the grid does not
            // react to permission changes after it is created.
            bool hasEvaporationFeature
                = permissionSet.HasFeature(BestmixFeature.Evaporation);
            bool hasUsingProductsFeature
                = permissionSet.HasFeature(BestmixFeature.UseProducts);

            if (!hasEvaporationFeature)
            {
                // Matching is by key name: any row whose key name equals the evaporation method
                // key's name is hidden.
                filters.Add(new NorrorelFilter<FormPropertySettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                    FormulaFormFieldKey.EvaporationMethod.Name));
            }

            if (!hasUsingProductsFeature)
            {
                filters.Add(new NorrorelFilter<FormPropertySettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                    FormulaProjectFormFieldKey.CompareWithProduction.Name));
            }

            // When there is no custom filter and both features are present the list stays empty
            // and FixedFilter is not assigned. Example: no custom filter, evaporation missing,
            // products present gives a one-operand And that only hides the evaporation method row.
            if (filters.Any())
            { 
                gridContext.FixedFilter = new NorrorelFilter<FormPropertySettingRow>(NorrorelBooleanOperator.And, filters.ToArray());
            }

            return gridContext;
        }

        // Handler for AvailableForNew checkbox change
        private static async Task SettingForNewEdited(RowCellValue arg, List<FormPropertySettingRow> rows)
        {
            // Completes synchronously; the await only satisfies the async signature the checkbox
            // callback expects. The cast below assumes the cell value is a boxed bool and throws
            // if it is anything else.
            await Task.CompletedTask;
            bool isChecked = (bool)arg.CellValue;
            // Only a check propagates; unchecking a field leaves its linked fields unchanged.
            // Example: if the row's key lists names A and B and only A has a row in the list, A
            // becomes visible on new forms and B is skipped.
            if (arg.CurrentRow is FormPropertySettingRow row && isChecked)
            {
                // Enable new field visibility also for selected fields which also change availability
                row.Key.AlsoApplyCheckedForFieldNames.ForEach(fn =>
                 {
                     // Lookup is by key name and takes the first match; a linked name with no row
                     // in this list is ignored.
                     FormPropertySettingRow rowToApply = rows.FirstOrDefault(r => r.Key.Name == fn);
                     if (rowToApply != null)
                     {
                         rowToApply.Setting.IsVisibleNew = true;
                     }
                 }
             );
            }
        }

        // Handler for AvailableForEdit checkbox change
        private static async Task SettingForEditEdited(RowCellValue arg, List<FormPropertySettingRow> rows)
        {
            // Mirrors SettingForNewEdited for the edit form: a check makes every linked row found
            // in the list visible on edit forms, and unchecking changes nothing.
            await Task.CompletedTask;
            bool isChecked = (bool)arg.CellValue;
            if (arg.CurrentRow is FormPropertySettingRow row && isChecked)
            {
                // Enable new field visibility also for selected fields which also change availability
                row.Key.AlsoApplyCheckedForFieldNames.ForEach(fn =>
                {
                    // Links are followed one level only; the linked row's own linked names are not
                    // visited.
                    FormPropertySettingRow rowToApply = rows.FirstOrDefault(r => r.Key.Name == fn);
                    if (rowToApply != null)
                    {
                        rowToApply.Setting.IsVisibleEdit = true;
                    }
                }
                );
            }
        }

        // Handler for UserMandatory checkbox change
        private static async Task UserMandatoryEdited(RowCellValue arg, List<FormPropertySettingRow> rows)
        {
            await Task.CompletedTask;
            // Rows of other types are ignored, and unchecking does nothing, so clearing mandatory
            // never changes a field's visibility.
            if (arg.CurrentRow is FormPropertySettingRow fpRow)
            {
                // A mandatory field is shown wherever its key allows it: each visibility flag
                // becomes true unless that form's availability is Disabled, in which case it
                // becomes false. Example: AvailabilityForNew Disabled and AvailabilityForEdit
                // anything else give IsVisibleNew false and IsVisibleEdit true.
                if ((bool)arg.CellValue)
                {
                    // Ensure visibility is enabled when mandatory is checked (equal to create/edit available)
                    fpRow.Setting.IsVisibleNew = fpRow.KeySetting.AvailabilityForNew != AvailabilitySetting.Disabled;
                    fpRow.Setting.IsVisibleEdit = fpRow.KeySetting.AvailabilityForEdit != AvailabilitySetting.Disabled;


                    // Enable new field visibility also for selected fields which also change mandatory
                    fpRow.Key.AlsoApplyCheckedForFieldNames.ForEach(fn =>
                        {
                            // Linked rows become mandatory and take their visibility from the
                            // edited row's KeySetting, not from their own.
                            FormPropertySettingRow rowToApply = rows.FirstOrDefault(r => r.Key.Name == fn);
                            if (rowToApply != null)
                            {
                                rowToApply.Setting.IsUserMandatory = true;
                                rowToApply.Setting.IsVisibleNew = fpRow.KeySetting.AvailabilityForNew != AvailabilitySetting.Disabled;
                                rowToApply.Setting.IsVisibleEdit = fpRow.KeySetting.AvailabilityForEdit != AvailabilitySetting.Disabled;
                            }
                        }
                    );
                }
            }
        }


        /// <summary>
        /// Converts the stored column settings into rows for the given key type and delegates with
        /// no custom filter.
        /// </summary>
        public static NorrorelGridContext<GridColumnSettingRow> CreateCompositionColumnsGridContext<TGridFieldKey>(GridColumnSettingCollection gridColumnSettings,
                                                                                               IControlUserSetting controlUserSetting, PermissionSet permissionSet)
            where TGridFieldKey : BestmixGridFieldKey
        {
            return CreateCompositionColumnsGridContext(GridColumnSettingRow.FromSettings<TGridFieldKey>(gridColumnSettings), controlUserSetting, permissionSet, null);
        }

        /// <summary>
        /// Builds a two-column grid of column name and availability over the caller's row list,
        /// hiding integer-optimization, evaporation and product columns when the user lacks the
        /// matching feature.
        /// </summary>
        public static NorrorelGridContext<GridColumnSettingRow> CreateCompositionColumnsGridContext(List<GridColumnSettingRow> gridColumnSettingRows,
                                                                                               IControlUserSetting controlUserSetting, PermissionSet permissionSet, NorrorelFilter<GridColumnSettingRow> customFilter = null)
        {
            // Initialize the Grid Context
            NorrorelGridContext<GridColumnSettingRow>
                gridContext = new NorrorelGridContext<GridColumnSettingRow>();

            // Setting up the columns for the grid
            gridContext.AddFieldLabel(BestmixToken.Field_Column, x => x.Key.DisplayValue).WithIsSortable(false);
            // The checkbox binds straight to IsVisible with no edit handler or read-only rule, so
            // every row's availability can be toggled.
            gridContext.AddFieldCheckBox(BestmixToken.Field_Available, x => x.Setting.IsVisible).WithIsSortable(false);
            gridContext.Items = gridColumnSettingRows;

            // Setting up the settings for the grid
            gridContext.UserSettings = controlUserSetting;

            bool hasIntegerOptimizationFeature = permissionSet.HasFeature(BestmixFeature.IntegerOptimization);
            bool hasEvaporationFeature = permissionSet.HasFeature(BestmixFeature.Evaporation);
            bool hasUsingProductsFeature = permissionSet.HasFeature(BestmixFeature.UseProducts);

            // The custom filter is stored first so it becomes the first operand when feature
            // filters are added below; when every feature is present it remains the only fixed
            // filter.
            if (customFilter != null)
            {
                gridContext.FixedFilter = customFilter;
            }
            // The combined filter is built only when at least one of the three features is
            // missing.
            if ((!hasIntegerOptimizationFeature) || (!hasEvaporationFeature) || (!hasUsingProductsFeature))
            {
                // Starts from the current FixedFilter so that a custom filter, when given, is kept
                // inside the And.
                List<INorrorelFilter> filters = new List<INorrorelFilter>() {gridContext.FixedFilter};

                // Without integer optimization, the production minimum, capacity and step value
                // columns are hidden for the formula, formula project and production order
                // material composition keys, nine exclusions in all.
                if (!hasIntegerOptimizationFeature)
                {
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaCompositionGridFieldKey.ProductionMinimum.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaCompositionGridFieldKey.Capacity.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaCompositionGridFieldKey.StepValue.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaProjectCompositionGridFieldKey.ProductionMinimum.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaProjectCompositionGridFieldKey.Capacity.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaProjectCompositionGridFieldKey.StepValue.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 ProductionOrderMaterialCompositionGridFieldKey.ProductionMinimum.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 ProductionOrderMaterialCompositionGridFieldKey.Capacity.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 ProductionOrderMaterialCompositionGridFieldKey.StepValue.Name));
                }

                // Only the formula composition's sub-recipe weight column depends on the
                // evaporation feature.
                if (!hasEvaporationFeature)
                {
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaCompositionGridFieldKey.WeightSubRecipe.Name));
                }

                // Without the products feature, six formula project columns are hidden: product,
                // product IW, product consumption and their difference columns.
                if (!hasUsingProductsFeature)
                {
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaProjectCompositionGridFieldKey.Product.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaProjectCompositionGridFieldKey.DiffProductPercentBatch.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaProjectCompositionGridFieldKey.ProductIW.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaProjectCompositionGridFieldKey.DiffProductIW.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaProjectCompositionGridFieldKey.ProductConsumption.Name));
                    filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                                 FormulaProjectCompositionGridFieldKey.DiffProductConsumption.Name));
                }

                // Example: no custom filter and only evaporation missing give an And of the
                // existing FixedFilter and one NotEqual on the sub-recipe weight key's name.
                gridContext.FixedFilter = new NorrorelFilter<GridColumnSettingRow>(NorrorelBooleanOperator.And, filters.ToArray());
            }

            return gridContext;
        }

        /// <summary>
        /// Delegates with no custom filter; addAvailableForConcentrate is passed through to decide
        /// whether the basis and concentrate columns appear.
        /// </summary>
        public static NorrorelGridContext<GridColumnSettingRow> CreateAnalysisColumnsGridContext<TGridFieldKey>(GridColumnSettingCollection gridColumnSettings,
                                                                                               IControlUserSetting controlUserSetting, bool addAvailableForConcentrate = false)
            where TGridFieldKey : BestmixGridFieldKey
        {
            return CreateAnalysisColumnsGridContext(GridColumnSettingRow.FromSettings<TGridFieldKey>(gridColumnSettings), controlUserSetting, addAvailableForConcentrate, null);
        }

        /// <summary>
        /// Builds the analysis column grid. Unlike the composition grid it takes no PermissionSet
        /// and applies no feature filter, only the optional custom filter.
        /// </summary>
        public static NorrorelGridContext<GridColumnSettingRow> CreateAnalysisColumnsGridContext(List<GridColumnSettingRow> gridColumnSettingRows,
                                                                                               IControlUserSetting controlUserSetting, bool addAvailableForConcentrate = false, NorrorelFilter<GridColumnSettingRow> customFilter = null)
        {
            // Initialize the Grid Context
            NorrorelGridContext<GridColumnSettingRow>
                gridContext = new NorrorelGridContext<GridColumnSettingRow>();

            // Setting up the columns for the grid
            gridContext.AddFieldLabel(BestmixToken.Field_Column, x => x.Key.DisplayValue).WithIsSortable(false);
            gridContext.AddFieldCheckBox(BestmixToken.Field_Available, x => x.Setting.IsVisible).WithIsSortable(false);
            // The basis and concentrate checkboxes share one per-row read-only rule,
            // IsReadOnlyRemark.
            if (addAvailableForConcentrate)
            {
                gridContext.AddFieldCheckBox(BestmixToken.Field_AvailableBasis, x => x.Setting.IsVisibleBasis).WithIsSortable(false)
                    .WithDynamicIsReadonly<GridColumnSettingRow>(x => x.IsReadOnlyRemark);
                gridContext.AddFieldCheckBox(BestmixToken.Field_AvailableConcentrate, x => x.Setting.IsVisibleConcentrate).WithIsSortable(false)
                    .WithDynamicIsReadonly<GridColumnSettingRow>(x => x.IsReadOnlyRemark);
            }
            gridContext.Items = gridColumnSettingRows;

            // Setting up the settings for the grid
            gridContext.UserSettings = controlUserSetting;

            // Without a custom filter FixedFilter is left as the new context created it.
            if (customFilter != null)
            {
                gridContext.FixedFilter = customFilter;
            }

            return gridContext;
        }

        /// <summary>
        /// Converts the tab settings into rows, passing null as the second FromSettings argument.
        /// The default-setting callback calls SetDefaultTab on the same collection with the chosen
        /// tab's key name.
        /// </summary>
        public static NorrorelGridContext<TabSettingRow> CreateTabsGridContext<TTabKey>(
            TabSettingCollection tabSettings, IControlUserSetting controlUserSetting, PermissionSet permissionSet,
            NorrorelFilter<TabSettingRow> customFilter = null)
            where TTabKey : BestmixTabKey
        {
            return CreateTabsGridContext(TabSettingRow.FromSettings<TTabKey>(tabSettings, null), (x) => tabSettings.SetDefaultTab(x.Key.Name),
                                         controlUserSetting, permissionSet, customFilter);
        }
        
        /// <summary>
        /// Builds the tab grid: a name label, an availability checkbox and a default checkbox, with
        /// items ordered by the key's display sequence. A fixed filter is always assigned; it hides
        /// tabs for features the user lacks, plus one rule tied to food or pet food.
        /// </summary>
        public static NorrorelGridContext<TabSettingRow> CreateTabsGridContext(List<TabSettingRow> tabSettingRows, Action<TabSettingRow> setDefault,
                                                                                    IControlUserSetting controlUserSetting, PermissionSet permissionSet, NorrorelFilter<TabSettingRow> customFilter = null)
        {
            // Initialize the Grid Context
            NorrorelGridContext<TabSettingRow> gridContext = new NorrorelGridContext<TabSettingRow>();

            // Setting up the columns for the grid
            gridContext.AddFieldLabel(BestmixToken.Field_Tab, x => x.Key.DisplayValue).WithIsSortable(false);
            // Availability is locked per row through IsReadOnly, but the default checkbox's
            // handler can still make such a tab visible.
            gridContext.AddFieldCheckBox(BestmixToken.Field_Available, x => x.Setting.IsVisible).WithIsSortable(false)
                .WithDynamicIsReadonly<TabSettingRow>(tab => tab.IsReadOnly);
            // The handler reacts only when both old and new values are bools and the change is
            // from unchecked to checked; unchecking the default does nothing here.
            gridContext.AddFieldCheckBox(BestmixToken.Field_Default, x => x.Setting.IsDefault, true, arg =>
                                         {
                                             if ((arg.OldCellValue is bool oldValue) && (arg.CellValue is bool newValue))
                                             {
                                                 if (!oldValue && newValue)
                                                 {
                                                     TabSettingRow row = (TabSettingRow) arg.CurrentRow;

                                                     // The setDefault callback decides which tab becomes
                                                     // default. The row is made visible only if it
                                                     // actually ended up default, so a tab made default
                                                     // through this edit is also available.
                                                     setDefault(row);
                                                     if (row.Setting.IsDefault)
                                                     {
                                                         row.Setting.IsVisible = true;
                                                     }
                                                 }
                                             }
                                             // Returns an already completed task because the
                                             // handler does no asynchronous work.
                                             return Task.CompletedTask;
                                         }).WithIsSortable(false).WithDynamicIsReadonly<TabSettingRow>(tab => tab.Key.IsDefaultReadOnly);
            // OrderBy is deferred, so the sequence is sorted each time the grid enumerates it and
            // reflects later changes to the same list.
            gridContext.Items = tabSettingRows.OrderBy(x => x.Key.DisplaySequence);

            // Setting up the settings for the grid
            gridContext.UserSettings = controlUserSetting;

            // All seven feature flags are read once, when the grid is created.
            bool hasEnzymeFeature = permissionSet.HasFeature(BestmixFeature.Enzymes);
            bool hasUsingProductsFeature
                = permissionSet.HasFeature(BestmixFeature.UseProducts);
            bool hasProductManagementFeature = permissionSet.HasFeature(BestmixFeature.ManageProducts);
            bool hasDeclarationFeature = permissionSet.HasFeature(BestmixFeature.UseDeclaration);
            bool hasGHSFeature = permissionSet.HasFeature(BestmixFeature.GHS);
            bool hasFeedFeature = permissionSet.HasFeature(BestmixFeature.Feed);
            bool hasFoodOrPetFoodFeature = permissionSet.HasFeature(BestmixFeature.FoodOrPetFood);

            if (customFilter != null)
            {
                gridContext.FixedFilter = customFilter;
            }

            // Unlike the other grids this list always exists and starts with the current
            // FixedFilter, so an And filter is assigned even when no exclusion is added.
            List<INorrorelFilter> filters = new List<INorrorelFilter>(){gridContext.FixedFilter};
            
            // Apply feature-based filtering
            if ((!hasEnzymeFeature) || (!hasUsingProductsFeature) || (!hasProductManagementFeature) || (!hasDeclarationFeature)
                || (!hasGHSFeature) || (!hasFeedFeature) || (!hasFoodOrPetFoodFeature))
            {
                // Each missing feature hides exactly one tab, matched by name; the tab keys come
                // from the ingredient, formula and customer tab key types.
                if (!hasEnzymeFeature)
                {
                    filters.Add(new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                    IngredientTabKey.EnzymeInformation.Name));
                }

                if (!hasUsingProductsFeature)
                {
                    filters.Add(new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                    FormulaTabKey.ProductMasters.Name));
                }

                if (!hasProductManagementFeature)
                {
                    filters.Add(new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                    FormulaTabKey.CommunicationStatus.Name));
                }

                if (!hasDeclarationFeature)
                {
                    filters.Add(new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                    IngredientTabKey.Declaration.Name));
                }

                if (!hasGHSFeature)
                {
                    filters.Add(new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                    IngredientTabKey.GHS.Name));
                }

                if (!hasFeedFeature)
                {
                    filters.Add(new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                    CustomerTabKey.Livestock.Name));
                }

                if (!hasFoodOrPetFoodFeature)
                {
                    filters.Add(new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                    FormulaTabKey.Servings.Name));
                }
            }

            // apply Food or petfood business Logic
            if (hasFoodOrPetFoodFeature)
            {
                // Food or pet food picks between two tabs. With the feature the customer's own
                // materials tab is hidden; without it the formula servings tab is hidden, so
                // exactly one of the two is always excluded.
                filters.Add(new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual,
                                                CustomerTabKey.OwnMaterials.Name));
            }

            // Example: custom filter F with only GHS missing gives And(F, name ≠ GHS, name ≠
            // OwnMaterials).
            gridContext.FixedFilter = new NorrorelFilter<TabSettingRow>(NorrorelBooleanOperator.And, filters.ToArray());

            return gridContext;
        }

        /// <summary>
        /// Creates the sub tabs grid context.(no logic with permissions)
        /// </summary>
        /// <returns>The sub tabs grid context.</returns>
        public static NorrorelGridContext<TabSettingRow> CreateSubTabsGridContext(
            Action<TabSettingRow> setDefault, Action<INorrorelGridContext, bool> determineCurrentEmptyStateCallback,
            IControlUserSetting controlUserSetting,
            Func<NorrorelMenuItemCollection> getContextMenuItems = null)
        {         
            // Initialize the Grid Context
            NorrorelGridContext<TabSettingRow> gridContext = new NorrorelGridContext<TabSettingRow>();

            // Setting up the columns for the grid
            gridContext.AddFieldLabel(BestmixToken.Field_Tab, x => x.Key.DisplayValue).WithIsSortable(false);
            // Column layout and default-tab behaviour match CreateTabsGridContext, but no Items,
            // ordering or fixed filter are set here; the rows are left for the caller to assign.
            gridContext.AddFieldCheckBox(BestmixToken.Field_Available, x => x.Setting.IsVisible).WithIsSortable(false)
                .WithDynamicIsReadonly<TabSettingRow>(tab => tab.IsReadOnly);
            gridContext.AddFieldCheckBox(BestmixToken.Field_Default, x => x.Setting.IsDefault, true, arg =>
                                         {
                                             if ((arg.OldCellValue is bool oldValue) && (arg.CellValue is bool newValue))
                                             {
                                                 if (!oldValue && newValue)
                                                 {
                                                     TabSettingRow row = (TabSettingRow) arg.CurrentRow;

                                                     setDefault(row);
                                                     if (row.Setting.IsDefault)
                                                     {
                                                         row.Setting.IsVisible = true;
                                                     }
                                                 }
                                             }
                                             return Task.CompletedTask;
                                         }).WithIsSortable(false).WithDynamicIsReadonly<TabSettingRow>(tab => tab.Key.IsDefaultReadOnly);

            // Setting up the settings for the grid
            gridContext.UserSettings = controlUserSetting;

            // Menu items are fetched once, at creation; later changes to what the callback would
            // return are not picked up.
            if (getContextMenuItems!=null)
            {
                gridContext.ContextMenuItems = getContextMenuItems();
            }

            // The caller's callback is handed to an empty-states manager built with all default
            // states, and that manager is attached to the grid.
            NorrorelGridControlEmptyStatesManager emptyStatesManager =
                NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(determineCurrentEmptyStateCallback);
            gridContext.WithEmptyStatesManager(emptyStatesManager);

            return gridContext;
        }

        /// <summary>
        /// The new and edit variants differ only in the visibility test they pass:
        /// IsPropertyVisibleForNew or IsPropertyVisibleForEdit of the collection.
        /// </summary>
        public static List<NorrorelFormTemplateSetting> GetFormTemplateSettingsForNew<TFormFieldKey>(
            FormPropertySettingCollection formPropertySettings, NorrorelDomainType domainType, NorrorelDomainSubType domainSubType = null) where TFormFieldKey : BestmixFormFieldKey
        {
            return GetFormTemplateSettings<TFormFieldKey>(formPropertySettings, x=>x.IsPropertyVisibleForNew, domainType, domainSubType);
        }

        public static List<NorrorelFormTemplateSetting> GetFormTemplateSettingsForEdit<TFormFieldKey>(
            FormPropertySettingCollection formPropertySettings, NorrorelDomainType domainType, NorrorelDomainSubType domainSubType = null) where TFormFieldKey : BestmixFormFieldKey
        {
            return GetFormTemplateSettings<TFormFieldKey>(formPropertySettings, x=>x.IsPropertyVisibleForEdit, domainType, domainSubType);
        }

        /// <summary>
        /// isVisibleFactory receives the collection and returns a visibility test bound to it; the
        /// test is created once and then used for every key.
        /// </summary>
        private static List<NorrorelFormTemplateSetting> GetFormTemplateSettings<TFormFieldKey>(FormPropertySettingCollection formPropertySettings, Func<FormPropertySettingCollection, Func<BestmixFormFieldKey, NorrorelDomainType, NorrorelDomainSubType, bool>> isVisibleFactory, NorrorelDomainType domainType,
            NorrorelDomainSubType domainSubType) where TFormFieldKey : BestmixFormFieldKey
        {
            // Candidate keys are all TFormFieldKey keys valid for the domain type and subtype; the
            // dictionary's attribute values are not used.
            Dictionary<TFormFieldKey, Bestmix.Domain.Attributes.FormFieldSettingAttribute>.KeyCollection    keys = BestmixFormFieldKey.GetAllForDomainType<TFormFieldKey>(domainType, domainSubType).Keys;
            List<NorrorelFormTemplateSetting> formTemplateSettings = new List<NorrorelFormTemplateSetting>();
            
            Func<BestmixFormFieldKey, NorrorelDomainType, NorrorelDomainSubType, bool> isVisibleFn = isVisibleFactory(formPropertySettings);

            foreach (var key in keys)
            {
                // Keys with no stored setting under their name are skipped, so the result can be
                // shorter than the key set. Mandatory is read from the collection for each key
                // that is included.
                if (formPropertySettings.GetByDomainKey(key.Name) != null)
                {
                    formTemplateSettings.Add(new NorrorelFormTemplateSetting(key)
                    {
                        IsAvailable = isVisibleFn(key, domainType, domainSubType),
                        IsMandatory = formPropertySettings.IsPropertyMandatory(key, domainType, domainSubType)
                    });
                }
            }

            return formTemplateSettings;
        }


        /// <summary>
        /// Walks the stored column settings in collection order and keeps those whose ColumnName
        /// resolves to a TGridFieldKey. Names that resolve to null are dropped, and availability
        /// copies IsVisible.
        /// </summary>
        public static List<NorrorelGridTemplateSetting> GetCompositionGridSettings<TGridFieldKey>(GridColumnSettingCollection compositionSettings) where TGridFieldKey : BestmixGridFieldKey
        {
            List<NorrorelGridTemplateSetting> gridColumnSettings = new List<NorrorelGridTemplateSetting>();
            foreach (var columnSetting in compositionSettings)
            {
                TGridFieldKey key =  NorrorelEnum.GetByName<TGridFieldKey>(columnSetting.ColumnName);
                if (key != null)
                {
                    gridColumnSettings.Add(new NorrorelGridTemplateSetting(key)
                    {
                        IsAvailable = columnSetting.IsVisible
                    });
                }
            }
            return gridColumnSettings;
        }

        /// <summary>
        /// Name resolution matches GetCompositionGridSettings, but availability depends on
        /// gridType: Total uses IsVisible, while Basis and Concentrate use their nullable flags.
        /// </summary>
        public static List<NorrorelGridTemplateSetting> GetAnalysisGridSettings<TGridFieldKey>(GridColumnSettingCollection gridColumnSettings, AnalysisGridType gridType) where TGridFieldKey : BestmixGridFieldKey
        {
            List<NorrorelGridTemplateSetting> gridColumnTemplateSettings = new List<NorrorelGridTemplateSetting>();
            foreach (var columnSetting in gridColumnSettings)
            {
                TGridFieldKey key =  NorrorelEnum.GetByName<TGridFieldKey>(columnSetting.ColumnName);
                if (key != null)
                {
                    NorrorelGridTemplateSetting setting = new NorrorelGridTemplateSetting(key);
                    switch (gridType)
                    {
                        case AnalysisGridType.Total:
                            setting.IsAvailable = columnSetting.IsVisible;
                            break;
                        case AnalysisGridType.Basis:
                            // A null flag counts as unavailable. Example: IsVisibleBasis null
                            // gives IsAvailable false, and true gives true.
                            setting.IsAvailable = columnSetting.IsVisibleBasis ?? false;
                            break;
                        case AnalysisGridType.Concentrate:
                            setting.IsAvailable = columnSetting.IsVisibleConcentrate ?? false;
                            break;
                        default:
                            // Reached only for values outside the enum's three members, such as an
                            // integer 3 cast to AnalysisGridType.
                            throw new ArgumentOutOfRangeException(nameof(gridType), gridType, null);
                    }
                    
                    gridColumnTemplateSettings.Add(setting);
                }
            }
            return gridColumnTemplateSettings;
        }

        /// <summary>
        /// Selects which visibility flag GetAnalysisGridSettings reads. Total is 0, and by implicit
        /// numbering Basis is 1 and Concentrate is 2.
        /// </summary>
        public enum AnalysisGridType
        {
            Total = 0,
            Basis,
            Concentrate
        }
    }
}
