/*
 * Drives the composition grid of a multiblend formula detail screen: it builds the grid columns,
 * the filter dropdown and the actions menu, shows a row collection handed in from outside, and
 * passes cell edits on to the formula-detail controller. The calls must come in order:
 * OnInitialized builds the grid context and menu once, InitializeComposition then supplies a
 * formula and its rows and sets Initialized, and Clear empties the rows and resets that flag.
 * Edits of constraint values, swing activity and constraint types each go to the controller inside
 * a ConditionalFormattingDisabler scope. The formula's composition display type picks, through a
 * FormulaTranslatedEnumHelper that is replaced when that type changes, the header tokens and
 * constraint-type lookup items. User settings supply decimals, filter choices and whether the tree
 * opens expanded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Newtonsoft.Json;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail
{
    public sealed class MultiblendFormulaCompositionControlViewModel : ViewModelBase, IMultiblendFormulaCompositionControlViewModel
    {
        private readonly IMultiblendFormulaDetailController _controller;
        private readonly NorrorelUserSettingKey _compositionGridSettingKey;
        private readonly NorrorelUserSettingKey _materialsFilterSettingKey;
        private readonly NorrorelUserSettingKey _availabilityFilterSettingKey;
        /// <summary>
        /// Applied to the grid context at the end of BuildCompositionGridContext, after its user
        /// setting is attached.
        /// </summary>
        private readonly List<NorrorelGridTemplateSetting> _compositionGridTemplateSettings;
        /// <summary>
        /// The show flags are fixed at construction and only decide which columns
        /// BuildCompositionGridContext adds, so they take effect once, when the grid context is
        /// built.
        /// </summary>
        private readonly bool _showCompareWithProductionColumns;
        private readonly bool _showCompareWithPreviousSolutionColumns;
        private readonly bool _showSwingConstraintsColumns;
        private readonly bool _showSwingActiveColumn;
        private readonly bool _showRootMinMaxColumns;
        /// <summary>
        /// Sets whether the root minimum and maximum columns accept edits at all; even when true,
        /// each row can still lock its cell through IsRootMinimumReadonly or IsRootMaximumReadonly.
        /// </summary>
        private readonly bool _rootMinMaxEditable;

        /// <summary>
        /// Used here only to read the unit system for the composition unit description.
        /// </summary>
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Header tokens for the weight columns; those built with WithParams get the unit
        /// description as their parameter, so the unit shows in the header.
        /// </summary>
        private readonly NorrorelTranslateToken _weightToken;
        private readonly NorrorelTranslateToken _previousSolutionWeightToken;
        private readonly NorrorelTranslateToken _weightTokenForLinkedProduct;
        private readonly NorrorelTranslateToken _weightTokenForLinkedProductDiff;
        private readonly NorrorelTranslateToken _weightTokenForPreviousSolutionDiff;
        /// <summary>
        /// Grid field keys given to the weight columns through WithFieldKey, in place of the keys
        /// their header tokens would give.
        /// </summary>
        private readonly FormulaProjectCompositionGridFieldKey _weightGridFieldKey;
        private readonly FormulaProjectCompositionGridFieldKey _weightGridFieldKeyForLinkedProduct;
        private readonly FormulaProjectCompositionGridFieldKey _weightGridFieldKeyForLinkedProductDiff;
        private readonly FormulaProjectCompositionGridFieldKey _weightGridFieldKeyForPreviousSolution;
        private readonly FormulaProjectCompositionGridFieldKey _weightGridFieldKeyForPreviousSolutionDiff;
        private readonly string _unitDescription;
        /// <summary>
        /// Decimals for composition amounts and constraint columns; the next field holds decimals
        /// for consumption and previous-solution comparison columns.
        /// </summary>
        private readonly int _compositionDecimals;
        private readonly int _comsumptionDecimals;
        /// <summary>
        /// Not readonly, because OnAfterApplySwingConstraintsSettingChanged replaces it;
        /// MaterialRestrictionsDecorator reads it each time a cell is decorated.
        /// </summary>
        private bool _calculateWithSwingConstraints;

        public MultiblendFormulaCompositionControlViewModel(
            IMultiblendFormulaDetailController formulaDetailController,
            NorrorelUserSettingKey compositionGridSettingKey, NorrorelUserSettingKey materialsFilterSettingKey,
            NorrorelUserSettingKey availabilityFilterSettingKey,
            List<NorrorelGridTemplateSetting> compositionGridTemplateSettings, bool showCompareWithProductionColumns,
            bool showCompareWithPreviousSolutionColumns, bool showSwingConstraintsColumns, bool showSwingActiveColumn,
            bool calculateWithSwingConstraints, bool showRootMinMaxColumns, bool rootMinMaxEditable)
        {
            _controller = formulaDetailController;
            _compositionGridSettingKey = compositionGridSettingKey;
            _materialsFilterSettingKey = materialsFilterSettingKey;
            _availabilityFilterSettingKey = availabilityFilterSettingKey;
            _compositionGridTemplateSettings = compositionGridTemplateSettings;
            _showCompareWithProductionColumns = showCompareWithProductionColumns;
            _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
            _showSwingConstraintsColumns = showSwingConstraintsColumns;
            _showSwingActiveColumn = showSwingActiveColumn;
            _calculateWithSwingConstraints = calculateWithSwingConstraints;
            _showRootMinMaxColumns = showRootMinMaxColumns;
            _rootMinMaxEditable = rootMinMaxEditable;

            _wds = new WorkingDataSet(ClientContext);
            _weightToken = BestmixToken.Field_IngoingWeight_Unit;
            _previousSolutionWeightToken = BestmixToken.Field_IW_Unit;
            _weightTokenForLinkedProduct = BestmixToken.Field_ProductIW;
            _weightTokenForLinkedProductDiff = BestmixToken.Field_DiffProductIW;
            _weightTokenForPreviousSolutionDiff = BestmixToken.Field_Diff_IngoingWeight_Unit;
            _weightGridFieldKey = FormulaProjectCompositionGridFieldKey.IngoingWeightUnitAbs;
            _weightGridFieldKeyForLinkedProduct = FormulaProjectCompositionGridFieldKey.ProductIW;
            _weightGridFieldKeyForLinkedProductDiff = FormulaProjectCompositionGridFieldKey.DiffProductIW;
            _weightGridFieldKeyForPreviousSolution = FormulaProjectCompositionGridFieldKey.PreviousSolutionIngoingWeight;
            _weightGridFieldKeyForPreviousSolutionDiff =
                FormulaProjectCompositionGridFieldKey.PreviousSolutionDiffIngoingWeight;
            // Falls back to an empty string when the unit system, its composition unit or the
            // description is null, so header parameters are never null.
            _unitDescription = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            // The setting is stored as JSON; a missing key gives 4 decimals, while a stored "2"
            // parses to 2.
            string compositionDecimalsSetting = UserSettingsService.Data.GetValueForKey(
                UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            _compositionDecimals = compositionDecimalsSetting == null
                ? 4
                : compositionDecimalsSetting.FromJson<int>();

            string consumptionDecimalsSetting = UserSettingsService.Data.GetValueForKey(
                UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            // Same rule as composition decimals: a missing consumption setting means 4 decimals.
            _comsumptionDecimals = consumptionDecimalsSetting == null
                ? 4
                : consumptionDecimalsSetting.FromJson<int>();
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

        /// <summary>
        /// True from the end of InitializeComposition until Clear; filter handlers, menu commands
        /// and ClearPreviousSolution check it, because Composition is null before the first load.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Set by ChangeRecipe; its Model.TypedId and RecipeId are read by every edit handler, so
        /// those handlers rely on InitializeComposition having run.
        /// </summary>
        public FormulaData Formula { get; private set; }
        /// <summary>
        /// Remembered so ChangeRecipe rebuilds tokens and the enum helper only when the display
        /// type name actually changes between formulas.
        /// </summary>
        public string CompositionDisplayTypeName { get; private set; }
        /// <summary>
        /// NullToken until the first display type is set; the percentage columns read these tokens
        /// through DynamicToken lambdas, so their headers follow later changes.
        /// </summary>
        public NorrorelTranslateToken FieldPercOrBatchToken { get; private set; }
        public NorrorelTranslateToken FieldDiffPercOrBatchToken { get; private set; }
        public NorrorelTranslateToken FieldPercOrBatchInSubRecipeToken { get; private set; }
        public NorrorelGridField TypeGridField { get; private set; }
        public NorrorelMenuItemCollection CompositionButtons { get; private set; }
        public RecipeMultiblendFormulaDetailCompositionRowCollection Composition { get; private set; }
        public NorrorelGridContext<RecipeMultiblendFormulaDetailCompositionRow> CompositionContext { get; private set; }
        /// <summary>
        /// Holds the registered translated-enum helper; SetTokensToPercentageOrBatch unregisters
        /// the old one before making a new one, and OnDeactivated unregisters it on close.
        /// </summary>
        private FormulaTranslatedEnumHelper FormulaTranslatedEnumHelper { get; set; }
        /// <summary>
        /// Rebuilt by ApplyCompositionFilters; the grid reads it through DynamicFixedFilter, so
        /// assigning a new instance is enough to change the fixed filter.
        /// </summary>
        public NorrorelFilter<RecipeMultiblendFormulaDetailCompositionRow> CompositionFilter { get; private set; }
        public NorrorelFilterDropdownContext CompositionFilterDropdownContext { get; private set; }
        /// <summary>
        /// Holds the name of the chosen materials filter value; it is read from and written back to
        /// the user setting under _materialsFilterSettingKey.
        /// </summary>
        public string FilterMaterialsName { get; set; }
        public string FilterAvailabilityName { get; set; }
        public NorrorelTranslateToken FilterAvailabilityNameToken { get; private set; }
        public NorrorelTranslateToken FilterMaterialsNameToken { get; private set; }
        public void ClearSensitivity()
        {
        }
        /// <summary>
        /// Sets the previous-solution percentage, absolute amount and consumption to null on every
        /// row, which empties the comparison columns; it does nothing before the first load.
        /// </summary>
        public void ClearPreviousSolution()
        {
            if (Initialized)
            {
                foreach (RecipeMultiblendFormulaDetailCompositionRow compositionRow in Composition)
                {
                    compositionRow.VisualPreviousSolutionAmountPercentageMain = compositionRow.VisualPreviousSolutionAmountAbsoluteMain = compositionRow.PreviousSolutionConsumption = null;
                }
            }
        }

        /// <summary>
        /// Must finish before InitializeComposition, which uses CompositionContext, and before any
        /// filter edit, which uses CompositionButtons and CompositionFilterDropdownContext.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The columns built a few lines below take these tokens as their first header;
            // NullToken stands in until SetTokensToPercentageOrBatch sets real ones, which the
            // DynamicToken lambdas then pick up.
            FieldPercOrBatchToken = NorrorelTranslateToken.NullToken;
            FieldDiffPercOrBatchToken = NorrorelTranslateToken.NullToken;
            FieldPercOrBatchInSubRecipeToken = NorrorelTranslateToken.NullToken;

            // A missing setting selects All for both filters, which ApplyCompositionFilters turns
            // into empty filters that keep every row.
            string materialsFilterSetting = UserSettingsService.Data.GetValueForKey(_materialsFilterSettingKey.Name);
            FilterMaterialsName = materialsFilterSetting ?? BestmixRecipeFilterMaterials.All.Name;

            string availabilityFilterSetting = UserSettingsService.Data.GetValueForKey(_availabilityFilterSettingKey.Name);
            FilterAvailabilityName = availabilityFilterSetting ?? BestmixFormulaViewAvailability.All.Name;

            // A missing setting gives false, so the tree opens collapsed until the user expands
            // it.
            string expanded = UserSettingsService.Data.GetValueForKey(UserSettingKey.Multiblend_Edit_Formulas_CompositionTreeExpanded.Name);
            _preferExpanded = expanded != null && expanded.FromJson<bool>();

            // The grid context is built before the menu, because the Actions button reuses
            // CompositionContext.ContextMenuItems, and the filter names are loaded first, because
            // CreateCompositionFilterContext preselects them.
            CompositionContext = BuildCompositionGridContext();

            CompositionButtons = BuildCompositionFormContexts();

            // Sets CompositionFilter from the loaded filter names so the grid's DynamicFixedFilter
            // has a value before any rows arrive.
            ApplyCompositionFilters();
        }

        /// <summary>
        /// The helper is unregistered only when the view is closing; a plain deactivation keeps it
        /// registered so the rows' translated enum values stay usable when the view returns.
        /// </summary>
        public override Task OnDeactivated(bool close)
        {
            if (close)
            {
                FormulaTranslatedEnumHelper?.UnRegister();
            }

            return base.OnDeactivated(close);
        }

        /// <summary>
        /// Tells the controller which grid has focus, so its actions target this composition grid.
        /// </summary>
        public void OnGridControlGotFocus(INorrorelGridContext gridContext)
        {
            _controller.SetCompositionGridFocus(gridContext);
        }

        /// <summary>
        /// The collection passed to InitializeComposition is stored by reference, so Clear empties
        /// the caller's collection in place, and only when one was loaded.
        /// </summary>
        public void Clear()
        {
            if (Initialized)
            {
                Composition.Clear();
            }

            Initialized = false;
        }

        /// <summary>
        /// Stores the given rows as the grid source and applies the stored expand or collapse
        /// choice; the same formula can be passed again with new rows without rebuilding tokens.
        /// </summary>
        public async Task InitializeComposition(FormulaData formula, RecipeMultiblendFormulaDetailCompositionRowCollection composition)
        {
            // ChangeRecipe runs first so FormulaTranslatedEnumHelper matches the new formula
            // before its Token is copied onto every row below.
            if (Formula != formula)
            {
                await ChangeRecipe(formula);
            }

            // Assign the translatedenum-key. 
            composition.ForEach(c =>
            {
                c.TranslatedEnumKey = FormulaTranslatedEnumHelper.Token;
            });

            // Assigning is enough to refresh the grid, because its DynamicItems lambda reads
            // Composition each time.
            Composition = composition;

            Initialized = true;
            
            // Applied on every load, so a new formula opens in the expand or collapse state the
            // user last chose through ExpandAll or CollapseAll.
            if (_preferExpanded)
            {
                CompositionContext.ExpandAllNodes();
            }
            else
            {
                CompositionContext.CollapseAllNodes();
            }
        }

        /// <summary>
        /// Formula is always replaced, but the helper and header tokens are rebuilt only when the
        /// display type name differs from the one already held.
        /// </summary>
        private async Task ChangeRecipe(FormulaData formula)
        {
            Formula = formula;
            if (CompositionDisplayTypeName != Formula.Model.CompositionDisplayTypeName)
            {
                CompositionDisplayTypeName = Formula.Model.CompositionDisplayTypeName;
                await SetTokensToPercentageOrBatch(CompositionDisplayTypeName);
            }
        }

        /// <summary>
        /// ToBatchWeight turns the display type name into a flag that, together with the unit
        /// description and an external constraint description, goes to a new
        /// FormulaTranslatedEnumHelper; its tokens then become the percentage or batch header
        /// tokens.
        /// </summary>
        private async Task SetTokensToPercentageOrBatch(string compositionDisplayTypeName)
        {
            bool toBatchWeight = FormulaDataVisualValuesHelper.ToBatchWeight(compositionDisplayTypeName);
            string externalConstraintName = string.Empty;
            // Without a reference external constraint the name stays empty; otherwise the
            // controller is awaited for the constraint and its description is passed on.
            if (_controller.HasReferenceExternalConstraint)
            {
                externalConstraintName = (await _controller.GetExternalConstraint()).DescriptionOrNoDescription;
            }

            // The previous helper is unregistered before it is replaced, so only the helper for
            // the current display type stays registered.
            FormulaTranslatedEnumHelper?.UnRegister();
            FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(toBatchWeight, _unitDescription, externalConstraintName, true);
            FormulaTranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnumsForMultiblend();

            // When this check passes, the type column's lookup list is refilled from the new
            // helper, sorted by DisplaySequence, so its choices match the new display type.
            if (IsInitialized)
            {
                TypeGridField.GridContext.Items = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(FormulaTranslatedEnumHelper.Token).OrderBy(x => x.DisplaySequence).ToList();
            }

            // These three assignments run last, after the helper is registered, and the percentage
            // column headers read them through their DynamicToken lambdas.
            FieldPercOrBatchToken = FormulaTranslatedEnumHelper.FieldPercOrBatchToken;
            FieldDiffPercOrBatchToken = FormulaTranslatedEnumHelper.FieldDiffPercOrBatchToken;
            FieldPercOrBatchInSubRecipeToken = FormulaTranslatedEnumHelper.FieldPercOrBatchInSubRecipeToken;
        }

        /// <summary>
        /// Builds the toolbar: a filter button over the shared filter dropdown context, then an
        /// Actions button listing the grid's context menu items.
        /// </summary>
        private NorrorelMenuItemCollection BuildCompositionFormContexts()
        {
            NorrorelMenuItemCollection menuItems = new NorrorelMenuItemCollection();

            // Built only once; a second call reuses the existing dropdown context and the
            // selections it holds.
            CompositionFilterDropdownContext ??= CreateCompositionFilterContext();

            var materialFilterButton = new NorrorelMenuFilterButton(CompositionFilterDropdownContext);
            // Signals that the filter context was edited once it is in place, so the button
            // reflects the preselected filter values from the start.
            materialFilterButton.Filtercontext.FilterEdited();
            menuItems.Add(materialFilterButton);

            // Items points to the grid's own ContextMenuItems collection, so Edit, Expand and
            // Collapse appear both in the grid's context menu and under this button.
            menuItems.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots,
                null, () => true) { Items = CompositionContext.ContextMenuItems});

            return menuItems;
        }

        public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
        {
            _calculateWithSwingConstraints = BestmixApplySwingConstraintsSetting.ApplySwingConstraints(applySwingConstraintsSettingName);
        }

        /// <summary>
        /// Creates one filter group for the material view and one for availability, each listing
        /// every enum value, with the stored choice preselected and its own edit handler.
        /// </summary>
        private NorrorelFilterDropdownContext CreateCompositionFilterContext()
        {
            var context = new NorrorelFilterDropdownContext();

            context.AddEnumFilterCheckFieldsOr(BestmixRecipeFilterMaterials.GetAll(), BestmixRecipeFilterMaterials.GetByName(FilterMaterialsName),
                BestmixToken.UiLabel_FormulaMaterialView, OnMaterialViewFilterFieldEdited);

            context.AddEnumFilterCheckFieldsOr(BestmixFormulaViewAvailability.GetAll(),
                BestmixFormulaViewAvailability.GetByName(FilterAvailabilityName), BestmixToken.UiLabel_FormulaAvailabilityView,
                OnAvailabilityFilterFieldEdited);

            // All is recorded as the default of each group, which is also what
            // ApplyCompositionFilters treats as no filtering.
            context.DefaultFilterValues.Add(BestmixRecipeFilterMaterials.All);
            context.DefaultFilterValues.Add(BestmixFormulaViewAvailability.All);

            FilterMaterialsNameToken = BestmixToken.UiLabel_FormulaMaterialView;
            FilterAvailabilityNameToken = BestmixToken.UiLabel_FormulaAvailabilityView;

            // Each group's selection is keyed by its label token and holds exactly one name, the
            // value currently chosen.
            context.SelectedFilterValues.Add(FilterMaterialsNameToken, new HashSet<string>());
            context.SelectedFilterValues.Add(FilterAvailabilityNameToken, new HashSet<string>());

            context.SelectedFilterValues[FilterMaterialsNameToken].Add(FilterMaterialsName);
            context.SelectedFilterValues[FilterAvailabilityNameToken].Add(FilterAvailabilityName);

            return context;
        }

        /// <summary>
        /// Edits are ignored until InitializeComposition has run and after Clear, so a choice made
        /// then is neither stored nor applied.
        /// </summary>
        private Task OnAvailabilityFilterFieldEdited(FilterArgs arg)
        {
            if (Initialized)
            {
                string filterAvailabilityName = arg.FilterFieldName;
                FilterAvailabilityName = filterAvailabilityName;

                // The chosen name is stored under the availability setting key, so the next
                // OnInitialized preselects it.
                UserSettingsService.Data.SetValueForKey(_availabilityFilterSettingKey.Name, filterAvailabilityName, false);

                // The selection set is cleared before the new name is added, keeping one chosen
                // value for the group.
                CompositionFilterDropdownContext.SelectedFilterValues[FilterAvailabilityNameToken].Clear();
                CompositionFilterDropdownContext.SelectedFilterValues[FilterAvailabilityNameToken].Add(FilterAvailabilityName);
                // Assumes the filter button is the first NorrorelMenuFilterButton in
                // CompositionButtons. BuildCompositionFormContexts adds exactly one.
                CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

                ApplyCompositionFilters();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Like the availability handler, but it also resets AlwaysShow on every row before the new
        /// material view is applied.
        /// </summary>
        private Task OnMaterialViewFilterFieldEdited(FilterArgs arg)
        {
            if (Initialized)
            {
                string filterMaterialsName = arg.FilterFieldName;
                FilterMaterialsName = filterMaterialsName;

                UserSettingsService.Data.SetValueForKey(_materialsFilterSettingKey.Name, FilterMaterialsName, false);

                // AlwaysShow is set to false on each row so that a change of material view starts
                // from no rows marked to always show.
                Composition.ForEach(x => x.AlwaysShow = false);

                CompositionFilterDropdownContext.SelectedFilterValues[FilterMaterialsNameToken].Clear();
                CompositionFilterDropdownContext.SelectedFilterValues[FilterMaterialsNameToken].Add(FilterMaterialsName);
                CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

                ApplyCompositionFilters();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns the two filter names into row predicates joined with And; for example
        /// InComposition with Available keeps rows whose InComposition and ActualAvailable are both
        /// true.
        /// </summary>
        private void ApplyCompositionFilters()
        {
            var materialsFilter = new NorrorelFilter<RecipeMultiblendFormulaDetailCompositionRow>();

            // Only InComposition and Rejected add a condition; any other name, such as All, leaves
            // the materials filter empty.
            if (FilterMaterialsName == BestmixRecipeFilterMaterials.InComposition.Name)
            {
                materialsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.InComposition, NorrorelFilterOperator.IsEqual, true);
            }
            else if (FilterMaterialsName == BestmixRecipeFilterMaterials.Rejected.Name)
            {
                materialsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.IsEqual, true);
            }

            var availabilityFilter = new NorrorelFilter<RecipeMultiblendFormulaDetailCompositionRow>();

            // Only Available adds a condition; any other availability name leaves this filter
            // empty.
            if (FilterAvailabilityName == BestmixFormulaViewAvailability.Available.Name)
            {
                availabilityFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.ActualAvailable, NorrorelFilterOperator.IsEqual, true);
            }

            CompositionFilter = new NorrorelFilter<RecipeMultiblendFormulaDetailCompositionRow>(NorrorelBooleanOperator.And, materialsFilter, availabilityFilter);
        }

        /// <summary>
        /// Adds columns in display order, with optional groups decided by the show flags, feature
        /// permissions and status settings, then wires menus, data source, filter and user
        /// settings.
        /// </summary>
        public NorrorelGridContext<RecipeMultiblendFormulaDetailCompositionRow> BuildCompositionGridContext()
        {
            var ctx = new NorrorelGridContext<RecipeMultiblendFormulaDetailCompositionRow>();

            // Read once per build to decide whether the status column is added.
            ApplicationSettings settings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Consumption, x => x.Consumption, false, _comsumptionDecimals);
            if (_showCompareWithPreviousSolutionColumns)
            {
                // Built with the Consumption key and header, then given the previous-solution
                // image and its own field key through WithFieldKey.
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Consumption, x => x.PreviousSolutionConsumption, false, _comsumptionDecimals).WithHeaderImage(BestmixImage.PreviousSolution).WithFieldKey(FormulaProjectCompositionGridFieldKey.PreviousSolutionConsumption);
                ctx.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.ConsumptionDiff, false, _comsumptionDecimals).WithHeaderImage(BestmixImage.PreviousSolution).WithFieldKey(FormulaProjectCompositionGridFieldKey.PreviousSolutionDiffConsumption);
            }

            // Linked-product comparison columns need both the UseProducts feature and the show
            // flag; the same check guards the product weight and percentage columns further down.
            if (Permissions.HasFeature(BestmixFeature.UseProducts, false) && _showCompareWithProductionColumns)
            {
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.ProductConsumption, x => x.LinkedProductConsumption, false, _comsumptionDecimals);
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.DiffProductConsumption, x => x.LinkedProductConsumptionDiff, false, _comsumptionDecimals);
            }

            ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.Code, x => x.Code).WithDecorator(ValueDecoratingCode);
            ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.Descr, x => x.Description);
            ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.Site, x => x.Site);
            ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.Customer, x => x.Customer);
            ctx.AddFieldNumericInt(FormulaProjectCompositionGridFieldKey.Version, x => x.Version);
            // The status column exists when either status setting is on, and starts hidden.
            if (settings.UseStatuses || settings.UseRecipeStatuses)
            {
                ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.Status, x => x.Status).WithIsVisible(false);
            }
            ctx.AddFieldImage(FormulaProjectCompositionGridFieldKey.Availability, x => x.AvailableImage, x => x.StatusTooltip);
            // The Use checkbox goes through the same constraint handler as the numeric limits,
            // with field name "Use".
            ctx.AddFieldCheckBox(FormulaProjectCompositionGridFieldKey.Use, x => x.Use, true, async arg => await SetFormulaMaterialConstraintValue("Use", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsReadonly);
            ctx.AddFieldCheckBox(FormulaProjectCompositionGridFieldKey.IsFloater, x => x.IsFloater, false);

            // The value expressions handed with every restriction decorator below; each decorator
            // reads several of these values from the row, not only its own cell.
            Expression<Func<RecipeMultiblendFormulaDetailCompositionRow, object>>[] restrictionFields =
            {
                x => x.VisualMinimum, x => x.VisualMaximum, x => x.VisualLowerLimit, x => x.VisualUpperLimit, x => x.VisualRootMinimum,
                x => x.VisualRootMaximum, x => x.VisualAmountOnType, x => x.VisualProductionMinimum, x => x.VisualCapacity, x => x.VisualStepValue
            };

            // The field name string here must match the names checked in
            // MaterialRestrictionsDecorator and SetFormulaMaterialConstraintValue; with a
            // different string the overrule icons and follow-up updates no longer fire.
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Min, x => x.VisualMinimum, true, _compositionDecimals, async arg => await SetFormulaMaterialConstraintValue("VisualMinimum", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsMinimumReadonly).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualMinimum"), restrictionFields);
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Max, x => x.VisualMaximum, true, _compositionDecimals, async arg => await SetFormulaMaterialConstraintValue("VisualMaximum", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsMaximumReadonly).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualMaximum"), restrictionFields);
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.LowerLimit, x => x.VisualLowerLimit, true, _compositionDecimals, async arg => await SetFormulaMaterialConstraintValue("VisualLowerLimit", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsLowerLimitReadonly).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualLowerLimit"), restrictionFields);
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.UpperLimit, x => x.VisualUpperLimit, true, _compositionDecimals, async arg => await SetFormulaMaterialConstraintValue("VisualUpperLimit", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsUpperLimitReadonly).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualUpperLimit"), restrictionFields);
            if (_showSwingActiveColumn)
            {
                // Swing activity goes to its own handler, which sends only the material and the
                // checkbox value, with no constraint type.
                ctx.AddFieldCheckBox(FormulaProjectCompositionGridFieldKey.SwingActive, x => x.SwingActive, true, SetMaterialSwingActiveValue, false).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsSwingActiveReadonly);
            }
            if (_showSwingConstraintsColumns)
            {
                // Swing minimum and maximum are shown read-only here;
                // MaterialRestrictionsDecorator only passes them on when swing constraints are in
                // use.
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.SwingMin, x => x.VisualSwingMinimum, false, _compositionDecimals).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualSwingMinimum"), restrictionFields);
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.SwingMax, x => x.VisualSwingMaximum, false, _compositionDecimals).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualSwingMaximum"), restrictionFields);
            }

            if(_showRootMinMaxColumns)
            {
                // Editability follows _rootMinMaxEditable for the whole column, and
                // IsRootMinimumReadonly or IsRootMaximumReadonly for each row.
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.RootMin, x => x.VisualRootMinimum, _rootMinMaxEditable, _compositionDecimals, async arg => await SetFormulaMaterialConstraintValue("VisualRootMinimum", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsRootMinimumReadonly).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualRootMinimum"), restrictionFields);
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.RootMax, x => x.VisualRootMaximum, _rootMinMaxEditable, _compositionDecimals, async arg => await SetFormulaMaterialConstraintValue("VisualRootMaximum", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsRootMaximumReadonly).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualRootMaximum"), restrictionFields);
            }

            // Production minimum, capacity and step value columns appear only with the
            // IntegerOptimization feature, and their edits may trigger
            // UpdateSourceForProductionMinimumAndStepValue.
            if (Permissions.HasFeature(BestmixFeature.IntegerOptimization, false))
            {
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.ProductionMinimum, x => x.VisualProductionMinimum, true, _compositionDecimals, async arg => await SetFormulaMaterialConstraintValue("VisualProductionMinimum", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsProductionMinimumReadonly).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualProductionMinimum"), restrictionFields);
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Capacity, x => x.VisualCapacity, true, _compositionDecimals, async arg => await SetFormulaMaterialConstraintValue("VisualCapacity", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsCapacityReadonly).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualCapacity"), restrictionFields);
                ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.StepValue, x => x.VisualStepValue, true, _compositionDecimals, async arg => await SetFormulaMaterialConstraintValue("VisualStepValue", arg)).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(row => row.IsStepValueReadonly).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualStepValue"), restrictionFields);
            }

            // The main weight column shows the unit in its header through WithParams, and its key
            // comes from _weightGridFieldKey.
            ctx.AddFieldNumeric(_weightToken.WithParams(_unitDescription), x => x.VisualAmountAbsoluteMain, false, _compositionDecimals)
                .WithFieldKey(_weightGridFieldKey);

            if (_showCompareWithPreviousSolutionColumns)
            {
                ctx.AddFieldNumeric(_previousSolutionWeightToken.WithParams(_unitDescription), x => x.VisualPreviousSolutionAmountAbsoluteMain, false, _comsumptionDecimals).WithHeaderImage(BestmixImage.PreviousSolution).WithFieldKey(_weightGridFieldKeyForPreviousSolution);
                ctx.AddFieldNumeric(_weightTokenForPreviousSolutionDiff.WithParams(_unitDescription), x => x.VisualAmountAbsoluteMainDiff, false, _comsumptionDecimals).WithHeaderImage(BestmixImage.PreviousSolution).WithFieldKey(_weightGridFieldKeyForPreviousSolutionDiff);
            }

            if (Permissions.HasFeature(BestmixFeature.UseProducts, false) && _showCompareWithProductionColumns)
            {
                ctx.AddFieldNumeric(_weightTokenForLinkedProduct, x => x.LinkedProductVisualAmountAbsoluteMain, false, _compositionDecimals).WithFieldKey(_weightGridFieldKeyForLinkedProduct);
                ctx.AddFieldNumeric(_weightTokenForLinkedProductDiff, x => x.LinkedProductVisualAmountAbsoluteMainDiff, false, _compositionDecimals).WithFieldKey(_weightGridFieldKeyForLinkedProductDiff);
            }

            // The lambda assigned to DynamicToken reads the property on every call, so the header
            // changes from NullToken to the real percentage or batch token once
            // SetTokensToPercentageOrBatch runs.
            ctx.AddFieldNumeric(FieldPercOrBatchToken, x => x.VisualAmountPercentageMain, false, _compositionDecimals).WithFieldKey(FormulaProjectCompositionGridFieldKey.PercentBatch).DynamicToken = (() => FieldPercOrBatchToken);

            if (_showCompareWithPreviousSolutionColumns)
            {
                ctx.AddFieldNumeric(FieldPercOrBatchToken, x => x.VisualPreviousSolutionAmountPercentageMain, false, _comsumptionDecimals).WithHeaderImage(BestmixImage.PreviousSolution).WithFieldKey(FormulaProjectCompositionGridFieldKey.PreviousSolutionPercOrBatch).DynamicToken = (() => FieldPercOrBatchToken);
                ctx.AddFieldNumeric(FieldDiffPercOrBatchToken, x => x.VisualAmountPercentageMainDiff, false, _comsumptionDecimals).WithHeaderImage(BestmixImage.PreviousSolution).WithFieldKey(FormulaProjectCompositionGridFieldKey.PreviousSolutionDiffPercOrBatch).DynamicToken = (() => FieldDiffPercOrBatchToken);
            }

            if (Permissions.HasFeature(BestmixFeature.UseProducts, false) && _showCompareWithProductionColumns)
            {
                ctx.AddFieldNumeric(BestmixToken.Field_Product, x => x.LinkedProductVisualAmountPercentageMain, false, _compositionDecimals).WithFieldKey(FormulaProjectCompositionGridFieldKey.Product);
                ctx.AddFieldNumeric(BestmixToken.Field_DiffProductAbs, x => x.LinkedProductVisualAmountPercentageMainDiff, false, _compositionDecimals).WithFieldKey(FormulaProjectCompositionGridFieldKey.DiffProductPercentBatch);
            }

            // Sub-recipe columns show weight and percentage within the sub-recipe, next to the
            // main-recipe values above.
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.WeightSubRecipe, x => x.VisualAmountAbsolute, false, _compositionDecimals);
            ctx.AddFieldNumeric(FieldPercOrBatchInSubRecipeToken, x => x.VisualAmountPercentage, false, _compositionDecimals)
                .WithFieldKey(FormulaProjectCompositionGridFieldKey.PercentBatchSubRecipe).DynamicToken = (() => FieldPercOrBatchInSubRecipeToken);

            // This filter on FilterCharacters is passed to the type lookup along with each row's
            // PossibleConstraintTypesFilterValue, which limits the types offered for that row.
            NorrorelFilter<BestmixFormulaMaterialConstraintType> excludeSpacerAndHarmfulElementsFilter =
                new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.IsNotEqual);

            // The type lookup starts with an empty item list; SetTokensToPercentageOrBatch fills
            // it once the helper exists, and a change of type calls MaterialConstraintTypeChanged.
            TypeGridField = ctx.AddFieldEnumLookup(FormulaProjectCompositionGridFieldKey.Type, x => x.TranslatedConstraintType, new List<BestmixFormulaMaterialConstraintType>(), excludeSpacerAndHarmfulElementsFilter, x => x.PossibleConstraintTypesFilterValue, true, MaterialConstraintTypeChanged, false).WithDynamicIsReadonly<RecipeMultiblendFormulaDetailCompositionRow>(x => x.IsTypeReadOnly);

            // Column replace on the type column opens the replace dialog, which uses the grid's
            // selection at the time of the replace.
            TypeGridField.OnColumnReplaceValues = x => ConstraintTypeReplace(x, ctx.SelectedItems);

            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.OnType, x => x.VisualAmountOnType, false, _compositionDecimals).WithDecorator<RecipeMultiblendFormulaDetailCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"), restrictionFields);
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.RoundedWeight, x => x.VisualRoundedWeightInMainRecipe, false, _compositionDecimals).WithHeaderImage(BestmixImage.Round);
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.RoundedWeightSubRecipe, x => x.VisualRoundedWeightInSubRecipe, false, _compositionDecimals).WithHeaderImage(BestmixImage.Round);

            // Price columns use their own setting, which falls back to 2 decimals when missing.
            string priceDecimalsSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            int priceDecimals = priceDecimalsSetting == null ? 2 : priceDecimalsSetting.FromJson<int>();

            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.CostPerUnit, x => x.VisualCostPerUnit, false, priceDecimals);
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.StdCostPerUnit, x => x.VisualStdCostPerUnit, false, priceDecimals);
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.From, x => x.VisualFrom, false, _compositionDecimals);
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Till, x => x.VisualTill, false, _compositionDecimals);
            ctx.AddFieldImage(FormulaProjectCompositionGridFieldKey.Overlay, x => x.OverlayImage, x => x.OverlayTooltip);

            // The Edit button's label takes the translated recipe type name, lower-cased, as its
            // parameter; its command is enabled only when the controller allows editing the
            // selected row.
            ctx.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), NorrorelImage.Edit,
                CommandBuilder.CreateAsync(async () =>
                {
                    _controller.EditMaterial(Formula.RecipeId, ctx.SelectedItem);
                    await Task.CompletedTask;
                }, () => _controller.CanEditMaterial(ctx.SelectedItem)), () => true));

            ctx.ContextMenuItems.Add(new NorrorelMenuSeparator());

            // Expand and Collapse are enabled only after InitializeComposition, since they act on
            // the loaded tree.
            ctx.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, CommandBuilder.CreateAsync(ExpandAll, () => Initialized), () => true));
            ctx.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, CommandBuilder.CreateAsync(CollapseAll, () => Initialized), () => true));

            ctx.DragDropMode = NorrorelGridDragDropMode.AllowReadOnly;
            // The grid pulls rows and fixed filter through lambdas, so later assignments of
            // Composition and CompositionFilter take effect without rebuilding the context.
            ctx.DynamicItems = () => Composition;
            ctx.DynamicFixedFilter = () => CompositionFilter;
            // A row double-click takes the same path as the Edit button, guarded by
            // CanEditMaterial.
            ctx.RowDoubleClicked += EditMaterial;
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(_compositionGridSettingKey);
            ctx.ApplyTemplateSettings(_compositionGridTemplateSettings);

            // The grid is shown as a hierarchy, which is what lets ExpandAllNodes and
            // CollapseAllNodes act on it.
            ctx.IsHierarchical = true;
            ctx.EnableCustomRowColoring = true;
            ctx.ShowAutoFilterRow = false;
            ctx.EnableHideUnhideAutoFilterRow = true;

            return ctx;
        }

        /// <summary>
        /// Sends the edited swing-active value for the row's material to the controller; other row
        /// types are ignored.
        /// </summary>
        private async Task SetMaterialSwingActiveValue(RowCellValue arg)
        {
            // The disabler is disposed at method end, so it stays in effect across the awaited
            // controller call.
            using var conditionalFormattingDisabler = new ConditionalFormattingDisabler(CompositionContext);
            if (arg.CurrentRow is RecipeMultiblendFormulaDetailCompositionRow row)
            {
                var valueArg = new FormulaDataSetMaterialSwingActiveValueArg(Formula.Model.TypedId, row.MaterialTypedId, arg.CellValue);
                await _controller.OnMaterialSwingActiveValueEdited(valueArg);
            }
        }

        /// <summary>
        /// Sends one constraint cell edit to the controller, then lets the controller spread or
        /// re-source values depending on what it reports back about the material.
        /// </summary>
        private async Task SetFormulaMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            using var conditionalFormattingDisabler = new ConditionalFormattingDisabler(CompositionContext);
            var currentRow = arg.CurrentRow;
            if (currentRow is RecipeMultiblendFormulaDetailCompositionRow row)
            {
            // The argument names the formula, the material's parent formula and the material, and
            // carries the row's current constraint type name along with the new cell value.
            var materialArg = new FormulaDataMaterialArg(Formula.Model.TypedId, row.MaterialParentFormulaTypedId, row.MaterialTypedId);
            var valueArg = new FormulaDataSetMaterialConstraintValueArg(materialArg, fieldName, arg.CellValue, row.ConstraintTypeName);
                var result = await _controller.OnMaterialConstraintValueEdited(valueArg);

                // These three names match the production columns added only under the
                // IntegerOptimization feature.
                bool fieldNameIsProductionMinimumOrCapacityOrStepValue = fieldName == "VisualProductionMinimum" ||
                                                                         fieldName == "VisualCapacity" ||
                                                                         fieldName == "VisualStepValue";

                // When the parent appears more than once or the material is an enzyme, all
                // occurrences are updated; in that case the production-source update below is
                // skipped even for a production field.
                if (result.ParentOccursMultipleTimes || result.MaterialIsEnzyme)
                {
                    await _controller.UpdateConstraintValuesForAllOccurrencesOfParent(Formula.Model.TypedId, Composition, row);
                }
                else if (fieldNameIsProductionMinimumOrCapacityOrStepValue)
                {
                    await _controller.UpdateSourceForProductionMinimumAndStepValue(row, fieldName);
                }
            }
        }

        /// <summary>
        /// Sends a type change with the row's previous type name and the new type name; both the
        /// type lookup and the replace dialog go through here.
        /// </summary>
        private async Task MaterialConstraintTypeChanged(RecipeMultiblendFormulaDetailCompositionRow row, BestmixFormulaMaterialConstraintType constraintType)
        {
            using var conditionalFormattingDisabler = new ConditionalFormattingDisabler(CompositionContext);
            var materialArg = new FormulaDataMaterialArg(Formula.Model.TypedId, row.MaterialParentFormulaTypedId, row.MaterialTypedId);
            var formulaDataSetMaterialConstraintTypeArg = new FormulaDataSetMaterialConstraintTypeArg(row.RecipeNodeId, materialArg,
                row.PreviousConstraintTypeName, constraintType.Name);
            await _controller.OnMaterialConstraintTypeEdited(formulaDataSetMaterialConstraintTypeArg);
        }

        /// <summary>
        /// Starts from the shared restrictions decorator for this field, then adds overrule and
        /// production-parameter icons; the values for the cell are read from the row.
        /// </summary>
        private NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue arg, string fieldName)
        {
            var composition = (RecipeMultiblendFormulaDetailCompositionRow)arg.CurrentRow;

            // Swing limits are passed on only when the formula uses swing constraints, the current
            // setting calculates with them and the row is swing active; otherwise both go in as
            // null.
            bool useSwingConstraints =
                Formula.SwingUseConstraints
                && _calculateWithSwingConstraints
                && composition.SwingActive;

            // Read again on each decoration, so a change of optimization type shows on the next
            // redraw.
            OptimizationType optimizationType = _controller.GetSolverModelOptimizationType();

            var result = CommonGridCellDecorators.RestrictionsDecorator(
                new RestrictionsDecoratorArg(
                    fieldName,
                    composition.VisualMinimum,
                    composition.VisualMaximum,
                    composition.VisualLowerLimit,
                    composition.VisualUpperLimit,
                    composition.VisualAmountOnType,
                    composition,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    true,
                    null,
                    useSwingConstraints ? composition.VisualSwingMinimum : null,
                    useSwingConstraints ? composition.VisualSwingMaximum : null,
                    composition.VisualAmountPercentageMain,
                    false,
                    null,
                    false,
                    null,
                    false,
                    true,
                    null,
                    null,
                    composition.VisualRootMinimum,
                    composition.VisualRootMaximum,
                    optimizationType,
                    null,
                    null,
                    null,
                    false));

            // For root optimization only the root minimum and maximum get the overrule icon, and
            // the method returns early, skipping the checks for normal limits and production
            // parameters.
            if (optimizationType.IsRoot())
            {
                if (composition.HasMainMaterialConstraint &&
                    ((fieldName == "VisualRootMinimum" &&
                      composition.VisualRootMinimum != null) ||
                     (fieldName == "VisualRootMaximum" &&
                      composition.VisualRootMaximum != null)))
                {
                    result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValidityChecks,
                        BestmixToken.ErrMsg_OverruledByMainRestriction));
                }
                return result;
            }

            // With a main material constraint, a filled minimum, maximum, lower or upper limit
            // gets the overrule icon; an empty cell gets none.
            if (composition.HasMainMaterialConstraint &&
                ((fieldName == "VisualMinimum" &&
                  composition.VisualMinimum != null) ||
                 (fieldName == "VisualMaximum" &&
                  composition.VisualMaximum != null) ||
                 (fieldName == "VisualLowerLimit" &&
                  composition.VisualLowerLimit != null) ||
                 (fieldName == "VisualUpperLimit" &&
                  composition.VisualUpperLimit != null)))
            {
                result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValidityChecks,
                    BestmixToken.ErrMsg_OverruledByMainRestriction));
            }

            // A filled production value gets the production-parameters icon when it does not come
            // from material info or does come from production parameters; for example a step value
            // from material info only gets no icon, and a step value from a loading sheet never
            // gets one.
            if (((fieldName == "VisualProductionMinimum" &&
                  composition.VisualProductionMinimum != null && (!composition.ProductionMinimumFromMaterialInfo ||
                                                                  composition.ProductionMinimumFromProductionParameters)) ||
                 (fieldName == "VisualCapacity" &&
                  composition.VisualCapacity != null && (!composition.CapacityFromMaterialInfo ||
                                                         composition.CapacityFromProductionParameters)) ||
                 (fieldName == "VisualStepValue" &&
                  composition.VisualStepValue != null && (!composition.StepValueFromMaterialInfo ||
                                                          composition.StepValueFromProductionParameters) && !composition.StepValueFromLoadingSheet)))
            {
                result.Icons.Add(new NorrorelGridIcon(BestmixImage.ProductionParameters,
                    BestmixToken.ErrMsg_FromProductionParameters));
            }

            return result;
        }

        /// <summary>
        /// Adds the row's image to the code cell, with a tooltip for the four recipe image names
        /// and none for any other; a row without an image gets an empty decoration.
        /// </summary>
        private static NorrorelGridCellDecoration ValueDecoratingCode(RowCellValue arg)
        {
            var row = (RecipeMultiblendFormulaDetailCompositionRow)arg.CurrentRow;

            var result = new NorrorelGridCellDecoration();

            if (row.Image != null)
            {
                switch (row.Image.Name)
                {
                    case nameof(BestmixImage.RecipeManual):
                        result.Icons.Add(new NorrorelGridIcon(row.Image, BestmixToken.Field_ManualRecipe));
                        break;

                    case nameof(BestmixImage.Recipe):
                        result.Icons.Add(new NorrorelGridIcon(row.Image, BestmixToken.Field_OptimizableRecipe));
                        break;

                    case nameof(BestmixImage.FixedRecipe):
                        result.Icons.Add(new NorrorelGridIcon(row.Image, BestmixToken.Field_FixedRecipe));
                        break;

                    case nameof(BestmixImage.BlockedRecipe):
                        result.Icons.Add(new NorrorelGridIcon(row.Image, BestmixToken.Field_BlockedRecipe));
                        break;

                    default:
                        result.Icons.Add(new NorrorelGridIcon(row.Image));
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Read from the user setting in OnInitialized and changed by ExpandAll and CollapseAll;
        /// InitializeComposition applies it on each load.
        /// </summary>
        private bool _preferExpanded = false;

        /// <summary>
        /// Opens the replace dialog for the type column, offering types allowed for all rows and
        /// for the selection, then applies the chosen type row by row.
        /// </summary>
        private async Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<RecipeMultiblendFormulaDetailCompositionRow> selectedRows)
        {
            if (rows != null && rows.Count > 0)
            {
                IEnumerable<RecipeMultiblendFormulaDetailCompositionRow> allRows = rows.Cast<RecipeMultiblendFormulaDetailCompositionRow>();

                // True only with a non-empty selection made up entirely of sub-level rows; an
                // empty selection gives false.
                bool onlySubLevelsSelected = selectedRows.Any() && selectedRows.All(x => !x.IsMainLevel);

                // Both lists are built with the same level rule, so with only sub-level rows
                // selected both offer sub-level types.
                List<BestmixFormulaMaterialConstraintType> allRowsValues =
                    GetConstraintTypeReplaceValues(allRows, onlySubLevelsSelected);
                List<BestmixFormulaMaterialConstraintType> replaceValues =
                    GetConstraintTypeReplaceValues(selectedRows, onlySubLevelsSelected);

                var dlgVm = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaMaterialConstraintType>(
                    ((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.Type).TranslateToken, async inputFields =>
                    {
                        BestmixFormulaMaterialConstraintType newConstraintType =
                            inputFields.NewValue as BestmixFormulaMaterialConstraintType;

                        // Unless the dialog is set to selected rows, every row not already of the
                        // new type is a candidate; otherwise the selected rows are used as they
                        // are.
                        IEnumerable<RecipeMultiblendFormulaDetailCompositionRow> selectedRowsToEdit =
                            inputFields.NorrorelReplaceRowSelection != NorrorelReplaceRowSelection.SelectedRows
                                ? rows.Cast<RecipeMultiblendFormulaDetailCompositionRow>().Where(
                                    r => r.TranslatedConstraintType?.Name != newConstraintType.Name)
                                : selectedRows;

                        // Rows whose type is read-only or that are product-only materials are
                        // never changed, whatever the dialog selection.
                        selectedRowsToEdit = selectedRowsToEdit.Where(x => !x.IsTypeReadOnly && !x.IsProductOnlyMaterial);
                        if (inputFields.SelectedReplaceOptionName ==
                            NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                        {
                            BestmixFormulaMaterialConstraintType oldConstraintType =
                                inputFields.OldValue as BestmixFormulaMaterialConstraintType;
                            // For a value-for-value replace, only rows whose current type equals
                            // the old value are kept. A row without a type is not kept.
                            selectedRowsToEdit = selectedRowsToEdit.Where(r =>
                                r.TranslatedConstraintType?.Name == oldConstraintType.Name).ToList();
                        }

                        // With only sub-levels selected, main-level rows are dropped even when the
                        // replace covers all rows.
                        if (onlySubLevelsSelected)
                        {
                            selectedRowsToEdit = selectedRowsToEdit.Where(x => !x.IsMainLevel);
                        }

                        // Fixes the set of rows before the loop, so the lazy filters above are not
                        // evaluated again while the awaited type changes run.
                        selectedRowsToEdit = selectedRowsToEdit.ToList();

                        foreach (var row in selectedRowsToEdit)
                        {
                            await MaterialConstraintTypeChanged(row, newConstraintType);
                        }
                    }, allRowsValues, replaceValues, false, selectedRows.Count, !onlySubLevelsSelected);

                // The dialog's callback does the work; nothing is shown when the column supplied
                // no rows.
                await DialogProvider.ShowDialog(dlgVm);
            }
        }

        /// <summary>
        /// Lists the translated constraint types, in DisplaySequence order, whose FilterCharacters
        /// contain one row's PossibleConstraintTypesFilterValue; the rows only choose which row
        /// that is.
        /// </summary>
        private List<BestmixFormulaMaterialConstraintType> GetConstraintTypeReplaceValues(
            IEnumerable<RecipeMultiblendFormulaDetailCompositionRow> rows, bool onlySubLevelsSelected = false)
        {
            List<BestmixFormulaMaterialConstraintType> result = new List<BestmixFormulaMaterialConstraintType>();

            // Level checks decide whether a main-level or a sub-level row supplies the filter
            // value; with no rows both are false and the list stays empty.
            bool topLevelRowsExists = rows.Any(x => x.IsMainLevel);
            bool subLevelRowsExists = rows.Any(x => !x.IsMainLevel);

            IOrderedEnumerable<BestmixFormulaMaterialConstraintType> orderedTranslatedFormulaMaterialConstraintTypes = FormulaTranslatedEnumHelper
                .TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(FormulaTranslatedEnumHelper.Token)
                .OrderBy(x => x.DisplaySequence);

            // A main-level row takes precedence unless only sub-levels are selected; only the
            // first such row's filter value is used, so rows with other values do not widen the
            // list.
            if (!onlySubLevelsSelected && topLevelRowsExists)
            {
                RecipeMultiblendFormulaDetailCompositionRow topLevelRow =
                    rows.FirstOrDefault(x => x.IsMainLevel);

                result = orderedTranslatedFormulaMaterialConstraintTypes.Where(x =>
                    x.FilterCharacters.Contains(topLevelRow.PossibleConstraintTypesFilterValue)).ToList();
            }
            else if (subLevelRowsExists)
            {
                // Reached when no main-level row counts, either because there is none or because
                // only sub-levels are selected; the first sub-level row's filter value is used.
                RecipeMultiblendFormulaDetailCompositionRow subLevelRow =
                    rows.FirstOrDefault(x => !x.IsMainLevel);

                result = orderedTranslatedFormulaMaterialConstraintTypes.Where(x =>
                    x.FilterCharacters.Contains(subLevelRow.PossibleConstraintTypesFilterValue)).ToList();
            }

            return result;
        }

        /// <summary>
        /// Stores the expanded choice in the user setting and in _preferExpanded before expanding,
        /// so later loads and sessions open expanded.
        /// </summary>
        private Task ExpandAll()
        {
            _preferExpanded = true;
            UserSettingsService.Data.SetValueForKey(UserSettingKey.Multiblend_Edit_Formulas_CompositionTreeExpanded.Name, true.ToJson(), false);
            CompositionContext.ExpandAllNodes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the collapsed choice the same way as ExpandAll, so later loads open collapsed.
        /// </summary>
        private Task CollapseAll()
        {
            _preferExpanded = false;
            UserSettingsService.Data.SetValueForKey(UserSettingKey.Multiblend_Edit_Formulas_CompositionTreeExpanded.Name, false.ToJson(), false);
            CompositionContext.CollapseAllNodes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called on row double-click; the controller decides whether the row can be edited, and
        /// uses the formula's recipe id for the edit.
        /// </summary>
        private Task EditMaterial(RecipeMultiblendFormulaDetailCompositionRow row)
        {
            if (_controller.CanEditMaterial(row))
            {
                _controller.EditMaterial(Formula.RecipeId, row);
            }

            return Task.CompletedTask;
        }
    }
}
