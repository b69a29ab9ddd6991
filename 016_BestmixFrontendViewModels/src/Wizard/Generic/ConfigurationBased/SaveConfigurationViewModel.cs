/*
 * Lets the user save the configuration the caller passes in as a new configuration, or write it
 * over an existing one the user may update. The constructor builds the two save-method toggles and
 * the Save button. OnInitialized loads folders, updatable configurations and parameters, then
 * works out which object indices get a checkbox; it must run before SelectSaveMethod, which reads
 * the lists and FormSelections it fills. SelectSaveMethod creates or opens the target Entity on
 * the server and rebuilds the forms. Save merges the caller's settings and selections with
 * Entity's according to the checkboxes, sends them as chained API functions, validates, saves and
 * closes. Each opened Entity is closed again when it is replaced, after a successful save, or in
 * Cleanup.
 */
#region using

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Classes.ToggleImage;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main;
using Caliburn.Micro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using System.Windows.Input;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

#endregion

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

[Obsolete("This class is obsolete and should not be used anymore for new SaveConfiguration view models!")]
public class SaveConfigurationViewModel : DialogViewModelBase, IHasEntity<Configuration>
{
    /// <summary>
    /// Source configuration handed in by the caller; its Settings and Selections are what gets
    /// copied into Entity, and SetSelectionsToDefault changes its Settings in place before they are
    /// copied.
    /// </summary>
    private readonly Configuration _configuration;
    /// <summary>
    /// Built in OnInitialized, so it is null until then; each newly created or opened Entity is
    /// subscribed to it.
    /// </summary>
    private IValidator<Configuration> _validator;
    /// <summary>
    /// Every configuration the user may update, of any composed type; CreateSelectionFormContext
    /// narrows it to the source's composed type.
    /// </summary>
    private IList<ListConfiguration> _availableConfigurations;
    private IList<ListFolder> _availableFolders;
    /// <summary>
    /// The caller's selection holders; their ObjectIndex values decide which checkboxes exist and
    /// which entity-id collections GetConfigurationSelections copies.
    /// </summary>
    private List<IHasSelection> _hasSelections;
    /// <summary>
    /// Set by OpenNewConfiguration and OpenExistingConfiguration to say a target is loaded; it is
    /// combined with ShouldShowFormSelections before it is shown through IsFormSelectionsVisible.
    /// </summary>
    private bool _isFormSelectionsVisible;

    #region Properties

    #region IHasEntity

    IDomainObject IHasEntity.Entity => Entity;

    /// <summary>
    /// The configuration being created or updated on the server, not the source in _configuration.
    /// </summary>
    private Configuration _entity;

    public Configuration Entity
    {
        get => _entity;
        private set
        {
            if (Equals(_entity, value))
            {
                return;
            }

            _entity = value;
            // Badge is raised as well, so anything bound to it is refreshed whenever the target
            // changes.
            OnPropertyChanged("Badge");
            OnPropertyChanged(nameof(Entity));
        }
    }

    #endregion

    /// <summary>
    /// Object indices that both the caller has selections for and the source's composed type
    /// allows.
    /// </summary>
    private List<ConfigurationObjectIndex> _allowedIndices;

    public List<ConfigurationObjectIndex> AllowedIndices
    {
        get => _allowedIndices;
        private set
        {
            if (Equals(_allowedIndices, value))
            {
                return;
            }

            _allowedIndices = value;
            OnPropertyChanged(nameof(AllowedIndices));
        }
    }

    /// <summary>
    /// One checkbox value per allowed index; true means the source's value for that index is kept,
    /// false means the target's stored value is kept.
    /// </summary>
    private Dictionary<ConfigurationObjectIndex, bool> _formSelections;

    public Dictionary<ConfigurationObjectIndex, bool> FormSelections
    {
        get => _formSelections;
        private set
        {
            if (Equals(_formSelections, value))
            {
                return;
            }

            _formSelections = value;
            OnPropertyChanged(nameof(ShouldShowFormSelections));
            OnPropertyChanged(nameof(FormSelections));
        }
    }

