// RemoveMaterials(selection) of another generation of FormulaSideBySideControlViewModel, moved here unchanged from
// FormulaSideBySideControlViewModel.CompositionGrid.cs; this file is left out of the build. It showed a RemoveMaterialFromProjectNotification
// through an IDialogService resolved from Container, which exist nowhere; the remove button calls the version in
// FormulaSideBySideControlViewModel.RemoveMaterials.cs, which asks for confirmation and removes the materials through the project.
// CreateAndSetCompositionGridContext() of FormulaSideBySideControlViewModel.CompositionGrid.cs, moved here unchanged as the first commit had it:
// its composition cells were decorated only when a value HasCalculatedConstraints, with a click command (WithClickCommand)
// running CalculateLowerLimit; those members exist nowhere. The compiled .CompositionGrid version decorates the cells through the
// CompositionDecorator of .ParameterGridAndDecorators (the restrictions decorator) instead.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient.Extensions;
using Norrorel.Framework.AutoMapper;
using Norrorel.Framework.Collections.Interfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Grid.ExtraChoices;
using Norrorel.Framework.Frontend.Classes.Grid.FilterByClipBoardConvertors;
using Norrorel.Framework.Frontend.Classes.InstantValidation;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Notification;
using Norrorel.Framework.Frontend.Classes.Other;
using Norrorel.Framework.Frontend.Classes.Tabs;
using Norrorel.Framework.Frontend.Classes.TranslateTokens;
using Norrorel.Framework.Frontend.Controls.NavigationBar;
using Norrorel.Framework.Frontend.Dialogs;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Base.Notifications;
using Norrorel.Framework.Frontend.ViewModels.Mixins;
using Norrorel.Framework.Frontend.ViewModels.OData;
using Norrorel.Framework.NameProviders;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Adapters;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.ApiMethodTypes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Converters;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Evaluations;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Notifications;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NameProviders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Interfaces.ImportExport;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport;
using Bestmix.Frontend.ViewModels.Helpers.NavigationBar;
using Bestmix.Frontend.ViewModels.Helpers.NavigationBar.FormulaComposition;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Analyses.AnalysisImportExport;
using Bestmix.Frontend.ViewModels.Structures;
using Bestmix.Resources.Localisation;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
  public partial class FormulaSideBySideControlViewModel
  {
    private async Task RemoveMaterials(NorrorelObservableCollection<SideBySideCompositionRow> selection)
    {
      var notification = new RemoveMaterialFromProjectNotification(Project, selection, this);
      await notification.Initialize();

      var dlg = Container.Resolve<IDialogService>();
      dlg.ShowNotification(notification);
    }

    /// <summary>
    /// Call this every time the data has changed OR when the ControlType has changed ('CompositionValueType')
    /// </summary>
    private void CreateAndSetCompositionGridContext()
    {
      // The visible formula ids are rebuilt from scratch below, one per formula column added, so
      // they stay in step with the columns of the new context.
      _currentlyVisibleFormulaIds.Clear();

      // A fresh context is built on every call and only assigned to CompositionGridContext at the
      // end, so that property is replaced only once the context is fully configured.
      var ctx = new NorrorelGridContext<SideBySideCompositionRow>();

      ctx
        .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
        .WithDecorator(CompositionCodeDecorator);


      ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);

      // The extended description column is available but starts hidden.
      ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
        .WithIsVisible(false);

      ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);

      ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

      ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);

      // The status column exists only when either status setting is on, and even then it starts
      // hidden.
      if (_applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses)
      {
        ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
      }

      // The concentrate check box is added only for ration formulas, and its visibility follows
      // Entity.HasConcentrates through the dynamic binding.
      if (Entity.FormulaDomainTypeName == BestmixDomainType.Ration.Name)
      {
        ctx.AddFieldCheckBox(BestmixToken.Field_IsConcentrate, x => x.IsConcentrate)
          .WithDynamicIsVisible(() => Entity.HasConcentrates)
          .WithIsDynamic();
      }

      // This runs before the loop below, so only the material columns added so far are fixed; the
      // per-formula value columns stay unfixed.
      ctx.GridFields.ForEach(x => x.IsFixed = true);

      // One filter, shared by every formula column, limits the constraint type choices to types
      // whose FilterCharacters are not null, empty or white space.
      var typeFilter = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.IsNotNullEmptyOrWhiteSpace);

      // for every Formula, we add the values in which we want to see but grouped under the 'controlTypeName'
      var sortedFormulas = Project.UsedFormulas.OrderBy(f => f.DisplaySequence ?? int.MaxValue).ToList();
      // i counts over all sorted formulas, filtered or not, so each row's Values list must hold
      // one entry per used formula in this same sorted order; a site filter leaves gaps in the
      // indexes used, not in Values.
      for (var i = 0; i < sortedFormulas.Count; i++)
      {
        FormulaProjectFormula formula = sortedFormulas[i];

        // A site filter of -1 shows every formula; otherwise only formulas of that site get a
        // column and are recorded as visible.
        if (formula.Formula.SiteId == _formulaSiteIdForFilter || _formulaSiteIdForFilter == -1)
        {
          _currentlyVisibleFormulaIds.Add(formula.Id);

          // Lower and upper limit views are column-level read only unless the user has the manage
          // lower and upper limits function; every other value type leaves the column editable,
          // with per-cell IsReadOnly still applying.
          var isReadOnlyField = (Entity.CompositionValueTypeName == BestmixSideBySideCompositionColumn.LowerLimit.Name || Entity.CompositionValueTypeName == BestmixSideBySideCompositionColumn.UpperLimit.Name) && !HasFunctionManageLowerAndUpperLimits;

          // The for loop variable is one variable shared by all iterations, so without this
          // per-iteration copy every lambda below would read its final value,
          // sortedFormulas.Count.
          var index = i;

          // Adds one column per formula, all under the field name CompositionValue and headed by
          // the formula's DisplayValue. Every binding reads Values[index] of the row, and edits
          // are reported with the formula id and the same index. The chain returns the field,
          // whose header colour is then set from the formula's optimisation status.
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
            .WithDecorator(cell => {
              // Only values with calculated constraints get a decoration, which shows those
              // constraints and runs CalculateLowerLimit on that value when clicked.
              if (cell.CurrentRow.Values[index].HasCalculatedConstraints) return new NorrorelGridCellDecoration(cell.CurrentRow.Values[index].CalculatedConstraints).WithClickCommand(CommandBuilder.Create(CalculateLowerLimit).WithParameter(cell.CurrentRow.Values[index]).Build());
              // Returning null leaves the cell undecorated.
              return null;
            })
            .WithSimpleLookUp()
            .WithDynamicTooltipBindingPath(x => x.Values[index].AvailableTokenTranslatedValue)
            .WithIsDynamic()
            .WithIsEditable(!isReadOnlyField)
            .HeaderBackgroundColor = BestmixFormulaOptimizationStatus.GetColorByStatusName(formula.OptimizationStatusName);
        }
      }

      // The only menu button removes the selected rows. The selection is read from
      // CompositionGridContext at click time, not from ctx, and is passed as null while no context
      // is set.
      ctx.ContextMenuItems = new NorrorelMenuItemCollection {
        new NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete, CommandBuilder.CreateAsync(async o =>
        {
          await RemoveMaterials(CompositionGridContext?.SelectedItems);
        })),
      };

      ctx.EnableCustomRowColoring = true;

      // Column settings are kept per user under FormulaCompositionGridSettingKey and are created
      // when none exist yet.
      ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FormulaCompositionGridSettingKey);

      // Rows are read through a delegate, so the grid gets Entity.CompositionRows as they are when
      // it asks, not as they were at build time.
      ctx.DynamicItems = () => Entity.CompositionRows;

      // DetermineCompositionCurrentEmptyStateCallback picks which of the default empty states the
      // grid shows when it has no rows.
      ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCompositionCurrentEmptyStateCallback));

      CompositionGridContext = ctx;
    }
  }
}
