/*
 * Drives the editing screen for one nutrient. It builds a form or grid context for each tab:
 * header, options, ratio, sums, declaration, recognition numbers and used entities, with tab
 * visibility gated by function permissions and features. Most edits go to the server through
 * ExecuteFunction calls that update the working copy or run a nutrient-specific API function. The
 * user expression can be typed directly or extended by picking a nutrient, which inserts its code
 * at the cursor, and it is validated before every save. OnAfterEntityOpened sets things up in a
 * fixed order: it loads analysis methods before building the option contexts that list them, and
 * it assigns the validator last.
 */
using System.ComponentModel;
using System.Data;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.EntityProcessing;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Validation;
using System.Collections.Generic;
using Caliburn.Micro;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

#pragma warning disable CS8602


namespace Bestmix.Frontend.ViewModels.Main;

/// <summary>
/// Supplies tab-level validation through GetFieldsOnTab and TabErrors, mapping each tab index to
/// the names of the fields bound on that tab.
/// </summary>
public class NutrientEditViewModel : EditViewModelBase<Nutrient>, IHasTabIndexValidation
{
    /// <summary>
    /// Tab positions compared with SelectedTabIndex in OnInitialized and TabChanged, and with the
    /// index passed to GetFieldsOnTab.
    /// </summary>
    private const int TabIndexGeneral = 0;
    
    
    private const int TabIndexOptions = 1;

    private const int TabIndexDeclaration = 2;

    private const int TabIndexExpressions = 3;

    private const int TabIndexUsedEntities = 4;

    private const int TabIndexRecognitionNumbers = 5;
    

    private int _selectedTabIndex;
    
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            // Equal values return early, so re-selecting the current tab raises no change
            // notification.
            if (_selectedTabIndex == value)
                return;
            
            _selectedTabIndex = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Both recalculation checkboxes are disabled for inverse nutrients. These properties have no
    /// setter, so OnInverseNutrientEdited raises their change notifications explicitly after
    /// IsInverse changes.
    /// </summary>
    public bool RecalculateDryMatterEnabled => !Entity.IsInverse;
    public bool RecalculateInEndProductEnabled => !Entity.IsInverse;


    /// <summary>
    /// An Id of 0 marks an entity that has not been stored yet. The inverse checkbox is enabled
    /// only while this holds.
    /// </summary>
    public bool EntityIsNew => Entity.Id == 0;

