/*
 * Builds the side-by-side composition grid and handles edits to its cells. Fixed material columns
 * come first, then one editable column for each formula that passes the site filter.
 * CreateAndSetCompositionGridContext rebuilds the whole context and refills
 * _currentlyVisibleFormulaIds from the same site filter. Entity.CompositionValueTypeName sets
 * which value the formula columns show and whether limit columns can be edited. A cell edit goes
 * to the server, runs an optional callback, marks the formula's working copy dirty and then
 * reinitializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
  public partial class FormulaSideBySideControlViewModel : ViewModelBase, IFormulaSideBySideControlViewModel
  {
    /// <summary>
    /// Call this every time the data has changed OR when the ControlType has changed ('CompositionValueType')
    /// </summary>
    private void CreateAndSetCompositionGridContext()
    {
      // Emptied first because it is refilled below from the current site filter; otherwise ids
      // from an earlier filter would remain.
      _currentlyVisibleFormulaIds.Clear();

      var ctx = new NorrorelGridContext<SideBySideCompositionRow>();

      ctx
        .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
        .WithDecorator<SideBySideCompositionRow>(CompositionCodeDecorator);


      ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);

      ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
        .WithIsVisible(false);

      ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);

      ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

      ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);

      if (_applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses)
      {
        ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
      }

      if (Entity.FormulaDomainTypeName == BestmixDomainType.Ration.Name)
      {
        ctx.AddFieldCheckBox(BestmixToken.Field_IsConcentrate, x => x.IsConcentrate)
          .WithDynamicIsVisible(() => Entity.HasConcentrates)
          .WithIsDynamic();
      }

      // Only the material columns added so far are marked fixed; the formula columns are added
      // after this call and keep their own setting.
      ctx.GridFields.ForEach(x => x.IsFixed = true);

      // Offers only constraint types whose FilterCharacters are not blank; the same filter is
      // shared by every formula column.
      var typeFilter = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.IsNotNullEmptyOrWhiteSpace);

      // for every Formula, we add the values in which we want to see but grouped under the 'controlTypeName'
      var sortedFormulas = Project.UsedFormulas.OrderBy(f => f.DisplaySequence ?? int.MaxValue).ToList();
      // Formulas without DisplaySequence sort last via int.MaxValue, e.g. sequences 2, null, 1
      // give 1, 2, null; OrderBy is stable, so null entries keep their project order.
      for (var i = 0; i < sortedFormulas.Count; i++)
      {
        FormulaProjectFormula formula = sortedFormulas[i];

        // A filter value of -1 shows all formulas regardless of site.
        if (formula.Formula.SiteId == _formulaSiteIdForFilter || _formulaSiteIdForFilter == -1)
        {
          _currentlyVisibleFormulaIds.Add(formula.Id);

          // Lower and upper limit columns are editable only with the manage-limits function; every
          // other value type stays editable.
          var isReadOnlyField = (Entity.CompositionValueTypeName == BestmixSideBySideCompositionColumn.LowerLimit.Name || Entity.CompositionValueTypeName == BestmixSideBySideCompositionColumn.UpperLimit.Name) && !HasFunctionManageLowerAndUpperLimits;

          // Copies the loop variable because a for-loop variable is shared by all lambdas and
          // would read the final count; index is the position in the sorted list, formulas hidden
          // by the site filter included, and it selects the matching entry in each row's Values.
          var index = i;

          // Each column passes its formula id and index to OnCompositionValueEdited, and its
          // header is coloured by the formula's optimization status.
          ctx.AddFieldVariableType(
              "CompositionValue",
              NorrorelTranslateToken.FromText(formula.DisplayValue),
              x => x.Values[index].VisualValue,
              x => x.Values[index].DataType,
              x => x.Values[index].ListValues,
              typeFilter,
              x => x.Values[index].PossibleConstraintTypesFilterValue,
              x => x.Values[index].NrOfDecimals,
              x => x.Values[index].IsReadOnly,
              rcv => OnCompositionValueEdited(rcv, formula.Id, index))
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithIsResizable(false)
            .WithDecorator<SideBySideCompositionRow>(cell => CompositionDecorator(cell, index))
            .WithSimpleLookUp(true)
            .WithDynamicTooltipBindingPath<SideBySideCompositionRow>(x => x.Values[index].AvailableTokenTranslatedValue)
            .WithIsDynamic()
            .WithIsEditable(!isReadOnlyField)
            .HeaderBackgroundColor = BestmixFormulaOptimizationStatus.GetColorByStatusName(formula.OptimizationStatusName);
        }
      }

      ctx.ContextMenuItems = new NorrorelMenuItemCollection {
        new NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete, CommandBuilder.CreateAsync(async o =>
        {
          // Reads the selection from CompositionGridContext when the button is clicked rather than
          // capturing ctx, and passes null if no context is set.
          await RemoveMaterials(CompositionGridContext?.SelectedItems);
        })),
      };

      ctx.EnableCustomRowColoring = true;

      ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FormulaCompositionGridSettingKey);

      // A delegate, so the grid reads Entity.CompositionRows each time it asks rather than holding
      // a snapshot taken now.
      ctx.DynamicItems = () => Entity.CompositionRows;

      ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCompositionCurrentEmptyStateCallback));

      CompositionGridContext = ctx;
    }

    /// <summary>
    /// Does nothing while the manager holds its state; otherwise shows NoResults when grid filters
    /// are active or the material view or availability is not All, and Empty only when nothing at
    /// all narrows the rows.
    /// </summary>
    public void DetermineCompositionCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
      if (ctx.EmptyStatesManager.HoldCurrentState)
      {
        return;
      }

      if (gridFiltersActive || MaterialViewName != BestmixRecipeFilterMaterials.All.Name || MaterialAvailabilityName != BestmixFormulaViewAvailability.All.Name)
      {
        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
      }
      else
      {
        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
      }
    }

    #region edit actions

    /// <summary>
    /// Sends one edited cell to the server; the wait cursor and busy indicator stay active until
    /// Initialize has reloaded the data.
    /// </summary>
    private async Task OnCompositionValueEdited(RowCellValue arg, int formulaId, int index)
    {
      using (WaitCursor.CreateWaitCursor())
      {
        using (new BusyIndicator(this))
        {
          // Rows of any other type are ignored and nothing is sent.
          if (arg.CurrentRow is not SideBySideCompositionRow currentRow)
          {
            return;
          }

          // For the Type column the cell holds a constraint type object, so only its Name is sent
          // (null if the cell holds something else); other columns send the raw visual value.
          var newValue = Entity.CompositionValueTypeName == BestmixSideBySideCompositionColumn.Type.Name
            ? (currentRow.Values[index].VisualValue as BestmixFormulaMaterialConstraintType)?.Name
            : currentRow.Values[index].VisualValue;

          // Argument order is formula id, material typed id, concentrate flag, value type, new
          // value, then the evaluation and financial auto-run flags in that order.
          var arguments = new FunctionArgument()
            .WithInt(formulaId)
            .WithTypedId(currentRow.MaterialTypedId)
            .WithBool(currentRow.IsConcentrate)
            .WithEnum(Entity.CompositionValueType)
            .WithJsonObject(newValue)
            .WithBoolList(new List<bool> { AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation });

          await ExecuteFunction(ApiFunction.SideBySideSetCompositionValue, Entity, arguments);

          // The optional callback runs after the server update but before the working copy is
          // marked dirty and before data is reloaded.
          if (_onAfterSideBySideCompositionValueChanged != null)
          {
            await _onAfterSideBySideCompositionValueChanged.Invoke(Entity);
          }

          // Dirty checking
          Project.SubWorkingCopies.GetByDomainKey(formulaId.ToString()).HasChanges = true;

          // just to make sure they are set, so we can check later on
          if (ConstraintsChanged())
          {
            // Only constraint-related value types mark constraints dirty; the working copy is
            // flagged as changed for every edit.
            Project.MarkConstraintsAsDirty(formulaId);
          }

          // Reloads so the grid shows the values as the server left them.
          await Initialize();
        }
      }
    }

    /// <summary>
    /// Compares literal names; they must match the value type names set by SetCompositionValueType.
    /// </summary>
    private bool ConstraintsChanged()
    {
      return Entity.CompositionValueTypeName == "Minimum" || Entity.CompositionValueTypeName == "Maximum" ||
        Entity.CompositionValueTypeName == "LowerLimit" || Entity.CompositionValueTypeName == "UpperLimit" ||
        Entity.CompositionValueTypeName == "Type";
    }



    /// <summary>
    /// Switches which value the formula columns show, stores the choice in user data settings, then
    /// rebuilds the grid.
    /// </summary>
    private async Task SetCompositionValueType(BestmixSideBySideCompositionColumn valueType)
    {
      using (new BusyIndicator(this))
      {
        // Sends the changed material prices along with the new value type name.
        var argument = new SideBySideSetCompositionValueTypeArg(valueType.Name, Project.Materials.ChangedPrices());

        await ExecuteFunction(ApiFunction.SideBySideSetCompositionValueType, Entity, argument);

        UserSettingsService.Data.SetValueForKey(FormulaCompositionValueTypeSettingKey.Name, valueType.Name, false);

        // Neither @IC nor AAC take hidden columns into account whilst exporting. Therefore, we need to update our GridContext accordingly
        // Or else, we get already deselected values while exporting. Resulting in incomplete exports
        CreateAndSetCompositionGridContext();
        // Filters are reapplied because the rebuilt context replaced the one they were set on.
        ApplyCompositionFilters();
      }
    }

    #endregion

  }
}
