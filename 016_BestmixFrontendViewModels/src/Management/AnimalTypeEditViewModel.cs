/*
 * Sets up animal-type editing and its swing deviations for external materials.
 * AnimalTypeEditViewModel builds settings, the working data set and a nutrient unit converter once
 * at initialization. Before each entity opens, it adds or removes a swing sub-view-model depending
 * on whether the working data set's swing type is AnimalType. The external-material tab turns
 * every sum-type external constraint from the list object cache into a grid row and fills it from
 * the animal type's stored deviations. Each cell edit rebuilds
 * AnimalType.SwingDeviations.ExternalMaterialDeviations from all rows. A filter dropdown, saved in
 * user settings, switches the grid between all rows and rows with a bound.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Main.Formulas.Swing;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Management;

public class AnimalTypeEditViewModel : EditViewModelBase<AnimalType>
{
    #region Own properties

    /// <summary>
    /// Converts between stored deviation values and the values shown in the grid. It is created in
    /// OnInitialized, so that must run before OnBeforeEntityOpen hands it to the swing view model.
    /// </summary>
    private AnimalTypeSwingVisualValueHelper _swingVisualValueHelper;
    private ApplicationSettings _appSettings;
    private WorkingDataSet _workingDataSet;

    private EditViewModelPartBase<AnimalType>? _swingViewModel;

    public EditViewModelPartBase<AnimalType>? SwingViewModel
    {
        get => _swingViewModel;
        set
        {
            if (Equals(_swingViewModel, value)) return;
            _swingViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Evaluated on every read, so the result can differ between two entity opens if the working
    /// data set's swing type changes.
    /// </summary>
    public bool SwingEnabled => _workingDataSet.SwingTypeName == BestmixSwingType.AnimalType.Name;

    #endregion

    #region Overrided methods

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        
        _appSettings = new ApplicationSettings(ClientContext);
        _workingDataSet = new WorkingDataSet(ClientContext);

        // A missing unit system id becomes 0 before the nutrient converter is built.
        var unitSystemId = _workingDataSet.UnitSystemId.GetValueOrDefault();
        var unitConverterNutrient =
            await UnitConverterFactory.BuildUnitNutrientConverter(
                new BestmixSharedBusinessServices(SharedBusinessServices), unitSystemId);
        _swingVisualValueHelper = new AnimalTypeSwingVisualValueHelper(UserSettingsService, unitConverterNutrient);
    }
    
    /// <summary>
    /// Keeps the swing part in step with SwingEnabled: it is created and added only while enabled
    /// and not yet present, and removed and cleared when disabled, so repeated opens never add it
    /// twice. The base call runs after the parts list is adjusted.
    /// </summary>
    public override Task OnBeforeEntityOpen()
    {
        if (SwingEnabled && SwingViewModel is null)
        {
            SwingViewModel = new AnimalTypeSwingViewModel(_swingVisualValueHelper, _appSettings);
            AddEditViewModelParts([SwingViewModel]);
        }
        else if (!SwingEnabled && SwingViewModel is not null)
        {
            RemoveEditViewModelParts([SwingViewModel]);
            SwingViewModel = null;
        }
        return base.OnBeforeEntityOpen();
    }

    #endregion
}

public class AnimalTypeSwingExternalMaterialTabViewModel : ViewModelBase
{
    /// <summary>
    /// Null until OnAfterEntityOpen runs; RebuildRows dereferences it with !, and both of its
    /// callers check the required state first.
    /// </summary>
    private AnimalType? _animalType;
    private readonly AnimalTypeSwingVisualValueHelper _swingVisualValueHelper;
    /// <summary>
    /// Name of the selected BestmixSwingFilter; it is read from user settings in the constructor
    /// and falls back to All when no value is stored.
    /// </summary>
    private string _swingFilterName;
    /// <summary>
    /// Key into SelectedFilterValues; it is set in BuildSwingFilterButton and reused by
    /// OnSwingFilterEdited, which indexes it directly.
    /// </summary>
    private NorrorelEnum _swingFilterNameToken;

    #region Own Properties

    private List<SwingExternalMaterialRow> _externalMaterialRows;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_IngredientsSum;

    /// <summary>
    /// Created once in the constructor. Its DynamicItems delegate reads ExternalMaterialRows on
    /// demand, so assigning a new row list needs no new context.
    /// </summary>
    public NorrorelGridContext<SwingExternalMaterialRow> SwingExternalMaterialsContext { get; }

    public List<SwingExternalMaterialRow> ExternalMaterialRows
    {
        get => _externalMaterialRows;
        set
        {
            if (Equals(_externalMaterialRows, value)) return;
            _externalMaterialRows = value;
            OnPropertyChanged();
        }
    }

    private NorrorelMenuItemCollection _filterButtons = [];

    public NorrorelMenuItemCollection FilterButtons
    {
        get => _filterButtons;
        set
        {
            if (Equals(_filterButtons, value)) return;
            _filterButtons = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Own Properties - Edit state (from tab)

    private NorrorelFilterDropdownContext? _swingFilterDropdownContext;

    private NorrorelFilterDropdownContext? SwingFilterDropdownContext
    {
        get => _swingFilterDropdownContext;
        set
        {
            if (Equals(_swingFilterDropdownContext, value)) return;
            _swingFilterDropdownContext = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Ctor and ui related events

    /// <summary>
    /// Order matters: the helper must be assigned before CreateSwingExternalMaterialsContext reads
    /// its decimals, and _swingFilterName must be loaded before BuildSwingFilterButton preselects
    /// it.
    /// </summary>
    public AnimalTypeSwingExternalMaterialTabViewModel(AnimalTypeSwingVisualValueHelper swingVisualValueHelper)
    {
        EventAggregator.SubscribeOnUIThread(this);

        _swingVisualValueHelper = swingVisualValueHelper;

        _swingFilterName =
            GetDataFromUserSettings(BestmixUserSettingCategory.AnimalType,
                UserSettingKey.UserSettingsAnimalType_SwingExternalMaterialFilter.Name) ??
            BestmixSwingFilter.All.Name;
        SwingExternalMaterialsContext = CreateSwingExternalMaterialsContext();

        BuildSwingFilterButton();
    }

    #endregion

    #region Overrided methods & interface events

    /// <summary>
    /// Rows are built only after an entity has been opened; activation before that does nothing.
    /// </summary>
    public override async Task OnActivated()
    {
        if (_animalType is null)
            return;

        await RebuildRows();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// When the tab is inactive, only the entity is stored, and OnActivated builds the rows later.
    /// </summary>
    public async Task OnAfterEntityOpen(AnimalType animalTypecipe)
    {
        _animalType = animalTypecipe;

        if (!IsActive)
            return;

        await RebuildRows();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Replaces all rows on each call. Example: three cached constraints, two of subtype Sum, give
    /// two fresh rows. The one with a stored deviation gets its values, the other gets default
    /// values. The saved filter is then applied again.
    /// </summary>
    private async Task RebuildRows()
    {
        var constraints = ApiClient.ListObjectCache.Get<ListExternalConstraint>().ToList();

        ExternalMaterialRows = constraints
            .Where(x => x.DomainSubTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
            .Select(x => new SwingExternalMaterialRow(x.Id))
            .ToList();

        MapDeviationsToExternalMaterialRows(_animalType!.SwingDeviations?.ExternalMaterialDeviations);
        ApplyFilterSwingExternalMaterialRow(_swingFilterName);
        await Task.FromResult(true);
    }

    private NorrorelGridContext<SwingExternalMaterialRow> CreateSwingExternalMaterialsContext()
    {
        // Decimals are read once, so the numeric columns keep the precision the helper reports at
        // construction.
        var decimals = _swingVisualValueHelper.GetMaterialDecimals();

        var context = new NorrorelGridContext<SwingExternalMaterialRow>
        {
            ShowAutoFilterRow = false,
        };

        context.AddFieldLabel(
            NorrorelTranslateToken.Field_Code,
            x => x.ExternalConstraint.Code);

        context.AddFieldLabel(
            NorrorelTranslateToken.Field_Description,
            x => x.ExternalConstraint.DescriptionText);

        context.AddFieldNumeric(
            BestmixToken.Field_SwingLowerDeviation,
            x => x.VisualLower,
            true,
            decimals,
            SwingDeviationChanged);

        context.AddFieldNumeric(
            BestmixToken.Field_SwingUpperDeviation,
            x => x.VisualUpper,
            true,
            decimals,
            SwingDeviationChanged);

        context.AddFieldEnumLookup(
            BestmixToken.Field_SwingDeviationType,
            x => x.SwingDeviationType,
            BestmixSwingDeviationType.GetAll(),
            SwingDeviationTypeChanged);

        context.DynamicItems = () => ExternalMaterialRows;

        context.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .AnimalType_Swing_ExternalMaterialGrid);

        return context;
    }

    /// <summary>
    /// Each row takes the first deviation whose ExternalConstraintId matches its constraint. If
    /// there is no match, or the collection is null, the row gets SwingDeviation.CreateDefault(),
    /// so every row is filled. Stored bounds are converted to display values according to the
    /// deviation type.
    /// </summary>
    private void MapDeviationsToExternalMaterialRows(
        IReadOnlyCollection<SwingExternalMaterialDeviation>? externalMaterialDeviations)
    {
        foreach (var row in ExternalMaterialRows)
        {
            var externalMaterialDeviation = externalMaterialDeviations?.FirstOrDefault(x =>
                x.ExternalConstraintId == row.ExternalConstraint.Id);
            var swingDeviation = externalMaterialDeviation?.SwingDeviation ??
                                 SwingDeviation.CreateDefault();

            row.SwingDeviationTypeName = swingDeviation.SwingDeviationTypeName;
            row.VisualLower = _swingVisualValueHelper.MapToMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName,
                swingDeviation.Lower);
            row.VisualUpper = _swingVisualValueHelper.MapToMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName,
                swingDeviation.Upper);
        }
    }

    /// <summary>
    /// Ignores which cell changed and rebuilds the whole deviation list from all rows.
    /// </summary>
    private Task SwingDeviationChanged(RowCellValue arg)
    {
        MapRowsToExternalMaterialDeviations();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Like SwingDeviationChanged, the arguments are unused and the full list is rebuilt.
    /// </summary>
    private Task SwingDeviationTypeChanged(SwingExternalMaterialRow arg1, BestmixSwingDeviationType arg2)
    {
        MapRowsToExternalMaterialDeviations();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Zapisuje zmiany z ExternalMaterialRows z powrotem do AnimalType.SwingDeviations (ExternalMaterialDeviations).
    /// </summary>
    private void MapRowsToExternalMaterialDeviations()
    {
        // Rows whose deviation reports IsDefaultValue are left out, so rows left at their defaults
        // are not stored. The query is evaluated when the list is constructed below.
        var externalMaterialDeviations = ExternalMaterialRows
            .Select(MapExternalMaterialRowToDeviation)
            .Where(x => !x.SwingDeviation.IsDefaultValue());

        // Creates the deviations container when the animal type has none yet.
        _animalType!.SwingDeviations ??= new();
        // The list is replaced, not merged, so afterwards only constraints present as rows can
        // keep a deviation.
        _animalType.SwingDeviations.ExternalMaterialDeviations = new(externalMaterialDeviations);
    }

    /// <summary>
    /// Mirrors MapToMaterialVisualLowerUpper: display bounds are converted back using the row's
    /// deviation type, and each produced deviation is marked Active.
    /// </summary>
    private SwingExternalMaterialDeviation MapExternalMaterialRowToDeviation(SwingExternalMaterialRow row)
    {
        var swingDeviation = new SwingDeviation
        {
            SwingDeviationTypeName = row.SwingDeviationTypeName,
            Active = true,
        };

        swingDeviation.Lower =
            _swingVisualValueHelper.MapFromMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName,
                row.VisualLower);
        swingDeviation.Upper =
            _swingVisualValueHelper.MapFromMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName,
                row.VisualUpper);

        return new SwingExternalMaterialDeviation
        {
            ExternalConstraintId = row.ExternalConstraint.Id,
            SwingDeviation = swingDeviation,
        };
    }

    /// <summary>
    /// The key is built from the category and the name. A null result lets the constructor fall
    /// back to the All filter.
    /// </summary>
    private string? GetDataFromUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey)
    {
        var userSettingsKey = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);

        return UserSettingsService.Data.GetValueForKey(userSettingsKey.Name);
    }

    private void ApplyFilterSwingExternalMaterialRow(string swingFilterName)
    {
        var filter = new NorrorelFilter<SwingExternalMaterialRow>();

        // Only WithConstraints adds conditions, joined with OR so a row with either bound is
        // shown; any other name leaves the filter empty and shows all rows.
        if (swingFilterName == BestmixSwingFilter.WithConstraints.Name)
        {
            filter.AddFilterField(NorrorelBooleanOperator.OrElse, x => x.VisualLower, NorrorelFilterOperator.IsNotNull);
            filter.AddFilterField(NorrorelBooleanOperator.OrElse, x => x.VisualUpper, NorrorelFilterOperator.IsNotNull);
        }

        // The fixed filter is replaced on every call, so switching from WithConstraints back to
        // another filter drops the earlier conditions.
        SwingExternalMaterialsContext.FixedFilter = filter;
    }

    /// <summary>
    /// Builds a single filter button. Its dropdown lists every BestmixSwingFilter with the current
    /// one checked and All as the default value. Its selected values under _swingFilterNameToken
    /// hold exactly the current filter name.
    /// </summary>
    private void BuildSwingFilterButton()
    {
        var menu = new NorrorelMenuItemCollection();
        SwingFilterDropdownContext = new NorrorelFilterDropdownContext();

        //Filtr aktualnie używanego składnika zewnętrznego
        SwingFilterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixSwingFilter.GetAll(),
            BestmixSwingFilter.GetByName(_swingFilterName),
            BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.Navigation_IngredientsSum), OnSwingFilterEdited);
        SwingFilterDropdownContext.DefaultFilterValues.Add(BestmixSwingFilter.All);

        // OnSwingFilterEdited indexes SelectedFilterValues with this token without checking, so
        // this method must have run first.
        _swingFilterNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.UiLabel_Material);
        SwingFilterDropdownContext.SelectedFilterValues.Add(_swingFilterNameToken, []);
        SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Add(_swingFilterName);

        var filterButton = new NorrorelMenuFilterButton(SwingFilterDropdownContext);
        filterButton.Filtercontext.FilterEdited();
        menu.Add(filterButton);

        FilterButtons = menu;
    }

    /// <summary>
    /// Takes the chosen filter name, saves it to user settings, and applies it to the grid. It then
    /// resets the dropdown's selection to that one name and notifies the first filter button, which
    /// BuildSwingFilterButton put in FilterButtons.
    /// </summary>
    private Task OnSwingFilterEdited(FilterArgs arg)
    {
        _swingFilterName = arg.FilterFieldName;

        SetDataInUserSettings(BestmixUserSettingCategory.AnimalType,
            UserSettingKey.UserSettingsAnimalType_SwingExternalMaterialFilter.Name, _swingFilterName);
        ApplyFilterSwingExternalMaterialRow(_swingFilterName);

        // Clearing before adding keeps exactly one selected value under the token.
        SwingFilterDropdownContext!.SelectedFilterValues[_swingFilterNameToken].Clear();
        SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Add(_swingFilterName);
        FilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Counterpart of GetDataFromUserSettings: it writes the value under a key built from the same
    /// category and name.
    /// </summary>
    private void SetDataInUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey,
        string dataToSave)
    {
        var userSettingsKey = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);

        UserSettingsService.Data.SetValueForKey(userSettingsKey.Name, dataToSave);
    }

    #endregion
}
