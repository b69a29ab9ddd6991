/*
 * Runs the analysis grid of the side-by-side view. The grid has fixed nutrient columns plus one
 * value column for each used formula. Rows are narrowed by a view mode and by selected nutrient
 * value types, the grid picks an empty state, and cell edits are sent to the server.
 * SetAnalysisValueType switches the value type on the server, rebuilds the grid context and then
 * reapplies the filter. That order matters because SetViewAndFilterAnalysis does nothing while
 * AnalysisGridContext is null. _filtersAnalysis is shared between the filter-edit handler and
 * SetViewAndFilterAnalysis.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using AutoMapper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;
// ReSharper disable ExplicitCallerInfoArgument
public partial class FormulaSideBySideControlViewModel : ViewModelBase, IFormulaSideBySideControlViewModel, IHasEntity<SideBySide>, IHasNutrientSelectionTable, ICanHaveMultipleViews
{
    private async Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
    {
        // Each filter field name is turned into a value type through GetByName, and an empty
        // argument gives an empty list.
        List<BestmixFormulaNutrientValueType>? filters =
            arg.Any() ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList() : [];

        _filtersAnalysis = filters;

        // The selection is stored as a JSON list of type names under the analysis filter key.
        UserSettingsService.Data.SetValueForKey(FormulaAnalysisFilterSettingKey.Name, _filtersAnalysis == null ? "" : _filtersAnalysis.Select(x => x.Name).ToJson(), false);

        // The list is cleared before adding, so the dropdown's selection matches the new filter
        // list exactly and keeps nothing from earlier picks.
        AnalysisFilterDropdownContext!.SelectedFilterValues[AnalysisNutrientTypeToken].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[AnalysisNutrientTypeToken].AddRange(filters.Select(x => x.Name));

        // First() throws if AnalysisButtons holds no NorrorelMenuFilterButton.
        AnalysisButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext!.FilterEdited();

        SetViewAndFilterAnalysis();

        // This is the only await, so all the work above runs synchronously.
        await Task.FromResult(true);
    }

    public void SetViewAndFilterAnalysis()
    {
        // Returns early when the grid has not been built yet, which is why the grid must be
        // created before this method is called.
        if (AnalysisGridContext == null)
        {
            return;
        }

        NorrorelFilter<SideBySideAnalysisRow> nutrientViewFilter = new();
        // WithValues keeps rows that have a value or constraints, and WithConstraints keeps only
        // constrained rows. Any other view name adds no fields, so this group stays empty.
        if (AnalysisNutrientViewName == BestmixRecipeViewAnalysis.WithValues.Name)
        {
            nutrientViewFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.HasValue, NorrorelFilterOperator.Equals, true, NorrorelFilterFieldParenthesisMode.None);
            nutrientViewFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.HasConstraints, NorrorelFilterOperator.Equals, true, NorrorelFilterFieldParenthesisMode.None);
        }
        else if (AnalysisNutrientViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
        {
            nutrientViewFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.HasConstraints, NorrorelFilterOperator.Equals, true, NorrorelFilterFieldParenthesisMode.None);
        }

        if (nutrientViewFilter.FilterFields.Any())
        {
            // The dry matter row is OR'ed in only when the view group already has fields, so it
            // stays visible in the narrowed views.
            nutrientViewFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.NutrientId, NorrorelFilterOperator.Equals, DryMatterId);
        }

        NorrorelFilter<SideBySideAnalysisRow> nutrientTypeFilter = new();
        if (_filtersAnalysis != null && _filtersAnalysis.Any())
        {
            foreach (BestmixFormulaNutrientValueType nutrientValueType in _filtersAnalysis)
            {
                // One OR clause is added for each selected value type. With no selection the loop
                // adds nothing.
                nutrientTypeFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.NutrientValueTypeName, NorrorelFilterOperator.Equals, nutrientValueType.Name);
            }
        }

        // Dry matter is always OR'ed into the type group, so its row passes this group whatever
        // types are chosen.
        nutrientTypeFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.NutrientId, NorrorelFilterOperator.Equals, DryMatterId);

        // A row must pass both groups. For example, with WithConstraints and type A selected, a
        // row shows when (HasConstraints or dry matter) and (type A or dry matter).
        NorrorelFilter<SideBySideAnalysisRow> filter = new(NorrorelBooleanOperator.AND, nutrientViewFilter, nutrientTypeFilter);

        AnalysisGridContext.FixedFilter = filter;
    }

    // ReSharper disable once CognitiveComplexity
    private void CreateAndSetAnalysisGridContext()
    {
        NorrorelGridContext<SideBySideAnalysisRow> gridContext = new();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
            .WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.NutrientValueType.DisplayValue);
        // The five label columns above are fixed. The extended description starts hidden.
        gridContext.GridFields.ForEach(x => x.IsFixed = true);

        // Formulas without a DisplaySequence sort as int.MaxValue, so sequences 2, null and 1 come
        // out in the order 1, 2, null.
        List<FormulaProjectFormula> formulas = Project!.UsedFormulas.OrderBy(f => f.DisplaySequence.GetValueOrDefault(int.MaxValue)).ToList();
        for (int index = 0; index < formulas.Count; index++)
        {
            FormulaProjectFormula formula = formulas[index];

            // A site id of -1 shows formulas from all sites. Skipped formulas still use up an
            // index, so colIndex stays the position in the ordered list.
            if (formula.Formula.SiteId != _formulaSiteIdForFilter && _formulaSiteIdForFilter != -1)
            {
                continue;
            }

            bool isReadOnly = false;
            // Limit columns are read-only without the limits function, and target columns are
            // read-only without the targets function. Cells can also be read-only one by one
            // through Values[colIndex].IsReadOnly.
            if ((Entity!.AnalysisValueTypeName == BestmixSideBySideAnalysisColumn.LowerLimit.Name || Entity.AnalysisValueTypeName == BestmixSideBySideAnalysisColumn.UpperLimit.Name) && !HasFunctionManageLowerAndUpperLimits)
            {
                isReadOnly = true;
            }

            if (Entity.AnalysisValueTypeName == BestmixSideBySideAnalysisColumn.Target.Name && !HasFunctionManageNutrientTargets)
            {
                isReadOnly = true;
            }

            // A copy is needed because a for-loop variable is shared by all closures, so every
            // column's lambdas would otherwise read the final index.
            int colIndex = index;
            gridContext.AddFieldVariableType(
                "AnalysisValue",
                NorrorelTranslateToken.FromText(formula.DisplayValue),
                x => x.Values[colIndex].VisualValue,
                x => x.Values[colIndex].DataType,
                null,
                x => x.NrOfDecimals,
                x => x.Values[colIndex].IsReadOnly,
                a => OnAnalysisValueEdited(a, formula.Id, colIndex))
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithIsResizable(false)
                .WithDecorator<SideBySideAnalysisRow>(d => AnalysisDecorator(d, colIndex))
                .WithSimpleLookUp(true)
                .WithIsDynamic(true)
                .WithIsEditable(!isReadOnly)
                .HeaderBackgroundColor = BestmixFormulaOptimizationStatus.GetColorByStatusName(formula.OptimizationStatusName);
        }

        gridContext.EnableCustomRowColoring = true;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FormulaAnalysisGridSettingKey);
        // These are lambdas, so the grid reads Entity's current rows and sequencer each time
        // instead of a snapshot.
        gridContext.DynamicItems = () => Entity!.AnalysisRows;
        gridContext.DynamicSequencer = () => AnalysisContextSequencer;
        gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineAnalysisCurrentEmptyStateCallback, EEmptyStatesViewSize.FillViewPort));

        AnalysisGridContext = gridContext;
    }

    public void DetermineAnalysisCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (AnalysisFilterDropdownContext == null)
        {
            return;
        }

        // This query is lazy and runs only at the Any() check below.
        IEnumerable<NorrorelFilterDropdownField> metaItems = AnalysisFilterDropdownContext.FilterFields.Where(x => x is { FieldType: NorrorelFilterDropdownFieldType.MetaItem, IsSelected: false });

        // While the manager holds its current state, no new state is chosen.
        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }

        // NoResults is shown when anything narrows the rows: grid filters, a view other than All,
        // a nutrient selection table, or an unselected meta item. Otherwise the grid is treated as
        // plainly Empty.
        if (gridFiltersActive || AnalysisNutrientViewName != BestmixRecipeViewAnalysis.All.Name || NutrientSelectionTable != null || metaItems.Any())
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
        }
        else
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }
    }

    private async Task OnAnalysisValueEdited(RowCellValue arg, int formulaId, int index)
    {
        // The wait cursor and busy indicator are disposed in reverse order, even if the server
        // call throws.
        using (WaitCursor.CreateWaitCursor())
        {
            using (new BusyIndicator(this))
            {
                if (arg.CurrentRow is not SideBySideAnalysisRow row)
                {
                    return;
                }

                // The edit always targets the Total analysis set. It sends the row's nutrient and
                // value type, the entity's current analysis column and the edited cell value at
                // this column index.
                FormulaSetNutrientValueArg nutrientValueArg = new(
                    BestmixAnalysisSet.Total.Name,
                    row.NutrientId,
                    Entity!.AnalysisValueTypeName,
                    row.NutrientValueTypeName,
                    row.Values[index].VisualValue,
                    null,
                    false);

                await ExecuteFunction(ApiFunction.SideBySideSetAnalysisValue, Entity, new FunctionArgument().WithInt(formulaId).WithJsonObject(nutrientValueArg));

                // The formula's sub working copy is looked up by the formula id as a string and
                // flagged as changed.
                Project!.SubWorkingCopies.GetByDomainKey(formulaId.ToString())!.HasChanges = true;

                // Only columns other than Value, such as limits and target, count as constraints,
                // so only those edits mark the formula's constraints dirty.
                if (Entity.AnalysisValueTypeName != BestmixSideBySideAnalysisColumn.Value.Name)
                {
                    Project.MarkConstraintsAsDirty(formulaId);
                }
            }
        }
    }

    private async Task SetAnalysisValueType(string valueTypeName)
    {
        using (new BusyIndicator(this))
        {
            BestmixSideBySideAnalysisColumn valueType = BestmixSideBySideAnalysisColumn.GetByName(valueTypeName);

            await ExecuteFunction(ApiFunction.SideBySideSetAnalysisValueType, Entity, new FunctionArgument().WithEnum(valueType));

            UserSettingsService.Data.SetValueForKey(FormulaAnalysisValueTypeSettingKey.Name, valueTypeName, false);
            // The grid is rebuilt because column editability depends on the new value type. The
            // filter is then reapplied to the fresh context, which starts without a FixedFilter.
            CreateAndSetAnalysisGridContext();
            SetViewAndFilterAnalysis();
        }
    }
}
// ReSharper restore ExplicitCallerInfoArgument
