/*
 * Drives a dialog that stores the current wizard's configuration either as a newly created
 * Configuration entity or over an existing one the user may update, with checkboxes deciding which
 * wizard selections are carried over. OnInitialized must run first: it loads the validator,
 * folders and updatable configurations and builds FormSelections, one false flag per selection
 * whose object index the composed type allows. Picking a toggle in SelectSaveMethod creates or
 * opens Entity through ApiClient, refreshes the flags from that entity's stored form selections
 * and rebuilds the header, general and lookup forms. Save merges the wizard's settings and
 * selections with Entity's own values for unchecked indices, applies them as chained API
 * functions, validates, saves and closes Entity. Cleanup closes any Entity still left open.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.ToggleImage;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main;
using Caliburn.Micro;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;

public sealed class SaveConfigurationPerfViewModel : DialogViewModelBase, IHasEntity<Bestmix.Domain.DomainObjects.Configuration>, ICanCancel
{
    /// <summary>
    /// The wizard's own configuration, the source of settings and selections to copy;
    /// SetSelectionsToDefault also writes to its Settings.
    /// </summary>
    private readonly Bestmix.Domain.DomainObjects.Configuration _configuration;
    /// <summary>
    /// Created in OnInitialized with the loaded parameter list, so Save depends on initialization
    /// having completed.
    /// </summary>
    private IValidator<Bestmix.Domain.DomainObjects.Configuration>? _validator;
    /// <summary>
    /// Holds only configurations fetched with HasUpdatePermission set to True; the lookup in
    /// CreateSelectionFormContext narrows this further.
    /// </summary>
    private IList<Bestmix.Domain.ListObjects.ListConfiguration> _availableConfigurations = null!;
    private IList<Bestmix.Domain.ListObjects.ListFolder> _availableFolders = null!;
    /// <summary>
    /// The wizard's selection sources; each ObjectIndex is matched against AllowedIndices and the
    /// FormSelections keys.
    /// </summary>
    private readonly List<IHasSelection> _hasSelections;
    /// <summary>
    /// Set when an entity has been created or opened and cleared when none is open; it is combined
    /// with ShouldShowFormSelections to produce IsFormSelectionsVisible.
    /// </summary>
    private bool _isFormSelectionsVisible;
    public List<Bestmix.Domain.Enums.ConfigurationObjectIndex> AllowedIndices { get; private set; }
    /// <summary>
    /// Keyed by object index; true means the wizard's selection for that index replaces the one on
    /// Entity. The checkboxes bind directly to these entries.
    /// </summary>
    public Dictionary<Bestmix.Domain.Enums.ConfigurationObjectIndex, bool> FormSelections { get; private set; }
    public bool IsFormSelectionsVisible { get; private set; }
    /// <summary>
    /// False when the composed type allows none of the wizard's indices, which keeps the checkbox
    /// area hidden even after an entity is open.
    /// </summary>
    public bool ShouldShowFormSelections => FormSelections.Count > 0;
    public NorrorelFormContext<SaveConfigurationPerfViewModel> SelectionFormContext { get; private set; }
    public NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration>? HeaderFormContext { get; private set; }
    public NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration> GeneralFormContext { get; private set; }
    public string FormSelectionsLabelContent { get; private set; }
    public NorrorelFormContext<SaveConfigurationPerfViewModel> FormSelectionsFormContext { get; private set; }

    /// <summary>
    /// Bound to the configuration lookup in the Update path; Save treats null as a missing required
    /// value.
    /// </summary>
    public Bestmix.Domain.ListObjects.ListConfiguration? SelectedConfiguration
    {
        get { return field; }
        set
        {
            // Raises the change only for a different value, so reassigning the same item does not
            // notify the lookup a second time.
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Stays at the enum's default until a toggle is chosen, and the Save command stays disabled
    /// until then.
    /// </summary>
    public ESaveConfiguration SelectedSaveMethod { get; private set; }
    public List<NorrorelToggleImage> ToggleImages { get; set; }
    public override NorrorelImage Image => BestmixImage.Configuration;
    /// <summary>
    /// Builds a new set on every read so that User and UserId are skipped during validation.
    /// </summary>
    public override HashSet<string>? ValidationFieldNamesToExclude => new() { nameof(Bestmix.Domain.DomainObjects.Configuration.User), nameof(Bestmix.Domain.DomainObjects.Configuration.UserId) };
    /// <summary>
    /// Read lazily by the general form's public toggle; set again each time an entity is created or
    /// opened.
    /// </summary>
    public bool IsPublicReadonly { get; set; }

    /// <summary>
    /// May return null before a save method is chosen or after a successful save.
    /// </summary>
    IDomainObject IHasEntity.Entity => Entity;

    public Bestmix.Domain.DomainObjects.Configuration? Entity { get; private set; }
    /// <summary>
    /// Decides whether the header form is editable (true) or entirely read-only (false).
    /// </summary>
    public bool IsNewlyCreatedEntity { get; set; }

    public SaveConfigurationPerfViewModel(Bestmix.Domain.DomainObjects.Configuration configuration, List<IHasSelection> hasSelections)
    {
        _configuration = configuration;
        _hasSelections = hasSelections;
        DialogTitle = BestmixToken.UILabel_SaveConfiguration;
        UseModernStyle = false;
        // Gets the window's user setting for this wizard, passing 900 and 500 for the case where a
        // new one must be created.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveConfiguration, 900, 500);
        ToggleImages = new List<NorrorelToggleImage>
        {
            new(BestmixToken.Button_CreateConfiguration, NorrorelImage.CreateNew, ESaveConfiguration.Create, NorrorelImageSize.Size64)
            {
                // Only the Create toggle checks the create permission; the Update toggle is always
                // enabled.
                IsEnabled = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Configuration, EntityPermission.Create)
            },
            new(BestmixToken.Button_UpdateConfiguration, BestmixImage.UpdateExisting, ESaveConfiguration.Update, NorrorelImageSize.Size64)
        };
        // Can only execute once SelectedSaveMethod differs from the enum default, meaning a toggle
        // has been picked.
        CustomButtons.Add(new DialogButton(NorrorelTranslateToken.Button_Save, CommandBuilder.CreateAsync(Save, () => SelectedSaveMethod != 0), isDefault: true));
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        var listParameters = await ApiClient.GetListObjects<ListParameter>();
        // Reads the parameter list before building the validator, because the validator needs it.
        _validator = new ConfigurationValidator(this, listParameters);
        _availableFolders = await ApiClient.GetListObjects<ListFolder>(ApiFilter.ForDomainType(BestmixDomainType.Configuration.Name));
        // The filter restricts updates to configurations the user is allowed to update.
        _availableConfigurations = await ApiClient.GetListObjects<ListConfiguration>(new ApiFilter { { "HasUpdatePermission", "True" } });
        // The order below matters: FormSelections needs AllowedIndices, and the checkbox form
        // binds to both.
        AllowedIndices = GetAllowedIndices(_configuration, _hasSelections);
        FormSelections = InitializeFormSelections(_hasSelections, AllowedIndices);
        FormSelectionsFormContext = CreateFormSelectionsFormContext();
        IsFormSelectionsVisible = false;
    }

    public async Task SelectSaveMethod(object selectedItem)
    {
        // Hides the checkboxes first; if the item is not a save-method toggle, they stay hidden
        // and nothing else changes.
        IsFormSelectionsVisible = false;
        if (selectedItem is NorrorelToggleImage { Enum: ESaveConfiguration saveMethod })
        {
            // Drops the old forms before the asynchronous open, so forms built for the previous
            // entity are never shown.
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
                // Opens the wizard's own configuration by default when it is saved and readable;
                // otherwise Entity becomes null until the user picks one.
                await OpenExistingConfiguration(GetDefaultConfigurationSelection());
                SelectionFormContext = CreateSelectionFormContext();
            }
            // Built after the entity is open, because IsNewlyCreatedEntity decides whether the
            // header is editable.
            HeaderFormContext = await CreateHeaderFormContext();
            GeneralFormContext = CreateGeneralFormContext();
            FormSelectionsLabelContent = saveMethod == ESaveConfiguration.Create ? BestmixToken.UILabel_SaveSelectionFor.TokenTranslatedValue : BestmixToken.UILabel_UpdateSelectionFor.TokenTranslatedValue;
            // Visible only when an entity was opened and at least one index is allowed.
            IsFormSelectionsVisible = _isFormSelectionsVisible && ShouldShowFormSelections;
        }
    }

    private static List<ConfigurationObjectIndex> GetAllowedIndices(Bestmix.Domain.DomainObjects.Configuration configuration, List<IHasSelection> hasSelections)
    {
        // Intersect also removes duplicates. Example: selections on Index1, Index2 and Custom,
        // with Index1 and Custom allowed, give [Index1, Custom]. A type missing from the map gives
        // an empty list.
        return ConfigurationEditViewModel.TypeToAllowedIndices.TryGetValue(configuration.ConfigurationComposedTypeName, out var allowedIndices)
            ? hasSelections.Select(x => x.ObjectIndex).Intersect(allowedIndices).ToList()
            : new List<ConfigurationObjectIndex>();
    }

    private static Dictionary<ConfigurationObjectIndex, bool> InitializeFormSelections(List<IHasSelection> selections, List<ConfigurationObjectIndex> allowedIndices)
    {
        var formSelections = new Dictionary<ConfigurationObjectIndex, bool>();
        // Every allowed index starts unchecked; two selections sharing one ObjectIndex would make
        // Add throw for the duplicate key.
        foreach (var selection in selections.Where(x => allowedIndices.Contains(x.ObjectIndex)))
        {
            formSelections.Add(selection.ObjectIndex, false);
        }
        return formSelections;
    }

    /// <summary>
    /// Updates the dictionary in place, so the checkbox bindings keep pointing at the same
    /// instance.
    /// </summary>
    private static void UpdateFormSelections(Dictionary<ConfigurationObjectIndex, bool> formSelections, Dictionary<ConfigurationObjectIndex, bool> configurationFormSelections, List<IHasSelection> hasSelections)
    {
        // Indices that have no key in formSelections are skipped, so no new checkboxes are ever
        // added here.
        foreach (var selection in hasSelections.Where(x => formSelections.ContainsKey(x.ObjectIndex)))
        {
            // Defaults to true when the entity stored no flag. Example: keys Index1 and Custom,
            // entity stored Index1=false; the result is Index1=false, Custom=true.
            var value = true;
            if (configurationFormSelections.TryGetValue(selection.ObjectIndex, out var formSelection))
            {
                value = formSelection;
            }
            formSelections[selection.ObjectIndex] = value;
        }
    }

    #region Save
    public async Task<bool> Save()
    {
        // Clears errors from a previous attempt so that only this attempt's errors are shown.
        Entity?.FieldErrors?.Clear();

        // SelectionFormContext exists only in the Update path, so this required-value check never
        // runs for Create.
        if (SelectionFormContext != null)
        {
            if (Entity == null || (SelectedSaveMethod == ESaveConfiguration.Update && SelectedConfiguration == null))
            {
                var formErrors = new NorrorelFieldErrors();
                formErrors.AddError(this, nameof(SelectedConfiguration), NorrorelTranslateToken.RequiredValue);
                SelectionFormContext.ProcessFieldErrors(formErrors);
                DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_StillRequiredFields, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
                return false;
            }
            // Passes an empty error set to clear the required marker left by an earlier failed
            // attempt.
            SelectionFormContext.ProcessFieldErrors(new NorrorelFieldErrors());
        }

        // Warns before overwriting when any checked selection is set to select via a selection or
        // query definition.
        if (SelectedSaveMethod == ESaveConfiguration.Update && BestmixSelectViaOptions.AnySaveSelectionSetForSelectViaSelectionOrQueryDefinitionSet(Entity, FormSelections))
        {
            bool? result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveWizardSelectionsLost, BestmixToken.Button_UpdateConfiguration, MsgBoxButton.OKCancel, MsgBoxImage.FloppyDiskQuestion);
            // OK resets those options and Cancel aborts; a null result continues without
            // resetting.
            if (result == true)
            {
                SetSelectionsToDefault();
            }
            else if (result == false)
            {
                return false;
            }
        }

        // Even though this logic also exists in the save().TranslateDataSelectionWithdrawal routine, we have to handle this selections already here,
        // since we will assign both setting and selection! Otherwise selectionSets aren't saved with the configuration...
        if (SelectedSaveMethod == ESaveConfiguration.Create)
        {
            SetSelectionsToDefault();
        }
        // Both arguments start from the wizard's configuration; the helpers below put Entity's own
        // values back for unchecked indices.
        var functionArgument1 = new FunctionArgument().WithJsonObject(GetConfigurationSettings(_configuration.ConfigurationComposedType, FormSelections));
        var functionArgument2 = new FunctionArgument().WithJsonObject(GetConfigurationSelections(_configuration.ConfigurationComposedType, _hasSelections, FormSelections));
        // Settings are chained before selections.
        var chainedApiFunction = this
            .ChainFunction(ApiFunction.SetConfigurationSettings, functionArgument1)
            .ChainFunction(ApiFunction.SetConfigurationSelections, functionArgument2);
        // Only a new configuration also receives the checkbox states themselves.
        if (SelectedSaveMethod == ESaveConfiguration.Create)
        {
            var functionArgument3 = new FunctionArgument().WithJsonObject(FormSelections);
            chainedApiFunction.ChainFunction(ApiFunction.SetConfigurationFormSelections, functionArgument3);
        }
        // Applies the chained functions to Entity before validation, so the validator sees the
        // merged values.
        await chainedApiFunction.Execute(Entity);
        await _validator.Validate(Entity);
        // On validation errors the dialog and Entity stay open so the user can correct them.
        if (Entity.FieldErrors.HasErrors())
        {
            ShowSaveFailedMessage(Entity);
            return false;
        }
        // A failed save keeps the dialog and Entity open, as a failed validation does.
        var saveResult = await ApiClient.Save(Entity);
        if (!saveResult.Success)
        {
            ShowSaveFailedMessage(Entity);
            return false;
        }
        await ApiClient.Close(Entity);
        // Clears Entity after closing it, so Cleanup does not close it a second time.
        Entity = null;
        await CloseDialog(true);
        return saveResult.Success;
    }
    /// <summary>
    /// Handles checked indices only; it clears the wizard configuration's own Settings, so it must
    /// run before GetConfigurationSettings clones them.
    /// </summary>
    private void SetSelectionsToDefault()
    {
        foreach (var obj in FormSelections.Where(x => x.Value))
        {
            // Recipe, ration and ingredient each clear their query definition id and selection id.
            if (_configuration.GetDomainTypeNameForIndex(obj.Key) == BestmixDomainType.Recipe.Name)
            {
                _configuration.Settings.RecipeQueryDefinitionId = null;
                _configuration.Settings.RecipeSelectionId = null;
            }
            else if (_configuration.GetDomainTypeNameForIndex(obj.Key) == BestmixDomainType.Ration.Name)
            {
                _configuration.Settings.RationQueryDefinitionId = null;
                _configuration.Settings.RationSelectionId = null;
            }
            else if (_configuration.GetDomainTypeNameForIndex(obj.Key) == BestmixDomainType.Ingredient.Name)
            {
                _configuration.Settings.IngredientQueryDefinitionId = null;
                _configuration.Settings.IngredientSelectionId = null;
            }
            else if(BestmixSelectViaOptions.ApplicableDomainTypeNames.Contains(_configuration.GetDomainTypeNameForIndex(obj.Key)))
            {
                throw new NotImplementedException("All applicable domain types should be covered in the if-else above, if you hit this exception it means a new domain type was added without updating this code!");
            }
            // Every checked index, whatever its type, ends with its default select-via option.
            BestmixSelectViaOptions.SetDefaultSelectionViaOptionNameForIndex(_configuration, obj.Key);
        }
    }

    private ConfigurationSettings GetConfigurationSettings(BestmixConfigurationComposedType composedType, Dictionary<ConfigurationObjectIndex, bool> formSelections)
    {
        // Cloned so the wizard's configuration itself is not changed by the merge.
        var configurationSettings = NorrorelCloner.Clone(_configuration.Settings);
        if (composedType.Name == BestmixConfigurationComposedType.MaterialEvaluationRations.Name)
        {
            var entitySettings = NorrorelCloner.Clone(Entity.Settings);
            // A missing Custom key counts as unchecked. Example: Custom=false for
            // MaterialEvaluationRations keeps Entity's ingredient collection in place of the
            // wizard's.
            if (!formSelections.TryGetValue(ConfigurationObjectIndex.Custom, out var selected) || !selected)
            {
                configurationSettings.MaterialEvaluationIngredientCollection.Clear();
                configurationSettings.MaterialEvaluationIngredientCollection.AddRange(entitySettings.MaterialEvaluationIngredientCollection);
            }
        }

        return configurationSettings;
    }

    private ConfigurationSelections GetConfigurationSelections(BestmixConfigurationComposedType composedType, List<IHasSelection> hasSelections, Dictionary<ConfigurationObjectIndex, bool> formSelections)
    {
        // For MaterialEvaluationRations the cloned selections are returned as they are, with no
        // merging.
        var configurationSelections = NorrorelCloner.Clone(_configuration.Selections);
        if (composedType.Name == BestmixConfigurationComposedType.MaterialEvaluationRations.Name)
        {
            return configurationSelections;
        }
        // Solving the selections -----------------------------------------------------------------------------------
        var entitySelections = NorrorelCloner.Clone(Entity.Selections);
        if (composedType.Name == BestmixConfigurationComposedType.BatchProcessingIngredientsProductionParameters.Name
            || composedType.Name == BestmixConfigurationComposedType.BatchProcessingRecipesProductionParameters.Name
            || composedType.Name == BestmixConfigurationComposedType.BatchProcessingSecurityRolesFunctional.Name)
        {
            // For these three types an unchecked or missing Custom keeps Entity's custom values.
            if (!formSelections.TryGetValue(ConfigurationObjectIndex.Custom, out var selected) || !selected)
            {
                var customValueCollection = configurationSelections.CustomValueCollection;
                var customValueCollectionEntity = entitySelections.CustomValueCollection;
                customValueCollection.Clear();
                customValueCollection.AddRange(customValueCollectionEntity);
            }
        }
        // This check reads the composed type name from the wizard configuration, not from the
        // composedType parameter.
        if (_configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesCopyToSites.Name
            || _configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRationsCopyToSites.Name)
        {
            // For copy-to-sites types, an unchecked Custom keeps Entity's formula selection items.
            if (!formSelections.TryGetValue(ConfigurationObjectIndex.Custom, out var customValues) || !customValues)
            {
                var formulaSelectionItems = configurationSelections.FormulaSelectionItems;
                var formulaSelectionItemsEntity = entitySelections.FormulaSelectionItems;
                formulaSelectionItems.Clear();
                formulaSelectionItems.AddRange(formulaSelectionItemsEntity);
            }
        }
        // Custom is handled above; every other unchecked or absent index gets Entity's id
        // collection back, and checked ones keep the wizard's ids.
        foreach (var hasSelection in hasSelections)
        {
            if (hasSelection.ObjectIndex == ConfigurationObjectIndex.Custom) continue;
            if (formSelections.TryGetValue(hasSelection.ObjectIndex, out var selected) && selected) continue;
            var objectIdCollection = configurationSelections.GetEntityIdCollection(hasSelection.ObjectIndex);
            var objectIdCollectionEntity = entitySelections.GetEntityIdCollection(hasSelection.ObjectIndex);
            objectIdCollection.EntityIds.Clear();
            objectIdCollection.EntityIds.AddRange(objectIdCollectionEntity.EntityIds);
        }
        return configurationSelections;
    }
    #endregion

    #region UI
    private NorrorelFormContext<SaveConfigurationPerfViewModel> CreateSelectionFormContext()
    {
        var entityForm = new NorrorelFormContext<SaveConfigurationPerfViewModel>();
        var filter = new NorrorelFilter<ListConfiguration>();
        // Offers only configurations of the same composed type that the user may update.
        filter.AddFilterOrFields(x => x.ConfigurationComposedTypeName, new[]
        {
            _configuration.ConfigurationComposedTypeName
        });
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasUpdatePermission, NorrorelFilterOperator.Equals, true);
        // Applies the filter through the non-generic IList overload and casts the result back to
        // ListConfiguration items.
        var filteredConfigurations = (IEnumerable<ListConfiguration>)filter.Apply((IList)_availableConfigurations);
        // Choosing an item also calls OpenExistingConfiguration, which swaps the open Entity.
        entityForm.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_Configuration, x => x.SelectedConfiguration, filteredConfigurations, filter, additionalOnSelectItemChanged: OpenExistingConfiguration)
            .WithIsRequired();
        entityForm.Entity = this;
        return entityForm;
    }

    private async Task<NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration>> CreateHeaderFormContext()
    {
        var entityForm = await HeaderFormContextBuilder.CreateHeaderForm(this);
        // Only a new entity gets the editable header with the folder choices; an existing one is
        // shown read-only.
        if (IsNewlyCreatedEntity)
        {
            ConfigurationHelper.CustomizeHeaderFormContext(this, this, entityForm, _availableFolders);
        }
        else
        {
            entityForm.FormFields.ForEach(field => field.IsReadOnly = true);
        }
        return entityForm;
    }

    private NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration> CreateGeneralFormContext()
    {
        var entityForm = new NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration>();
        // The public toggle's read-only state is read from IsPublicReadonly when needed; a change
        // calls SetPrivate with the inverse flag, so public=true sends false.
        ConfigurationHelper.CreateGeneralFormContext(this, entityForm, true, _ => Task.CompletedTask, () => IsPublicReadonly, async isPublic => await ExecuteFunction(ApiFunction.SetPrivate, Entity, new FunctionArgument().WithBool(!isPublic)));
        return entityForm;
    }

    private NorrorelFormContext<SaveConfigurationPerfViewModel> CreateFormSelectionsFormContext()
    {
        var entityForm = new NorrorelFormContext<SaveConfigurationPerfViewModel>();
        // Adds one checkbox per allowed selection; two labels are replaced for specific composed
        // types.
        foreach (var selection in _hasSelections.Where(x => AllowedIndices.Contains(x.ObjectIndex)))
        {
            var displayToken = selection.DisplayToken;
            if (_configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation.Name && selection.ObjectIndex == ConfigurationObjectIndex.Index2)
            {
                displayToken = BestmixToken.Navigation_RecipePriceLists;
            }
            if (_configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesCopyToSites.Name || _configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRationsCopyToSites.Name)
            {
                if (selection.ObjectIndex == ConfigurationObjectIndex.Custom)
                {
                    displayToken = NorrorelTranslateToken.UILabel_Items;
                }
            }
            // The binding indexes FormSelections, so the key must exist; InitializeFormSelections
            // adds every allowed index.
            entityForm.AddFieldCheckBox(displayToken, x => x.FormSelections[selection.ObjectIndex])
                .WithIndentation(25);
        }
        // Returns this on demand, because the bound dictionary lives on the view model.
        entityForm.DynamicEntity = () => this;
        return entityForm;
    }

    private ListConfiguration? GetDefaultConfigurationSelection()
    {
        // An Id of 0 means the wizard configuration has not been saved yet, so there is nothing to
        // preselect.
        if (_configuration == null || _configuration.Id == 0) return null;
        if (!Permissions.HasDataPermission(_configuration, EntityPermission.Read)) return null;
        return (ListConfiguration)_configuration.ConvertToListObject();
    }

    private async Task OpenNewConfiguration()
    {
        using (WaitCursor.CreateWaitCursor())
        {
            // Clears the selection and Entity before closing the old entity, so nothing stays
            // bound to it while the new one is created.
            var oldEntity = Entity;
            IsNewlyCreatedEntity = true;
            SelectedConfiguration = null;
            Entity = null;
            if (oldEntity != null)
            {
                await ApiClient.Close(oldEntity);
            }
            var functionArguments = new ApiFunctionWithArgumentCollection
            {
                new ApiFunctionWithArgument(ApiFunction.SetConfigurationComposedType, new SetConfigurationComposedTypeArg(_configuration.ConfigurationComposedType?.Name, false))
            };
            // The composed type function is passed along with creation, so the new entity starts
            // with the wizard's type.
            var functionArgument = functionArguments.ComposeChainedFunctionArgument();
            Entity = await ApiClient.Create<Bestmix.Domain.DomainObjects.Configuration>(functionArgument);
            // Reads the flags from the new entity's stored form selections; indices it did not
            // store default to true.
            UpdateFormSelections(FormSelections, Entity.FormSelections, _hasSelections);
            Refresh();
            // Without permission to create public items, the public toggle is read-only.
            IsPublicReadonly = !Permissions.HasFunctionPermission(BestmixFunctionPermission.ConfigurationFunction_CreatePublicItem);
            _isFormSelectionsVisible = true;
        }
    }

    private async Task OpenExistingConfiguration(ListConfiguration? configuration)
    {
        // Skips reopening when the lookup picks the item already selected; null always goes
        // through, so the current entity can be cleared.
        if (configuration != null && SelectedConfiguration == configuration) return;
        using (WaitCursor.CreateWaitCursor())
        {
            IsNewlyCreatedEntity = false;
            SelectedConfiguration = configuration;
            var oldEntity = Entity;
            // An unsaved new entity is dropped right away; an existing one remains assigned until
            // it is replaced below.
            if (oldEntity is { IsNew: true })
            {
                Entity = null;
            }
            if (oldEntity != null)
            {
                await ApiClient.Close(oldEntity);
            }
            if (SelectedConfiguration == null)
            {
                Entity = null;
                _isFormSelectionsVisible = false;
            }
            else
            {
                Entity = await ApiClient.Open<Bestmix.Domain.DomainObjects.Configuration>(configuration.Id);
                UpdateFormSelections(FormSelections, Entity.FormSelections, _hasSelections);
                Refresh();
                // A configuration that is already public cannot be edited back, and editing also
                // requires the public-item permission.
                var canEditPublic = !Entity.IsPublic && Permissions.HasFunctionPermission(BestmixFunctionPermission.ConfigurationFunction_CreatePublicItem);
                IsPublicReadonly = !canEditPublic;
                _isFormSelectionsVisible = true;
            }
            // Updated here as well because the lookup calls this method directly, without going
            // through SelectSaveMethod.
            IsFormSelectionsVisible = _isFormSelectionsVisible && ShouldShowFormSelections;
        }
    }
    #endregion

    public override async Task Cleanup()
    {
        // Only runs when the dialog ends without a successful save, since Save sets Entity to null
        // after closing it.
        if (Entity != null)
        {
            await ApiClient.Close(Entity);
        }
    }
}
