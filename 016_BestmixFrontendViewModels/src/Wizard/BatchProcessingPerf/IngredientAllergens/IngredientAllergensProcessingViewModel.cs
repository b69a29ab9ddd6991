/*
 * Runs the processing page of a batch wizard, where the user edits allergen values for the
 * ingredients and allergens picked on earlier pages and then saves them together. The constructor
 * builds the view-option form and defaults it to the per-ingredient view. OnInitialized then
 * builds two navigation grids and two editing grids, and OnActivated reloads the chosen entities
 * and the editable rows whenever the shared state reports pending changes. Both editing grids show
 * the same ViewRows list, each narrowed by a fixed filter that its navigation grid rewrites on
 * selection. Cell handlers clear dependent fields, mark rows for update and run the shared
 * base-value calculation; OnFinish may ask for a reason for change, and Save hands the rows and
 * that reason to the helper.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAllergens;

/// <summary>
/// Serves as both the wizard finisher and the saver. Save reads _reasonForChange, which is the same
/// object OnFinish passes to the reason-for-change dialog. Whatever that dialog records therefore
/// only reaches the helper if OnFinish ran first.
/// </summary>
public class IngredientAllergensProcessingViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Shared across the wizard pages. Its Configuration supplies the picked ingredients and
    /// allergens, and its HasPendingChanges flag tells OnActivated whether to reload.
    /// </summary>
    private readonly ISharedConfiguration _sharedState;
    /// <summary>
    /// Loads the editable rows and saves them. It gets the same shared state, so it works on the
    /// same configuration this page reads.
    /// </summary>
    private readonly BatchProcessingIngredientAllergensHelper _batchProcessingIngredientAllergensHelper;
    /// <summary>
    /// Read for the optional Status column in the per-allergen grid and for the two audit-trail
    /// switches in OnFinish.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    
    public IngredientAllergensProcessingViewModel(ISharedConfiguration sharedState)
    {
        _sharedState = sharedState;
        // Built in the constructor from the base class's SharedBusinessServices, so that member
        // must already be usable at construction time.
        _batchProcessingIngredientAllergensHelper = new BatchProcessingIngredientAllergensHelper(SharedBusinessServices, _sharedState);
        _applicationSettings = new ApplicationSettings(ClientContext);
        // Created once and kept for the page's lifetime. The same instance goes to the dialog in
        // OnFinish and is read in Save.
        _reasonForChange = new AuditTrailReasonForChange();
        
        // The layout key is built from the ingredient and allergen domain type names, so the
        // navigation grid layout is stored per page pairing rather than shared with other batch
        // pages.
        IngredientNavigationGridUserSetting = UserSettingsService.Controls
            .GetOrCreateUserSetting(UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(
                BestmixDomainType.Ingredient.Name,
                BestmixDomainType.Allergen.Name));

        // Runs before OnInitialized, so ViewPerIngredient is already true when OnActivated first
        // checks the flags.
        CreateOptionViewContext();
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    private List<ListAllergen> _selectedAllergens = new();

    /// <summary>
    /// List&lt;T&gt; does not override Equals, so this check compares references. Assigning a new
    /// list always raises PropertyChanged, even with equal contents, while changing the current
    /// list in place raises nothing.
    /// </summary>
    public List<ListAllergen> SelectedAllergens
    {
        get => _selectedAllergens;
        set
        {
            if (Equals(_selectedAllergens, value))
                return;

            _selectedAllergens = value;
            OnPropertyChanged(nameof(SelectedAllergens));
        }
    }

    private List<ListIngredient> _selectedIngredients = new();

    public List<ListIngredient> SelectedIngredients
    {
        get => _selectedIngredients;
        set
        {
            if (Equals(_selectedIngredients, value))
                return;

            _selectedIngredients = value;
            OnPropertyChanged(nameof(SelectedIngredients));
        }
    }

    private IControlUserSetting _ingredientNavigationGridUserSetting;

    public IControlUserSetting IngredientNavigationGridUserSetting
    {
        get => _ingredientNavigationGridUserSetting;
        set
        {
            if (Equals(_ingredientNavigationGridUserSetting, value))
                return;

            _ingredientNavigationGridUserSetting = value;
            OnPropertyChanged(nameof(IngredientNavigationGridUserSetting));
        }
    }

    private string _viewOptionName;

    /// <summary>
    /// Ordinal comparison, so names that differ only in case count as different options and raise a
    /// change.
    /// </summary>
    public string ViewOptionName
    {
        get => _viewOptionName;
        set
        {
            if (string.Equals(_viewOptionName, value, StringComparison.Ordinal))
                return;

            _viewOptionName = value;
            OnPropertyChanged(nameof(ViewOptionName));
        }
    }

    private INorrorelFormContext _optionViewContext;

    public INorrorelFormContext OptionViewContext
    {
        get => _optionViewContext;
        set
        {
            if (Equals(_optionViewContext, value))
                return;

            _optionViewContext = value;
            OnPropertyChanged(nameof(OptionViewContext));
        }
    }

    /// <summary>
    /// This flag and ViewPerAllergen are always recomputed together from ViewOptionName. If the
    /// name matches neither option, both stay false and no navigation is preselected.
    /// </summary>
    private bool _viewPerIngredient;

    public bool ViewPerIngredient
    {
        get => _viewPerIngredient;
        set
        {
            if (_viewPerIngredient == value)
                return;

            _viewPerIngredient = value;
            OnPropertyChanged(nameof(ViewPerIngredient));
        }
    }

    private bool _viewPerAllergen;

    public bool ViewPerAllergen
    {
        get => _viewPerAllergen;
        set
        {
            if (_viewPerAllergen == value)
                return;

            _viewPerAllergen = value;
            OnPropertyChanged(nameof(ViewPerAllergen));
        }
    }

    private void CreateOptionViewContext()
    {
        // Starts in the per-ingredient view. The two flags are derived from the name, not set
        // directly, so they cannot disagree with it.
        ViewOptionName = BestmixIngredientBatchProcessingAllergensViewOptions.ViewPerIngredient.Name;
        ViewPerIngredient = ViewOptionName == BestmixIngredientBatchProcessingAllergensViewOptions.ViewPerIngredient.Name;
        ViewPerAllergen   = ViewOptionName == BestmixIngredientBatchProcessingAllergensViewOptions.ViewPerAllergen.Name;

        var fieldContext = new NorrorelFormContext<IngredientAllergensProcessingViewModel>();
        // Binds the lookup to ViewOptionName through the expression, and choosing another entry
        // calls ViewChanged. The options list comes from the view-options enum, so a new option
        // there shows up here without any flag handling.
        fieldContext.AddFieldEnumLookup(
                BestmixToken.UILabel_ViewPer,
                x => x.ViewOptionName,
                BestmixIngredientBatchProcessingAllergensViewOptions.GetAll(),
                ViewChanged,
                DisplayWidth.Char20);
            
        // The form reads and writes its bound properties on this view model, so the lookup shows
        // the current ViewOptionName.
        fieldContext.Entity = this;
        fieldContext.LabelWidth = 100;
        OptionViewContext = fieldContext;
    }
    
    /// <summary>
    /// Example: picking the per-allergen entry sets ViewPerAllergen to true and ViewPerIngredient
    /// to false. It then selects the first allergen and filters the shared rows to that allergen's
    /// id. Always returns a completed task, since nothing here awaits.
    /// </summary>
    private Task ViewChanged(string viewOptionName)
    {
        ViewOptionName          = viewOptionName;
        ViewPerIngredient = ViewOptionName == BestmixIngredientBatchProcessingAllergensViewOptions.ViewPerIngredient.Name;
        ViewPerAllergen   = ViewOptionName == BestmixIngredientBatchProcessingAllergensViewOptions.ViewPerAllergen.Name;
        
        // Both preselect methods dereference navigation contexts built in OnInitialized. Calling
        // them before that would throw a NullReferenceException.
        if (ViewPerIngredient)
            PreSelectFirstIngredientInNavigation();
        
        if (ViewPerAllergen)
            PreSelectFirstAllergenInNavigation();
        
        return Task.CompletedTask;
    }

    #region Ingredient Navigation

    private NorrorelGridContext<ListIngredient> _ingredientNavigationContext;

    public NorrorelGridContext<ListIngredient> IngredientNavigationContext
    {
        get => _ingredientNavigationContext;
        set
        {
            if (Equals(_ingredientNavigationContext, value))
                return;

            _ingredientNavigationContext = value;
            OnPropertyChanged(nameof(IngredientNavigationContext));
        }
    }

    private void CreateIngredientNavigationGridContext()
    {
        // The navigation grid reads SelectedIngredients through a lambda, so the list assigned
        // later in OnActivated is picked up without rebuilding the context.
        IngredientNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext<ListIngredient>(() => SelectedIngredients);
        // Each click builds a new filter on IngredientId. The per-ingredient grid reads this
        // filter through DynamicFixedFilter, so it narrows the rows to the clicked ingredient.
        IngredientNavigationContext.SelectedItemChanged = ingredient =>
        {
            ViewPerIngredientFilter = new NorrorelFilter<BatchProcessingIngredientAllergensRow>(x => x.IngredientId, ingredient.Id);
            return Task.CompletedTask;
        };
    }
    
    private void PreSelectFirstIngredientInNavigation()
    {
        // Example: with no picked ingredients, the item is null, both grid selections are cleared
        // and the filter becomes a new parameterless NorrorelFilter rather than one keyed on an
        // id.
        var ingredient = SelectedIngredients.FirstOrDefault();
        
        // The chained assignment gives CurrentItem and SelectedItem the same item.
        IngredientNavigationContext.CurrentItem  = IngredientNavigationContext.SelectedItem  = ingredient;
        ViewPerIngredientFilter = ingredient == null
            ? new NorrorelFilter<BatchProcessingIngredientAllergensRow>() 
            : new NorrorelFilter<BatchProcessingIngredientAllergensRow>(x => x.IngredientId, ingredient.Id);
    }

    #endregion

    #region View per Ingredient

    /// <summary>
    /// One list feeds both editing grids. Only their fixed filters differ, so an edit made in one
    /// view is the same row object seen in the other.
    /// </summary>
    private List<BatchProcessingIngredientAllergensRow>   _viewRows               = new();

    public List<BatchProcessingIngredientAllergensRow> ViewRows
    {
        get => _viewRows;
        set
        {
            if (Equals(_viewRows, value))
                return;

            _viewRows = value;
            OnPropertyChanged(nameof(ViewRows));
        }
    }

    private NorrorelFilter<BatchProcessingIngredientAllergensRow> _viewPerIngredientFilter;

    public NorrorelFilter<BatchProcessingIngredientAllergensRow> ViewPerIngredientFilter
    {
        get => _viewPerIngredientFilter;
        set 
        {
            if (Equals(_viewPerIngredientFilter, value))
                return;
                
            _viewPerIngredientFilter = value;
            OnPropertyChanged(nameof(ViewPerIngredientFilter));
        }
    }

    private INorrorelGridContext _viewPerIngredientGridContext;

    public INorrorelGridContext ViewPerIngredientGridContext
    {
        get => _viewPerIngredientGridContext;
        set
        {
            if (Equals(_viewPerIngredientGridContext, value))
                return;

            _viewPerIngredientGridContext = value;
            OnPropertyChanged(nameof(ViewPerIngredientGridContext));
        }
    }

    /// <summary>
    /// Builds the per-ingredient grid. The allergen's own overview fields come first, then unit,
    /// presence, value and cross-contamination columns. Every editable numeric column is locked per
    /// row by a flag on the row's AllergenValue.
    /// </summary>
    private void CreateViewPerIngredientGridContext()
    {
        var dataGridContext = new NorrorelGridContext<BatchProcessingIngredientAllergensRow>();
        
        var usrSvc = UserSettingsService.Data;

        // Decimal places come from the recipe composition-decimals user setting. Example: no
        // stored value gives null, so the fallback is 4; a stored JSON value of 2 gives 2.
        var nrOfDecimals     = usrSvc.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
	        
        // Adds the overview columns of the row's allergen, which identify the allergen in each row
        // of this view.
        dataGridContext
            .AddSubEntityOverviewFields<BatchProcessingIngredientAllergensRow, ListAllergen>(row  => row.AllergenValue.Allergen);
            
        dataGridContext
            .AddFieldLabel(BestmixToken.Field_Unit, x => x.AllergenValue.Allergen.Unit.DescriptionOrNoDescription);
            
        // Changing Present runs OnPresentChanged, which clears or resets dependent fields on the
        // same row.
        dataGridContext
            .AddFieldEnumLookup(
                label:                 BestmixToken.Field_Present,
                enumNameProperty:        x => x.AllergenValue.Present,
                enumList:   NorrorelEnum.GetAll<AllergenPresent>(),
                selectedItemChanged:         OnPresentChanged);
            
        // The call passes null decimals, and the chain then assigns nrOfDecimals on the returned
        // field. The column is read-only while the allergen is not present, matching
        // OnPresentChanged clearing the percentage in that case.
        dataGridContext
            .AddFieldNumeric(
                BestmixToken.Field_Percentage,
                x => x.AllergenValue.DisplayPercentage,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnPercentageEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsNotPresent)
            .NumberOfDecimals = nrOfDecimals;

        // Shows the allergen's ManageValue flag with auto-filter options. No edit handler is
        // attached here.
        dataGridContext
            .AddFieldCheckBox(
                BestmixToken.Field_ManageValue,
                x => x.AllergenValue.Allergen.ManageValue)
            .WithShowCheckboxAutoFilterOptions(true);

        // Locked per row by IsConcentrationValueReadOnly. Edits run OnValueEdited.
        dataGridContext
            .AddFieldNumeric(
                NorrorelTranslateToken.Field_Value,
                x => x.AllergenValue.DisplayConcentrationValue,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnValueEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsConcentrationValueReadOnly)
            .NumberOfDecimals = nrOfDecimals;
           
        // Cross contamination is locked and greyed while the allergen is present. OnPresentChanged
        // forces it to No in that case, so a present allergen shows a fixed, greyed No.
        dataGridContext
            .AddFieldEnumLookup(
                label:                BestmixToken.Field_CrossContamination,
                enumNameProperty:       x => x.AllergenValue.CrossContamination,
                enumList:  NorrorelEnum.GetAll<AllergenCrossContamination>(),
                selectedItemChanged:        OnCrossContaminationChanged)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsPresent)
            .WithDecorator(CrossContaminationDecorateGrey);
            
        // The max CC value and both particulate columns share IsCcValueReadOnly, so they lock and
        // unlock together.
        dataGridContext
            .AddFieldNumeric(
                BestmixToken.Field_MaxCcValue,
                x => x.AllergenValue.DisplayMaxCcValue,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnMaxCcOrParticulateValueEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsCcValueReadOnly)
            .NumberOfDecimals = nrOfDecimals;
            
        // The particulate percentage column uses OnPercentageEdited. All three edit handlers have
        // the same body, so the choice of handler makes no difference to behaviour.
        dataGridContext
            .AddFieldNumeric(
                BestmixToken.Field_ParticulatePercentage,
                x => x.AllergenValue.DisplayParticulatePercentage,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnPercentageEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsCcValueReadOnly)
            .NumberOfDecimals = nrOfDecimals;
            
        dataGridContext
            .AddFieldNumeric(
                BestmixToken.Field_ParticulateValueInGram,
                x => x.AllergenValue.DisplayParticulateValueInGram,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnMaxCcOrParticulateValueEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsCcValueReadOnly)
            .NumberOfDecimals = nrOfDecimals;

        // Shows the auto-filter row and turns on custom row coloring for this grid.
        dataGridContext.ShowAutoFilterRow = true;
        
        dataGridContext.EnableCustomRowColoring = true;
        
        // Lambdas rather than captured values, so the grid always reads the current ViewRows and
        // filter after OnActivated or a navigation click replaces them.
        dataGridContext.DynamicItems          = () => ViewRows;
        dataGridContext.DynamicFixedFilter    = () => ViewPerIngredientFilter;
            
        ViewPerIngredientGridContext = dataGridContext;
    }
    
    /// <summary>
    /// Gives grey text only to rows of the processing row type whose allergen is present. It
    /// returns null for every other row.
    /// </summary>
    private static NorrorelGridCellDecoration CrossContaminationDecorateGrey(RowCellValue rowCellValue)
    {
        if (rowCellValue.CurrentRow is BatchProcessingIngredientAllergensRow { AllergenValue.IsPresent: true })
            return new NorrorelGridCellDecoration { TextColor = NorrorelColor.FromHexValueOrName("#999999") };

        return null;
    }
    
    /// <summary>
    /// Example: setting Present to anything other than Yes clears the stored and displayed
    /// percentage and value. Setting it to Yes forces cross contamination to No. Either way, a row
    /// still at NoAction is marked Update so the helper sees it changed.
    /// </summary>
    private Task OnPresentChanged(BatchProcessingIngredientAllergensRow value, AllergenPresent present)
    {
        if (!Equals(present, AllergenPresent.Yes))
        {
            value.AllergenValue.Percentage               = null;
            value.AllergenValue.DisplayPercentage        = null;
            value.AllergenValue.DisplayConcentrationValue= null;
            value.AllergenValue.Value                    = null;
        }
        else
        {
            // Setting No and then running the cross-contamination handler clears the max CC and
            // particulate fields. This way a present allergen keeps no cross-contamination
            // figures.
            value.AllergenValue.CrossContamination = AllergenCrossContamination.No;
            OnCrossContaminationChanged(value, AllergenCrossContamination.No);
        }

        // Only NoAction is promoted to Update. Any other result name already on the row is kept.
        if (value.ChangeAllergenResultName == BestmixChangeCompositionResult.NoAction.Name)
            value.ChangeAllergenResultName = BestmixChangeCompositionResult.Update.Name;
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Any choice other than Yes clears the stored and displayed values of the max CC value,
    /// particulate percentage and particulate grams. With Yes, the existing values are kept.
    /// </summary>
    private Task OnCrossContaminationChanged(BatchProcessingIngredientAllergensRow value, AllergenCrossContamination crossContamination)
    {
        if (!Equals(crossContamination, AllergenCrossContamination.Yes))
        {
            value.AllergenValue.DisplayMaxCcValue     = null;
            value.AllergenValue.MaxCcValue            = null;
            
            value.AllergenValue.DisplayParticulatePercentage = null;
            value.AllergenValue.ParticulatePercentage            = null;
            
            value.AllergenValue.DisplayParticulateValueInGram = null;
            value.AllergenValue.ParticulateValueInGram            = null;
        }
            
        if (value.ChangeAllergenResultName == BestmixChangeCompositionResult.NoAction.Name)
            value.ChangeAllergenResultName = BestmixChangeCompositionResult.Update.Name;
        
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Marks the row for update, then wraps the row's AllergenValue in a temporary Ingredient. This
    /// lets the shared base-value calculation, which takes an ingredient, run on this one value,
    /// with the allergen id passed as the int argument.
    /// </summary>
    private async Task OnPercentageEdited(RowCellValue arg)
    {
        // Rows of other types are ignored, and the task completes without doing anything.
        if (arg.CurrentRow is BatchProcessingIngredientAllergensRow dataRow)
        {
            if (dataRow.ChangeAllergenResultName == BestmixChangeCompositionResult.NoAction.Name)
                dataRow.ChangeAllergenResultName = BestmixChangeCompositionResult.Update.Name;
            
            var ingredient = new Ingredient
            {
                AllergenValues = new AllergensCollection{dataRow.AllergenValue},
            };
            
            await ExecuteSharedFunction(SharedFunction.CalculateAllergenBaseValues, ingredient, new FunctionArgument().WithInt(dataRow.AllergenValue.AllergenId));
        }
    }
    
    /// <summary>
    /// Same body as OnPercentageEdited; wired to the concentration value column in both grids.
    /// </summary>
    private async Task OnValueEdited(RowCellValue arg)
    {
        if (arg.CurrentRow is BatchProcessingIngredientAllergensRow dataRow)
        {
            if (dataRow.ChangeAllergenResultName == BestmixChangeCompositionResult.NoAction.Name)
                dataRow.ChangeAllergenResultName = BestmixChangeCompositionResult.Update.Name;
            
            var ingredient = new Ingredient
            {
                AllergenValues = new AllergensCollection { dataRow.AllergenValue },
            };
            
            await ExecuteSharedFunction(SharedFunction.CalculateAllergenBaseValues, ingredient, new FunctionArgument().WithInt(dataRow.AllergenValue.AllergenId));
        }
    }
    
    /// <summary>
    /// Same body as OnPercentageEdited; wired to the max CC value and particulate grams columns.
    /// </summary>
    private async Task OnMaxCcOrParticulateValueEdited(RowCellValue arg)
    {
        if (arg.CurrentRow is BatchProcessingIngredientAllergensRow dataRow)
        {
            if (dataRow.ChangeAllergenResultName == BestmixChangeCompositionResult.NoAction.Name)
                dataRow.ChangeAllergenResultName = BestmixChangeCompositionResult.Update.Name;
            
            var ingredient = new Ingredient
            {
                AllergenValues = new AllergensCollection { dataRow.AllergenValue },
            };
            
            await ExecuteSharedFunction(SharedFunction.CalculateAllergenBaseValues, ingredient, new FunctionArgument().WithInt(dataRow.AllergenValue.AllergenId));
        }
    }

    /// <summary>
    /// Adds the row's image as an icon when it has one. Otherwise it returns an empty decoration,
    /// never null.
    /// </summary>
    public NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingRemoveCompositionMaterialRow> compositionRow)
    {
        var decoration = new NorrorelGridCellDecoration();

        var row = compositionRow.CurrentRow;
        if (row.Image != null)
            decoration.Icons.Add(new NorrorelGridIcon(row.Image));
        
        return decoration;
    }

    #endregion

    #region View per Allergen

    private NorrorelFilter<BatchProcessingIngredientAllergensRow> _viewPerAllergenFilter;

    public NorrorelFilter<BatchProcessingIngredientAllergensRow> ViewPerAllergenFilter
    {
        get => _viewPerAllergenFilter;
        set 
        {
            if (Equals(_viewPerAllergenFilter, value))
                return;
                
            _viewPerAllergenFilter = value;
            OnPropertyChanged(nameof(ViewPerAllergenFilter));
        }
    }

    private INorrorelGridContext _viewPerAllergenGridContext;

    public INorrorelGridContext ViewPerAllergenGridContext
    {
        get => _viewPerAllergenGridContext;
        set
        {
            if (Equals(_viewPerAllergenGridContext, value))
                return;

            _viewPerAllergenGridContext = value;
            OnPropertyChanged(nameof(ViewPerAllergenGridContext));
        }
    }
    
    /// <summary>
    /// Builds the per-allergen grid. The allergen is chosen in navigation, so ingredient identity
    /// columns replace the allergen overview columns. The value columns, locks and handlers match
    /// the per-ingredient grid and need to be changed in both places together.
    /// </summary>
    private void CreateViewPerAllergenGridContext()
    {
        var dataGridContext = new NorrorelGridContext<BatchProcessingIngredientAllergensRow>();
        
        var usrSvc = UserSettingsService.Data;

        // Same decimals rule as the per-ingredient grid: the user setting, or 4 when none is
        // stored.
        var nrOfDecimals     = usrSvc.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
	        
        dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionOrNoDescription);
        // The extended description column exists but starts hidden.
        dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
        dataGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DisplayValue);
        
        // The Status column is added only when statuses are in use, and even then it starts
        // hidden.
        if (_applicationSettings.UseStatuses)
            dataGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription).WithIsVisible(false);
            
        // From here on, the presence, value and cross-contamination columns repeat the
        // per-ingredient setup with the same read-only flags, decorator and handlers.
        dataGridContext
            .AddFieldEnumLookup(
                label:                BestmixToken.Field_Present,
                enumNameProperty:       x => x.AllergenValue.Present,
                enumList:  NorrorelEnum.GetAll<AllergenPresent>(),
                selectedItemChanged:        OnPresentChanged);
            
        dataGridContext
            .AddFieldNumeric(
                BestmixToken.Field_Percentage,
                x => x.AllergenValue.DisplayPercentage,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnPercentageEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsNotPresent)
            .NumberOfDecimals = nrOfDecimals;
            
        dataGridContext
            .AddFieldCheckBox(
                BestmixToken.Field_ManageValue,
                x => x.AllergenValue.Allergen.ManageValue)
            .WithShowCheckboxAutoFilterOptions(true);

        dataGridContext
            .AddFieldNumeric(
                NorrorelTranslateToken.Field_Value,
                x => x.AllergenValue.DisplayConcentrationValue,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnValueEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsConcentrationValueReadOnly)
            .NumberOfDecimals = nrOfDecimals;
            
        dataGridContext
            .AddFieldEnumLookup(
                label:                BestmixToken.Field_CrossContamination,
                enumNameProperty:       x => x.AllergenValue.CrossContamination,
                enumList:  NorrorelEnum.GetAll<AllergenCrossContamination>(),
                selectedItemChanged:        OnCrossContaminationChanged)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsPresent)
            .WithDecorator(CrossContaminationDecorateGrey);
            
        dataGridContext
            .AddFieldNumeric(
                BestmixToken.Field_MaxCcValue,
                x => x.AllergenValue.DisplayMaxCcValue,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnMaxCcOrParticulateValueEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsCcValueReadOnly)
            .NumberOfDecimals = nrOfDecimals;
            
        dataGridContext
            .AddFieldNumeric(
                BestmixToken.Field_ParticulatePercentage,
                x => x.AllergenValue.DisplayParticulatePercentage,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnPercentageEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsCcValueReadOnly)
            .NumberOfDecimals = nrOfDecimals;
            
        dataGridContext
            .AddFieldNumeric(
                BestmixToken.Field_ParticulateValueInGram,
                x => x.AllergenValue.DisplayParticulateValueInGram,
                isEditable: true,
                numberOfDecimals: null,
                onGridCellUserEdited: OnMaxCcOrParticulateValueEdited)
            .WithDynamicIsReadonly<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.IsCcValueReadOnly)
            .NumberOfDecimals = nrOfDecimals;

        dataGridContext.ShowAutoFilterRow = true;
        
        dataGridContext.EnableCustomRowColoring = true;
        
        dataGridContext.DynamicItems          = () => ViewRows;
        // This grid uses the allergen filter, while ViewRows is the same list the per-ingredient
        // grid shows.
        dataGridContext.DynamicFixedFilter    = () => ViewPerAllergenFilter;
            
        ViewPerAllergenGridContext = dataGridContext;
    }
    
    #endregion

    #region Allergen Navigation

    private NorrorelGridContext<ListAllergen> _allergenNavigationContext;

    public NorrorelGridContext<ListAllergen> AllergenNavigationContext
    {
        get => _allergenNavigationContext;
        set
        {
            if (Equals(_allergenNavigationContext, value))
                return;

            _allergenNavigationContext = value;
            OnPropertyChanged(nameof(AllergenNavigationContext));
        }
    }

    private void CreateAllergenNavigationGridContext()
    {
        // Reads SelectedAllergens through a lambda, so the list replaced in OnActivated is picked
        // up without rebuilding the context.
        AllergenNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext<ListAllergen>(() => SelectedAllergens);
        AllergenNavigationContext.SelectedItemChanged = allergen =>
        {
            // Filters on AllergenValue.AllergenId, since the rows carry the allergen only through
            // their AllergenValue.
            ViewPerAllergenFilter = new NorrorelFilter<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.AllergenId, allergen.Id);
            return Task.CompletedTask;
        };
    }

    private void PreSelectFirstAllergenInNavigation()
    {
        // With no picked allergens, the selection is cleared and a parameterless filter is set, as
        // in the ingredient case.
        var allergen = SelectedAllergens.FirstOrDefault();
        
        AllergenNavigationContext.CurrentItem  = AllergenNavigationContext.SelectedItem = allergen;
        ViewPerAllergenFilter = allergen == null
            ? new NorrorelFilter<BatchProcessingIngredientAllergensRow>() 
            : new NorrorelFilter<BatchProcessingIngredientAllergensRow>(x => x.AllergenValue.AllergenId, allergen.Id);
    }

    #endregion
    
    #region OnInitialized, OnActivated

    /// <summary>
    /// Keeps the wait cursor up until all four grid contexts exist, then disposes it. The base
    /// initialisation runs first, and the contexts must exist before either preselect method runs.
    /// </summary>
    public override async Task OnInitialized()
    {
        using var waitCursor = WaitCursor.CreateWaitCursor();
      
        await base.OnInitialized();    
        
        CreateIngredientNavigationGridContext();
        CreateAllergenNavigationGridContext();
        
        CreateViewPerIngredientGridContext();
        CreateViewPerAllergenGridContext();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        
        // Reloads only when an earlier page flagged changes. Returning to the page without new
        // changes keeps the current rows, including unsaved edits.
        if (_sharedState.HasPendingChanges)
        {
            // The Main slot of the configuration holds the ingredients and Index2 holds the
            // allergens.
            SelectedIngredients = _sharedState.Configuration.GetEntities<ListIngredient>(ConfigurationObjectIndex.Main);
            SelectedAllergens   = _sharedState.Configuration.GetEntities<ListAllergen>(ConfigurationObjectIndex.Index2);   
            
            // Replaces ViewRows with a new list from the helper. Both grids pick it up through
            // their DynamicItems lambdas.
            ViewRows = await _batchProcessingIngredientAllergensHelper.GetRows();
            
            // Cleared only after the rows have loaded, so the next activation without new changes
            // skips the reload and keeps the edits.
            _sharedState.HasPendingChanges = false;
        }

        // Runs on every activation, even without a reload, so the active view always resets to its
        // first navigation item.
        if (ViewPerIngredient)
            PreSelectFirstIngredientInNavigation();
        
        if (ViewPerAllergen)
            PreSelectFirstAllergenInNavigation();
    }
        
    #endregion
    
    #region Save and IWizardFinisher
    
    /// <summary>
    /// Texts for the button leading to this page and for the finish button, which here means Save.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText     => NorrorelTranslateToken.Button_Save;
    /// <summary>
    /// Always false for this page.
    /// </summary>
    public bool FinishFast => false;

    private AuditTrailReasonForChange _reasonForChange;
    
    public async Task<bool> OnFinish()
    {
        // The dialog appears only when both the reason prompt and allergen auditing are turned on.
        // If the dialog returns false, OnFinish also returns false; in every other case it returns
        // true.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAllergenValues)
        {
            var rfcVm = new ReasonForChangeViewModel(_reasonForChange);
            var result = await DialogProvider.ShowDialog(rfcVm, this);
            if (!result)
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// Keeps the wait cursor and busy indicator active until the helper finishes, and disposes both
    /// on return or on an exception. Returns true once the helper call completes.
    /// </summary>
    public async Task<bool> Save()
    {
        using var waitCursor = WaitCursor.CreateWaitCursor();
        using var busyIndicator = new BusyIndicator(this);
        
        // Passes every row in ViewRows along with the reason held in _reasonForChange.
        await _batchProcessingIngredientAllergensHelper.SaveChanges(ViewRows, _reasonForChange?.ReasonForChange);
        
        return true;
    }

    /// <summary>
    /// Saving is never blocked by this page.
    /// </summary>
    public bool CanSave => true;
    #endregion
}
