/*
 * Shows the livestock feeding animals page of a wizard as a grid. In individual mode the grid has
 * one row per animal, and in average mode it has one row per livestock stage; the calculation type
 * name in the shared configuration picks the mode. On activation the page reloads parameter values
 * from the backend, but only when the shared state flags report changes. It then rebuilds the
 * grid, with one column for each configured parameter marked for animals. Cell edits and stage
 * changes call backend functions and write the returned values back into rows of the shared list.
 * Value loads and parameter edits also set AnimalsDataChanged on the shared state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Autofac;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiFunctions = Bestmix.Domain.ApiFunctions;

namespace Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding;

public class AnimalsViewModel : WizardExPageViewModelBase
{
    /// <summary>
    /// Shared wizard state. It holds the configuration, the customer, the change flags and the
    /// parameter value list that the grid displays and the backend calls refill.
    /// </summary>
    private ISharedLivestockFeeding _sharedState;
    private NorrorelGridContext<LivestockAnimalParameterValue> _animalGridContext;
    /// <summary>
    /// Starts as an empty list, so the stage lookup column has something to read even when no
    /// customer is set.
    /// </summary>
    private List<ListLivestockStage> _customerLivestockStages = new ();

    public ISharedLivestockFeeding SharedState
    {
        get => _sharedState;
        set
        {
            if (Equals(_sharedState, value))
            {
                return;
            }

            _sharedState = value;
            OnPropertyChanged(nameof(SharedState));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Animals;

    public NorrorelGridContext<LivestockAnimalParameterValue> AnimalGridContext
    {
        get => _animalGridContext;
        private set
        {
            if (Equals(_animalGridContext, value))
            {
                return;
            }

            _animalGridContext = value;
            OnPropertyChanged(nameof(AnimalGridContext));
        }
    }

    public List<ListLivestockStage> CustomerLivestockStages
    {
        get => _customerLivestockStages;
        set
        {
            // Comparison is by instance. Adding to or removing from the current list raises no
            // change notification; only assigning a different list instance does.
            if (Equals(_customerLivestockStages, value))
            {
                return;
            }

            _customerLivestockStages = value;
            OnPropertyChanged(nameof(CustomerLivestockStages));
        }
    }

    public AnimalsViewModel(ISharedLivestockFeeding sharedState)
    {
        SharedState = sharedState;
    }

    /// <inheritdoc />
    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Any type name other than Individual gets the average-per-stage header, even though no
        // grid is built for such a name below.
        Header = SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Individual.Name
                     ? BestmixToken.UiLabel_AnimalsOverviewPerAnimal
                     : BestmixToken.UiLabel_AnimalsOverviewAveragePerStage;

        // Runs before the grid is built, so a rebuilt grid reads values that are already
        // refreshed.
        await UpdateData();

        // Cleared here so that, when the type name matches neither mode, the page ends up with no
        // grid rather than the previous one.
        AnimalGridContext = null;

        if (SharedState.Customer is not null)
        {
            // Without a customer, the stage list from an earlier activation, or the initial empty
            // list, is kept.
            CustomerLivestockStages = SharedState.Customer.LivestockData.LivestockStageSelection.Select(ls => ls.LivestockStage).ToList();
        }

        if (SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Individual.Name)
        {
            BuildIndividualAnimalGridContext();
        }
        else if (SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Average.Name)
        {
            BuildAverageAnimalGridContext();
        }
    }

    private async Task UpdateData()
    {
        // Both flags are reset before the fetch starts, so they stay reset even if the fetch
        // throws.
        if (SharedState.HasPendingChanges || SharedState.RationOverviewDataChanged)
        {
            SharedState.HasPendingChanges = false;
            SharedState.RationOverviewDataChanged = false;

            await GetDataForCalculation();
        }
    }

    /// <inheritdoc />
    public override async Task<bool> EvaluatePage()
    {
        // The check below is synchronous; this await only keeps the async override signature.
        await Task.CompletedTask;
        Errors.Clear();

        // A null or empty value list fails the page and records the no-animals message for
        // display.
        if (SharedState.LivestockAnimalParameterValues.IsNullOrEmpty())
        {
            Errors.Add(BestmixToken.UiLabel_NoAnimalsForCustomer);
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public override async Task<bool> OnBeforeTryFinishFast()
    {
        // Update data before finishing
        if (SharedState.HasPendingChanges || SharedState.RationOverviewDataChanged)
        {
            SharedState.HasPendingChanges = false;
            SharedState.RationOverviewDataChanged = false;

            await GetDataForCalculation();
        }

        // Uses the same refresh rule as UpdateData but reports failure only through the return
        // value; it adds nothing to Errors.
        return !SharedState.LivestockAnimalParameterValues.IsNullOrEmpty();
    }

    private async Task GetDataForCalculation()
    {
        // Clears the existing list in place, so the grid's DynamicItems delegate, which reads this
        // same list, sees the new rows.
        SharedState.LivestockAnimalParameterValues.Clear();

        // Unlike OnActivated, every type name other than Individual takes the average function
        // here.
        if (SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Individual.Name)
        {
            // The backend receives the configuration and the customer id and returns JSON, which
            // is deserialized into the row list.
            var calculatedValues = (await ExecuteFunction(ApiFunctions.ApiFunction.CalculateLivestockAnimalIndividualParameterValues,
                                                          SharedState.Configuration,
                                                          new FunctionArgument().WithInt(SharedState.Configuration.Settings.FeedingLivestockCustomerId)))
               .Result.Json.FromJson<List<LivestockAnimalParameterValue>>();

            SharedState.LivestockAnimalParameterValues.AddRange(calculatedValues);
        }
        else
        {
            var calculatedValues = (await ExecuteFunction(ApiFunctions.ApiFunction.CalculateLivestockAnimalAverageInputParameterValues,
                                                          SharedState.Configuration,
                                                          new FunctionArgument().WithInt(SharedState.Configuration.Settings.FeedingLivestockCustomerId)))
               .Result.Json.FromJson<List<LivestockAnimalParameterValue>>();

            SharedState.LivestockAnimalParameterValues.AddRange(calculatedValues);
        }

        // Set even when the backend returned no rows.
        SharedState.AnimalsDataChanged = true;
    }

    private void BuildIndividualAnimalGridContext()
    {
        AnimalGridContext = null;

        NorrorelGridContext<LivestockAnimalParameterValue> gridContext = new ();
        // Animal code and current stage stay as fixed columns. The lookup reads
        // CustomerLivestockStages through a delegate, so it uses whatever list is current when the
        // lookup is evaluated.
        gridContext.AddFieldLabel(BestmixToken.UiLabel_Animal, x => x.AnimalCode).WithIsFixed();
        gridContext.AddFieldForeignKeyLookup(this, BestmixToken.UiLabel_CurrentStage, x => x.CurrentLivestockStage, () => CustomerLivestockStages, SelectedLivestockChanged, true)
                       .WithIsFixed();

        // Only parameters flagged ShowInAnimals become columns, in the order of the configured
        // collection.
        List<ListParameter> neededParameters = SharedState.Configuration.Selections.FeedingLivestockParametersCollection.Where(p => p.ShowInAnimals).Select(p => p.Parameter).ToList();

        for (int i = 0; i < neededParameters.Count; i++)
        {
            ListParameter parameter = neededParameters[i];
            // Use temp variables to store parameter index so expression tree based specific to each parameter
            string parameterIndex = new ParameterValue(parameter.Id).DomainKey;

            // Column header text, for example a parameter "Weight" with unit "kg" gives "Weight -
            // kg".
            string parameterName = parameter.DescriptionOrNoDescription;
            if (parameter.Unit is not null)
            {
                parameterName += " - " + parameter.Unit.DescriptionOrNoDescription;
            }

            NorrorelTranslateToken parameterToken = NorrorelTranslateToken.FromText(parameterName);
            // A parameter with id 12 gets column key "paramVisualValue 12". Every accessor indexes
            // ParameterValues by that parameter's DomainKey. Edits go to ParameterValueChanged,
            // and the decorator marks cells where a boundary was applied.
            gridContext.AddFieldVariableType($"paramVisualValue {parameter.Id}",
                                             parameterToken,
                                             x => x.ParameterValues[parameterIndex].VisualValue, x => x.ParameterValues[parameterIndex].DataType,
                                             x => x.ParameterValues[parameterIndex].ListValues, x => x.ParameterValues[parameterIndex].NumberOfDecimals,
                                             null,
                                             true,
                                             arg => ParameterValueChanged(arg, parameter))
                       .WithDecorator<LivestockAnimalParameterValue>(arg => ParameterValueDecorator(arg, parameter.Id))
                       .WithIsDynamic();
        }

        // A delegate rather than a snapshot, so the grid always reads the current shared list.
        gridContext.DynamicItems = () => SharedState.LivestockAnimalParameterValues;
        gridContext.ShowAutoFilterRow = false;
        // Individual and average grids use separate user-setting keys, so their stored layouts
        // stay apart.
        gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LivestockFeeding_IndividualAnimals_Grid);
        AnimalGridContext = gridContext;
    }

    private async Task SelectedLivestockChanged(LivestockAnimalParameterValue row, ListLivestockStage liveStockStage)
    {
        row.CurrentLivestockStageId = liveStockStage.Id;
        // The stage id is set locally first. The backend then receives the row key and the stage
        // id and returns the full recalculated row, which replaces the row's contents below.
        var liveStockAnimal = (await ExecuteFunction(ApiFunctions.ApiFunction.SetLivestockAnimalLivestockStage,
                                                     SharedState.Configuration,
                                                     new FunctionArgument()
                                                        .WithDomainKey(row.DomainKey)
                                                        .WithInt(liveStockStage.Id)))
           .Result.Json.FromJson<LivestockAnimalParameterValue>();

        // Use overwrite to avoid closing of grid;
        row.OverwriteFrom(liveStockAnimal);
    }

    private async Task ParameterValueChanged(RowCellValue arg, ListParameter parameter)
    {
        var row = (LivestockAnimalParameterValue)arg.CurrentRow;
        var value = arg.CellValue;

        // ParameterValueDecorator reads this set, so removing the id takes the boundary marker off
        // the edited cell.
        if (row.ParameterIdsWithBoundaryApplied.Contains(parameter.Id))
        {
            // Remove boundary message if set by user
            row.ParameterIdsWithBoundaryApplied.Remove(parameter.Id);
        }

        // Use correct domainKey for Livestock animal type
        var domainKeyToUse = SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Individual.Name
                                 ? row.DomainKey
                                 : row.DomainKeyForLivestock;

        // Sends the raw cell value as JSON together with the parameter id and data type. The
        // backend returns the recalculated value as an untyped object.
        var recalculatedValue = (await ExecuteFunction(ApiFunctions.ApiFunction.SetLivestockAnimalParameterValue,
                                                       SharedState.Configuration,
                                                       new FunctionArgument()
                                                          .WithDomainKey(domainKeyToUse)
                                                          .WithInt(parameter.Id) // Int for parameterId
                                                          .WithJsonObject(value)
                                                          .WithEnum(parameter.DataType)))
           .Result.Json.FromJson<object>();

        // Stores the recalculated value in the row's matching ParameterValue, looked up by the
        // same DomainKey the column accessors use.
        row.ParameterValues.GetByDomainKey(new ParameterValue(parameter.Id).DomainKey).Value = recalculatedValue;
        SharedState.AnimalsDataChanged = true;
    }

    /// <summary>
    /// Returns an info icon with the boundary-applied label when the row lists this parameter id as
    /// boundary-applied; null leaves the cell undecorated.
    /// </summary>
    private NorrorelGridCellDecoration ParameterValueDecorator(RowCellValue<LivestockAnimalParameterValue> arg, int parameterId)
    {
        if (arg.CurrentRow.ParameterIdsWithBoundaryApplied.Contains(parameterId))
        {
            return new NorrorelGridCellDecoration(BestmixImage.InfoLightBlue, BestmixToken.UiLabel_BoundaryApplied);
        }

        return null;
    }

    private void BuildAverageAnimalGridContext()
    {
        AnimalGridContext = null;

        NorrorelGridContext<LivestockAnimalParameterValue> gridContext = new ();
        // Average rows are identified by their stage: code and description are visible, and the
        // extended description column is hidden but can be shown.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.CurrentLivestockStage.Code).WithIsFixed();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.CurrentLivestockStage.DescriptionText).WithIsFixed();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.CurrentLivestockStage.ExtendedDescriptionText).WithIsVisible(false).WithIsFixed();

        List<ListParameter> neededParameters = SharedState.Configuration.Selections.FeedingLivestockParametersCollection.Where(p => p.ShowInAnimals).Select(p => p.Parameter).ToList();

        for (int i = 0; i < neededParameters.Count; i++)
        {
            ListParameter parameter = neededParameters[i];

            // Use temp variables to store parameter index so expression tree based specific to each parameter
            string parameterIndex = new ParameterValue(parameter.Id).DomainKey;

            string parameterName = parameter.DescriptionOrNoDescription;
            if (parameter.Unit is not null)
            {
                parameterName += " - " + parameter.Unit.DescriptionOrNoDescription;
            }

            NorrorelTranslateToken parameterToken = NorrorelTranslateToken.FromText(parameterName);
            // Same column construction as in individual mode, plus a per-row read-only rule taken
            // from the parameter value's IsNumericOrPriceParameter.
            gridContext.AddFieldVariableType($"paramVisualValue {parameter.Id}",
                                             parameterToken,
                                             x => x.ParameterValues[parameterIndex].VisualValue, x => x.ParameterValues[parameterIndex].DataType,
                                             x => x.ParameterValues[parameterIndex].ListValues, x => x.ParameterValues[parameterIndex].NumberOfDecimals,
                                             null,
                                             true,
                                             arg => ParameterValueChanged(arg, parameter))
                       .WithDecorator<LivestockAnimalParameterValue>(arg => ParameterValueDecorator(arg, parameter.Id))
                       .WithDynamicIsReadonly<LivestockAnimalParameterValue>(x => x.ParameterValues[parameterIndex].IsNumericOrPriceParameter)
                       .WithIsDynamic();
        }

        gridContext.DynamicItems = () => SharedState.LivestockAnimalParameterValues;
        gridContext.ShowAutoFilterRow = false;
        gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LivestockFeeding_AverageAnimals_Grid);
        AnimalGridContext = gridContext;
    }
}
