/*
 * Builds the row filters for a formula's analysis grids and the dropdown that drives them, then
 * keeps the user's choices in step with those filters. BuildAnalysisButtons creates the filter
 * dropdown context and the menu button that wraps it, and sets up the nutrient selection table
 * form. When the user changes the view or the value types in the dropdown, a handler stores the
 * new choice in a field, saves it as a user setting and reapplies the filters through
 * SetViewAndFilterAnalysis. It then raises an event. The dropdown, the filter builders and the
 * handlers share NutrientViewName, SelectedNutrientTypeValues and AnalysisFilterDropdownContext.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using AutoMapper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase,
        IFormulaAnalysisControlViewModel,
        IHasEntity,
        Interfaces.IHasNutrientSelectionTable,
        IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Formula
    {
        #region methods
        public void SetViewAndFilterAnalysis()
        {
            // Does nothing until the view model is initialized and has an analysis context, so
            // callers may invoke it early without effect.
            if (Initialized && AnalysisContext != null)
            {
                // The row filter is built in two halves, a view half and a value-type half, which
                // are joined with And further down; the concentrate ratio filter gets only a view
                // half.
                var filter = new NorrorelFilter<AnalysisRow>();
                var concentrateRatioAnalysisFilter = new NorrorelFilter<ConcentrateRatioConstraint>();

                // Inside each half, every field is added with Or, so a row passes the half if any
                // one field matches.
                if (NutrientViewName == BestmixRecipeViewAnalysis.WithValues.Name)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasValue, NorrorelFilterOperator.EqualTo, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.HasConstraintWithoutApplyUse, NorrorelFilterOperator.EqualTo, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.HasGuaranteedConstraint, NorrorelFilterOperator.EqualTo, true);
                    concentrateRatioAnalysisFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualValue, NorrorelFilterOperator.IsNotNull, null);
                    concentrateRatioAnalysisFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraintWithoutApplyUse, NorrorelFilterOperator.EqualTo, true);
                }
                else if (NutrientViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.HasConstraintWithoutApplyUse, NorrorelFilterOperator.EqualTo, true);
                    // These pass when a swing value is set; rows without one do not pass.
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualSwingMinimum, NorrorelFilterOperator.IsNotNull, null);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualSwingMaximum, NorrorelFilterOperator.IsNotNull, null);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.HasGuaranteedConstraint, NorrorelFilterOperator.EqualTo, true);
                    concentrateRatioAnalysisFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraintWithoutApplyUse, NorrorelFilterOperator.EqualTo, true);
                }

                // The dry matter row is added only when the view added fields. Adding it to a
                // filter with no fields would narrow that filter to the dry matter row alone.
                if (filter.FilterFields.Any())
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisValue.NutrientId, NorrorelFilterOperator.EqualTo, DryMatterId);
                }

                // For example, if the selected types are A and B, this half becomes type A or type
                // B or dry matter.
                var currentNutrientTypeFilters = new NorrorelFilter<AnalysisRow>();

                if (SelectedNutrientTypeValues != null && SelectedNutrientTypeValues.Any())
                {
                    foreach (var currentNutrientTypeFilter in SelectedNutrientTypeValues)
                    {
                        currentNutrientTypeFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.ConstraintTypeName,
                            NorrorelFilterOperator.EqualTo, currentNutrientTypeFilter.Name);
                    }
                }
                // Added even when nothing is selected. With no types selected, this half holds
                // only the dry matter field, so only the dry matter row passes the And.
                currentNutrientTypeFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisValue.NutrientId, NorrorelFilterOperator.EqualTo, DryMatterId);
                
                // Both halves must pass. The dry matter field sits in both halves, and the view
                // half has no fields when the view is neither WithValues nor WithConstraints.
                var finalFilter = new NorrorelFilter<AnalysisRow>(NorrorelBooleanOperator.And, filter, currentNutrientTypeFilters);

                AnalysisFilter = finalFilter;

                // The servings and ingoing filters are rebuilt here so that every grid follows the
                // same view and type choice.
                if (HasServings)
                {
                    SetServingsFilter();
                }

                if (IngoingAnalysisVisible)
                {
                    SetViewAndFilterIngoingAnalysis();
                }

                if (ConcentrateRatioAnalysisContext is not null)
                {
                    // Set even when no field was added, so a view with no fields replaces any
                    // earlier concentrate ratio filter.
                    ConcentrateRatioAnalysisContext.FixedFilter = concentrateRatioAnalysisFilter;
                }
            }
        }

        /// <summary>
        /// Mirrors the analysis filter for ingoing rows. The WithValues view has no
        /// guaranteed-constraint field, and the WithConstraints view has no swing fields.
        /// </summary>
        public void SetViewAndFilterIngoingAnalysis()
        {
            if (Initialized && AnalysisContext != null)
            {
                var filter = new NorrorelFilter<IngoingAnalysisRow>();

                if (NutrientViewName == BestmixRecipeViewAnalysis.WithValues.Name)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasValue, NorrorelFilterOperator.EqualTo, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.HasConstraintWithoutApplyUse, NorrorelFilterOperator.EqualTo, true);
                }
                else if (NutrientViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.HasConstraintWithoutApplyUse, NorrorelFilterOperator.EqualTo, true);
                }

                if (filter.FilterFields.Any())
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisValue.NutrientId, NorrorelFilterOperator.EqualTo, DryMatterId);
                }

                var currentNutrientTypeFilters = new NorrorelFilter<IngoingAnalysisRow>();

                if (SelectedNutrientTypeValues != null && SelectedNutrientTypeValues.Any())
                {
                    foreach (var currentNutrientTypeFilter in SelectedNutrientTypeValues)
                    {
                        currentNutrientTypeFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.ConstraintTypeName,
                            NorrorelFilterOperator.EqualTo, currentNutrientTypeFilter.Name);
                    }
                }
                currentNutrientTypeFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisValue.NutrientId, NorrorelFilterOperator.EqualTo, DryMatterId);

                var finalFilter = new NorrorelFilter<IngoingAnalysisRow>(NorrorelBooleanOperator.And, filter, currentNutrientTypeFilters);

                IngoingAnalysisFilter = finalFilter;
            }
        }

        /// <summary>
        /// The handlers below look up the first NorrorelMenuFilterButton in AnalysisButtons. That
        /// button exists only when the formula passed here was not null.
        /// </summary>
        public async Task BuildAnalysisButtons(Formula formula)
        {
            var buttons = new NorrorelMenuItemCollection();

            // ADD FILTER BUTTON
            if (formula != null)
            {
                // Must finish before the button is created, because the button wraps
                // AnalysisFilterDropdownContext, which this call sets.
                await CreateAnalysisFilterContext();
                var filterButton = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
                filterButton.Filtercontext.FilterEdited();
                buttons.Add(filterButton);
            }
            
            // The nutrient selection table form is built whether or not a formula was passed. The
            // last argument reports whether a selection table id override is present.
            var possibleNutrientSelectionTables = Controller.GetPossibleNutrientSelectionTables();

           NutrientSelectionTableFormContext = await NutrientSelectionTableHelper
               .CreateNutrientSelectionTableFormContext(
               this,
               possibleNutrientSelectionTables,
               SelectNutrientSelectionTable,
               false,
               NutrientSelectionTableIdOverride.HasValue);

            // Assigned last, so the collection is published only once it is complete. With a null
            // formula it is empty.
            AnalysisButtons = buttons;
        }

        /// <summary>
        /// Reads the Formula property rather than the argument of BuildAnalysisButtons. It runs
        /// synchronously and returns a completed task so the caller can await it.
        /// </summary>
        private Task CreateAnalysisFilterContext()
        {
            var context = new NorrorelFilterDropdownContext();
            context.AddEnumFilterCheckFieldsOr(BestmixRecipeViewAnalysis.GetAll(), BestmixRecipeViewAnalysis.GetByName(NutrientViewName),
                BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient), OnNutrientViewFilterEdited);
            
            // Four cases choose the value types offered. The first test is whether the formula has
            // an absolute composition or a feeding rate, and the second is whether it is
            // formulated as a concentrate.
            var possibleNutrientTypeValues = (Formula.HasAbsoluteComposition || Formula.HasFeedingRate)
                ? (Formula.FormulateAsConcentrate
                    ? FormulaNutrientConstraintHelper.GetAll(Formula.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetAllNonConcentrate(Formula.LiquidRecipe)) 
                : (Formula.FormulateAsConcentrate
                    ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(Formula.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetNonAbsolute(Formula.LiquidRecipe));

            // The type is removed from both the offered list and the current selection, so no type
            // that cannot be offered stays selected and keeps affecting the filter.
            if (Formula.HasInvalidReferenceNutrientAndValue)
            {
                possibleNutrientTypeValues.Remove(BestmixFormulaNutrientValueType.OnRef);
                SelectedNutrientTypeValues.Remove(BestmixFormulaNutrientValueType.OnRef);
            }

            if (!Formula.Density.HasValue)
            {
                possibleNutrientTypeValues.Remove(BestmixFormulaNutrientValueType.OnVolume);
                SelectedNutrientTypeValues.Remove(BestmixFormulaNutrientValueType.OnVolume);
            }

            // The initial check state comes from UserSelectedAnalysisBaseValues, while the
            // selected values recorded below come from SelectedNutrientTypeValues.
            context.AddEnumFilterCheckFieldsAnd(possibleNutrientTypeValues, new HashSet<BestmixFormulaNutrientValueType>(UserSelectedAnalysisBaseValues),
                 BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterFieldsEdited);
            
            // Resetting the dropdown returns it to the All view with every offered value type
            // checked.
            context.DefaultFilterValues.Add(BestmixRecipeViewAnalysis.All);
            context.DefaultFilterValues.AddRange(possibleNutrientTypeValues);

            NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
            NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;

            // The context is new, so adding both keys cannot meet a duplicate. The handlers later
            // clear and refill these same two sets.
            context.SelectedFilterValues.Add(NutrientViewToken, new HashSet<string>());
            context.SelectedFilterValues.Add(NutrientTypeToken, new HashSet<string>());
            context.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName.AsToken());
            context.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));

            AnalysisFilterDropdownContext = context;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The order matters. SetViewAndFilterAnalysis reads NutrientViewName, so the name is
        /// stored first, and listeners are told only after the filters are applied.
        /// </summary>
        private Task OnNutrientViewFilterEdited(FilterArgs arg)
        {
            NutrientViewName = arg.FilterFieldName;
            AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
            AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
            // The setting key depends on whether the control is used in a project, so the two uses
            // keep separate saved views.
            var uSAnalysisViewKey = _isUsedInProject ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisView) : Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisView) ;
            UserSettingsService.Data.SetValueForKey(uSAnalysisViewKey.Name,
                NutrientViewName, false);

            // Refreshes the dropdown's filter button after its selected values change.
            AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            SetViewAndFilterAnalysis();
            OnNutrientViewFilterChanged(NutrientViewName);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Raised after the view filters are reapplied, carrying the new view name.
        /// </summary>
        public event EventHandler<NutrientViewFilterChangedEventArgs> NutrientViewFilterChanged;

        private void OnNutrientViewFilterChanged(string nutrientViewName)
        {
            NutrientViewFilterChanged?.Invoke(this, new NutrientViewFilterChangedEventArgs(nutrientViewName));
        }

        private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
        {
            // Each checked field name is mapped back to its value type. An empty argument gives an
            // empty list, which leaves only the dry matter row passing the filter.
            var selectedNutrientValueTypes = arg.Any()
                ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList()
                : new List<BestmixFormulaNutrientValueType>();
            SelectedNutrientTypeValues = selectedNutrientValueTypes;

            AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
            AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues
                .Select(x => x.Name));
            var uSAnalysisFilterKey = _isUsedInProject ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisFilter) : Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisFilter);
            // Saved as a JSON array of type names. An empty string is saved only when the
            // selection is null.
            UserSettingsService.Data.SetValueForKey(uSAnalysisFilterKey.Name,
                SelectedNutrientTypeValues == null
                    ? ""
                    : SelectedNutrientTypeValues.Select(x => x.Name).ToJson(),
                false);

            AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            SetViewAndFilterAnalysis();
            OnNutrientValueTypeFilterChanged(SelectedNutrientTypeValues);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Raised after the filters are reapplied, carrying the same list that was stored in
        /// SelectedNutrientTypeValues.
        /// </summary>
        public event EventHandler<NutrientValueTypeFilterChangedEventArgs> NutrientValueTypeFilterChanged;

        private void OnNutrientValueTypeFilterChanged(List<BestmixFormulaNutrientValueType> selectedNutrientValueTypes)
        {
            NutrientValueTypeFilterChanged?.Invoke(this, new NutrientValueTypeFilterChangedEventArgs(selectedNutrientValueTypes));
        }

        public void SwitchAnalysisView(BestmixFormulaAnalysisView view)
        {
            // Stores only the view's name.
            AnalysisViewName = view.Name;
        }
        #endregion
    }
}
