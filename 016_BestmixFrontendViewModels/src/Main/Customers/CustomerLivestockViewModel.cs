/*
 * Backs the livestock part of a customer edit screen. It builds grid contexts for the customer's
 * livestock stages, the criteria and boundaries of the selected stage, per-animal parameter values
 * and averaged values. Each cell edit, removal or add is sent as a server function call through
 * ExecuteFunction or ExecuteSharedFunction, together with the entity. The stage grid's selection
 * replaces CriteriaFilter and BoundaryFilter, which the criteria and boundary grids read through
 * their fixed-filter lambdas. AnimalDataHasPendingChanges is set by every animal-data change and
 * cleared only when the averages tab recalculates. Import and regroup commands call server
 * functions and refresh the extra-information view model; import also writes a log file when the
 * result carries entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Session;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Customers;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.CustomerTemplate;
using System.IO;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Customers;

/// <summary>
/// Edit part for a Customer entity. It reads its parent as CustomerEditViewModel for user-setting
/// keys and for the CustomerTemplate that supplies the animal grid columns.
/// </summary>
public class CustomerLivestockViewModel : EditViewModelPartBase<Customer>
{
    private IControlUserSetting _definitionsGridLayoutUserSettings;

    /// <summary>
    /// Starts with the same filter LivestockStageChanged builds when no stage is selected, so the
    /// criteria grid has a filter before any selection exists.
    /// </summary>
    private NorrorelFilter<LivestockCriteriaParameterValue> _criteriaFilter = new NorrorelFilter<LivestockCriteriaParameterValue>(x => x.LivestockStageId, new List<int>(), true);
    /// <summary>
    /// Boundary counterpart of _criteriaFilter, built the same way and replaced at the same points.
    /// </summary>
    private NorrorelFilter<LivestockBoundaryParameterValue> _boundaryFilter = new NorrorelFilter<LivestockBoundaryParameterValue>(x => x.LivestockStageId, new List<int>(), true);
    private NorrorelTranslateToken _selectedLivestockStageToken;
    private NorrorelGridContext<LivestockStageSelectionValue> _livestockStagesGridContext;
    private NorrorelGridContext<LivestockCriteriaParameterValue> _livestockStageCriteriaGridContext;
    private NorrorelGridContext<LivestockBoundaryParameterValue> _livestockStageBoundariesGridContext;
    private NorrorelMenuItemCollection _livestockStageButtonsMenuItemCollection;
    /// <summary>
    /// Tab indices compared against SelectedAnimalDetailsTabIndex in AnimalDetailsTabChanged and
    /// RegroupAnimals; they must match the order of the tabs in the view.
    /// </summary>
    private const int AnimalDetailsAnimalValuesTab = 0;
    private const int AnimalDetailsAverageValuesTab = 1;
    /// <summary>
    /// Starts true so the first visit to the averages tab triggers a calculation. OnAfterEntityOpen
    /// sets it back to true for each newly opened entity.
    /// </summary>
    private bool _animalDataHasPendingChanges = true;
    private int _selectedAnimalDetailsTabIndex;
    private ICommand _importAnimalsCommand;
    private ICommand _regroupAnimalsCommand;
    private NorrorelGridContext<LivestockAnimalParameterValue> _animalParameterValuesGridContext;
    private NorrorelGridContext<LivestockAnimalParameterValue> _averageParameterValuesGridContext;
    /// <summary>
    /// Non-null from the start because the averages grid's DynamicItems returns this list directly,
    /// before any calculation has run.
    /// </summary>
    private List<LivestockAnimalParameterValue> _averageLivestockAnimalParameterValues = new List<LivestockAnimalParameterValue>();
    /// <summary>
    /// Stages offered in the animal grid's current-stage lookup.
    /// SetAnimalDataAllowedLivestockStages recomputes it whenever the customer's stage selection
    /// changes.
    /// </summary>
    private List<ListLivestockStage> _customerLivestockStages = new List<ListLivestockStage>();
    private CustomerLivestockExtraInformationViewModel _extraInformationViewModel;

    public CustomerLivestockViewModel()
    {
            
    }

    /// <summary>
    /// Null when the parent is not a CustomerEditViewModel. Both animal grid builders dereference
    /// it while building columns, so they need that parent to be in place.
    /// </summary>
    public CustomerTemplate CustomerTemplate => (base.ParentViewModel as CustomerEditViewModel)?.CustomerTemplate;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Livestock;

    public CustomerEditViewModel CustomerEditViewModel => Parent as CustomerEditViewModel;

    // Livestock definition

    public NorrorelUserSettingKey LivestockDefinitionLayoutControlSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Customer_Edit_LivestockDefinitionGridLayout);

    /// <summary>
    /// The same pattern holds for the properties below: the setter returns early when Equals
    /// reports no change, so OnPropertyChanged fires only on a real replacement. Assigned once in
    /// OnInitialized.
    /// </summary>
    public IControlUserSetting DefinitionsGridLayoutUserSettings
    {
        get => _definitionsGridLayoutUserSettings;
        set
        {
            if (Equals(_definitionsGridLayoutUserSettings, value))
            {
                return;
            }

            _definitionsGridLayoutUserSettings = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Each getter asks the parent for the key on every access, so these keys always follow the
    /// parent's current template.
    /// </summary>
    public NorrorelUserSettingKey LivestockStagesSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Customer_Edit_LivestockStagesGrid);
    public NorrorelUserSettingKey LivestockCriteriaSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Customer_Edit_LivestockCriteriaGrid);
    public NorrorelUserSettingKey LivestockBoundariesSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Customer_Edit_LivestockBoundariesGrid);

       
    // Livestock stages definition

    public NorrorelTranslateToken LivestockStagesToken => BestmixDomainType.LivestockStage.TranslateTokenPlural;

    /// <summary>
    /// Set by LivestockStageChanged from the selected stage's display token. When the selection
    /// becomes null it is left unchanged, so it keeps showing the last selected stage.
    /// </summary>
    public NorrorelTranslateToken SelectedLivestockStageToken
    {
        get => _selectedLivestockStageToken;
        set
        {
            if (Equals(_selectedLivestockStageToken, value))
            {
                return;
            }

            _selectedLivestockStageToken = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Grid of the customer's selected stages. Its SelectedItemChanged drives the criteria and
    /// boundary filters.
    /// </summary>
    public NorrorelGridContext<LivestockStageSelectionValue> LivestockStagesGridContext
    {
        get => _livestockStagesGridContext;
        set
        {
            if (Equals(_livestockStagesGridContext, value))
            {
                return;
            }

            _livestockStagesGridContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<LivestockCriteriaParameterValue> LivestockStageCriteriaGridContext
    {
        get => _livestockStageCriteriaGridContext;
        set
        {
            if (Equals(_livestockStageCriteriaGridContext, value))
            {
                return;
            }

            _livestockStageCriteriaGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The criteria grid reads this through its DynamicFixedFilter lambda on each use. Replacing
    /// the instance is therefore how the grid is moved to another stage.
    /// </summary>
    public NorrorelFilter<LivestockCriteriaParameterValue> CriteriaFilter
    {
        get => _criteriaFilter;
        set
        {
            if (Equals(_criteriaFilter, value))
            {
                return;
            }

            _criteriaFilter = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<LivestockBoundaryParameterValue> LivestockStageBoundariesGridContext
    {
        get => _livestockStageBoundariesGridContext;
        set
        {
            if (Equals(_livestockStageBoundariesGridContext, value))
            {
                return;
            }

            _livestockStageBoundariesGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Read by the boundary grid's DynamicFixedFilter in the same way CriteriaFilter is read by the
    /// criteria grid.
    /// </summary>
    public NorrorelFilter<LivestockBoundaryParameterValue> BoundaryFilter
    {
        get => _boundaryFilter;
        set
        {
            if (Equals(_boundaryFilter, value))
            {
                return;
            }

            _boundaryFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Toolbar items for the stage grid. OnInitialized fills it with the single plus button from
    /// CreateLivestockStagesPlusButton.
    /// </summary>
    public NorrorelMenuItemCollection LivestockStageButtons
    {
        get => _livestockStageButtonsMenuItemCollection;
        set
        {
            if (Equals(_livestockStageButtonsMenuItemCollection, value))
            {
                return;
            }

            _livestockStageButtonsMenuItemCollection = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Order matters here. The three stage-related contexts must exist before the first stage is
    /// selected, because the selection is written into LivestockStagesGridContext and the filters
    /// feed the other two grids.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        DefinitionsGridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(LivestockDefinitionLayoutControlSettingKey);

        LivestockStageButtons =
        [
            CreateLivestockStagesPlusButton(),
        ];

        LivestockStagesGridContext = CreateContextForLivestockStages();
        LivestockStageCriteriaGridContext = CreateContextForLivestockStageCriteria();
        LivestockStageBoundariesGridContext = CreateContextForLivestockStageBoundaries();

        // Picks the first stage the user may read. If there is none, SelectedItem is null and
        // LivestockStageChanged takes its null branch.
        LivestockStagesGridContext.SelectedItem = LivestockStagesGridContext.CurrentItem = Entity.LivestockData.LivestockStageSelection.FirstOrDefault(x => x.HasReadPermission);
        // Called directly so the token and both filters match the initial selection as soon as
        // initialization finishes.
        await LivestockStageChanged(LivestockStagesGridContext.SelectedItem);

        ImportAnimalsCommand = CommandBuilder.CreateAsync(ImportAnimals);
        RegroupAnimalsCommand = CommandBuilder.CreateAsync(RegroupAnimals);

        // Built last because both animal grid builders read CustomerTemplate to create one column
        // per parameter.
        CreateAnimalParameterValuesGridContext();
        CreateAverageParameterValuesGridContext();
    }

    /// <summary>
    /// Runs for each opened entity. It creates a new extra-information view model, discards
    /// averages from a previous entity, and marks data as pending so the averages tab recalculates.
    /// </summary>
    protected override async Task OnAfterEntityOpen()
    {
        await base.OnAfterEntityOpen();

        ExtraInformationViewModel = new CustomerLivestockExtraInformationViewModel();
        BuildExtraInformation();

        AverageLivestockAnimalParameterValues = new List<LivestockAnimalParameterValue>();
        AnimalDataHasPendingChanges = true;

        // Reloads the stages allowed in the animal lookup from this entity's stage selection.
        await SetAnimalDataAllowedLivestockStages();
    }

    /// <summary>
    /// Only the two animal grids are rebuilt. Their parameter columns are fixed when the context is
    /// created from CustomerTemplate, whereas the other grids read their rows through lambdas on
    /// the entity.
    /// </summary>
    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();
        CreateAnimalParameterValuesGridContext();
        CreateAverageParameterValuesGridContext();
    }

    /// <summary>
    /// Narrows the full stage list to the customer's own stages. For example, selection ids {3, 7}
    /// and server stages with ids 1 to 10 give a list holding stages 3 and 7, in the server's
    /// order. The HashSet makes duplicate selection ids harmless and keeps the Contains check
    /// cheap.
    /// </summary>
    private async Task SetAnimalDataAllowedLivestockStages()
    {
        var customerLivestockStageIds = new HashSet<int>(Entity.LivestockData.LivestockStageSelection.Select(v => v.LivestockStageId));

        // Fetches every ListLivestockStage through the API client, with null and false as the
        // query arguments.
        var allLivestockStages = await ApiClient.GetListObjects<ListLivestockStage>(null, false);

        var livestockStage = allLivestockStages.Where(s => customerLivestockStageIds.Contains(s.Id)).ToList();

        CustomerLivestockStages = livestockStage;
    }

    private void BuildExtraInformation()
    {
        ExtraInformationViewModel.Initialize(Entity, new CustomerHasExtraInformationValues());
    }

    #region livestock stages

    /// <summary>
    /// Stage grid with code, description, a hidden extended description and an editable priority.
    /// Rows come from the entity's LivestockStageSelection on each refresh, so the grid follows
    /// changes to that list without being rebuilt.
    /// </summary>
    private NorrorelGridContext<LivestockStageSelectionValue> CreateContextForLivestockStages()
    {
        var context = new NorrorelGridContext<LivestockStageSelectionValue>();

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.LivestockStage.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.LivestockStage.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.LivestockStage.ExtendedDescriptionText)
            .WithIsVisible(false);

        context.AddFieldNumericInt(BestmixToken.Field_Priority, x => x.Priority, true, OnLivestockStagePriorityEdited);

        // Subscribes the filter update, so picking another stage row re-filters the criteria and
        // boundary grids.
        context.SelectedItemChanged += LivestockStageChanged;

        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveLivestockStage, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => await RemoveLivestockStages(), null, Key.Delete), () => HasAccessUpdate)
        };

        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(LivestockStagesSettingKey);
        context.DynamicItems = () => Entity.LivestockData.LivestockStageSelection;

        return context;
    }

    /// <summary>
    /// Sends the edited row's domain key and the new priority. A cleared cell arrives as null and
    /// is passed on as a null int.
    /// </summary>
    private async Task OnLivestockStagePriorityEdited(RowCellValue arg)
    {
        var livestockStageSelection = (LivestockStageSelectionValue)arg.CurrentRow;
        int? priority = (int?)arg.CellValue;

        await ExecuteFunction(ApiFunction.SetCustomerLivestockStagePriority, Entity,
            new FunctionArgument().WithDomainKey(livestockStageSelection.DomainKey).WithInt(priority));

    }

    /// <summary>
    /// Keeps the stage token and both filters in step with the stage grid's selection. Returns a
    /// completed task because the work is synchronous but the event expects a Task.
    /// </summary>
    private Task LivestockStageChanged(LivestockStageSelectionValue selectedLivestockStage)
    {
        if (selectedLivestockStage is not null)
        {
            SelectedLivestockStageToken = selectedLivestockStage.LivestockStage.DisplayToken;
            // Equality filters on LivestockStageId. Selecting stage 5 shows only criteria and
            // boundary rows whose LivestockStageId is 5.
            CriteriaFilter = new NorrorelFilter<LivestockCriteriaParameterValue>(x => x.LivestockStageId, NorrorelFilterOperator.Equals, selectedLivestockStage.LivestockStageId);
            BoundaryFilter = new NorrorelFilter<LivestockBoundaryParameterValue>(x => x.LivestockStageId, NorrorelFilterOperator.Equals, selectedLivestockStage.LivestockStageId);
        }
        else
        {
            // With no selection, both filters fall back to the form used for the initial field
            // values.
            CriteriaFilter = new NorrorelFilter<LivestockCriteriaParameterValue>(x => x.LivestockStageId, new List<int>(), true);
            BoundaryFilter = new NorrorelFilter<LivestockBoundaryParameterValue>(x => x.LivestockStageId, new List<int>(), true);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes every selected stage row after the user confirms. It returns at once when nothing is
    /// selected or the dialog is not answered Yes.
    /// </summary>
    private async Task RemoveLivestockStages()
    {
        var valuesToRemove = LivestockStagesGridContext.SelectedItems;

        if (valuesToRemove is null || !valuesToRemove.Any())
        {
            return;
        }

        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveLivestockStage,
                BestmixToken.MsgBox_RemoveLivestockStageTitle, MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
        {
            await ExecuteFunction(ApiFunction.RemoveLivestockStageFromCustomerLivestock, Entity,
                new FunctionArgument().WithIntList(valuesToRemove.Select(x => x.LivestockStageId)));

            // The removed stages must no longer be offered in the animal grid's current-stage
            // lookup, so the allowed list is rebuilt.
            await SetAnimalDataAllowedLivestockStages();
            ExtraInformationViewModel?.RefreshData();

            // Moves the selection to the first row of the entity's stage list, or to null when
            // that list is empty.
            LivestockStagesGridContext.SelectedItem = Entity.LivestockData.LivestockStageSelection.FirstOrDefault();

            // The collection read from SelectedItems is cleared and, when stages remain, given the
            // first one, matching the new SelectedItem.
            valuesToRemove.Clear();
            if (Entity.LivestockData.LivestockStageSelection.Any())
            {
                valuesToRemove.Add(Entity.LivestockData.LivestockStageSelection.First());
            }
        }
    }

    /// <summary>
    /// Builds the "add stage" flyout button. Its label is UILabel_Add filled with the stage type
    /// name, lowered according to the UI language's capitalization rules.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateLivestockStagesPlusButton()
    {
        var domainTypeOfCategory = BestmixDomainType.LivestockStage;

        var addToken = BestmixToken.UILabel_Add.WithParams(domainTypeOfCategory.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

        var selectViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListLivestockStage>();
        // An empty filter, so the flyout lists every livestock stage.
        selectViewModel.Filter = new NorrorelFilter<ListLivestockStage>();
        // Handles the flyout's selection. It sends the ids of all chosen stages in one call,
        // rebuilds the animal lookup list, refreshes extra information and selects the last stage
        // in the entity's selection list.
        selectViewModel.EntitiesSelected += async (sender,
            args) =>
        {
            await ExecuteFunction(ApiFunction.AddLivestockStageToCustomerLivestock,
                Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));

            await SetAnimalDataAllowedLivestockStages();
            ExtraInformationViewModel?.RefreshData();

            LivestockStagesGridContext.SelectedItem = Entity.LivestockData.LivestockStageSelection.LastOrDefault();
        };

        var plusButton = NorrorelPlusButtonBuilder.Create(addToken, selectViewModel);

        return plusButton;
    }

    #endregion

    #region livestock stage criteria

    /// <summary>
    /// Criteria grid for parameters of the selected stage. The editable minimum and maximum use
    /// each parameter's NumberOfDecimals, and an editable priority column follows them.
    /// </summary>
    private NorrorelGridContext<LivestockCriteriaParameterValue> CreateContextForLivestockStageCriteria()
    {
        var context = new NorrorelGridContext<LivestockCriteriaParameterValue>();

        // Both bound properties are handed to each bound column's decorator. Editing either bound
        // can change whether the row is valid, and that validity is shown on both cells.
        Expression<Func<LivestockCriteriaParameterValue, object>>[] restrictionLivestockProperties =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum
        ];

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText)
            .WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionOrNoDescription);

        // The field name literal passed to the decorator must equal nameof(VisualMinimum), or the
        // decorator adds no icon for this cell.
        context.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, true, x => x.Parameter.NumberOfDecimals, OnLivestockCriteriaMinEdited)
            .WithDecorator(x=> ParameterCriteriaLivestockRestrictionsDecorator(x, "VisualMinimum"),
                restrictionLivestockProperties);

        context.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, true, x => x.Parameter.NumberOfDecimals, OnLivestockCriteriaMaxEdited)
            .WithDecorator(x => ParameterCriteriaLivestockRestrictionsDecorator(x, "VisualMaximum"), 
                restrictionLivestockProperties);
        
        context.AddFieldNumericInt(BestmixToken.Field_Priority, x => x.Priority, true, OnPriorityChanged);

        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(LivestockCriteriaSettingKey);

        // Rows are all criteria of the entity. DynamicFixedFilter narrows them to the selected
        // stage by reading the current CriteriaFilter each time.
        context.DynamicItems = () => Entity.LivestockData.CriteriaParameterValues;
        context.DynamicFixedFilter = () => CriteriaFilter;

        // Needed so the RowColor and AlternateRowColor set by the decorator are shown.
        context.EnableCustomRowColoring = true;

        return context;
    }

    /// <summary>
    /// Sends the criterion's domain key, the field name "VisualMinimum" and the new value. A
    /// cleared cell is sent as null.
    /// </summary>
    private async Task OnLivestockCriteriaMinEdited(RowCellValue arg)
    {
        var livestockCriteria = (LivestockCriteriaParameterValue)arg.CurrentRow;
        double? min = (double?)arg.CellValue;

        await ExecuteFunction(ApiFunction.SetCustomerLivestockCriteriaValue, Entity, new FunctionArgument()
            .WithDomainKey(livestockCriteria.DomainKey).WithString("VisualMinimum").WithDouble(min));
    }

    /// <summary>
    /// Maximum counterpart of OnLivestockCriteriaMinEdited, sending "VisualMaximum" as the field
    /// name.
    /// </summary>
    private async Task OnLivestockCriteriaMaxEdited(RowCellValue arg)
    {
        var livestockCriteria = (LivestockCriteriaParameterValue)arg.CurrentRow;
        double? max = (double?)arg.CellValue;

        await ExecuteFunction(ApiFunction.SetCustomerLivestockCriteriaValue, Entity, new FunctionArgument()
            .WithDomainKey(livestockCriteria.DomainKey).WithString("VisualMaximum").WithDouble(max));
    }

    /// <summary>
    /// Unlike the bound edits, priority goes through a shared function. Its argument is keyed by
    /// ParameterId and not by the row's domain key.
    /// </summary>
    private async Task OnPriorityChanged(RowCellValue arg)
    {
        var livestockCriteria = (LivestockCriteriaParameterValue)arg.CurrentRow;
        int? priority = (int?)arg.CellValue;

        var argsLivestockCriteria = new LivestockCriteriaPriorityArg(livestockCriteria.ParameterId, priority);
        await ExecuteSharedFunction(SharedFunction.SetCustomerLivestockCriteriaPriority, Entity, argsLivestockCriteria);
    }

    #endregion

    #region livestock stage boundaries

    /// <summary>
    /// Boundary grid. Its columns and validation mirror the criteria grid, without a priority
    /// column, and edits call the boundary function.
    /// </summary>
    private NorrorelGridContext<LivestockBoundaryParameterValue> CreateContextForLivestockStageBoundaries()
    {
        var context = new NorrorelGridContext<LivestockBoundaryParameterValue>();

        Expression<Func<LivestockBoundaryParameterValue, object>>[] restrictionLivestockProperties =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum
        ];

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText)
            .WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionOrNoDescription);

        context.AddFieldNumeric(BestmixToken.Field_LivestockMin,
            x => x.VisualMinimum,
            true,
            x => x.Parameter.NumberOfDecimals,
            OnLivestockBoundaryMinEdited)
            .WithDecorator(x=> ParameterBoundaryLivestockRestrictionsDecorator(x,"VisualMinimum"),
                restrictionLivestockProperties);

        context.AddFieldNumeric(BestmixToken.Field_LivestockMax,
            x => x.VisualMaximum,
            true,
            x => x.Parameter.NumberOfDecimals,
            OnLivestockBoundaryMaxEdited)
            .WithDecorator(x => ParameterBoundaryLivestockRestrictionsDecorator(x, "VisualMaximum"), 
                restrictionLivestockProperties);

        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(LivestockBoundariesSettingKey);

        // Rows are all boundaries of the entity, narrowed to the selected stage by BoundaryFilter.
        context.DynamicItems = () => Entity.LivestockData.BoundaryParameterValues;
        context.DynamicFixedFilter = () => BoundaryFilter;

        context.EnableCustomRowColoring = true;

        return context;
    }

    /// <summary>
    /// Sends the boundary's domain key, "VisualMinimum" and the new value. A cleared cell is sent
    /// as null.
    /// </summary>
    private async Task OnLivestockBoundaryMinEdited(RowCellValue arg)
    {
        var livestockBoundary = (LivestockBoundaryParameterValue)arg.CurrentRow;
        double? min = (double?)arg.CellValue;

        await ExecuteFunction(ApiFunction.SetCustomerLivestockBoundaryValue, Entity, new FunctionArgument()
            .WithDomainKey(livestockBoundary.DomainKey).WithString("VisualMinimum").WithDouble(min));
    }

    /// <summary>
    /// Maximum counterpart of OnLivestockBoundaryMinEdited.
    /// </summary>
    private async Task OnLivestockBoundaryMaxEdited(RowCellValue arg)
    {
        var livestockBoundary = (LivestockBoundaryParameterValue)arg.CurrentRow;
        double? max = (double?)arg.CellValue;

        await ExecuteFunction(ApiFunction.SetCustomerLivestockBoundaryValue, Entity, new FunctionArgument()
            .WithDomainKey(livestockBoundary.DomainKey).WithString("VisualMaximum").WithDouble(max));
    }

    /// <summary>
    /// Validates the whole row for each bound cell. When minimum exceeds maximum, the minimum cell
    /// gets the "minimum greater than maximum" icon, the maximum cell gets the "maximum less than
    /// minimum" icon, and the row turns red. A valid row has its colors reset to null, so a row
    /// that was red loses the color once it is corrected.
    /// </summary>
    private NorrorelGridCellDecoration ParameterCriteriaLivestockRestrictionsDecorator(
        RowCellValue<LivestockCriteriaParameterValue> arg, string fieldName)
    {
        var currentRow = arg.CurrentRow;
        var decoration = new NorrorelGridCellDecoration();

        var isValid = ValidateLivestockMinMaxRow(currentRow?.VisualMinimum, currentRow?.VisualMaximum);
        if (!isValid)
        {
            // fieldName is compared with nameof, so the literals passed when the column is
            // registered must keep matching the property names.
            if (fieldName == nameof(LivestockCriteriaParameterValue.VisualMinimum))
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
            }

            if (fieldName == nameof(LivestockCriteriaParameterValue.VisualMaximum))
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
            }

            arg.CurrentRow.RowColor = BestmixColor.GridCellColorDarkRed;
            arg.CurrentRow.AlternateRowColor = BestmixColor.GridCellColorLightRed;
        }
        else
        {
            arg.CurrentRow.RowColor = null;
            arg.CurrentRow.AlternateRowColor = null;
        }

        return decoration;
    }

    /// <summary>
    /// Boundary twin of ParameterCriteriaLivestockRestrictionsDecorator, with the same icons,
    /// colors and reset rule.
    /// </summary>
    private NorrorelGridCellDecoration ParameterBoundaryLivestockRestrictionsDecorator(
        RowCellValue<LivestockBoundaryParameterValue> arg, string fieldName)
    {
        var currentRow = arg.CurrentRow;
        var decoration = new NorrorelGridCellDecoration();

        var isValid = ValidateLivestockMinMaxRow(currentRow?.VisualMinimum, currentRow?.VisualMaximum);
        if (!isValid)
        {
            if (fieldName == nameof(LivestockBoundaryParameterValue.VisualMinimum))
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
            }

            if (fieldName == nameof(LivestockBoundaryParameterValue.VisualMaximum))
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
            }

            arg.CurrentRow.RowColor = BestmixColor.GridCellColorDarkRed;
            arg.CurrentRow.AlternateRowColor = BestmixColor.GridCellColorLightRed;
        }
        else
        {
            arg.CurrentRow.RowColor = null;
            arg.CurrentRow.AlternateRowColor = null;
        }

        return decoration;
    }

    /// <summary>
    /// A row counts as invalid only when both bounds are present and the minimum exceeds the
    /// maximum by more than 0.000001. A missing bound on either side always makes the row valid.
    /// </summary>
    private bool ValidateLivestockMinMaxRow(double? min, double? max)
    {
        double? minValue = null;
        double? maxValue = null;

        if (min.HasValue)
        {
            minValue = double.Parse(min.ToString());
        }
        else
        {
            return true;
        }

        if (max.HasValue)
        {
            maxValue = double.Parse(max.ToString());
        }
        else
        {
            return true;
        }

        // Examples: min 5.0000005 and max 5 give 4.9999995 > 5, which is false, so the row is
        // valid. Min 5.01 and max 5 give 5.009999 > 5, so the row is invalid.
        if (minValue - 0.000001 > maxValue)
        {
            return false;
        }

        return true;
    }

    #endregion

    #region animals

    /// <summary>
    /// Set to true by every animal edit, stage change, removal, import and regroup on the animal
    /// tab. Only AnimalDetailsTabChanged sets it back to false, after it has recalculated.
    /// </summary>
    private bool AnimalDataHasPendingChanges
    {
        get => _animalDataHasPendingChanges;
        set
        {
            if (_animalDataHasPendingChanges == value)
            {
                return;
            }

            _animalDataHasPendingChanges = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Bound to the animal details tab control. AnimalDetailsTabChanged and RegroupAnimals read it
    /// to decide whether averages are needed now.
    /// </summary>
    public int SelectedAnimalDetailsTabIndex
    {
        get => _selectedAnimalDetailsTabIndex;
        set
        {
            if (_selectedAnimalDetailsTabIndex == value)
            {
                return;
            }

            _selectedAnimalDetailsTabIndex = value;
            OnPropertyChanged();
        }
    }

    public ICommand ImportAnimalsCommand
    {
        get => _importAnimalsCommand;
        set
        {
            if (Equals(_importAnimalsCommand, value))
            {
                return;
            }

            _importAnimalsCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand RegroupAnimalsCommand
    {
        get => _regroupAnimalsCommand;
        set
        {
            if (Equals(_regroupAnimalsCommand, value))
            {
                return;
            }

            _regroupAnimalsCommand = value;
            OnPropertyChanged();
        }
    }
        
    /// <summary>
    /// Replaced as a whole after each calculation, so the Equals check sees a new instance and
    /// notifies the averages grid.
    /// </summary>
    public List<LivestockAnimalParameterValue> AverageLivestockAnimalParameterValues
    {
        get => _averageLivestockAnimalParameterValues;
        set
        {
            if (Equals(_averageLivestockAnimalParameterValues, value))
            {
                return;
            }

            _averageLivestockAnimalParameterValues = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The current-stage lookup in the animal grid reads this through a lambda, so a replaced list
    /// is picked up without rebuilding the grid.
    /// </summary>
    public List<ListLivestockStage> CustomerLivestockStages
    {
        get => _customerLivestockStages;
        set
        {
            if (Equals(_customerLivestockStages, value))
            {
                return;
            }

            _customerLivestockStages = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<LivestockAnimalParameterValue> AnimalParameterValuesGridContext
    {
        get => _animalParameterValuesGridContext;
        set
        {
            if (Equals(_animalParameterValuesGridContext, value))
            {
                return;
            }

            _animalParameterValuesGridContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<LivestockAnimalParameterValue> AverageParameterValuesGridContext
    {
        get => _averageParameterValuesGridContext;
        set
        {
            if (Equals(_averageParameterValuesGridContext, value))
            {
                return;
            }

            _averageParameterValuesGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Recreated in OnAfterEntityOpen. The null-conditional RefreshData calls elsewhere tolerate
    /// its absence before an entity has been opened.
    /// </summary>
    public CustomerLivestockExtraInformationViewModel ExtraInformationViewModel
    {
        get => _extraInformationViewModel;
        set
        {
            if (Equals(_extraInformationViewModel, value))
            {
                return;
            }

            _extraInformationViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Called from the view when the tab changes. Averages are computed lazily: only the averages
    /// tab with pending changes triggers a server calculation, and then the flag is cleared. The
    /// animal values tab and any other index do nothing.
    /// </summary>
    public async void AnimalDetailsTabChanged()
    {
        switch (SelectedAnimalDetailsTabIndex)
        {
            case AnimalDetailsAnimalValuesTab:
                break;

            case AnimalDetailsAverageValuesTab:

                if (AnimalDataHasPendingChanges)
                {
                    await CalculateAverageLivestockStageParameterValues();
                    AnimalDataHasPendingChanges = false;
                }

                break;
        }
    }

    /// <summary>
    /// Asks the server for averages over the entity's animals and deserializes the returned JSON
    /// into a new list. Assigning that list notifies the averages grid, whose DynamicItems reads
    /// it.
    /// </summary>
    private async Task CalculateAverageLivestockStageParameterValues()
    {
        var liveStockAnimalParameterValuesResult = await ExecuteFunction(ApiFunction.CalculateLivestockAverageParameterValues, Entity);
            
        var jsonParameterValues = liveStockAnimalParameterValuesResult.Result.Json;

        var liveStockAnimalParameterValues = jsonParameterValues.FromJson<List<LivestockAnimalParameterValue>>();
            
        AverageLivestockAnimalParameterValues = liveStockAnimalParameterValues;
    }

    /// <summary>
    /// Builds the read-only averages grid. It shows current stage code and description, then one
    /// column per parameter that is readable, shown in animals and not of Text type, since text
    /// values are left out of averages.
    /// </summary>
    private void CreateAverageParameterValuesGridContext()
    {
        var context = new NorrorelGridContext<LivestockAnimalParameterValue>();

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, v => v.CurrentLivestockStage.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, v => v.CurrentLivestockStage.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, v => v.CurrentLivestockStage.ExtendedDescriptionText)
            .WithIsVisible(false);

        var parameters = CustomerTemplate.ParameterValuesCustomerExtended
            .Where(p => p.HasReadPermission && p.ShowInAnimals && p.DataTypeName != NorrorelDataType.Text.Name)
            .Select(p => p.Parameter)
            .ToList();

        // The key and the token are locals inside the loop body, so each column's lambdas capture
        // their own parameter and not the last one.
        for (var parameterIndex = 0; parameterIndex < parameters.Count; parameterIndex++)
        {
            var parameter = parameters[parameterIndex];

            var parameterFormatted = parameter.DescriptionOrNoDescription;

            // The header is the description with the unit appended. For example, a parameter
            // "Weight" with unit "kg" gets the header "Weight - kg"; without a unit it stays
            // "Weight".
            if (parameter.Unit is not null)
            {
                parameterFormatted += $" - {parameter.Unit.DescriptionOrNoDescription}";
            }

            var parameterToken = NorrorelTranslateToken.FromText(parameterFormatted);

            // The dictionary key is taken once per column from a ParameterValue built with the
            // parameter id, so each cell lookup only indexes ParameterValues.
            var parameterValueIndex = new ParameterValue(parameter.Id).DomainKey;

            context.AddFieldVariableType(
                $"paramVisualValue {parameter.Id}",
                parameterToken,
                x => x.ParameterValues[parameterValueIndex].VisualValue,
                x => x.ParameterValues[parameterValueIndex].DataType,
                x => x.ParameterValues[parameterValueIndex].ListValues,
                x => x.ParameterValues[parameterValueIndex].NumberOfDecimals);
        }

        context.DynamicItems = () => AverageLivestockAnimalParameterValues;

        // The key is a fixed enum value, unlike the stage grid keys that go through the parent
        // template.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.UserSettingKey.Customer_LivestockAverageValuesGrid);

        AverageParameterValuesGridContext = context;
    }

    /// <summary>
    /// Builds the editable per-animal grid. Its parameter columns include Text types and route
    /// edits to ParameterValueChanged. The current-stage column is a lookup limited to
    /// CustomerLivestockStages and routes changes to SelectedLivestockChanged. Rows come from the
    /// entity's AnimalParameterValues on each refresh.
    /// </summary>
    private void CreateAnimalParameterValuesGridContext()
    {
        var context = new NorrorelGridContext<LivestockAnimalParameterValue>();

        context.AddFieldLabel(BestmixToken.UiLabel_Animal, x => x.AnimalCode);
        // The lookup's choices are read through a lambda, so adding or removing customer stages
        // changes them without rebuilding this grid.
        context.AddFieldForeignKeyLookup(this, BestmixToken.UiLabel_CurrentStage, q => q.CurrentLivestockStage,
                () => CustomerLivestockStages, SelectedLivestockChanged)
            .WithDecorator<LivestockAnimalParameterValue>(CurrentLivestockStageDecorator);
        context.AddFieldLabel(BestmixToken.UiLabel_PreviousStage, x => x.PreviousLivestockStage.DescriptionOrNoDescription);

        var parameters = CustomerTemplate.ParameterValuesCustomerExtended
            .Where(p => p.HasReadPermission && p.ShowInAnimals)
            .Select(p => p.Parameter)
            .ToList();

        for (var parameterIndex = 0; parameterIndex < parameters.Count; parameterIndex++)
        {
            var parameter = parameters[parameterIndex];

            var parameterFormatted = parameter.DescriptionOrNoDescription;

            if (parameter.Unit is not null)
            {
                parameterFormatted += $" - {parameter.Unit.DescriptionOrNoDescription}";
            }

            var parameterToken = NorrorelTranslateToken.FromText(parameterFormatted);

            var parameterValueIndex = new ParameterValue(parameter.Id).DomainKey;

            context.AddFieldVariableType(
                $"paramVisualValue {parameter.Id}",
                parameterToken,
                x => x.ParameterValues[parameterValueIndex].VisualValue,
                x => x.ParameterValues[parameterValueIndex].DataType,
                x => x.ParameterValues[parameterValueIndex].ListValues,
                x => x.ParameterValues[parameterValueIndex].NumberOfDecimals,
                onGridCellUserEdited: arg => ParameterValueChanged(arg, parameter));
        }

        context.AddFieldDate(NorrorelTranslateToken.Field_ModifiedOn, x => x.ModifiedOnLocalTime, false, true);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.ModifiedBy);
        context.AddFieldLabel(NorrorelTranslateToken.Field_AnimalIdentifier, x=>x.AnimalIdentifier)
            .WithIsVisible(false);

        // Remove entry for selected animals. Unlike the stage grid's remove, it has no key binding
        // and no access check.
        var removeMenuButtonItem = new NorrorelMenuButton(BestmixToken.Button_RemoveAnimals, NorrorelImage.Delete, CommandBuilder.CreateAsync(RemoveAnimalParameterValue));

        context.ContextMenuItems = [removeMenuButtonItem];
            
        context.DynamicItems = () => Entity.LivestockData.AnimalParameterValues;

        // Lets the row colors set by CurrentLivestockStageDecorator show.
        context.EnableCustomRowColoring = true;

        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.UserSettingKey.Customer_LivestockAnimalValuesGrid);

        AnimalParameterValuesGridContext = context;
    }

    /// <summary>
    /// Decorates the current-stage cell from the row's connection status. With no status name it
    /// clears the row colors and returns null, giving no decoration. Otherwise it shows the status
    /// image and text. MultipleStages turns the row yellow, NoStages turns it red, and any other
    /// status keeps the icon but leaves the row colors as they were.
    /// </summary>
    private NorrorelGridCellDecoration CurrentLivestockStageDecorator(RowCellValue<LivestockAnimalParameterValue> arg)
    {
        var row = arg.CurrentRow;

        if (!string.IsNullOrEmpty(row.LivestockConnectionStatusName))
        {
            var decorator = new NorrorelGridCellDecoration(row.ConnectionStatusImage, row.LivestockConnectionStatus.TranslateToken, false);

            if (row.LivestockConnectionStatusName == CustomerAnimalLivestockStageConnectionStatus.MultipleStages.Name)
            {
                row.RowColor = BestmixColor.GridCellColorYellow;
                row.AlternateRowColor = BestmixColor.LightYellow;

                return decorator;
            }

            if (row.LivestockConnectionStatusName == CustomerAnimalLivestockStageConnectionStatus.NoStages.Name)
            {
                row.RowColor = BestmixColor.GridCellColorDarkRed;
                row.AlternateRowColor = BestmixColor.GridCellColorLightRed;

            }

            return decorator;
        }

        row.RowColor = row.AlternateRowColor = null;

        return null;

    }

    /// <summary>
    /// Removes selected animals after confirmation. They are sent as a list of domain keys, then
    /// averages are marked stale and the selection is reset to the first remaining animal.
    /// </summary>
    private async Task RemoveAnimalParameterValue()
    {
        var selectedValues = AnimalParameterValuesGridContext.SelectedItems;
        if (selectedValues.IsNullOrEmpty())
        {
            return;
        }

        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveAnimalsMessage, BestmixToken.MsgBox_RemoveAnimalsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
        {
            var animalKeys = selectedValues.Select(v => v.DomainKey).ToList();

            await ExecuteFunction(ApiFunction.RemoveCustomerLivestockAnimalParameterValues, Entity, new FunctionArgument().WithStringList(animalKeys));
            AnimalDataHasPendingChanges = true;

            AnimalParameterValuesGridContext.SelectedItem = Entity.LivestockData.AnimalParameterValues.FirstOrDefault();

            // Like the stage removal, the collection read from SelectedItems is cleared and given
            // the first remaining animal when one exists.
            selectedValues.Clear();
            if (Entity.LivestockData.AnimalParameterValues.Any())
            {
                selectedValues.Add(Entity.LivestockData.AnimalParameterValues.First());
            }

        }
    }

    #endregion

    #region parameter values

    /// <summary>
    /// Sends the animal key, the parameter id, the new cell value serialized as JSON and the
    /// parameter's data type. The server therefore receives raw cell values of any column type
    /// through one call. Averages are then marked stale.
    /// </summary>
    private async Task ParameterValueChanged(RowCellValue arg, ListParameter parameter)
    {
        var parameterValue = (LivestockAnimalParameterValue)arg.CurrentRow;
        var value = arg.CellValue;
        var animalKey = parameterValue.DomainKey;

        await ExecuteFunction(ApiFunction.SetCustomerLivestockAnimalParameterValue, Entity,
            new FunctionArgument().WithString(animalKey).WithInt(parameter.Id).WithJsonObject(value)
                .WithEnum(parameter.DataType));

        AnimalDataHasPendingChanges = true;
    }

    /// <summary>
    /// Sends the animal key and the chosen stage id. Averages become stale, and extra information
    /// is refreshed because stage membership changed.
    /// </summary>
    private async Task SelectedLivestockChanged(LivestockAnimalParameterValue row, ListLivestockStage liveStockStage)
    {
        await ExecuteFunction(ApiFunction.SetCustomerLivestockAnimalLivestockStage, Entity,
            new FunctionArgument().WithString(row.DomainKey).WithInt(liveStockStage.Id));

        AnimalDataHasPendingChanges = true;

        ExtraInformationViewModel?.RefreshData();
    }

    #endregion

    /// <summary>
    /// Imports animals through the server and marks averages stale. The returned JSON is
    /// deserialized into an ImportResult, whose log and success flag drive the message shown by
    /// Log. The start time passed to Log is read after the import call has returned.
    /// </summary>
    private async Task ImportAnimals()
    {
        var functionResult = await ExecuteFunction(ApiFunction.ImportCustomerAnimals, Entity);
        AnimalDataHasPendingChanges = true;
        ExtraInformationViewModel?.RefreshData();
        var importResult = functionResult.Result.Json.FromJson<Bestmix.ImportExport.Domain.ImportExportDtos.ImportResult>();

        Log(BestmixToken.UiLabel_ImportAnimals, BestmixToken.UiLabel_AnimalsAreSuccessfullyImported, BestmixToken.ErrMsg_AnimalsCouldNotBeImported, BestmixToken.UiLabel_AnimalsAreSuccessfullyImportedWithComments, "ImportAnimals", NorrorelDateTime.UtcNow.ToLocalTime(), importResult.Log, BestmixToken.UiLabel_ImportLogHeader, importResult.Success);
    }

    /// <summary>
    /// Writes a non-empty log to a file whose path comes from the prefix and start time, then asks
    /// whether to open it. On success the message says the import succeeded with comments; on
    /// failure it shows the entry count. Answering Yes opens the file. An empty log shows only the
    /// hideable success dialog.
    /// </summary>
    private void Log(NorrorelTranslateToken titleToken, NorrorelTranslateToken successfullToken, NorrorelTranslateToken notSuccessfullToken, NorrorelTranslateToken successfullyImportedWithCommentsToken, string logFilePrefix, DateTime startTime, IEnumerable<ImportExportLog> log, NorrorelTranslateToken headerToken, bool success)
    {
        if (log.Any())
        {
            var path = LogFileHelper.GetLogFilePath(logFilePrefix, startTime);

            // The header is filled with the start time, the user's full name, the literal "API"
            // and the number of log entries.
            var text = headerToken.WithParams(startTime.ToString(), ClientContext.Session.UserFullname, "API", log.Count().ToString()).TokenTranslatedValue;

            foreach (var logItem in log)
            {
                var logText = "";

                // Each entry becomes one line. For example, prefix type "Customer" with key "C1",
                // then type "Animal" with key "A7", gives "Customer <C1>: Animal <A7>: " followed
                // by the token text. Type names fall back to the raw type name when the domain
                // type is null.
                if (logItem.PrefixDomainKey.IsNotNullOrEmpty())
                {
                    logText += $"{logItem.PrefixDomainType?.DisplayToken.TokenTranslatedValue ?? logItem.PrefixDomainTypeName} <{logItem.PrefixDomainKey}>: ";
                }

                // Without parameters, the entry's token is filled with the sub-type and sub-key.
                // With parameters, the token is filled with those parameters alone and the type
                // and key prefix is left out.
                if (logItem.Parameters.IsNullOrEmpty())
                {
                    logText += $"{logItem.DomainType?.DisplayToken.TokenTranslatedValue ?? logItem.DomainTypeName} <{logItem.DomainKey}>: {logItem.Token.WithParams($"{logItem.SubDomainType?.DisplayToken.TokenTranslatedValue ?? logItem.SubDomainTypeName} <{logItem.SubDomainKey}>").TokenTranslatedValue}\n";
                }
                else
                {
                    logText += logItem.Token.WithParams(logItem.Parameters.ToArray()).TokenTranslatedValue + "\n";
                }

                text += logText;
            }

            // WriteAllText replaces any existing file at the path with this text.
            File.WriteAllText(path, text);

            if (DialogProvider.ShowMessageBox(this, success ? successfullyImportedWithCommentsToken.WithParams(path) : notSuccessfullToken.WithParams(log.Count().ToString(), path), titleToken, MsgBoxButton.YesNo, success ? MsgBoxImage.Question : MsgBoxImage.Error) == true)
            {
                NorrorelProcess.Start(path);
            }
        }
        else
        {
            DialogProvider.ShowHideableDialog(this, BestmixDomainType.Customer.TranslateToken, successfullToken, titleToken, MsgBoxButton.Ok, MsgBoxImage.Question);
        }
    }

    /// <summary>
    /// Has the server recalculate each animal's stage. On the animal tab it only marks averages
    /// stale; on the averages tab it recalculates them at once and leaves the flag as it is.
    /// Afterwards it refreshes extra information and rebuilds the animal grid context, replacing
    /// the instance bound to AnimalParameterValuesGridContext.
    /// </summary>
    private async Task RegroupAnimals()
    {
        await ExecuteFunction(ApiFunction.CalculateLivestockStageForAnimals, Entity);

        switch (SelectedAnimalDetailsTabIndex)
        {
            case AnimalDetailsAnimalValuesTab:
                AnimalDataHasPendingChanges = true;
                break;

            case AnimalDetailsAverageValuesTab:
                await CalculateAverageLivestockStageParameterValues();
                break;
        }

        ExtraInformationViewModel?.RefreshData();
        CreateAnimalParameterValuesGridContext();
    }
}
