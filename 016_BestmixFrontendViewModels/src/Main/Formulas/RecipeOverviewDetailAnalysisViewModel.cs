/*
 * Backs the analysis tab of a recipe overview detail panel: it loads a recipe's nutrient analysis
 * from the API and shows it in a read-only grid that can be ordered and filtered. The constructor
 * restores the view filter and value-type filter from user settings. BuildAnalysisGridContext must
 * run before RefreshDetailPanel, because the refresh ends in ApplyAnalysisFilters, which
 * dereferences AnalysisGridContext. A refresh refills Analysis in place, then rebuilds the
 * nutrient sequence from the selected nutrient selection table and recomputes the grid's fixed
 * filter. Filter and table changes are saved to user settings and applied to the same shared
 * state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Recipe = Bestmix.Domain.DomainObjects.Formulas.Recipe;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class RecipeOverviewDetailAnalysisViewModel : ViewModelBase, IHasNutrientSelectionTable
{
    /// <summary>
    /// Only used to stamp the current unit system id on every analysis row.
    /// </summary>
    private readonly WorkingDataSet _wds;
    /// <summary>
    /// User setting that stores the selected nutrient selection table id as a string; it is written
    /// in NotifyChangedNutrientSelectionTable.
    /// </summary>
    private readonly NorrorelUserSettingKey _analysisNstKey;
    /// <summary>
    /// User setting holding the checked value types as serialized names; it is read back in the
    /// constructor.
    /// </summary>
    private readonly NorrorelUserSettingKey _analysisTypeFilterSettingKey;
    private readonly NorrorelUserSettingKey _analysisViewFilterSettingKey;
    
    /// <summary>
    /// The grid reads this collection through its DynamicItems delegate, so a refresh clears and
    /// refills this same instance instead of replacing it.
    /// </summary>
    private NorrorelObservableCollection<RecipeOverviewAnalysisRow> _analysis = new NorrorelObservableCollection<RecipeOverviewAnalysisRow>();
    public NorrorelObservableCollection<RecipeOverviewAnalysisRow> Analysis 
    {
        get => _analysis;
        private set
        {
            if (Equals(_analysis, value)) return;
        
            _analysis = value;
            OnPropertyChanged(nameof(Analysis));
        }
    }

    /// <summary>
    /// Animal type of the last recipe loaded successfully; ApplyNutrientSelectionTable uses it to
    /// pick the animal-type-specific order. It is null until the first refresh gets a response.
    /// </summary>
    private int? _recipeAnimalTypeId;
    
    private NorrorelGridContext<RecipeOverviewAnalysisRow>? _analysisGridContext;
    public NorrorelGridContext<RecipeOverviewAnalysisRow>? AnalysisGridContext
    {
        get => _analysisGridContext;
        set
        {
            if (Equals(_analysisGridContext, value)) return;
        
            _analysisGridContext = value;
            OnPropertyChanged(nameof(AnalysisGridContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

    private INorrorelFormContext? _nutrientSelectionTableFormContext;
    public INorrorelFormContext? NutrientSelectionTableFormContext
    {
        get => _nutrientSelectionTableFormContext;
        private set
        {
            if (Equals(_nutrientSelectionTableFormContext, value)) return;
        
            _nutrientSelectionTableFormContext = value;
            OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
        }
    }

    private NutrientSelectionTableSelectionValueCollection? _possibleNutrientSelectionTables;
    private NutrientSelectionTableSelectionValueCollection? PossibleNutrientSelectionTables
    {
        get => _possibleNutrientSelectionTables;
        set
        {
            if (Equals(_possibleNutrientSelectionTables, value)) return;
        
            _possibleNutrientSelectionTables = value;
            OnPropertyChanged(nameof(PossibleNutrientSelectionTables));
        }
    }
    
    private ListNutrientSelectionTable? _nutrientSelectionTable;
    public ListNutrientSelectionTable? NutrientSelectionTable
    {
        get => _nutrientSelectionTable;
        set
        {
            if (Equals(_nutrientSelectionTable, value)) return;
        
            _nutrientSelectionTable = value;
            OnPropertyChanged(nameof(NutrientSelectionTable));
        }
    }

    private bool _mandatoryNst;
    public bool MandatoryNST 
    {
        get => _mandatoryNst;
        set
        {
            if (_mandatoryNst == value) return;

            _mandatoryNst = value;
            OnPropertyChanged(nameof(MandatoryNST));
        }
    }

    /// <summary>
    /// Tracks the sequence id of the grid row most recently selected; SelectedNutrientChanged
    /// updates it.
    /// </summary>
    private int _selectedNutrientSequenceId;
    public int SelectedNutrientSequenceId 
    {
        get => _selectedNutrientSequenceId;
        private set
        {
            if (_selectedNutrientSequenceId == value) return;

            _selectedNutrientSequenceId = value;
            OnPropertyChanged(nameof(SelectedNutrientSequenceId));
        }
    }
    
    /// <summary>
    /// Ordered sequence ids that drive the grid row order; it is rebuilt whenever the table changes
    /// or the panel refreshes.
    /// </summary>
    private List<int>? _nutrientSequence;
    public List<int>? NutrientSequence
    {
        get => _nutrientSequence;
        private set
        {
            if (Equals(_nutrientSequence, value)) return;
        
            _nutrientSequence = value;
            OnPropertyChanged(nameof(NutrientSequence));
        }
    }

    /// <summary>
    /// The grid reads the sequencer lazily through DynamicSequencer, so assigning a new instance
    /// here changes the order without rebinding the grid.
    /// </summary>
    private NorrorelSequencer<RecipeOverviewAnalysisRow, int>? _analysisContextSequencer;
    public NorrorelSequencer<RecipeOverviewAnalysisRow, int>? AnalysisContextSequencer
    {
        get => _analysisContextSequencer;
        private set
        {
            if (Equals(_analysisContextSequencer, value)) return;
        
            _analysisContextSequencer = value;
            OnPropertyChanged(nameof(AnalysisContextSequencer));
        }
    }

    private NorrorelMenuItemCollection? _analysisButtons;
    public NorrorelMenuItemCollection? AnalysisButtons
    {
        get => _analysisButtons;
        private set
        {
            if (Equals(_analysisButtons, value)) return;
        
            _analysisButtons = value;
            OnPropertyChanged(nameof(AnalysisButtons));
        }
    }

    public NorrorelTranslateToken BlockedToken => BestmixToken.UILabel_AnalysisNotAvailableBlockedRecipe;
    
    private bool _isBlocked;
    /// <summary>
    /// True when the recipe is blocked and the user lacks the ignore-blocked permission; a refresh
    /// then loads nothing.
    /// </summary>
    public bool IsBlocked 
    {
        get => _isBlocked;
        private set
        {
            if (_isBlocked == value) return;

            _isBlocked = value;
            OnPropertyChanged(nameof(IsBlocked));
        }
    }

    private string? _filterViewName;

    /// <summary>
    /// Name of the selected analysis view, such as All, WithValues or WithConstraints;
    /// ApplyAnalysisFilters compares it against those names.
    /// </summary>
    public string? FilterViewName
    {
        get => _filterViewName;
        set
        {
            if (string.Equals(_filterViewName, value, StringComparison.Ordinal)) return;
        
            _filterViewName = value;
            OnPropertyChanged(nameof(FilterViewName));
        }
    }

    private NorrorelEnum _filterViewNameToken;

    /// <summary>
    /// Used as the dictionary key for the view selection in the dropdown's SelectedFilterValues, so
    /// the handlers must use this same value.
    /// </summary>
    public NorrorelEnum FilterViewNameToken
    {
        get => _filterViewNameToken;
        private set
        {
            if (Equals(_filterViewNameToken, value)) return;
        
            _filterViewNameToken = value;
            OnPropertyChanged(nameof(FilterViewNameToken));
        }
    }
    
    private string? _filterTypesName;

    /// <summary>
    /// Raw serialized value-type filter as read from user settings; only the constructor parses it.
    /// </summary>
    public string? FilterTypesName
    {
        get => _filterTypesName;
        set
        {
            if (string.Equals(_filterTypesName, value, StringComparison.Ordinal)) return;
        
            _filterTypesName = value;
            OnPropertyChanged(nameof(FilterTypesName));
        }
    }

    private NorrorelEnum _filterNutrientValueTypeToken;

    public NorrorelEnum FilterNutrientValueTypeToken
    {
        get => _filterNutrientValueTypeToken;
        private set
        {
            if (Equals(_filterNutrientValueTypeToken, value)) return;
        
            _filterNutrientValueTypeToken = value;
            OnPropertyChanged(nameof(FilterNutrientValueTypeToken));
        }
    }

    private NorrorelFilterDropdownContext? _analysisFilterDropdownContext;
    public NorrorelFilterDropdownContext? AnalysisFilterDropdownContext
    {
        get => _analysisFilterDropdownContext;
        private set
        {
            if (Equals(_analysisFilterDropdownContext, value)) return;
        
            _analysisFilterDropdownContext = value;
            OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
        }
    }

    private List<BestmixFormulaNutrientValueType>? _allNutrientValueTypes;

    /// <summary>
    /// Value types offered in the type filter and used as its defaults; the constructor fills it
    /// and never includes OnRef.
    /// </summary>
    public List<BestmixFormulaNutrientValueType>? AllNutrientValueTypes
    {
        get => _allNutrientValueTypes;
        private set
        {
            if (Equals(_allNutrientValueTypes, value)) return;
        
            _allNutrientValueTypes = value;
            OnPropertyChanged(nameof(AllNutrientValueTypes));
        }
    }

    private List<BestmixFormulaNutrientValueType>? _filterNutrientValueTypes;

    /// <summary>
    /// Value types currently checked. An empty list hides every row whose NutrientId is not 0 (see
    /// ApplyAnalysisFilters), while null or blank stored settings fall back to all types.
    /// </summary>
    public List<BestmixFormulaNutrientValueType>? FilterNutrientValueTypes
    {
        get => _filterNutrientValueTypes;
        private set
        {
            if (Equals(_filterNutrientValueTypes, value)) return;
        
            _filterNutrientValueTypes = value;
            OnPropertyChanged(nameof(FilterNutrientValueTypes));
        }
    }
    
    public RecipeOverviewDetailAnalysisViewModel()
    {
        _wds = new WorkingDataSet(ClientContext);
        _analysisNstKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe, UserSettingKey.UserSettingsRecipe_OverviewDetail_AnalysisNutrientSelectionTable.Name ?? "");
        _analysisTypeFilterSettingKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe, UserSettingKey.UserSettingsRecipe_OverviewDetail_AnalysisTypeFilter.Name ?? "");
        _analysisViewFilterSettingKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe, UserSettingKey.UserSettingsRecipe_OverviewDetail_AnalysisViewFilter.Name ?? "");
        
        // A missing view setting makes the view default to All on the next line.
        var filterViewName = UserSettingsService.Data.GetValueForKey(_analysisViewFilterSettingKey.Name);
        FilterViewName = filterViewName ?? BestmixRecipeViewAnalysis.All.Name;
        FilterTypesName = UserSettingsService.Data.GetValueForKey(_analysisTypeFilterSettingKey.Name);
        
        MandatoryNST = false;
        
        PossibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables();
        
        // Takes the helper's value types and removes OnRef, so OnRef can never be chosen or appear
        // in the filter defaults.
        AllNutrientValueTypes = FormulaNutrientConstraintHelper.GetNonAbsolute(true);
        AllNutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
        // A blank setting means all types. Otherwise the stored names are parsed and mapped back
        // to types. For example, a stored list containing only OnDM gives a filter with just OnDM.
        // A stored empty list is not blank, so it restores as an empty filter.
        FilterNutrientValueTypes = string.IsNullOrWhiteSpace(FilterTypesName) ?
            AllNutrientValueTypes : 
            FilterTypesName.FromJson<List<string>>()!.Select(BestmixFormulaNutrientValueType.GetByName).ToList();
    }

    public async Task BuildAnalysisGridContext()
    {
        // Restores the nutrient selection table for this view model from the stored key, before
        // the form context is built from it.
        await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, PossibleNutrientSelectionTables, _analysisNstKey);
        
        // Changing the table in this form calls NotifyChangedNutrientSelectionTable.
        NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, PossibleNutrientSelectionTables, NotifyChangedNutrientSelectionTable);
        
        // The grid is created once and reused on later calls. Its delegates read Analysis and
        // AnalysisContextSequencer at display time, so later replacements of the sequencer are
        // picked up.
        if (AnalysisGridContext == null) //First time opening
        {
            AnalysisGridContext = CreateGridContext();
            AnalysisGridContext.DynamicItems = () => Analysis;
            AnalysisGridContext.DynamicSequencer = () => AnalysisContextSequencer!;
            AnalysisGridContext.HideEntitiesBlockedBySecurity = true;
            AnalysisGridContext.SelectedItemChanged = SelectedNutrientChanged;
        }
        
        // The filter dropdown is rebuilt on every call from the current filter state, which the
        // constructor restored from user settings.
        AnalysisFilterDropdownContext = CreateAnalysisFilterContext();
        
        var analysisFilterDropDown = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
        // Signals an edit right after creation, the same way the filter handlers do after they
        // change the selected values.
        analysisFilterDropDown.Filtercontext.FilterEdited();
        
        AnalysisButtons = new NorrorelMenuItemCollection { analysisFilterDropDown };
    }

    private async Task NotifyChangedNutrientSelectionTable(ListNutrientSelectionTable? newValue)
    {
        // Compares ids, so choosing the same table again, or going from null to null, neither
        // saves a setting nor rebuilds the sequence.
        if (NutrientSelectionTable?.Id == newValue?.Id) return;
        
        NutrientSelectionTable = newValue;
        
        // A null table is stored as an empty string, because interpolating a null id produces
        // nothing.
        UserSettingsService.Data.SetValueForKey(_analysisNstKey.Name, $"{NutrientSelectionTable?.Id}");
        await ApplyNutrientSelectionTable();
    }
    
    public async Task RefreshDetailPanel(ListRecipe selectedRecipe, int? dimensionId)
    {
        // Blocked recipes stay hidden unless the user holds the ignore-blocked permission; the
        // early return leaves the previous rows in Analysis untouched.
        IsBlocked = selectedRecipe.BlockedRecipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);

        if (IsBlocked) return;
        
        var executeFunctionIn = new GetRecipeCompositionArg(selectedRecipe.Id, selectedRecipe.CustomerId, dimensionId);
        
        // The recipe id, customer id and dimension go in the JSON argument; the Recipe instance
        // passed alongside is new and empty.
        var response = await ExecuteFunction(ApiFunction.GetRecipeAnalysis,
            new Recipe(),
            new FunctionArgument().WithJsonObject(executeFunctionIn));
    
        var weightUnitConverter = await UnitConverterFactory.BuildUnitNutrientConverter(new BestmixSharedBusinessServices(SharedBusinessServices), null);
        
        // A null response leaves Analysis, the sequence and the filter exactly as they were.
        if (response != null)
        {
            var analysisJson = response.Result.Json.FromJson<List<RecipeOverviewAnalysisAndNutrientConstraintDto>>();
            // Cleared in place because the grid holds this instance through its DynamicItems
            // delegate.
            Analysis.Clear();
            
            var analysisRows = new List<RecipeOverviewAnalysisRow>{};
            
            // If deserialization yields null, no rows are built and the placeholder step below is
            // skipped as well, so the grid ends up empty.
            foreach(var analysisItem in analysisJson ?? [])
            {
                // Each numeric value is converted from the base unit to the current unit system's
                // weight base, per nutrient, before display.
                var analysisRow = new RecipeOverviewAnalysisRow
                {
                    NutrientId = analysisItem.NutrientId,
                    NutrientValueType = BestmixFormulaNutrientValueType.GetByName(analysisItem.ConstraintTypeName),
                    Value = weightUnitConverter.ConvertValueFromBaseToUnitSystemWeightBase(analysisItem.Value, analysisItem.NutrientId, true),
                    Minimum = weightUnitConverter.ConvertValueFromBaseToUnitSystemWeightBase(analysisItem.Minimum, analysisItem.NutrientId, true),
                    Maximum = weightUnitConverter.ConvertValueFromBaseToUnitSystemWeightBase(analysisItem.Maximum, analysisItem.NutrientId, true),
                    LowerLimit = weightUnitConverter.ConvertValueFromBaseToUnitSystemWeightBase(analysisItem.LowerLimit, analysisItem.NutrientId, true),
                    UpperLimit = weightUnitConverter.ConvertValueFromBaseToUnitSystemWeightBase(analysisItem.UpperLimit, analysisItem.NutrientId, true),
                    Target = weightUnitConverter.ConvertValueFromBaseToUnitSystemWeightBase(analysisItem.Target, analysisItem.NutrientId, true),
                    UnitSystemId = _wds.UnitSystemId,
                };
                
                // Decimals come from the row's own display formatter, so precision can differ per
                // nutrient.
                analysisRow.NumberOfDecimals = analysisRow.NutrientDisplayFormatter.WeightBaseNumberOfDecimals;

                analysisRows.Add(analysisRow);
            }

            if (analysisJson != null)
            {
                // Placeholders are keyed by nutrient id alone. A nutrient that has data for only
                // one value type therefore gets no placeholder for its other types.
                var nutrientIdsWithData = analysisRows.Select(x => x.NutrientId).ToHashSet();
        
                // Example: the response holds nutrients 1 and 2 and the cached nutrient list holds
                // 1, 2 and 3, so nutrient 3 gets one empty OnProduct row and one empty OnDM row.
                var nutrientsNotInList = (await ApiClient.ListObjectCache.GetList<ListNutrient>()).Where(x => !nutrientIdsWithData.Contains(x.Id)).ToHashSet();
                
                /*Add nutrients that has no value (so not in Analysis from database).*/
                foreach (var nutrientWithoutAnalysis in nutrientsNotInList)
                {
                    var analysisRow = GetRecipeOverviewAnalysisRow(nutrientWithoutAnalysis.Id, BestmixFormulaNutrientValueType.OnProduct);
                    analysisRows.Add(analysisRow);
                    
                    analysisRow = GetRecipeOverviewAnalysisRow(nutrientWithoutAnalysis.Id, BestmixFormulaNutrientValueType.OnDM);
                    analysisRows.Add(analysisRow);
                }
            }

            // OrderBy is stable, so rows of the same nutrient keep their insertion order after
            // sorting by code.
            analysisRows = analysisRows.OrderBy(x => x.Nutrient.Code).ToList();

            Analysis.AddRange(analysisRows);
            
            // Must be set before ApplyNutrientSelectionTable, which reads it to choose the
            // animal-type order.
            _recipeAnimalTypeId = selectedRecipe.AnimalTypeId;
            
            // The sequence is rebuilt after Analysis is filled because it depends on which rows
            // have constraints; the filters are applied last, against the finished rows.
            await ApplyNutrientSelectionTable();
            ApplyAnalysisFilters();
        }
    }

    /// <summary>
    /// Builds an empty placeholder row of the given type for a nutrient that has no analysis data;
    /// its value and limit properties are left unset.
    /// </summary>
    private RecipeOverviewAnalysisRow GetRecipeOverviewAnalysisRow(int nutrienId, BestmixFormulaNutrientValueType nutrientValueType)
    {
             var analysisRow = new RecipeOverviewAnalysisRow
        {
            NutrientId = nutrienId,
            NutrientValueType = nutrientValueType,
            UnitSystemId = _wds.UnitSystemId,
        };
        analysisRow.NumberOfDecimals = analysisRow.NutrientDisplayFormatter.WeightBaseNumberOfDecimals;

        return analysisRow;
    }
    
    /// <summary>
    /// Columns are read-only, with numeric precision bound per row to NumberOfDecimals. The
    /// extended description starts hidden, and the layout persists through a recipe user setting.
    /// </summary>
    private NorrorelGridContext<RecipeOverviewAnalysisRow> CreateGridContext()
    {
        var gridContext = new NorrorelGridContext<RecipeOverviewAnalysisRow>();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.NutrientValueType.DisplayValue);
        
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.Value!, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        gridContext.AddFieldNumeric(BestmixToken.Field_Target, x => x.Target!, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        gridContext.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.Minimum!, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        gridContext.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.Maximum!, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        gridContext.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.LowerLimit!, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        gridContext.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.UpperLimit!, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        
        gridContext.DragDropMode = NorrorelGridDragDropMode.None;
        
        var userSetting = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe, UserSettingKey.UserSettingsRecipe_OverviewDetailAnalysisGrid.Name);
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(userSetting);
        
        return gridContext;
    }

    private async Task ApplyNutrientSelectionTable()
    {
        // Without a selected table, the order covers every sequenced nutrient.
        if (NutrientSelectionTable == null)
        {
            NutrientSequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds();
        }
        else
        {
            // Loads the full table by id, because only the full object carries its selection
            // values.
            var nst = await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id);
            
            var nutrientsWithConstraints = nst.NutrientSelectionValues;
            // Collects the sequence ids of constrained rows in the current Analysis; called before
            // a refresh, Analysis is still empty and this list is empty too.
            var analysisNutrientSequence = GetNutrientsWithConstraintsSequence(Analysis);
            
            // When the selection values are present, the next assignment replaces this result;
            // when they are null, NutrientSequence stays null.
            NutrientSequence = nutrientsWithConstraints?.GetNutrientSequenceForAnimalType(_recipeAnimalTypeId);
            
            if (nutrientsWithConstraints != null)
            {
                NutrientSequence = nutrientsWithConstraints.GetNutrientSequenceForAnimalTypeWithType(_recipeAnimalTypeId, analysisNutrientSequence);
            }
        }
        
        // A new sequencer keyed on each row's SequenceId is created on every call, so the grid
        // picks up the new order through its delegate.
        AnalysisContextSequencer = new NorrorelSequencer<RecipeOverviewAnalysisRow, int>(
            x => x.SequenceId, 
            NutrientSequence);
    }
    
    /// <summary>
    /// A null selection is ignored, so the last selected sequence id is kept.
    /// </summary>
    private Task SelectedNutrientChanged(RecipeOverviewAnalysisRow? row)
    {
        if (row != null) 
            SelectedNutrientSequenceId = row.SequenceId;
        
        return Task.CompletedTask;
    }

    private NorrorelFilterDropdownContext CreateAnalysisFilterContext()
    {
        var filterDropDownContext = new NorrorelFilterDropdownContext();
        
        // The view group lists every analysis view and preselects the current FilterViewName;
        // edits go to OnNutrientViewFilterEdited.
        filterDropDownContext.AddEnumFilterCheckFieldsOr(BestmixRecipeViewAnalysis.GetAll(),
            BestmixRecipeViewAnalysis.GetByName(FilterViewName),
            BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
            OnNutrientViewFilterEdited);
        
        // The type group offers AllNutrientValueTypes and preselects the current
        // FilterNutrientValueTypes; edits go to OnNutrientTypeFilterFieldsEdited.
        filterDropDownContext.AddEnumFilterCheckFieldsAnd(AllNutrientValueTypes!,
            new HashSet<BestmixFormulaNutrientValueType>(FilterNutrientValueTypes!),
            BestmixToken.UiLabel_AnalysisFilter,
            OnNutrientTypeFilterFieldsEdited);

        // Defaults are the All view plus every offered value type, which is the state the
        // constructor falls back to when no settings exist.
        filterDropDownContext.DefaultFilterValues.Add(BestmixRecipeViewAnalysis.All);
        filterDropDownContext.DefaultFilterValues.AddRange(AllNutrientValueTypes!);
        
        // These tokens become the keys of SelectedFilterValues; the edit handlers index the
        // dictionary with these same properties.
        FilterViewNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        FilterNutrientValueTypeToken = BestmixToken.UiLabel_AnalysisFilter;
        
        filterDropDownContext.SelectedFilterValues.Add(FilterViewNameToken, new HashSet<string>());
        filterDropDownContext.SelectedFilterValues.Add(FilterNutrientValueTypeToken, new HashSet<string>());

        // Preselects the current view name and type names, so the dropdown opens with the restored
        // filter state.
        filterDropDownContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName!);
        filterDropDownContext.SelectedFilterValues[FilterNutrientValueTypeToken].AddRange(FilterNutrientValueTypes!.Select(x => x.Name));
        
        return filterDropDownContext;
    }

    /// <summary>
    /// Single-view handler: saves the chosen view, replaces the dropdown's selection with that one
    /// name, refreshes the filter button and recomputes the grid filter.
    /// </summary>
    private Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        FilterViewName = arg.FilterFieldName;
        
        UserSettingsService.Data.SetValueForKey(_analysisViewFilterSettingKey.Name, FilterViewName);
        
        AnalysisFilterDropdownContext!.SelectedFilterValues[FilterViewNameToken!].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[FilterViewNameToken!].Add(FilterViewName!);
        
        // The only filter button in AnalysisButtons is the one BuildAnalysisGridContext created,
        // so First finds it.
        AnalysisButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        
        ApplyAnalysisFilters();
        
        return Task.CompletedTask;
    }

    private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
    {
        // Unchecking every type gives an empty list rather than all types, and that empty list is
        // saved, so the empty filter survives a reload.
        FilterNutrientValueTypes = arg.Any() ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList() : [];
        UserSettingsService.Data.SetValueForKey(_analysisTypeFilterSettingKey.Name, FilterNutrientValueTypes.Select(x => x.Name).ToJson());
        
        // The selection set is rebuilt from the parsed types, which keeps the dropdown in step
        // with FilterNutrientValueTypes.
        AnalysisFilterDropdownContext!.SelectedFilterValues[FilterNutrientValueTypeToken!].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken!].AddRange(FilterNutrientValueTypes.Select(x => x.Name));
        
        AnalysisButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        
        ApplyAnalysisFilters();
        
        return Task.CompletedTask;
    }

    private List<int> GetNutrientsWithConstraintsSequence(NorrorelObservableCollection<RecipeOverviewAnalysisRow> analysis)
    {
        // Returns the sequence ids of rows that carry a constraint, in collection order, for use
        // in the animal-type sequence.
        return analysis.Where(x => x.HasConstraint).Select(x => x.SequenceId).ToList();
    }
    
    private void ApplyAnalysisFilters()
    {
        // WithValues keeps rows that have a value or a constraint, and WithConstraints keeps only
        // constrained rows. Any other view, such as All, adds no field, so this part of the filter
        // stays empty.
        var valueOrConstraintFilter = new NorrorelFilter<RecipeOverviewAnalysisRow>();
        
        if (FilterViewName == BestmixRecipeViewAnalysis.WithValues.Name)
        {
            valueOrConstraintFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasValue, NorrorelFilterOperator.Equal, true);
            valueOrConstraintFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.Equal, true);
        }

        else if (FilterViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
        {
            valueOrConstraintFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.Equal, true);
        }

        var valueTypesFilter = new NorrorelFilter<RecipeOverviewAnalysisRow>();
        
        // Checked types are ORed by name; for example, checking OnProduct and OnDM keeps rows of
        // either type.
        if (!FilterNutrientValueTypes.IsNullOrEmpty())
        {
            foreach (var valueType in FilterNutrientValueTypes!)
            {
                valueTypesFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientValueTypeName, NorrorelFilterOperator.Equal, valueType.Name);
            }
        }

        else
        {
            // With no types checked, only rows whose NutrientId equals 0 pass this part of the
            // filter.
            valueTypesFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.Equal, 0);
        }

        // Both parts are ANDed. Example: view WithConstraints with only OnDM checked keeps
        // constrained rows whose type name is OnDM.
        var filter = new NorrorelFilter<RecipeOverviewAnalysisRow>(NorrorelBooleanOperator.And, valueOrConstraintFilter, valueTypesFilter);
        
        // Requires BuildAnalysisGridContext to have created the grid beforehand; the filter
        // replaces any previous fixed filter.
        AnalysisGridContext!.FixedFilter = filter;
    }
}