    public bool IsOptionsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientEdit_Tab_Options);

    /// <summary>
    /// The declaration tab needs both the function permission and the ManageDeclaration feature;
    /// either one missing hides it.
    /// </summary>
    public bool IsDeclarationVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientEdit_Tab_Declaration) && Permissions.HasFeature(BestmixFeature.ManageDeclaration);

    public bool IsExpressionsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientEdit_Tab_Expressions);

    public bool IsUsedNutrientsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientEdit_Tab_UsedNutrients);

    /// <summary>
    /// Uses the same double condition as the declaration tab. It also decides whether
    /// OnAfterEntityOpened builds one recognition row per site.
    /// </summary>
    public bool IsRecognitionNumberTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientEdit_Tab_RecognitionNumber) && Permissions.HasFeature(BestmixFeature.ManageDeclaration);

    /// <summary>
    /// Filled in OnAfterEntityOpened before CreateOptionsFormContexts runs, because both option
    /// contexts pass this list to their analysis method lookup; building them earlier would hand
    /// the lookups a null list.
    /// </summary>
    private IList<ListAnalysisMethod> _analysisMethods;



    private NorrorelFormContext<Nutrient> _optionsFormContext;

    public NorrorelFormContext<Nutrient> OptionsFormContext
    {
        get => _optionsFormContext;
        set
        {
            if (Equals(_optionsFormContext, value))
                return;

            _optionsFormContext = value;
            OnPropertyChanged();
        }
    }


    private NorrorelFormContext<Nutrient> _ratioOptionsFormContext;

    public NorrorelFormContext<Nutrient> RatioOptionsFormContext
    {
        get => _ratioOptionsFormContext;
        set
        {
            if (Equals(_ratioOptionsFormContext, value))
                return;

            _ratioOptionsFormContext = value;
            OnPropertyChanged();
        }
    }
    

    /// <summary>
    /// Assigned only when the entity is a sum nutrient; for other nutrients it keeps its previous
    /// value, null at first.
    /// </summary>
    private NorrorelMenuItemCollection _nutrientLookupButtons;

    public NorrorelMenuItemCollection NutrientLookupButtons
    {
        get => _nutrientLookupButtons;
        private set
        {
            if (Equals(_nutrientLookupButtons, value))
                return;

            _nutrientLookupButtons = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Always assigned by CreateOptionsFormContexts, but it gets columns, items and a context menu
    /// only for sum nutrients.
    /// </summary>
    private NorrorelGridContext<NutrientSum> _sumOptionsGridContext;

    public NorrorelGridContext<NutrientSum> SumOptionsGridContext
    {
        get => _sumOptionsGridContext;
        private set
        {
            if (Equals(_sumOptionsGridContext, value))
                return;

            _sumOptionsGridContext = value;
            OnPropertyChanged();
        }
    }



    private NorrorelFormContext<Nutrient> _declarationFormContext;

    public NorrorelFormContext<Nutrient> DeclarationFormContext
    {
        get => _declarationFormContext;
        private set
        {
            if (Equals(_declarationFormContext, value))
                return;

            _declarationFormContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Fetched or created once in OnInitialized from the nutrient expressions layout key.
    /// </summary>
    private IControlUserSetting _expressionLayoutUserSettings;

    public IControlUserSetting ExpressionLayoutUserSettings
    {
        get => _expressionLayoutUserSettings;
        private set
        {
            if (Equals(_expressionLayoutUserSettings, value))
                return;

            _expressionLayoutUserSettings = value;
            OnPropertyChanged();
        }
    }

    
    

    private IControlUserSetting _usedNutrientLayoutUserSettings;

    public IControlUserSetting UsedNutrientLayoutUserSettings
    {
        get => _usedNutrientLayoutUserSettings;
        private set
        {
            if (Equals(_usedNutrientLayoutUserSettings, value))
                return;

            _usedNutrientLayoutUserSettings = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Replaced with a freshly built grid every time the used entities tab is selected, so it shows
    /// the references just recomputed on the server.
    /// </summary>
    private INorrorelGridContext _usedEntitiesGridContext;

    public INorrorelGridContext UsedEntitiesGridContext
    {
        get => _usedEntitiesGridContext;
        set
        {
            if (Equals(_usedEntitiesGridContext, value))
                return;

            _usedEntitiesGridContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<RecognitionNumberValue> _recognitionNumberGridContext;

    public NorrorelGridContext<RecognitionNumberValue> RecognitionNumberGridContext
    {
        get => _recognitionNumberGridContext;
        set
        {
            if (Equals(_recognitionNumberGridContext, value))
                return;

            _recognitionNumberGridContext = value;
            OnPropertyChanged();
        }
    }

    private Unit _unit;

    public Unit Unit
    {
        get => _unit;
        set
        {
            if (Equals(_unit, value))
                return;

            _unit = value;

            // UnitHeader is derived from Unit, so its notification is raised here as well.
            OnPropertyChanged(nameof(UnitHeader));
            OnPropertyChanged();
        }
    }

    public string UnitHeader
    {
        get
        {
            // When Unit or its description is null, the null-conditional chain yields null, which
            // concatenation treats as empty, giving just the translated label followed by ": ".
            return BestmixToken.Navigation_Unit.TokenTranslatedValue + ": " + Unit?.Description?.Text;
        }
    }

    /// <summary>
    /// The position in UserExpression where a nutrient picked in NutrientNavigation is inserted.
    /// Afterwards it is moved to just past the inserted text.
    /// </summary>
    private int _expressionCursorPosition;

    public int ExpressionCursorPosition
    {
        get => _expressionCursorPosition;
        set
        {
            if (_expressionCursorPosition == value)
                return;

            _expressionCursorPosition = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The code only ever negates this flag, so every flip raises a change notification no matter
    /// what the resulting value is.
    /// </summary>
    private bool _expressionToggleFocus;

    public bool ExpressionToggleFocus
    {
        get => _expressionToggleFocus;
        set
        {
            if (_expressionToggleFocus == value)
                return;

            _expressionToggleFocus = value;
            OnPropertyChanged();
        }
    }

    private ISelectEntityViewModel<ListNutrient> _nutrientNavigation;

    public ISelectEntityViewModel<ListNutrient> NutrientNavigation
    {
        get => _nutrientNavigation;
        set
        {
            if (Equals(_nutrientNavigation, value))
                return;

            _nutrientNavigation = value;
            OnPropertyChanged();
        }
    }


    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // New entities, and users who cannot see the options tab, start on the general tab;
        // everyone else starts on the options tab.
        SelectedTabIndex = IsNewlyCreatedEntity || IsOptionsVisible == false ? TabIndexGeneral : TabIndexOptions;

        // The null-conditional passes null UsedEntities to the extension when there is no entity
        // yet.
        UsedEntitiesGridContext = (Entity?.UsedEntities).CreateUsedEntitiesGridContext();

        ExpressionLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Nutrient_Expressions_Layout);
    }

    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();
        // Recomputes the nutrient's references on the server after each refresh, so the used
        // entities data stays current.
        await UpdateReferencesInNutrient();
    }

    public override async Task OnAfterEntityOpened()
    {
        // Must run before the option contexts are built, because they read _analysisMethods.
        _analysisMethods = await ApiClient.GetListObjects<ListAnalysisMethod>();

        await CreateOptionsFormContexts();
        CreateDeclarationFormContext();

        NutrientNavigation = SelectEntityViewModelFactory.CreateInstance<ListNutrient>();
        NutrientNavigation.OnItemSelected = nutrient =>
        {
            // The index is captured before UserExpression is set, because setting it validates and
            // can change state. Example: text "A+B", cursor 2, inserted expression of 5
            // characters: the text becomes "A+" + expression + "B" and the cursor moves to 7.
            // Insert requires the index to lie between 0 and the current text length.
            var index = ExpressionCursorPosition;

            var expressionValue = DomainExpressionHelper.ExpressionWithCode(nutrient.Code);

            // A null expression is treated as empty, so the first pick on an empty expression
            // simply becomes the whole text.
            UserExpression = (UserExpression ?? "").Insert(index, expressionValue);

            ExpressionToggleFocus = !ExpressionToggleFocus;
            ExpressionCursorPosition = index + expressionValue.Length;
        };

        // Shows any field error already stored on the entity before the user edits anything.
        SetValidateUserExpression();

        await base.OnAfterEntityOpened();

        // Recognition rows are built only when the tab can be seen; HydrateRecognitionNumberRows
        // also updates the working copy and registers the entity locally.
        if (IsRecognitionNumberTabVisible)
            await HydrateRecognitionNumberRows();

        // Assigned last; ValidateUserExpression calls Validator, so expression validation depends
        // on this line having run.
        Validator = new NutrientValidator(this);
    }


    public override async Task OnAfterEntityClosed()
    {
        await base.OnAfterEntityClosed();

        // The help window lives independently of this editor, so it is closed here along with the
        // entity, if one is open.
        if (_nutrientExpressionsHelpViewModel != null)
            await _nutrientExpressionsHelpViewModel.TryCloseAsync();
    }

    public override async Task<bool> OnBeforeEntitySave()
    {
        // Two flips leave the flag as it was but raise two change notifications.
        ExpressionToggleFocus = !ExpressionToggleFocus;

        ExpressionToggleFocus = !ExpressionToggleFocus;

        // Revalidates the expression so that ExpressionFailure reflects the current text rather
        // than the last edit.
        await ValidateUserExpression();

        // A remaining expression error blocks the save: the user sees a message and false is
        // returned without calling the base check.
        if (ExpressionFailure != null)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_Invalid_Expression, NorrorelTranslateToken.MsgBox_SaveFailedTitle,
                MsgBoxButton.OK, MsgBoxImage.Information);

            return false;
        }

        return await base.OnBeforeEntitySave();
    }

    private async Task CreateOptionsFormContexts()
    {
        OptionsFormContext = CreateDmAnalysisOptionsContext();
        RatioOptionsFormContext =  await CreateRatioOptionsFormContext();

        // Only sum nutrients get the plus button for adding member nutrients.
        if (Entity.IsSum)
        {
            NutrientLookupButtons = new NorrorelMenuItemCollection { CreatePlusButton() };
        }

        SumOptionsGridContext = CreateSumOptionsGridContext();
    }

    private void CreateDeclarationFormContext()
    {
        var ctx = new NorrorelFormContext<Nutrient>();

        // Multilingual rich-text field limited to 800 characters, with an information dialog and
        // footer using the same info label.
        ctx.AddFieldMultiLanguage(BestmixToken.Field_FixedText, x => x.FixedText, DisplayWidth.UltraWide)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Nutrient,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_FixedText), BestmixToken.UiLabel_FixedText_Info, this))
            .WithFooterText(BestmixToken.UiLabel_FixedText_Info)
            .WithAllowRichTextFormat(true)
            .WithMaxLength(800);


        // The lambda reads Entity each time, so the form follows the current entity even after it
        // is replaced.
        ctx.DynamicEntity = () => Entity;
        ctx.NoValidationRequired = true;


        DeclarationFormContext = ctx;
    }

    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var menuButtonText = BestmixToken.UiLabel_AddNutrient;
        // The flyout is built with default arguments; only its filter and selection handler are
        // set below.
        var nutrientFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>(null, null, null, false, false, null, true, null);

        // The flyout offers only quantitative nutrients that are not inverse.
        var nutrientFilter = new NorrorelFilter<ListNutrient>(x => x.IsQuantitative, true);
        nutrientFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsInverse, NorrorelFilterOperator.Equals, false);
        nutrientFlyout.Filter = nutrientFilter;

        nutrientFlyout.EntitiesSelected += async (sender, args) =>
        {
            // All picked nutrient ids go in one AddNutrientSumNutrient call on the current entity.
            await ExecuteFunction(ApiFunction.AddNutrientSumNutrient, Entity,
                new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
        };

        return NorrorelPlusButtonBuilder.Create(menuButtonText, nutrientFlyout);
    }
    

    public override Task CustomizeHeaderFormContext(NorrorelFormContext<Nutrient> formContext)
    {
        // The system nutrient flag is shown but cannot be edited here.
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_SystemNutrient, x => x.IsSystemNutrient).WithIsReadOnly();

        // Changing the unit type runs UnitTypeChanged rather than a direct API function, so the
        // volume check below can veto the change.
        formContext.AddFieldEnumLookup(this, BestmixToken.Field_UnitType, x => x.UnitTypeName, BestmixUnitType.GetAll(),
            NorrorelApiFunction.Nothing, UnitTypeChanged)
            ;

        formContext.AddFieldText(BestmixToken.Field_NutrientType, n => n.DomainSubType.DisplayValue, DisplayWidth.Wide)
            .WithIsReadOnly().WithIsOneWayBinding();

        // Edits to the equation code trigger SetEquationCode, which pushes the whole working copy.
        formContext.AddFieldText(NorrorelTranslateToken.Field_EquationDisplayName, x => x.EquationCode, DisplayWidth.Wide,
            SetEquationCode);

        formContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence, x => x.Sequence, DisplayWidth.Standard);

        formContext.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.UltraWide).WithDisplayHeightInPixels(100);

        formContext.NoValidationRequired = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Switching to the volume unit type requires a base volume unit in the application settings.
    /// Without one, the user is warned, and the change notification on UnitTypeName makes the bound
    /// lookup re-read the unchanged value; the server is never called.
    /// </summary>
    private async Task UnitTypeChanged(NorrorelEnum bestmixUnitType)
    {
        if (bestmixUnitType == BestmixUnitType.VolumeUnit)
        {
            var settings = new ApplicationSettings(ClientContext);

            if (!settings.BaseUnitVolumeId.HasValue)
            {
                DialogProvider.ShowMessageBox(
                    this, NorrorelTranslateToken.MsgBox_VolumBaseUnitMustBeSet, NorrorelTranslateToken.MsgBox_SelectUnitType,
                    MsgBoxButton.OK, MsgBoxImage.Warning);

                // Reset the selection
                Entity.NotifyOfPropertyChange(nameof(Entity.UnitTypeName));
                return;
            }
        }
        
        // Any other type, or volume with a base unit set, goes to the server via
        // SetUnitTypeForNutrient with the chosen enum.
        await ExecuteFunction(ApiFunction.SetUnitTypeForNutrient, Entity,
            new FunctionArgument().WithEnum(bestmixUnitType));
    }

    public async Task SetEquationCode(string code)
    {
        await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
    }

    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        var configurationButtonCreator = new ConfigurationButtonCreator();
        // The unit system button is processed immediately for the nutrient domain type, and its
        // visibility predicate always returns true.
        var unitSystemButton = configurationButtonCreator.CreateNewButtonForDetailSubTypeWithImmediateProcessing(this, BestmixDomainType.UnitSystem, BestmixImage.UnitSystem, BestmixDomainType.Nutrient, null, null, () => true);

        unitSystemButton.Priority = 70;

        // Added to group 100 with priority 70; the function permission decides whether it is
        // shown.
        buttonGroupsCollection.AddToSpecificGroup(100, 
            [
                unitSystemButton.WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientFunction_UnitSystem))
            ]);
    }

    public async void TabChanged()
    {
        
        // References are updated on the server first, so the grid built next reads fresh
        // UsedEntities.
        if (SelectedTabIndex == TabIndexUsedEntities)
        {
            await UpdateReferencesInNutrient();
            UsedEntitiesGridContext = Entity
                .UsedEntities
                .CreateUsedEntitiesGridContext();

            // The extension can return null; user settings are attached only to a real grid.
            if (UsedEntitiesGridContext != null)
            {
                UsedEntitiesGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.NutrientSet_UsedNutrientGrid);
            }
        }

        if (SelectedTabIndex == TabIndexRecognitionNumbers)
        {
            // The recognition grid is rebuilt on every visit to that tab.
            RecognitionNumberGridContext = CreateRecognitionNumberGridContext();
        }
    }

    private async Task HydrateRecognitionNumberRows()
    {
        // We will add a row for each site.
        // The site will already be filled out if a recognition number of the site has already been set for the nutrient.
        var sites = (await ApiClient.GetListObjects<ListSite>()).ToList();
        // Site ids that already have a recognition number; checking membership here avoids
        // searching the list for each site.
        var recognitionNumberSource = Entity.RecognitionNumbers.Select(e => e.SiteId).ToHashSet();

        // We use it to take (not clone) objects from so we know which have already been created.
        var recognitionNumberTaker = NorrorelCloner.Clone(Entity.RecognitionNumbers);

        // The list is emptied and rebuilt in site order, which is why the clone above is taken
        // first. Example: sites 1, 2 and 3 with a stored number only for site 2 give a new row for
        // site 1, the stored row for site 2 and a new row for site 3.
        Entity.RecognitionNumbers.Clear();

        foreach (var s in sites)
        {
            // Has the recognition number already been set?
            if (recognitionNumberSource.Contains(s.Id))
            {
                // Looks up the stored value by the domain key built from the site id.
                var recognitionNumberValue = recognitionNumberTaker.GetByDomainKey(OverwritableObject.CreateDomainKey(s.Id));

                Entity.RecognitionNumbers.Add(recognitionNumberValue);

                continue;
            }

            // Sites without a stored number get an empty row for that site.
            Entity.RecognitionNumbers.Add(new RecognitionNumberValue(s.Id));
        }
        
        // We have to do this to avoid error messages when a reference to the nutrient is added to attiributes by ExecuteFunction.
        await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy);

        // Register the new nutrient in the local database.
        ApiClient.RegisterOrUpdateLocalWorkingCopy(Entity.WorkingCopyId, Entity);

        return;
    }

    private NorrorelGridContext<RecognitionNumberValue> CreateRecognitionNumberGridContext()
    {
        var ctx = new NorrorelGridContext<RecognitionNumberValue>();

        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);

        // The number column is editable per row unless that row reports
        // IsRecognitionNumberReadOnly.
        ctx.AddFieldText(BestmixToken.Field_Number, x => x.RecognitionNumber, true)
            .WithDynamicIsReadonly<RecognitionNumberValue>(x => x.IsRecognitionNumberReadOnly)
            ;

        // Items are read from the entity on each refresh, so rows added by
        // HydrateRecognitionNumberRows appear without re-creating the grid.
        ctx.DynamicItems = () => Entity.RecognitionNumbers;

        // Rows without read permission are hidden by a fixed filter the user cannot remove.
        ctx.FixedFilter = new NorrorelFilter<RecognitionNumberValue>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);
        ctx.ShowAutoFilterRow = true;
        ctx.ShowSelectedOnFooter = true;
        ctx.ShowTotalOnFooter = true;
        ctx.IsHierarchical = true;


        ctx.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.NutrientSet_RecognitionNumberGrid);
        
        return ctx;
    }

    private async Task UpdateReferencesInNutrient()
    {
        // We have to do this to avoid error messages when a reference to the nutrient is added to attiributes by ExecuteFunction.
        await ExecuteFunction(ApiFunction.UpdateReferencesInNutrient);

        return;
    }

    private NorrorelFormContext<Nutrient> CreateDmAnalysisOptionsContext()
    {
        var ctx = new NorrorelFormContext<Nutrient>(this);

        // The dry matter option applies to quantitative and sum nutrients, and it becomes
        // read-only while the view model is busy.
        if (Entity.IsQuantitativeOrSum)
        {
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_DryMatterRecalculation, x => x.RecalculateDryMatter)
                .WithDynamicIsEnabled(() => RecalculateDryMatterEnabled)
                .DynamicIsReadOnly = () => BusyStatus.IsBusy;
        }
        
        // The end-product recalculation and inverse flags are offered only for quantitative
        // nutrients.
        if (Entity.IsQuantitative)
        {
            ctx.AddFieldCheckBox(BestmixToken.Field_RecalculateInEndProduct, x => x.RecalculateInEndProduct)
                .WithDynamicIsEnabled(() => RecalculateInEndProductEnabled);
            
            // Inverse can be toggled only for a new entity, and the change goes through
            // OnInverseNutrientEdited.
            ctx.AddFieldCheckBox(BestmixToken.Field_InverseNutrient, x => x.IsInverse, OnInverseNutrientEdited)
                .WithDynamicIsEnabled(() => EntityIsNew);
        }

        // The analysis method lookup is added for every nutrient kind.
        ctx.AddFieldForeignKeyLookup(this,
 this, BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethod,
            _analysisMethods);

        ctx.DynamicEntity = () => Entity;
        ctx.NoValidationRequired = true;
        return ctx;
    }

    private Task OnInverseNutrientEdited(bool isInverse)
    {
        var entity = Entity;

        entity.IsInverse = isInverse;

        // Turning inverse on clears both recalculation flags; turning it off leaves them
        // unchanged, though they become editable again.
        if (isInverse)
        {
            entity.RecalculateDryMatter = false;
            entity.RecalculateInEndProduct = false;
        }

        NotifyOfPropertyChange(nameof(RecalculateDryMatterEnabled));
        NotifyOfPropertyChange(nameof(RecalculateInEndProductEnabled));

        return Task.CompletedTask;
    }

    private async Task<NorrorelFormContext<Nutrient>> CreateRatioOptionsFormContext()
    {
        var ctx = new NorrorelFormContext<Nutrient>(this);

        // Only ratio nutrients get fields; other nutrients get an empty context that still tracks
        // the entity.
        if (Entity.IsRatio)
        {
            var nutrients = await ApiClient.GetListObjects<ListNutrient>();

            // Numerator and denominator choices exclude ratio and inverse nutrients.
            var filter = new NorrorelFilter<ListNutrient>(x => x.IsRatio, false);
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsInverse, NorrorelFilterOperator.Equals, false);

            // Both lookups use the same SetNutrientRatioNutrient function to send the pick to the
            // server.
            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Numerator, x => x.Ratio.NumeratorNutrient, nutrients, filter,
                    ApiFunction.SetNutrientRatioNutrient)
                .WithIsRequired();

            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Denominator, x => x.Ratio.DenominatorNutrient, nutrients, filter,
                    ApiFunction.SetNutrientRatioNutrient)
                .WithIsRequired();

            // The multiplication factor is shown with two decimals and pushed to the working copy
            // after each edit.
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Factor, x => x.Ratio.MultiplicationFactor, DisplayWidth.Wide,
                    OnMultiplicationFactorEdited)
                .WithNumberOfDecimals(2)
                .WithIsRequired();

            ctx.AddFieldForeignKeyLookup(this,
                     this, BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethod,
                    _analysisMethods);
        }
        
        ctx.DynamicEntity = () => Entity;
        ctx.NoValidationRequired = true;

        return ctx;
    }

    private async Task  OnMultiplicationFactorEdited(double? arg)
    {
        await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
    }

    private NorrorelGridContext<NutrientSum> CreateSumOptionsGridContext()
    {
        var ctx = new NorrorelGridContext<NutrientSum>();

        if (Entity.IsSum)
        {

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
                .WithIsVisible(false);

            // An editable factor column with two decimals; each edit runs SetNutrientSumFactor.
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Factor, x => x.Factor, true, 2,
                SetNutrientSumFactor);


            ctx.ContextMenuItems = new NorrorelMenuItemCollection();
            // The remove entry is bound to the Delete key and is available when HasAccessRead
            // holds.
            ctx.ContextMenuItems.Add(
                new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, null, CommandBuilder.CreateAsync(async sender =>
                {
                    await Remove(ctx.SelectedItems);

                }, null, Key.Delete, ModifierKeys.None, true), () => HasAccessRead, false)
            );

            
            

            // Rows come straight from Entity.Sums, so server-side additions and removals show on
            // refresh.
            ctx.DynamicItems = () => Entity.Sums;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<NutrientSum>());
        }

        return ctx;
    }

    private async Task SetNutrientSumFactor(RowCellValue arg)
    {
        var row = arg.CurrentRow as NutrientSum;

        // Ignores edits on rows that are not NutrientSum.
        if (row == null)
            return;

        // Only evaluate sums
        var nutrientSum = Entity.Sums.FirstOrDefault(x => x.NutrientId == row.NutrientId);

        // Only rows still present in Entity.Sums, matched by nutrient id, cause an update.
        if (nutrientSum == null)
            return;


        // Update the working copy with the new formfactor of the sum
        await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
    }

    private async Task Remove(ICollection<NutrientSum> selection)
    {
        // An empty selection does nothing, without any prompt.
        if (selection.Any())
        {
            // GetValueOrDefault treats a dismissed dialog (null) the same as Cancel.
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedNutrients,
                    BestmixToken.MsgBox_RemoveSelectedNutrientsTitle,
                    MsgBoxButton.OKorCancel, MsgBoxImage.Question).GetValueOrDefault())
            {
                await ExecuteFunction(ApiFunction.RemoveNutrientSumNutrients, Entity,
                    new FunctionArgument().WithIntList(selection.Select(x => x.NutrientId)));

                // Clears the selection after removal so it no longer points at rows that are gone.
                SumOptionsGridContext.ResetSelectedItem();
            }
        }
    }

    /// <summary>
    /// The user expression.
    /// </summary>
    public string UserExpression
    {
        // Returns null when there is no entity.
        get => Entity?.UserExpression;
        set
        {
            // An ordinal comparison means any change in case or characters counts as a change.
            if (string.Equals(UserExpression, value, StringComparison.Ordinal))
                return;

            // The entity is written and validated only when one exists, but the property change is
            // raised in both cases.
            if (Entity != null)
            {
                Entity.UserExpression = value;
                ValidateUserExpression();
            }
            OnPropertyChanged();
        }
    }

    private async Task ValidateUserExpression()
    {
        // Pushes the working copy before the field is validated.
        await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy);

        await Validator.Validate(Entity, nameof(UserExpression));

        SetValidateUserExpression();
    }

    private void SetValidateUserExpression()
    {
        // The result is null when there is no entity, no field errors or no error for
        // UserExpression, and a null ExpressionFailure is what lets OnBeforeEntitySave proceed.
        ExpressionFailure = Entity?.FieldErrors?.GetError(nameof(UserExpression));
    }

    private NorrorelTranslateToken _expressionFailure;

    public NorrorelTranslateToken ExpressionFailure
    {
        get => _expressionFailure;
        set
        {
            if (Equals(_expressionFailure, value))
                return;

            _expressionFailure = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds at most one help window; its close callback clears this field so the next request
    /// creates a new one.
    /// </summary>
    private NutrientExpressionsHelpViewModel _nutrientExpressionsHelpViewModel;

    public void HelpWithExpressions()
    {
        if (_nutrientExpressionsHelpViewModel == null)
        {
            _nutrientExpressionsHelpViewModel = new NutrientExpressionsHelpViewModel(closeCallback:() => _nutrientExpressionsHelpViewModel = null);
        }

        // When the window already exists, the same instance is shown again rather than a second
        // one.
        DialogProvider.ShowWindow(_nutrientExpressionsHelpViewModel);
    }

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        // The options tab reports the fields of both the analysis options and ratio options
        // contexts. The expressions tab reports only UserExpression, and the used entities and
        // recognition tabs report none.
        switch (tabIndex)
        {
            case TabIndexGeneral:
                return TabValidator.GetBoundFields(HeaderFormContext);
            case TabIndexOptions:
                return TabValidator.GetBoundFields(OptionsFormContext, RatioOptionsFormContext);
            case TabIndexDeclaration:
                return TabValidator.GetBoundFields(DeclarationFormContext);
            case TabIndexExpressions:
                return [nameof(UserExpression)];
            default:
                return [];
        }
    }

    /// <summary>
    /// A fixed array of flags indexed by tab index, all false at first; indices 0 to 5 line up with
    /// the tab constants.
    /// </summary>
    public bool[] TabErrors { get; } =  new bool[10];
}