    /// <summary>
    /// True while Entity was created through OpenNewConfiguration; it decides whether the header
    /// form stays editable.
    /// </summary>
    private bool _isNewlyCreatedEntity;

    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value)
            {
                return;
            }

            _isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    private bool _isPublicReadonly;

    /// <summary>
    /// When true the public/private switch in the general form cannot be changed.
    /// </summary>
    public bool IsPublicReadonly
    {
        get => _isPublicReadonly;
        private set
        {
            if (_isPublicReadonly == value)
            {
                return;
            }

            _isPublicReadonly = value;
            OnPropertyChanged(nameof(IsPublicReadonly));
        }
    }

    private bool _isFormSelectionsVisibleValue;

    public bool IsFormSelectionsVisible
    {
        get => _isFormSelectionsVisibleValue;
        private set
        {
            if (_isFormSelectionsVisibleValue == value)
            {
                return;
            }

            _isFormSelectionsVisibleValue = value;
            OnPropertyChanged(nameof(IsFormSelectionsVisible));
        }
    }

    /// <summary>
    /// Reads FormSelections, which OnInitialized fills, so this is only meaningful after
    /// initialization.
    /// </summary>
    public bool ShouldShowFormSelections => FormSelections.Count > 0;

    /// <summary>
    /// Holds the lookup for picking an existing configuration; it is only built for the Update
    /// method, so Save's required-field check runs only then.
    /// </summary>
    private NorrorelFormContext<SaveConfigurationViewModel> _selectionFormContext;

    public NorrorelFormContext<SaveConfigurationViewModel> SelectionFormContext
    {
        get => _selectionFormContext;
        private set
        {
            if (Equals(_selectionFormContext, value))
                return;
            _selectionFormContext = value;
            OnPropertyChanged(nameof(SelectionFormContext));
        }
    }

    private NorrorelFormContext<Configuration> _headerFormContext;

    public NorrorelFormContext<Configuration> HeaderFormContext
    {
        get => _headerFormContext;
        private set
        {
            if (Equals(_headerFormContext, value))
                return;
            _headerFormContext = value;
            OnPropertyChanged(nameof(HeaderFormContext));
        }
    }

    private NorrorelFormContext<Configuration> _generalFormContext;

    public NorrorelFormContext<Configuration> GeneralFormContext
    {
        get => _generalFormContext;
        private set
        {
            if (Equals(_generalFormContext, value))
                return;
            _generalFormContext = value;
            OnPropertyChanged(nameof(GeneralFormContext));
        }
    }

    private string _formSelectionsLabelContent;

    public string FormSelectionsLabelContent
    {
        get => _formSelectionsLabelContent;
        private set
        {
            if (string.Equals(_formSelectionsLabelContent, value, StringComparison.Ordinal))
                return;
            _formSelectionsLabelContent = value;
            OnPropertyChanged(nameof(FormSelectionsLabelContent));
        }
    }

    private NorrorelFormContext<SaveConfigurationViewModel> _formSelectionsFormContext;

    public NorrorelFormContext<SaveConfigurationViewModel> FormSelectionsFormContext
    {
        get => _formSelectionsFormContext;
        private set
        {
            if (Equals(_formSelectionsFormContext, value))
            {
                return;
            }

            _formSelectionsFormContext = value;
            OnPropertyChanged(nameof(FormSelectionsFormContext));
        }
    }

    /// <summary>
    /// The existing configuration chosen in the lookup; stays null in the Create path.
    /// </summary>
    private ListConfiguration _selectedConfiguration;

    public ListConfiguration SelectedConfiguration
    {
        get => _selectedConfiguration;
        set
        {
            if (Equals(_selectedConfiguration, value))
            {
                return;
            }

            _selectedConfiguration = value;
            OnPropertyChanged(nameof(SelectedConfiguration));
        }
    }

    /// <summary>
    /// None until a toggle is picked, which keeps the Save button disabled.
    /// </summary>
    private ESaveConfiguration _selectedSaveMethod;

    public ESaveConfiguration SelectedSaveMethod
    {
        get => _selectedSaveMethod;
        private set
        {
            if (_selectedSaveMethod == value)
            {
                return;
            }

            _selectedSaveMethod = value;
            OnPropertyChanged(nameof(SelectedSaveMethod));
        }
    }

    private List<NorrorelToggleImage> _toggleImages;

    public List<NorrorelToggleImage> ToggleImages
    {
        get => _toggleImages;
        set
        {
            if (Equals(_toggleImages, value))
            {
                return;
            }

            _toggleImages = value;
            OnPropertyChanged(nameof(ToggleImages));
        }
    }

    public override NorrorelImage Image
        => BestmixImage.Configuration;

    /// <summary>
    /// User and UserId are left out of validation.
    /// </summary>
    public override HashSet<string> ValidationFieldNamesToExclude
        => new() { nameof(Configuration.User), nameof(Configuration.UserId) };

    #endregion

    /// <summary>
    /// Only stores the inputs and builds UI pieces; API calls are left to OnInitialized.
    /// </summary>
    public SaveConfigurationViewModel(Configuration configuration, ITabManager tabManager,
        List<IHasSelection> hasSelections)
    {
        _configuration = configuration;
        _hasSelections = hasSelections;

        TabManager = tabManager;
        DialogTitle = BestmixToken.UILabel_SaveConfiguration;
        UseModernStyle = false;
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
            UserSettingKey.WizardSaveConfiguration, 900, 500);

        // The Create toggle is enabled only when the user holds create permission for
        // configurations; the Update toggle gets no such check here.
        ToggleImages = new()
        {
            new NorrorelToggleImage(BestmixToken.Button_CreateConfiguration, NorrorelImage.CreateNew,
                ESaveConfiguration.Create, NorrorelImageSize.Size64)
            {
                IsEnabled = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Configuration,
                    EntityPermission.Create, false)
            },
            new NorrorelToggleImage(BestmixToken.Button_UpdateConfiguration, BestmixImage.UpdateExisting,
                ESaveConfiguration.Update, NorrorelImageSize.Size64)
        };

        // The Save command can run only once a save method other than None has been picked.
        CustomButtons.Add(new DialogButton(NorrorelTranslateToken.Button_Save, CommandBuilder.CreateAsync(Save,
            () => SelectedSaveMethod != ESaveConfiguration.None))
        {
            ColorStyle = ButtonColorStyle.Primary
        });
    }

    #region Methods

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The parameter list is passed to the validator.
        var listParameters = await ApiClient.GetListObjects<ListParameter>();
        _validator = new ConfigurationValidator(this, listParameters, false);

        // Subscribes the validator only if a target is already open; otherwise the open methods
        // subscribe each new Entity.
        if (Entity != null)
        {
            _validator?.Subscribe(Entity, SubscriptionMode.EntirelyOrNothing);
        }

        _availableFolders = await ApiClient.GetListObjects<ListFolder>(
            ApiFilter.ForDomainType(BestmixDomainType.Configuration.Name));

        // Asks the server only for configurations the user may update.
        var apiFilter = new ApiFilter
        {
            { nameof(ListConfiguration.HasUpdatePermission), true.ToString() },
        };

        _availableConfigurations = await ApiClient.GetListObjects<ListConfiguration>(apiFilter);

        // The index list must be computed first, because both the checkbox values and the checkbox
        // form are built from it.
        AllowedIndices = GetAllowedIndices(_configuration, _hasSelections);
        FormSelections = InitializeFormSelections(_hasSelections, AllowedIndices);
        FormSelectionsFormContext = CreateFormSelectionsFormContext();
        // Checkboxes stay hidden until a save method has loaded a target.
        IsFormSelectionsVisible = false;
    }

    /// <summary>
    /// Called with the toggle the user picked; anything that is not a toggle carrying an
    /// ESaveConfiguration value is ignored, apart from hiding the checkboxes.
    /// </summary>
    public async Task SelectSaveMethod(object selectedItem)
    {
        IsFormSelectionsVisible = false;

        if (selectedItem is not NorrorelToggleImage selectedToggleImage)
            return;
        if (selectedToggleImage.Enum is not ESaveConfiguration saveMethod)
            return;

        // All form contexts are dropped before the target is replaced, so no form stays bound to
        // the previous Entity while the new one loads.
        SelectionFormContext = null;
        HeaderFormContext = null;
        GeneralFormContext = null;

        SelectedSaveMethod = saveMethod;

        if (saveMethod == ESaveConfiguration.Create)
        {
            await OpenNewConfiguration();
        }
        else if (saveMethod == ESaveConfiguration.Update)
        {
            // Update starts from the source configuration itself when it was saved before and the
            // user may update it, otherwise with nothing selected.
            await OpenExistingConfiguration(GetDefaultConfigurationSelection());
            // Only Update gets the configuration lookup; Create has no selection form.
            SelectionFormContext = CreateSelectionFormContext();
        }

        // Header and general forms are built after the target is loaded, since they bind to Entity
        // and read IsNewlyCreatedEntity and IsPublicReadonly.
        HeaderFormContext = await CreateHeaderFormContext();
        GeneralFormContext = CreateGeneralFormContext();
        FormSelectionsLabelContent = saveMethod == ESaveConfiguration.Create
            ? BestmixToken.UILabel_SaveSelectionFor.TokenTranslatedValue
            : BestmixToken.UILabel_UpdateSelectionFor.TokenTranslatedValue;

        // The open methods set _isFormSelectionsVisible; checkboxes appear only if a target loaded
        // and at least one allowed index exists.
        IsFormSelectionsVisible = _isFormSelectionsVisible && ShouldShowFormSelections;
    }

    /// <summary>
    /// Intersects the caller's object indices with those the composed type allows; Intersect also
    /// drops duplicates. An unknown composed type gives an empty list and so no checkboxes.
    /// </summary>
    private static List<ConfigurationObjectIndex> GetAllowedIndices(Configuration configuration,
        List<IHasSelection> hasSelections)
    {
        var allowedIndices = new List<ConfigurationObjectIndex>();
        if (ConfigurationEditViewModel.TypeToAllowedIndices.TryGetValue(
                configuration.ConfigurationComposedTypeName, out var indices))
        {
            allowedIndices.AddRange(hasSelections.Select(x => x.ObjectIndex).Intersect(indices));
        }

        return allowedIndices;
    }

    /// <summary>
    /// Starts every allowed index as unchecked; two selections with the same ObjectIndex would make
    /// Add throw.
    /// </summary>
    private static Dictionary<ConfigurationObjectIndex, bool> InitializeFormSelections(
        List<IHasSelection> selections, List<ConfigurationObjectIndex> allowedIndices)
    {
        var result = new Dictionary<ConfigurationObjectIndex, bool>();
        foreach (var selection in selections.Where(x => allowedIndices.Contains(x.ObjectIndex)))
        {
            result.Add(selection.ObjectIndex, false);
        }

        return result;
    }

    /// <summary>
    /// Copies the target's stored choices into the checkbox values; an index the target has no
    /// entry for is checked. Example: formSelections {Index1, Index2}, stored {Index2: false} gives
    /// Index1 true, Index2 false.
    /// </summary>
    private static void UpdateFormSelections(Dictionary<ConfigurationObjectIndex, bool> formSelections,
        Dictionary<ConfigurationObjectIndex, bool> configurationFormSelections, List<IHasSelection> hasSelections)
    {
        foreach (var selection in hasSelections.Where(x => formSelections.ContainsKey(x.ObjectIndex)))
        {
            var isSelected = true;
            if (configurationFormSelections.TryGetValue(selection.ObjectIndex, out var boolValue))
            {
                isSelected = boolValue;
            }

            formSelections[selection.ObjectIndex] = isSelected;
        }
    }

    /// <summary>
    /// Builds a required lookup over updatable configurations of the same composed type as the
    /// source.
    /// </summary>
    private NorrorelFormContext<SaveConfigurationViewModel> CreateSelectionFormContext()
    {
        var formContext = new NorrorelFormContext<SaveConfigurationViewModel>();

        var listFilter = new NorrorelFilter<ListConfiguration>();
        listFilter.AddFilterOrFields(x => x.ConfigurationComposedTypeName,
            [_configuration.ConfigurationComposedTypeName]);
        listFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasUpdatePermission, NorrorelFilterOperator.Equal,
            true);
        // The filter is applied to the loaded list here and also handed to the lookup together
        // with the filtered list.
        var availableConfigurations = listFilter.Apply((IList)_availableConfigurations);

        // OpenExistingConfiguration is passed to the lookup as its last argument; it returns early
        // when the same configuration comes in again.
        formContext
            .AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_Configuration,
                x => x.SelectedConfiguration, (IEnumerable<ListConfiguration>)availableConfigurations, listFilter,
                null, OpenExistingConfiguration)
            .WithIsRequired(true);

        formContext.Entity = this;
        return formContext;
    }

    /// <summary>
    /// A newly created target gets the header customized with the available folders; an existing
    /// target's header is made fully read-only.
    /// </summary>
    private async Task<NorrorelFormContext<Configuration>> CreateHeaderFormContext()
    {
        var formContext = await HeaderFormContextBuilder.CreateHeaderForm(this);
        if (IsNewlyCreatedEntity)
        {
            ConfigurationHelper.CustomizeHeaderFormContext(this, this, formContext, _availableFolders);
        }
        else
        {
            formContext.FormFields.ForEach(field => { field.IsReadOnly = true; });
        }

        return formContext;
    }

    private NorrorelFormContext<Configuration> CreateGeneralFormContext()
    {
        var formContext = new NorrorelFormContext<Configuration>();

        // Turning the public switch runs SetPrivate on Entity with the negated value, so public
        // true sends false.
        ConfigurationHelper.CreateGeneralFormContext(this, formContext, true, _ => Task.CompletedTask,
            () => IsPublicReadonly, isPublic => ExecuteFunction(ApiFunction.SetPrivate, Entity,
                new FunctionArgument().WithBool(!isPublic)));

        return formContext;
    }

    /// <summary>
    /// Adds one indented checkbox per allowed selection, bound to FormSelections by its object
    /// index.
    /// </summary>
    private NorrorelFormContext<SaveConfigurationViewModel> CreateFormSelectionsFormContext()
    {
        var formContext = new NorrorelFormContext<SaveConfigurationViewModel>();

        foreach (var selection in _hasSelections.Where(x => AllowedIndices.Contains(x.ObjectIndex)))
        {
            var translationToken = selection.DisplayToken;

            // For price calculation batches, Index2 gets the recipe price lists label instead of
            // the selection's own token.
            if (_configuration.ConfigurationComposedTypeName ==
                BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation.Name &&
                selection.ObjectIndex == ConfigurationObjectIndex.Index2)
            {
                // overriding BestmixToken.UILabel_Prices because that is not user friendly to use here
                translationToken = BestmixToken.Navigation_RecipePriceLists;
            }

            if (_configuration.ConfigurationComposedTypeName ==
                    BestmixConfigurationComposedType.BatchProcessingRecipesCopyToSites.Name ||
                _configuration.ConfigurationComposedTypeName ==
                BestmixConfigurationComposedType.BatchProcessingRationsCopyToSites.Name)
            {
                if (selection.ObjectIndex == ConfigurationObjectIndex.Index5)
                {
                    // this option is specifically for copying items too! (which then should be referred to as 'items')
                    translationToken = NorrorelTranslateToken.UILabel_Items;
                }
            }

            formContext.AddFieldCheckBox(translationToken, x => x.FormSelections[selection.ObjectIndex])
                .WithIndentation(25);
        }

        // The entity is given as a delegate, so the form always reads the current view model.
        formContext.DynamicEntity = () => this;
        return formContext;
    }

    /// <summary>
    /// Returns the source as a list object only when it has been saved before (Id not 0) and the
    /// user has update permission on it; otherwise null.
    /// </summary>
    private ListConfiguration GetDefaultConfigurationSelection()
    {
        if (_configuration == null || _configuration.Id == 0)
            return null;

        if (!Permissions.HasDataPermission(_configuration, EntityPermission.Update, false))
            return null;

        return (ListConfiguration)_configuration.ConvertToListObject();
    }

    /// <summary>
    /// Creates a fresh configuration of the source's composed type on the server and makes it the
    /// target.
    /// </summary>
    private async Task OpenNewConfiguration()
    {
        using (WaitCursor.CreateWaitCursor())
        {
            // The old target is cleared from the UI first and closed on the server afterwards.
            var configuration = Entity;

            IsNewlyCreatedEntity = true;
            SelectedConfiguration = null;
            Entity = null;
            if (configuration != null)
                await ApiClient.Close(configuration);

            var fnCollection = new ApiFunctionWithArgumentCollection
            {
                new ApiFunctionWithArgument(ApiFunction.SetConfigurationComposedType,
                    new SetConfigurationComposedTypeArg(_configuration.ConfigurationComposedType?.Name, false))
            };

            // The composed type is set through a chained function argument passed to Create, so
            // the new entity is created with that type already applied.
            var functionArg = fnCollection.ComposeChainedFunctionArgument();

            Entity = await ApiClient.Create<Configuration>(functionArg);

            _validator?.Subscribe(Entity, SubscriptionMode.EntirelyOrNothing);

            // Seeds the checkboxes from the new entity's stored form selections before the view
            // refreshes.
            UpdateFormSelections(FormSelections, Entity.FormSelections, _hasSelections);
            Refresh();

            // A new configuration's public switch is locked unless the user may create public
            // configurations.
            IsPublicReadonly = !Permissions.HasFunctionPermission(DomainObjectFunctionPermissions
                .BestmixFunctionPermission.ConfigurationFunction_CreatePublicItem, false);
            _isFormSelectionsVisible = true;
        }
    }

    /// <summary>
    /// Opens the given existing configuration as the target; passing null clears the target.
    /// </summary>
    private async Task OpenExistingConfiguration(ListConfiguration configuration)
    {
        // Picking the configuration that is already selected again does nothing; null always goes
        // through.
        if (configuration != null && SelectedConfiguration == configuration)
            return;

        using (WaitCursor.CreateWaitCursor())
        {
            IsNewlyCreatedEntity = false;
            SelectedConfiguration = configuration;

            var tempConfiguration = Entity;
            // A target that was never saved is cleared from the UI before being closed; a saved
            // one stays in Entity until it is replaced below.
            if (tempConfiguration is { IsNew: true })
            {
                Entity = null;
            }

            if (tempConfiguration != null)
                await ApiClient.Close(tempConfiguration);

            if (SelectedConfiguration == null)
            {
                Entity = null;
                _isFormSelectionsVisible = false;
            }
            else
            {
                if (configuration != null)
                {
                    Entity = await ApiClient.Open<Configuration>(configuration.Id);
                    _validator?.Subscribe(Entity, SubscriptionMode.EntirelyOrNothing);

                    UpdateFormSelections(FormSelections, Entity.FormSelections, _hasSelections);
                    Refresh();
                }

                // The switch is editable only when the opened configuration is private and the
                // user may create public configurations; in every other case it is locked.
                var isNonPublicConfigurationCurrent = Entity.IsPublic == false;
                var currentUserHasPublicConfigurationCreatePermission = Permissions.HasFunctionPermission(
                    DomainObjectFunctionPermissions.BestmixFunctionPermission
                        .ConfigurationFunction_CreatePublicItem, false);
                var makeIsPublicReadonly = isNonPublicConfigurationCurrent &&
                                           currentUserHasPublicConfigurationCreatePermission;
                IsPublicReadonly = !makeIsPublicReadonly;

                _isFormSelectionsVisible = true;
            }

            // Visibility is recomputed here because this method also runs from the lookup, outside
            // SelectSaveMethod.
            IsFormSelectionsVisible = _isFormSelectionsVisible && ShouldShowFormSelections;
        }
    }

    /// <summary>
    /// Returns true only when the target was saved; every refusal, cancellation or failure returns
    /// false and leaves the dialog open.
    /// </summary>
    public async Task<bool> Save()
    {
        if (Entity != null && !Entity.IsNew)
        {
            // Saving over a configuration that is open in a tab is refused.
            if (TabManager?.IsEntityOpen<Configuration>(Entity.Id) == true)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.NotPossibleToSave_EntityIsOpened.WithParamsToLower(
                    BestmixDomainType.Configuration.TranslateToken), BestmixToken.NotPossibleToSave);
                return false;
            }
        }

        // Old field errors are cleared so only errors from this attempt are shown.
        Entity?.FieldErrors?.Clear();
        if (SelectionFormContext != null)
        {
            // With the selection form shown, a missing target or an Update with no configuration
            // picked is reported on the lookup field.
            if (Entity == null || (SelectedSaveMethod == ESaveConfiguration.Update && SelectedConfiguration == null))
            {
                var fieldErrors = new NorrorelFieldErrors();
                fieldErrors.AddError(this, nameof(SelectedConfiguration), NorrorelTranslateToken.RequiredValue);
                SelectionFormContext.ProcessFieldErrors(fieldErrors);

                DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_StillRequiredFields,
                    NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                return false;
            }

            // An empty error set clears any error left on the lookup from an earlier attempt.
            SelectionFormContext.ProcessFieldErrors(new NorrorelFieldErrors());
        }

        if (SelectedSaveMethod == ESaveConfiguration.Update &&
            BestmixSelectViaOptions.AnySaveSelectionSetForSelectViaSelectionOrQueryDefinitionSet(Entity,
                FormSelections))
        {
            // Yes resets the selections to their defaults, No stops the save, and Cancel (null)
            // continues without resetting.
            var answer = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveWizardSelectionsLost,
                BestmixToken.Button_UpdateConfiguration, MsgBoxButton.YesNoCancel, MsgBoxImage.Question);

            if (answer == true)
            {
                SetSelectionsToDefault();
            }
            else if (answer == false)
            {
                return false;
            }
        }
        // if SelectedSaveMethod == ESaveConfiguration.Create,
        // then already default values are set from the start!
        // else SelectedSaveMethod == ESaveConfiguration.Update
        // and this means that if nothing is answered above, then
        // no SetSelectionsToDefault should be executed, otherwise the saved setting (blob in table Configuration)
        // will be lost!
        else if (SelectedSaveMethod == ESaveConfiguration.Create)
        {
            SetSelectionsToDefault();
        }

        // Settings and selections are built after any reset, so the source values they copy
        // already hold the defaults.
        var configurationSettings = GetConfigurationSettings(_configuration.ConfigurationComposedType, FormSelections);
        var settingsFunctionArgument = new FunctionArgument().WithJsonObject(configurationSettings);

        var configurationSelections =
            GetConfigurationSelections(_configuration.ConfigurationComposedType, _hasSelections, FormSelections);
        var selectionsFunctionArgument = new FunctionArgument().WithJsonObject(configurationSelections);

        var chainedFunction = this.ChainFunction(ApiFunction.SetConfigurationSettings, settingsFunctionArgument)
            .ChainFunction(ApiFunction.SetConfigurationSelections, selectionsFunctionArgument);

        // Only a new configuration stores the checkbox values themselves.
        if (SelectedSaveMethod == ESaveConfiguration.Create)
        {
            var formSelectionsFunctionArgument = new FunctionArgument().WithJsonObject(FormSelections);
            chainedFunction.ChainFunction(ApiFunction.SetConfigurationFormSelections,
                formSelectionsFunctionArgument);
        }

        // cannot check for errors anymore for this function, since SetConfigurationSettings and SetConfigurationSelections
        // are already valid (so can't check for their response!)
        await chainedFunction.Execute(Entity);

        // Validation runs after the chained functions, so it checks the entity as it will be
        // saved.
        await _validator.Validate(Entity);
        if (Entity?.FieldErrors?.HasErrors() == true)
        {
            ShowSaveFailedMessage(Entity, null);
            return false;
        }

        var response = await ApiClient.Save(Entity);
        if (!response.Success)
        {
            ShowSaveFailedMessage(Entity, null);
            return false;
        }

        // After a successful save the target is closed and cleared, so Cleanup does not close it
        // again.
        await ApiClient.Close(Entity);
        Entity = null;
        await CloseDialog(true);
        return response.Success;
    }

    #region UpdateSettingsFunctionArgument

    /// <summary>
    /// For each checked index, clears the query definition and selection ids of that index's domain
    /// type in the source's settings, then sets the default select-via option for it.
    /// </summary>
    private void SetSelectionsToDefault()
    {
        foreach (var keyValue in FormSelections.Where(x => x.Value))
        {
            if (_configuration.GetDomainTypeNameForIndex(keyValue.Key) == BestmixDomainType.Recipe.Name)
            {
                // OpenExistingConfiguration will set all other (not recipe/ration/ingredient) variables to default
                // so setting them here is not necessary!
                _configuration.Settings.RecipeQueryDefinitionId = null;
                _configuration.Settings.RecipeSelectionId = null;
            }
            else if (_configuration.GetDomainTypeNameForIndex(keyValue.Key) == BestmixDomainType.Ration.Name)
            {
                _configuration.Settings.RationQueryDefinitionId = null;
                _configuration.Settings.RationSelectionId = null;
            }
            else if (_configuration.GetDomainTypeNameForIndex(keyValue.Key) == BestmixDomainType.Ingredient.Name)
            {
                _configuration.Settings.IngredientQueryDefinitionId = null;
                _configuration.Settings.IngredientSelectionId = null;
            }
            // similar statement should be executed if that new domain type is not used by the configuration composed type
            else if (BestmixSelectViaOptions.ApplicableDomainTypeNames.Contains(
                         _configuration.GetDomainTypeNameForIndex(keyValue.Key)))
            {
                // Any domain type listed as applicable but not handled above stops the save with
                // this exception.
                throw new NotImplementedException(
                    "All applicable domain types should be covered in the if-else above, if you hit this exception it means a new domain type was added without updating this code!");
            }

            BestmixSelectViaOptions.SetDefaultSelectionViaOptionNameForIndex(_configuration, keyValue.Key);
        }
    }

    /// <summary>
    /// Starts from a copy of the source's settings; only MaterialEvaluationRations is adjusted.
    /// </summary>
    private ConfigurationSettings GetConfigurationSettings(BestmixConfigurationComposedType composedType,
        Dictionary<ConfigurationObjectIndex, bool> formSelections)
    {
        var result = NorrorelCloner.Clone(_configuration.Settings);

        if (composedType.Name == BestmixConfigurationComposedType.MaterialEvaluationRations.Name)
        {
            var entity = NorrorelCloner.Clone(Entity.Settings);

            // With Index5 missing or unchecked, the ingredient collection is taken from the target
            // instead, so its stored ingredients are kept.
            if (!formSelections.ContainsKey(ConfigurationObjectIndex.Index5) ||
                !formSelections[ConfigurationObjectIndex.Index5])
            {
                result.MaterialEvaluationIngredientCollection.Clear();
                result.MaterialEvaluationIngredientCollection.AddRange(entity.MaterialEvaluationIngredientCollection);
            }
        }

        return result;
    }

    /// <summary>
    /// Starts from a copy of the source's selections and, for each unchecked or missing index, puts
    /// back the target's stored values.
    /// </summary>
    private ConfigurationSelections GetConfigurationSelections(BestmixConfigurationComposedType composedType,
        List<IHasSelection> hasSelections, Dictionary<ConfigurationObjectIndex, bool> formSelections)
    {
        var result = NorrorelCloner.Clone(_configuration.Selections);

        // MaterialEvaluationRations takes the source's selections unchanged.
        if (composedType.Name == BestmixConfigurationComposedType.MaterialEvaluationRations.Name)
        {
            return result;
        }

        var entitySelections = NorrorelCloner.Clone(Entity.Selections);

        if (composedType.Name ==
                BestmixConfigurationComposedType.BatchProcessingIngredientsProductionParameters.Name ||
            composedType.Name ==
                BestmixConfigurationComposedType.BatchProcessingRecipesProductionParameters.Name ||
            composedType.Name ==
                BestmixConfigurationComposedType.BatchProcessingSecurityRolesFunctional.Name)
        {
            // For these composed types Index5 stands for the custom values: unchecked keeps the
            // target's collection.
            if (!formSelections.ContainsKey(ConfigurationObjectIndex.Index5) ||
                !formSelections[ConfigurationObjectIndex.Index5])
            {
                var collection = result.CustomValueCollection;
                var collectionEntity = entitySelections.CustomValueCollection;
                collection.Clear();
                collection.AddRange(collectionEntity);
            }
        }

        // this option is specifically for copying items too! (which then should be referred to as 'items')
        if (_configuration.ConfigurationComposedTypeName ==
                BestmixConfigurationComposedType.BatchProcessingRecipesCopyToSites.Name ||
            _configuration.ConfigurationComposedTypeName ==
            BestmixConfigurationComposedType.BatchProcessingRationsCopyToSites.Name)
        {
            // For the copy-to-sites types Index5 stands for the formula items: unchecked keeps the
            // target's items.
            if (!formSelections.ContainsKey(ConfigurationObjectIndex.Index5) ||
                !formSelections[ConfigurationObjectIndex.Index5])
            {
                var collection = result.FormulaSelectionItems;
                var collectionEntity = entitySelections.FormulaSelectionItems;
                collection.Clear();
                collection.AddRange(collectionEntity);
            }
        }
        
        // Index5 is skipped because it was handled above. Example: Index1 checked and Index2
        // unchecked gives the source's Index1 ids and the target's stored Index2 ids.
        foreach (var selection in hasSelections)
        {
            if (selection.ObjectIndex == ConfigurationObjectIndex.Index5)
                continue;
            if (!formSelections.ContainsKey(selection.ObjectIndex) || !formSelections[selection.ObjectIndex])
            {
                var collection = result.GetEntityIdCollection(selection.ObjectIndex);
                var collectionEntity = entitySelections.GetEntityIdCollection(selection.ObjectIndex);
                collection.EntityIds.Clear();
                collection.EntityIds.AddRange(collectionEntity.EntityIds);
            }
        }

        return result;
    }

    #endregion

    /// <summary>
    /// Closes a target still open when the dialog is torn down, for example after a cancel.
    /// </summary>
    public override async Task Cleanup()
    {
        if (Entity != null)
            await ApiClient.Close(Entity);
    }

    #endregion
}
